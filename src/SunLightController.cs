using UnityEngine;

/// <summary>
/// Day and night: the sky light offset follows the time of day of the game clock, and the map is
/// re-lit when it changes. Noon gives 0, midnight -11 (sky light 15 shows as 4).
/// </summary>
public class SunLightController
{
    private const int NightLightLevelOffset = -11;
    private const int TicksInterval = 20;

    private readonly Map _map;
    private readonly Environment _environment;
    private readonly TimeController _timeController;

    /// <summary>
    /// Added to the sky light of every cell when it is shown.
    /// </summary>
    public static int CurrentLightLevelOffset { get; private set; }

    /// <summary>
    /// Until SubscribeForTicks it is always day.
    /// </summary>
    public SunLightController(Map map, Environment environment, TimeController timeController)
    {
        _map = map;
        _environment = environment;
        _timeController = timeController;
        CurrentLightLevelOffset = 0;
    }

    public void SubscribeForTicks()
    {
        _timeController.SubscribeToTicksCustom(OnTicks, TicksInterval);
        OnTicks();
    }

    /// <summary>
    /// The sun's angle (0 at noon, 0.5 at midnight; tick 0 is 6:00) with its brightness
    /// 1 - (2 cos(angle) + 0.5) clamped to 0..1, scaled to the offset.
    /// </summary>
    private static int GetLightLevelOffset(long ticks)
    {
        float time = ticks % TimeController.TicksPerDay / (float)TimeController.TicksPerDay - 0.25f;
        if (time < 0)
            time += 1f;
        float angle = time + (1f - (Mathf.Cos(time * Mathf.PI) + 1f) / 2f - time) / 3f;
        float darkness = Mathf.Clamp01(1f - (Mathf.Cos(angle * Mathf.PI * 2f) * 2f + 0.5f));
        return (int)(darkness * NightLightLevelOffset);
    }

    /// <summary>
    /// Shows the current offset: the sky colour and the light of every loaded chunklet.
    /// </summary>
    public void UpdateMap()
    {
        _environment.SetLightLevel(LightComputer.MaxLight + CurrentLightLevelOffset);
        foreach (Chunk chunk in _map)
            foreach (Chunklet chunklet in chunk.Chunklets)
                chunklet.MarkDirty(Chunklet.DirtyStatus.LightDirty);
    }

    private void OnTicks()
    {
        int offset = GetLightLevelOffset(_timeController.Ticks);
        if (offset == CurrentLightLevelOffset)
            return;
        CurrentLightLevelOffset = offset;
        UpdateMap();
    }
}
