/*
 * Runs the Game scene in a new creative flat world, drives it through the host's typed commands,
 * and checks the player, the blocks and the save files. Play here fixes the game type to creative
 * and, through the base class, waits until play has begun. Aim casts a ray from the main camera to
 * find the cell a click acts on. The quit and autosave tests load the world a second time from
 * what was saved, so they check the world itself and not just the file.
 */
using System;
using System.IO;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using Xunit;

// The game jobs in a creative world.
public class GameSceneTests : GameSceneTestBase
{
    private static void Play(string world, bool isNew)
    {
        Play(world, isNew, GameType.Creative);
    }

    // The cell in front of the ground the view aims at.
    private static Vector3i Aim(bool solid)
    {
        Transform eye = Camera.main.transform;
        // Value throws if the ray hits nothing. After a block is placed in the cell Aim(false)
        // gave, Aim(true) returns that same cell, as the placing test checks.
        return RayBoxCollision.Raycast(Map.Instance, solid, new Ray(eye.position, eye.forward)).Value;
    }

    [Fact]
    public void TheWorldBuildsAndPlayBeginsOnTheGround()
    {
        Play("World1", true);
        Assert.True(ProgressBar.Instance == null);
        Assert.False(HUD.Instance.Fade);
        Vector3 start = Player.Instance.Position;
        Run("hold W 1");
        Assert.True(Player.Instance.Position.z - start.z > 2f);
        // The height stays 49.5 to two decimals, so walking kept the player on the ground.
        Assert.Equal(49.5f, Player.Instance.Position.y, 2);
    }

    [Fact]
    public void JumpBtnRaisesThePlayerAndWalkingResumesRightAfterBackToGame()
    {
        Play("World1", true);
        Run("wait 1");
        float y = Player.Instance.Position.y;
        Run("click JumpBtn");
        Assert.True(Player.Instance.Position.y - y > 0.5f);
        // Pausing and going back must leave movement working: the later hold still has to cover
        // more than 2 on z.
        Run("wait 1", "key Escape", "wait 0.5", "click BackToGameBtn");
        Vector3 start = Player.Instance.Position;
        Run("hold W 1");
        Assert.True(Player.Instance.Position.z - start.z > 2f);
    }

    [Fact]
    public void ASystemMessageShownAgainAfterThePauseMenuHidesOnceAndTheNextOneStays()
    {
        Play("World1", true);
        HUD.Instance.SystemMessagesWnd.Add("First note");
        Run("wait 0.5", "key Escape", "wait 0.5", "click BackToGameBtn", "wait 2", "key Escape", "wait 0.5", "click BackToGameBtn", "wait 3.5");
        HUD.Instance.SystemMessagesWnd.Add("Second note");
        // By now the first note, shown again after the pause menu, must be gone, while the second,
        // added later, is still shown.
        string screen = Run("wait 2.5", "screen");
        Assert.Contains("Second note", screen);
        Assert.DoesNotContain("First note", screen);
    }

    [Fact]
    public void ClickPlacesTheHotBarBlockAndHoldDigsIt()
    {
        Play("World1", true);
        Run("look 0 -15");
        Vector3i cell = Aim(false);
        Run("mouse left 0.1");
        // The placed block's id matches the item in the first hot-bar slot.
        Assert.Equal(Player.Instance.Inventory.HotBar[0].ItemId, Map.Instance.GetBlockData(cell).Id);
        Assert.Equal(cell, Aim(true));
        Run("mouse left 1");
        Assert.True(Map.Instance.GetBlockData(cell).IsEmpty);
    }

    [Fact]
    public void QuitSavesTheWorldAndItLoadsAsLeft()
    {
        Play("World1", true);
        Run("hold W 0.5", "look 30 -15");
        Vector3i cell = Aim(false);
        Run("mouse left 0.1", "key Escape", "wait 0.5");
        Vector3 position = Player.Instance.Position;
        Chunklet chunklet = Map.Instance.GetChunkletData(Chunklet.ToChunkletPosition(cell));
        Run("click QuitBtn");
        Assert.True(WaitFor(() => EngineLoop.CurrentScene == "Menu"));
        chunklet.BuildSync(CardinalDirections.None);
        Assert.True(Globals.SavedGame.LevelFile.Exists);
        Play("World1", false);
        // After loading, the cell holds the block placed before quitting, and the player is back
        // within 0.01 of where he stood.
        Assert.Equal(1, Map.Instance.GetBlockData(cell).Id);
        Assert.True((Player.Instance.Position - position).magnitude < 0.01f);
    }

    [Fact]
    public void PlayingPastTheAutosaveIntervalSavesTheWorldWithoutQuitting()
    {
        Play("World1", true);
        Run("look 0 -15");
        Vector3i cell = Aim(false);
        // There is no level file after 110 of play and there is one within a further 11, so the
        // autosave interval lies between 110 and 121. The scene stays Game, so no quit was
        // involved.
        Run("mouse left 0.1", "wait 110");
        Assert.False(Globals.SavedGame.LevelFile.Exists);
        Run("wait 11");
        Assert.True(WaitFor(() => Globals.SavedGame.LevelFile.Exists));
        Assert.Equal("Game", EngineLoop.CurrentScene);
        // The program ends without quitting, then loads the world.
        Frames.Reset();
        Host.Start();
        Play("World1", false);
        Assert.Equal(1, Map.Instance.GetBlockData(cell).Id);
    }
}
