using System;
using System.Diagnostics;
using System.IO;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using Xunit;

// The Game scene as the host builds it, in a flat world started as the menu starts one; the jobs are
// played by the host's typed commands.
public abstract class GameSceneTestBase : IDisposable
{
    private readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameSceneTestBase()
    {
        Application.persistentDataPath = _data;
        Frames.Reset();
        Host.RegisterScenes();
        Host.Start();
    }

    public void Dispose()
    {
        Frames.Reset();
        Directory.Delete(_data, true);
    }

    // The menu's part: the world's globals and folder, then the loading scene; play begins when the
    // player gets the input, or the death window for a player saved dead.
    protected static void Play(string world, bool isNew, GameType type)
    {
        Globals.GameType = type;
        Globals.MapType = isNew ? MapType.Flat : MapType.Saved;
        Globals.WorldName = world;
        Globals.IsMultiplayerMode = false;
        Globals.SavedGame = new SavedGame(string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, world), world);
        if (isNew)
            Globals.SavedGame.RegionDirectory.Create();
        Application.LoadLevelAsync("Empty");
        Assert.True(WaitFor(() => Player.Instance != null && Player.Instance.Enabled && (PlayerInput.Instance.Enabled || DieWnd.IsShowing)));
    }

    // Frames until the condition holds, within two minutes of real time (the world is built and
    // saved on worker threads).
    protected static bool WaitFor(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 120)
            EngineLoop.Step();
        return condition();
    }

    // Runs the commands and gives back what they printed.
    protected static string Run(params string[] commands)
    {
        var output = new StringWriter();
        Host.Output = output;
        foreach (string command in commands)
            Host.Execute(command);
        Host.Output = Console.Out;
        return output.ToString();
    }
}
