using UnityEngine;

/// <summary>
/// Game sounds: the button click and the music, both following the sound option.
/// </summary>
public class Audio : MonoBehaviour
{
    public AudioSource Click;
    public AudioSource Music;

    private static Audio _instance;

    private void Awake()
    {
        _instance = this;
        PlaySounds();
    }

    public static void PlayButtonClick()
    {
        if (_instance != null && OptionsStorage.Sound)
            _instance.Click.Play();
    }

    /// <summary>
    /// Starts or stops the music as the sound option now says.
    /// </summary>
    public static void PlaySounds()
    {
        if (_instance == null)
            return;
        if (OptionsStorage.Sound)
            _instance.Music.Play();
        else
            _instance.Music.Stop();
    }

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
