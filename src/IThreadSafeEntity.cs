using UnityEngine;

/// <summary>
/// Position and rotation copies that worker threads may read.
/// </summary>
public interface IThreadSafeEntity
{
    Vector3 SafePosition { get; }

    Quaternion SafeRotation { get; }
}
