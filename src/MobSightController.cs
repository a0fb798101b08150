/*
 * Scans the 3×3 block of chunks centred on the player's chunk and picks out the active mobs in it.
 * The scan runs from a custom tick subscription and again when the player dies. SubscribeEvent
 * hooks both and must be paired with UnSubscribeEvent, which passes the same tick argument 5. Both
 * scans share the one _newChunkPos instance, so each chunk lookup overwrites the previous
 * position.
 */
using Assets.Scripts.Tools;

public class MobSightController
{
    Map _map;
    /// <summary>
    /// Reused for every chunk lookup rather than allocating a new vector for each neighbour.
    /// </summary>
    Vector2i _newChunkPos = new Vector2i();

    public MobSightController(Map map)
    {
        _map = map;
    }

    public void SubscribeEvent()
    {
        TimeController.Instance.SubscribeToTicksCustom(UpdateTick, 5);
        Player.Instance.DieAction += OnPlayerDie;
    }

    public void UnSubscribeEvent()
    {
        TimeController.Instance.UnsubscribeFromTicksCustom(UpdateTick, 5);
        // Player.Instance can already be gone at teardown, so the death handler is only removed
        // while the player still exists.
        if (Player.Instance != null)
        {
            Player.Instance.DieAction -= OnPlayerDie;
        }
    }

    public void UpdateTick()
    {
        Vector3i playerPos = Player.Instance.Position3i;
        Vector2i chunkPos = Player.Instance.Chunk.Position;

        // Offsets -1, 0 and 1 on both axes: for a player in chunk (4, 7) this visits (3, 6)
        // through (5, 8), nine chunks in all.
        for (int i = -1; i < 2; i++)
            for (int j = -1; j < 2; j++)
            {
                _newChunkPos.Set(chunkPos.X + i, chunkPos.Z + j);
                Chunk chunk = _map.GetChunk(_newChunkPos);
                for (int k = 0; k < chunk.Entities.Count; k++)
                {
                    Mob mob = chunk.Entities[k] as Mob;
                    // Skips entities that are not mobs and mobs whose GameObject is inactive.
                    if (mob == null || mob.gameObject.activeSelf == false)
                        continue;

                    Vector3i mobPos = mob.Position;
                }
            }
    }

    void OnPlayerDie()
    {
        Vector2i chunkPos = Player.Instance.Chunk.Position;

        for (int i = -1; i < 2; i++)
            for (int j = -1; j < 2; j++)
            {
                _newChunkPos.Set(chunkPos.X + i, chunkPos.Z + j);
                Chunk chunk = _map.GetChunk(_newChunkPos);
                for (int k = 0; k < chunk.Entities.Count; k++)
                {
                    Mob mob = chunk.Entities[k] as Mob;
                    if (mob == null || mob.gameObject.activeSelf == false)
                        continue;
                }
            }
    }
}
