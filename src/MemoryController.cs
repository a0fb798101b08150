using System;
using UnityEngine;

/// <summary>
/// Watches the memory the game uses and warns once it passes the limit (half of the device's
/// memory unless set); it warns again only after the use has dropped below the limit.
/// </summary>
public class MemoryController : MonoBehaviour
{
    public int LimitMegabytes;
    public float CheckInterval = 5f;

    private float _nextCheck;
    private bool _warned;

    public event Action MemoryWarning;

    private void Update()
    {
        if (Time.realtimeSinceStartup < _nextCheck)
            return;
        _nextCheck = Time.realtimeSinceStartup + CheckInterval;
        long limit = (LimitMegabytes > 0 ? LimitMegabytes : SystemInfo.systemMemorySize / 2) * 1024L * 1024L;
        bool over = Profiler.GetMonoUsedSize() > limit;
        if (over && !_warned && MemoryWarning != null)
            MemoryWarning();
        _warned = over;
    }
}
