using UnityEngine;

// The "Empty" scene: the loader that brings in the game scene behind the loading screen.
public static class EmptyScene
{
    public static void Build()
    {
        var loader = new GameObject("GameSceneLoader");
        loader.AddComponent<Camera>();
        loader.AddComponent<GameSceneLoader>();
    }
}
