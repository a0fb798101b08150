using UnityEngine;

/// <summary>
/// Random block ticks on the game clock: every tick a few random blocks of each loaded chunk get a
/// chance to change. Grass under an opaque block dies to dirt; grass in good light spreads to lit
/// dirt next to it.
/// </summary>
public class RandomTicksController
{
    /// <summary>
    /// Three blocks a tick for each 16 blocks of height.
    /// </summary>
    private const int BlocksPerChunk = 3 * Chunk.SizeY / 16;
    private const byte Grass = 2, Dirt = 3;

    private readonly Map _map;
    private readonly System.Random _random = new System.Random();

    public RandomTicksController(Map map)
    {
        _map = map;
    }

    public void SubscribeEvent()
    {
        TimeController.Instance.Tick += OnTick;
    }

    public void UnSubscribeEvent()
    {
        if (TimeController.Instance != null)
        {
            TimeController.Instance.Tick -= OnTick;
        }
    }

    private void OnTick()
    {
        foreach (Chunk chunk in _map)
        {
            if (chunk is StubChunk || chunk.IsDisposed)
            {
                continue;
            }
            for (int i = 0; i < BlocksPerChunk; i++)
            {
                int x = _random.Next(Chunk.SizeX), y = _random.Next(Chunk.SizeY), z = _random.Next(Chunk.SizeZ);
                if (chunk.GetBlock(x, y, z).Id == Grass)
                {
                    TickGrass(Chunk.ToWorldPosition(chunk.Position, x, y, z));
                }
            }
        }
    }

    private void TickGrass(Vector3i position)
    {
        BlockData above = _map.GetBlockData(position + Vector3i.Up);
        if (!above.IsTransparent)
        {
            SetBlock(position, Dirt);
            return;
        }
        if (GetLight(above) < 9)
        {
            return;
        }
        Vector3i target = position + new Vector3i(_random.Next(3) - 1, _random.Next(5) - 3, _random.Next(3) - 1);
        BlockData over = _map.GetBlockData(target + Vector3i.Up);
        if (_map.GetBlockData(target).Id == Dirt && over.IsTransparent && GetLight(over) >= 4)
        {
            SetBlock(target, Grass);
        }
    }

    private static int GetLight(BlockData data)
    {
        return data.IsStub ? 0 : Mathf.Max(data.SkyLight + SunLightController.CurrentLightLevelOffset, data.BlockLight);
    }

    private void SetBlock(Vector3i position, byte id)
    {
        BlockData old = _map.GetBlockData(position);
        _map.SetBlockAndRecompute(new BlockData(BlockSet.Instance[id], 0, old.SkyLight, old.BlockLight), position, false);
    }
}
