/// <summary>
/// A creature of a spawn list: its prefab id, its weight among the list, and the size of its
/// groups.
/// </summary>
public class SpawnListEntry
{
    public SpawnListEntry(string mobId, int weight, int minGroupCount, int maxGroupCount)
    {
        MobId = mobId;
        Weight = weight;
        MinGroupCount = minGroupCount;
        MaxGroupCount = maxGroupCount;
    }

    public string MobId { get; private set; }

    public int Weight { get; private set; }

    public int MinGroupCount { get; private set; }

    public int MaxGroupCount { get; private set; }

    /// <summary>
    /// The prefab of the game scene's entity list; null when there is none.
    /// </summary>
    public Mob MobPrefab
    {
        get { return EntityList.Instance != null ? EntityList.Instance.GetMobPrefabById(MobId) : null; }
    }
}
