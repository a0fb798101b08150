/*
 * Drives a survival world through the game scene test base. Each test opens a named world with
 * Play, scripts input and reads the screen with Run, and polls with WaitFor. It then checks the
 * player, inventory, clock or world state. P is the current Player.Instance, and Aim raycasts from
 * the main camera to the block in view. The tests that cover persistence quit to the menu and
 * reopen the same world with isNew false.
 */
using System;
using System.Linq;
using Assets.Scripts.Enums;
using UnityEngine;
using Xunit;

// The survival jobs in a survival world.
public class SurvivalTests : GameSceneTestBase
{
    private static Player P
    {
        get { return Player.Instance; }
    }

    private static void Play(string world, bool isNew, GameType type = GameType.Survival)
    {
        GameSceneTestBase.Play(world, isNew, type);
    }

    [Fact]
    public void AFallLowersHealthAndTheBarFollows()
    {
        Play("S1", true);
        // Raising the player by 8 units produces the fall.
        P.SetPosition(P.Position + new Vector3(0f, 8f, 0f));
        string screen = Run("wait 2", "screen");
        // Health 15 of 20 shows as 7 full hearts (14), 1 half heart (1) and 2 empty, ten hearts in
        // all.
        Assert.Equal(15, P.Health);
        Assert.Contains("LivesUI: [7 life-full, 1 life-half, 2 life-empty]", screen);
    }

    [Fact]
    public void ACreativePlayerTakesNoFallDamage()
    {
        Play("S6", true, GameType.Creative);
        P.SetPosition(P.Position + new Vector3(0f, 8f, 0f));
        Run("wait 2");
        // A creative player keeps all 20 health after the same 8-unit fall.
        Assert.Equal(20, P.Health);
    }

    [Fact]
    public void ADeadPlayerQuitToTitleRespawnsOnLoadAtTheSpawnWithFullHealth()
    {
        Play("S2", true);
        Vector3i spawn = P.SpawnWorldPosition;
        Run("hold W 1", "click ShowPaletteBtn");
        // 30 damage is more than the 20 health the player starts with, so the player dies.
        P.DamageEntity(30, null);
        Assert.Contains("RespawnBtn", Run("wait 0.5", "screen"));
        // While the death window shows, input stays disabled, both before quitting and after
        // reloading.
        Assert.False(PlayerInput.Instance.Enabled);
        Run("click DieWnd/QuitBtn");
        Assert.True(WaitFor(() => EngineLoop.CurrentScene == "Menu"));
        // Reopening with isNew false loads the saved dead state, so the respawn button appears
        // again.
        Play("S2", false);
        Assert.Contains("RespawnBtn", Run("wait 0.5", "screen"));
        Assert.False(PlayerInput.Instance.Enabled);
        Run("click RespawnBtn");
        // Respawn counts as done only when health is full, the fade is over and input is back on.
        Assert.True(WaitFor(() => P.Health == 20 && !HUD.Instance.Fade && PlayerInput.Instance.Enabled));
        // Only x and z are compared with the spawn, and the height is left free.
        Assert.Equal(new Vector2(spawn.x, spawn.z), new Vector2(P.Position3i.x, P.Position3i.z));
        Assert.False(DieWnd.IsShowing);
        Assert.Contains("LivesUI: [10 life-full]", Run("wait 1", "screen"));
    }

    [Fact]
    public void CraftingFromTheInventoryWindowTakesTheIngredients()
    {
        Play("S3", true);
        P.Inventory.AddItemStackToInventory(new ItemStack(17, 3));
        // One wood becomes four planks. The shears attempt leaves the inventory as it was.
        Run("click ShowPaletteBtn", "click CraftButton", "click 000.Planks", "click CraftButton", "click 003.Shears", "click CraftButton");
        Assert.Equal(new[] { "Wood x2", "Planks x4" }, P.Inventory.MainInventory.Where(s => s != null).Select(s => s.ToString()));
        Run("click 002.Crafting Table", "click CraftButton");
        // The crafting table uses up all four planks.
        Assert.Equal(new[] { "Wood x2", "Crafting Table x1" }, P.Inventory.MainInventory.Where(s => s != null).Select(s => s.ToString()));
    }

    [Fact]
    public void EatingFoodInHandRaisesTheFoodLevelAndUsesItUp()
    {
        Play("S7", true);
        P.Inventory.AddItemStackToInventory(new ItemStack(ItemSet.Bread, 1));
        P.FoodLevel = 10;
        Run("click Hotkey1", "mouse left 1");
        // Bread raises food from 10 to 15, and the empty inventory shows that the single loaf was
        // used up.
        Assert.Equal(15, P.FoodLevel);
        Assert.All(P.Inventory.MainInventory, Assert.Null);
    }

    [Fact]
    public void SleepingIsRefusedByDayAndAtNightTimeJumpsToTheMorning()
    {
        Play("S5", true);
        P.Inventory.AddItemStackToInventory(new ItemStack(26, 1));
        // Places the held item just below eye level, so that Aim then returns the placed block.
        Run("click Hotkey1", "look 0 -15", "mouse left 0.1", "wait 1");
        Vector3 position = P.Position;
        Vector3i bed = Aim(true);
        long ticks = TimeController.Instance.Ticks;
        string screen = Run("mouse left 0.1", "screen");
        // By day only the message appears: the player does not move and fewer than 100 ticks pass.
        Assert.Contains(LangResources.Messages.YouCanOnlySleepAtNight, screen);
        Assert.Equal(position, P.Position);
        Assert.True(TimeController.Instance.Ticks - ticks < 100);
        // At 14001 ticks sleeping is allowed. The night is then skipped so the clock ends between
        // 23399 and 23500, and the bed becomes the spawn point.
        TimeController.Instance.Init(14001);
        Run("mouse left 0.1", "wait 2.5");
        Assert.InRange(TimeController.Instance.Ticks, 23399, 23500);
        Assert.Equal(bed, P.SpawnBedPosition);
        // The player ends within 0.01 units of where he stood before sleeping.
        Assert.True((P.Position - position).magnitude < 0.01f);
    }

    [Fact]
    public void AChestsItemsSurviveSaveAndLoad()
    {
        Play("S4", true);
        P.Inventory.AddItemStackToInventory(new ItemStack(54, 1));
        Run("click Hotkey1", "look 0 -15", "mouse left 0.1");
        Vector3i chest = Aim(true);
        P.Inventory.AddItemStackToInventory(new ItemStack(17, 5));
        // Opens the chest, moves slot 0 of the inventory into it, closes the chest and quits
        // through the menu so the world is saved.
        Run("mouse left 0.1", "click InventoryGrid0", "click CloseButton", "click MenuBtn", "wait 0.5", "click QuitBtn");
        Assert.True(WaitFor(() => EngineLoop.CurrentScene == "Menu"));
        Play("S4", false);
        // Reads slot 0 of the chest tile entity in the reloaded chunk at the same position.
        Assert.Equal("Wood x5", Map.Instance.GetChunk(Chunk.ToChunkPosition(chest)).GetChunkBlockTileEntity<ChestTileEntity>(chest)[0].ToString());
    }

    [Fact]
    public void AThrownPumpkinHeadHitsOnceAndBreaks()
    {
        Play("S7", true);
        Vector3 from = P.Position + new Vector3(4f, 1f, 0f);
        Chunk chunk = Map.Instance.GetChunk(Chunk.ToChunkPosition(Vector3i.Unity2MapPosition(from)));
        var thrower = (PumpkinHead)EntityList.Instance.Instantiate("PumpkinHead", from + new Vector3(20f, 0f, 0f), chunk);
        var head = (PumpkinHeadHead)EntityList.Instance.Instantiate("PumpkinHeadHead", from, chunk);
        // The head starts 4 units from the player and 20 units from its thrower, aimed at the
        // player one unit above his feet.
        head.Initialize(thrower, new Ray(from, P.Position + new Vector3(0f, 1f, 0f) - from));
        Run("wait 1");
        // Unity's overloaded == treats a destroyed object as null, so this shows the head broke.
        Assert.True(head == null);
        // Health drops by the thrower's AttackPoints exactly once, so the head hit a single time.
        Assert.Equal(20 - thrower.AttackPoints, P.Health);
    }

    private static Vector3i Aim(bool solid)
    {
        Transform eye = Camera.main.transform;
        // Value assumes the ray hits a block.
        return RayBoxCollision.Raycast(Map.Instance, solid, new Ray(eye.position, eye.forward)).Value;
    }
}
