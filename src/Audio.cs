using UnityEngine;

/// <summary>
/// Game sounds.
/// </summary>
public class Audio : MonoBehaviour
{
    /// <summary>
    /// One clip picked at random, or null when there is none to pick.
    /// </summary>
    public static AudioClip GetRandomSound(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }
        return clips[Random.Range(0, clips.Length)];
    }
}
