using UnityEngine;

/// <summary>
/// The object of the "Empty" scene: it loads the game scene and stays (with the loading screen)
/// until the game has built its world and destroys it.
/// </summary>
public class GameSceneLoader : MonoBehaviour
{
    private static GameSceneLoader _instance;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        Application.LoadLevelAsync("Game");
    }

    public static void Destroy()
    {
        if (_instance != null)
            Object.Destroy(_instance.gameObject);
        _instance = null;
    }
}
