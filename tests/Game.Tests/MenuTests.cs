/*
 * Drives the Menu scene through the host's typed commands and reads what it shows from the host's
 * screen text. It covers new worlds, deleting, overwrite questions, options, skins, link buttons,
 * language, and the online room list, upload and join against a local game server. Each test gets
 * its own temporary data folder as persistentDataPath, a reset engine and a freshly started host.
 * Dispose stops any server, resets again and deletes the folder. Starting a game loads the scene
 * named Empty, so a test sees a started game as that scene becoming current. The online tests wait
 * with Until, which keeps stepping frames with short sleeps so that network replies can arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.Enums;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools.FileProcessing;
using GameServer;
using UnityEngine;
using Xunit;

// The menu jobs through the Menu scene as the host builds it, by the host's typed commands.
public class MenuTests : IDisposable
{
    private readonly string _data = Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
    private Server _server;

    public MenuTests()
    {
        Application.persistentDataPath = _data;
        Frames.Reset();
        Host.RegisterScenes();
        // Registered only if RegisterScenes has not done so already. With an empty body, starting
        // a game changes the current scene and nothing more.
        if (!EngineLoop.HasScene("Empty"))
            EngineLoop.RegisterScene("Empty", () => { });
        // Fixes English so the checks on labels and messages read the English texts.
        Language.SwitchLanguage(LanguageCode.EN);
        Host.Start();
    }

    public void Dispose()
    {
        if (_server != null)
            _server.Stop();
        Frames.Reset();
        Directory.Delete(_data, true);
    }

    // The game server stand-in on the port the menu connects to; Dispose stops it.
    private Server StartServer()
    {
        // 12530 is the game port. The second port comes from the world upload address so that
        // uploads reach this server too. Its files go under the test's data folder, where the join
        // test puts a room's world.
        _server = new Server(12530, new Uri(Constants.WorldUploadURL).Port, Path.Combine(_data, "server"));
        _server.Start();
        return _server;
    }

    private static string Run(params string[] commands)
    {
        foreach (string command in commands)
            Host.Execute(command);
        // Gives the screen text after the last command, unlike the base class's Run, which returns
        // printed output.
        return Host.ScreenText();
    }

    private string SavePath(string world)
    {
        return string.Format(Constants.SavePathMap, _data, world);
    }

    [Fact]
    public void NewWorldWithABadNameShowsTheError()
    {
        // The slash makes the name invalid. The error is shown, OK returns to the new-game window,
        // and no folder is made, not even for the part before the slash.
        string screen = Run("click SinglePlayerButton", "click NewGameButton", "wait 0.5", "type Input my/world", "wait 0.5");
        Assert.Contains(LangResources.Messages.SpecialCharacter, screen);
        Assert.Contains("NewGameWnd", Run("click OkButton", "wait 0.5"));
        Assert.False(Directory.Exists(SavePath("my")));
    }

    [Fact]
    public void NewWorldWithAGoodNameStartsTheGameScene()
    {
        Run("click SinglePlayerButton", "click NewGameButton", "wait 0.5", "click Creative", "select MapList Flat map", "type Input World1");
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "Empty", 3f));
        Assert.Equal(new object[] { "World1", MapType.Flat, GameType.Creative }, new object[] { Globals.WorldName, Globals.MapType, Globals.GameType });
        Assert.True(Directory.Exists(Path.Combine(SavePath("World1"), "region")));
        Assert.Equal(SavePath("World1"), Globals.SavedGame.Path.FullName);
    }

    [Fact]
    public void DeleteRemovesTheWorldFolder()
    {
        // A saved world is made by copying the sample map's .mcr and .dat files into the save
        // folder.
        new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Maps", "1")).CopyTo(new DirectoryInfo(SavePath("Old")), new[] { ".mcr", ".dat" });
        Assert.Contains("\"Old\"", Run("click SinglePlayerButton", "wait 0.5"));
        // 00000 names the first row of the world list.
        Assert.Contains(string.Format(LangResources.Messages.DeleteRoomConfirm, "Old"), Run("click 00000/DeleteButton"));
        string screen = Run("click OkButton", "wait 0.5");
        Assert.False(Directory.Exists(SavePath("Old")));
        Assert.Contains("SinglePlayerWnd", screen);
        Assert.DoesNotContain("\"Old\"", screen);
    }

    [Fact]
    public void ADeclinedOverwriteLeavesTheNextDialogAlone()
    {
        foreach (string world in new[] { "A", "B" })
            new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Maps", "1")).CopyTo(new DirectoryInfo(SavePath(world)), new[] { ".mcr", ".dat" });
        // Typing A, a world that already exists, brings up the overwrite question, and Cancel
        // declines it.
        Run("click SinglePlayerButton", "click NewGameButton", "wait 0.5", "type Input A", "wait 0.5");
        string screen = Run("click CancelButton", "wait 0.5");
        Assert.Contains("B\"", screen);
        // Rows follow the order on screen: if A is listed before B, B is row 00001, otherwise
        // 00000. Deleting B must remove only B and stay in the Menu, so the declined overwrite of
        // A has nothing to act on at this confirmation.
        Run("click " + (screen.IndexOf("\"A\"") < screen.IndexOf("\"B\"") ? "00001" : "00000") + "/DeleteButton", "click OkButton", "wait 0.5");
        Assert.False(Directory.Exists(SavePath("B")));
        Assert.True(Directory.Exists(SavePath("A")));
        Assert.Equal("Menu", EngineLoop.CurrentScene);
    }

    [Fact]
    public void OptionsPersist()
    {
        Run("click OptionsButton", "click Clouds", "select LookRadius 1", "click BackButton");
        // For one PlayerPrefs call the data path points at another folder, then back. That folder
        // must exist by the end, where it is deleted.
        Application.persistentDataPath = _data + "-other";
        PlayerPrefs.HasKey("EnableClouds");
        Application.persistentDataPath = _data;
        // After the Menu scene is loaded again, the options show clouds Off, and OptionsStorage
        // holds false and 4, the radius behind list entry 1.
        EngineLoop.LoadScene("Menu");
        string screen = Run("wait 0.1", "click OptionsButton");
        // \r is removed so the expected block matches whatever line endings the screen text uses.
        Assert.Contains("Clouds\n        Label: \"Clouds\"\n        Value: \"Off\"", screen.Replace("\r", ""));
        Assert.Equal(new object[] { false, 4 }, new object[] { OptionsStorage.EnableClouds, OptionsStorage.ChunkletLookRadius });
        Directory.Delete(_data + "-other", true);
    }

    [Fact]
    public void APickedSkinStaysInTheOptions()
    {
        // Clicking entry 0003 picks Pirate and closes the skin list at once.
        Assert.DoesNotContain("SkinListWnd", Run("click OptionsButton", "click Skin", "click 0003"));
        Assert.Equal(Skin.Pirate, (Skin)OptionsStorage.Skin);
        Assert.Contains("Value: [Pirate]", Run("click BackButton", "click OptionsButton"));
    }

    [Fact]
    public void LinkButtonsOpenTheirPages()
    {
        string[] help = Enum.GetNames(typeof(OnlineHelpWnd.HelpType));
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // Opened links show up as OpenURL lines on the console, so console output is captured for
        // the clicks and restored in finally.
        Console.SetOut(output);
        try
        {
            Run(new[] { "click RateUsButton", "click MoreButton", "click HelpButton" }.Concat(help.Select(b => "click " + b)).ToArray());
        }
        finally
        {
            Console.SetOut(console);
        }
        string[] opened = output.ToString().Split('\r', '\n').Where(l => l.StartsWith("OpenURL: ")).ToArray();
        // The first two lines come from the rate and more buttons. Each help type then opens a
        // page of its own, and one of those is the wiki's main page.
        Assert.Equal(new[] { "OpenURL: market://details?id=com.example.worldcraft2&reviewId=0", "OpenURL: market://search?q=pub:examplepublisher" }, opened.Take(2));
        Assert.Equal(help.Length, opened.Skip(2).Distinct().Count());
        Assert.Contains("OpenURL: http://wiki.cubeworld.example/wiki/Main_Page", opened);
    }

    [Fact]
    public void LanguageSwitchRelabelsTheMenu()
    {
        Assert.Contains("Single player", Host.ScreenText());
        string screen = Run("select LanguageList RU");
        Assert.Contains("Одиночная игра", screen);
        Assert.DoesNotContain("Single player", screen);
    }

    [Fact]
    public void LogsInAndListsRooms()
    {
        var server = StartServer();
        Multiplayer m = Multiplayer.Instance;
        string token = null;
        Action<string> created = t => token = t;
        m.CreateRoomOk += created;
        // Bob, connected straight through Multiplayer, creates the hundred rooms Room00 to Room99.
        // Each is marked uploaded on the server once CreateRoomOk hands back its token.
        Assert.True(m.Connect("game-server.example", server.Port));
        m.ProcessEvents = true;
        m.Login("Bob", 0, "4.5", "bob-device");
        Assert.True(Until(() => m.PlayerId > 0));
        for (int i = 0; i < 100; i++)
        {
            token = null;
            m.CreateRoom("Room" + i.ToString("00"), null, false);
            Assert.True(Until(() => token != null));
            server.Uploaded(token);
        }
        m.CreateRoomOk -= created;
        m.HardDisconnect();
        OptionsStorage.PlayerName = "Alice";
        Host.Execute("click MultiPlayerButton");
        // The first page ends at Room49, so it holds fifty rooms, Room00 to Room49.
        Assert.True(Until(() => Host.ScreenText().Contains("Room49")));
        Assert.DoesNotContain("Room50", Host.ScreenText());
        using (var carol = new MultiplayerTests.Peer(server.Port, "Carol"))
        {
            // Carol's room, listed first from now on, moves Room49 onto the next page as well.
            server.Uploaded(carol.CreateRoom("Room", null, false));
            Host.Execute("select OnlineList/Scrollbar 1");
            Assert.True(Until(() => Host.ScreenText().Contains("Room50")));
            // Scrolling back to the top and down again must reach the last room, Room99.
            Run("select OnlineList/Scrollbar 0", "select OnlineList/Scrollbar 1");
            Assert.True(Until(() => Host.ScreenText().Contains("Room99")));
            // The same in the search results, sorted by name: Room! comes second.
            Run("click SearchButton", "type Input Room");
            Assert.True(Until(() => Host.ScreenText().Contains("Room48")));
            server.Uploaded(carol.CreateRoom("Room!", null, false));
            Run("select Scrollbar 1");
            Assert.True(Until(() => Host.ScreenText().Contains("Room97")));
            Run("select Scrollbar 0", "select Scrollbar 1");
            Assert.True(Until(() => Host.ScreenText().Contains("Room99")));
        }
        m.HardDisconnect();
    }

    [Fact]
    public void UploadOnlineOffersTheChosenWorldAfterTheRoomWindowShowedAnother()
    {
        foreach (string world in new[] { "A", "B" })
            new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Maps", "1")).CopyTo(new DirectoryInfo(SavePath(world)), new[] { ".mcr", ".dat" });
        StartServer();
        OptionsStorage.PlayerName = "Alice";
        Host.Execute("click MultiPlayerButton");
        Assert.True(Until(() => Host.ScreenText().Contains("CreateRoomButton")));
        // The regex takes the one-letter label of SelectRoomBtn, which is the world the room
        // window offered first.
        string shown = Regex.Match(Run("click CreateRoomButton"), "SelectRoomBtn\\s+Label: \"(\\w)\"").Groups[1].Value;
        string other = shown == "A" ? "B" : "A";
        // The two Cancels leave the room windows, and the single-player list then gives the order
        // of the rows.
        string screen = Run("click CancelButton", "click CancelButton", "click SinglePlayerButton", "wait 0.5");
        // Clicks the upload button in the other world's row: 00000 if that world is listed first,
        // otherwise 00001.
        Run("click " + (screen.IndexOf("\"" + other + "\"") < screen.IndexOf("\"" + shown + "\"") ? "00000" : "00001") + "/UploadOnlineButton");
        Assert.True(Until(() => Host.ScreenText().Contains("SelectRoomBtn")));
        // The room window must now offer that other world, not the one it showed before.
        Assert.Matches("SelectRoomBtn\\s+Label: \"" + other + "\"", Host.ScreenText());
        Multiplayer.Instance.HardDisconnect();
    }

    [Fact]
    public void AJoinedRoomLoadsItsDownloadedWorldNotTheWorldOfADeclinedOverwrite()
    {
        new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Maps", "1")).CopyTo(new DirectoryInfo(SavePath("A")), new[] { ".mcr", ".dat" });
        var server = StartServer();
        using (var carol = new MultiplayerTests.Peer(server.Port, "Carol"))
        {
            // Carol's room with its world on the server, as her upload leaves it.
            string world = Path.Combine(_data, "server", server.Uploaded(carol.CreateRoom("Castle", null, false)).Id.ToString(), Constants.CompressedWorldName);
            Directory.CreateDirectory(Path.GetDirectoryName(world));
            // The room's world is world A compressed, so only its folder tells a downloaded copy
            // from the local A.
            FileHelper.Instance.CompressMap(new DirectoryInfo(SavePath("A"))).MoveTo(world);
            // Declines overwriting A in the new-game window before going online.
            Run("click SinglePlayerButton", "click NewGameButton", "wait 0.5", "type Input A", "wait 0.5", "click CancelButton", "wait 0.5", "click BackButton");
            OptionsStorage.PlayerName = "Alice";
            Host.Execute("click MultiPlayerButton");
            Assert.True(Until(() => Host.ScreenText().Contains("Castle")));
            // Joining the first listed room, Castle, must start the game from a copy under
            // Downloaded.
            Host.Execute("click OnlineList/Panel/Table/00000");
            Assert.True(Until(() => EngineLoop.CurrentScene == "Empty"));
            Assert.StartsWith(Path.Combine(_data, "Downloaded"), Globals.SavedGame.Path.FullName);
        }
        Multiplayer.Instance.HardDisconnect();
    }

    /// <summary>
    /// Runs up to 2000 frames with a 5 ms sleep after each, about ten seconds plus frame time, then
    /// checks the condition one last time.
    /// </summary>
    private static bool Until(Func<bool> condition)
    {
        for (int i = 0; i < 2000 && !condition(); i++)
        {
            EngineLoop.Step();
            Thread.Sleep(5);
        }
        return condition();
    }
}
