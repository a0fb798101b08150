/*
 * Checks items: how the player's inventory merges and refuses stacks, a furnace smelting on the
 * game clock with its flames, what digging yields with and without a tool that can harvest, and a
 * poison effect running out. All but the inventory test build the creature test scene with
 * CreatureScene.Build. The handlers they hook on static events come off in finally blocks so that
 * later tests do not call them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Sums the stack sizes of one item id over the main inventory, skipping empty slots.
    /// </summary>
    private static int Count(InventoryPlayer inventory, int id)
    {
        return inventory.MainInventory.Where(s => s != null && s.ItemId == id).Sum(s => s.StackSize);
    }

    [Fact]
    public void AFullInventoryRefusesAStackAndFillsPartialStacksFirst()
    {
        var inventory = new InventoryPlayer();
        // Swords are added until one main slot is left, MainSize - 1 of them, so the 60 of item 3
        // goes into that last slot.
        for (int i = 0; i < InventoryPlayer.MainSize - 1; i++)
            Assert.True(inventory.AddItemStackToInventory(new ItemStack(ItemSet.Sword, 1)));
        inventory.AddItemStackToInventory(new ItemStack(3, 60));
        var dirt = new ItemStack(3, 10);
        // Ten more of item 3 top the stack up from 60 to 64 and the other 6 stay in dirt. The call
        // still returns true for this partial add, and returns false once nothing fits, leaving 6.
        Assert.True(inventory.AddItemStackToInventory(dirt));
        Assert.Equal(6, dirt.StackSize);
        Assert.Equal(64, Count(inventory, 3));
        Assert.False(inventory.AddItemStackToInventory(dirt));
        Assert.Equal(6, dirt.StackSize);
        // HotBar[0] is the same object as MainInventory[0], not a copy.
        Assert.Same(inventory.MainInventory[0], inventory.HotBar[0]);
    }

    [Fact]
    public void AFurnaceSmeltsOnTheGameClockWhileItsFuelBurnsAndShowsFlamesMeanwhile()
    {
        Map map = CreatureScene.Build();
        var particles = new GameObject("Particles");
        particles.SetActive(false);
        var generator = particles.AddComponent<ParticleGenerator>();
        generator.TorchParticle = Flame(ParticleType.EnumParticleType.TorchParticle);
        generator.FurnaceParticle = Flame(ParticleType.EnumParticleType.FurnaceParticle);
        particles.SetActive(true);
        TimeController.Instance.Tick += generator.UpdateTick;
        Chunk.NotifyAddNeedParticlesBlock += AddFlames;
        Chunk.NotifyRemoveNeedParticlesBlock += RemoveFlames;
        try
        {
            var position = new Vector3i(5, 50, 5);
            // The block set here must carry a furnace tile entity, fetched from the chunk that
            // holds the cell.
            map.SetBlock(new BlockData(61), position.x, position.y, position.z);
            Chunk chunk = map.GetChunk(Chunk.ToChunkPosition(position));
            var furnace = chunk.GetChunkBlockTileEntity<FurnaceTileEntity>(position);
            // Slot 0 is the input, slot 1 the fuel and slot 2 the output, as the checks below read
            // them.
            furnace[0] = new ItemStack(15, 2);
            furnace[1] = new ItemStack(17, 1);
            EngineLoop.RunFor(9.9f);
            Assert.Null(furnace[2]);
            Assert.True(furnace.IsBurning);
            Assert.Contains(Object.FindObjectsOfType<ParticleType>(), p => p.IsPlaying && p.transform.position == Vector3i.Map2UnityPosition(position));
            // Across the two runs: nothing comes out by 9.9, and by 20 there is one ingot, one
            // input left, burning stopped, cook time back to 0 and every flame removed through
            // RemoveFlames.
            EngineLoop.RunFor(10.1f);
            Assert.Equal(ItemSet.IronIngot, furnace[2].ItemId);
            Assert.Equal(1, furnace[2].StackSize);
            Assert.Equal(1, furnace[0].StackSize);
            Assert.False(furnace.IsBurning);
            Assert.Equal(0, furnace.FurnaceCookTime);
            Assert.Empty(Object.FindObjectsOfType<ParticleType>());
            // The furnace keeps the same tile entity object through the whole smelt.
            Assert.Same(furnace, chunk.GetChunkBlockTileEntity<FurnaceTileEntity>(position));
            Assert.Empty(EngineLoop.Errors);
        }
        finally
        {
            Chunk.NotifyAddNeedParticlesBlock -= AddFlames;
            Chunk.NotifyRemoveNeedParticlesBlock -= RemoveFlames;
        }
    }

    // Game's handlers of the chunks' particle blocks.
    private static void AddFlames(InteractableItem item, Chunk chunk)
    {
        chunk.AddNeedParticlesBlock(item);
    }

    private static void RemoveFlames(InteractableItem item, Chunk chunk)
    {
        chunk.RemoveNeedParticlesBlock(item);
        // Besides dropping the block from the chunk's list, this removes the flame at its
        // position, which the check for no ParticleType left relies on.
        ParticleGenerator.Instance.RemoveParticle(item.Position);
    }

    /// <summary>
    /// A flame prefab, named after its type, with a ParticleSystem plus a ParticleType of that
    /// type.
    /// </summary>
    private static ParticleType Flame(ParticleType.EnumParticleType type)
    {
        GameObject prefab = EngineLoop.CreatePrefab(type.ToString());
        prefab.AddComponent<ParticleSystem>();
        var particle = prefab.AddComponent<ParticleType>();
        particle.Type = type;
        return particle;
    }

    [Fact]
    public void DiggingDropsWhatTheBlockGivesWhenTheToolCanHarvestIt()
    {
        Map map = CreatureScene.Build();
        InventoryPlayer inventory = Player.Instance.Inventory;
        DroppableItem.ItemPickedUp += PickUp;
        try
        {
            // The first cell holds block 2 and the other two hold block 1. Only the last is dug
            // with a pickaxe; the first two are dug by hand.
            var positions = new[] { new Vector3i(3, 50, 2), new Vector3i(2, 50, 3), new Vector3i(1, 50, 2) };
            map.SetBlock(new BlockData(2), 3, 50, 2);
            map.SetBlock(new BlockData(1), 2, 50, 3);
            map.SetBlock(new BlockData(1), 1, 50, 2);
            for (int i = 0; i < positions.Length; i++)
            {
                inventory.CurrentItem = i == 2 ? new ItemStack(ItemSet.Pickaxe, 1) : null;
                Block block = map.GetBlock(positions[i]);
                // HarvestBlock runs only when the item in hand can harvest the block. BreakBlock
                // always runs and must leave the cell empty.
                if (inventory.CanHarvestBlock(block))
                    block.HarvestBlock(map, positions[i]);
                block.BreakBlock(map, positions[i], 1f);
                Assert.Null(map.GetBlock(positions[i]));
            }
            foreach (Vector3i position in positions)
            {
                // Standing the player on each dug cell for a second lets PickUp take any drop
                // there.
                Player.Instance.Position = Vector3i.Map2UnityPosition(position) - new Vector3(0f, 0.5f, 0f);
                EngineLoop.RunFor(1f);
            }
            Assert.Equal(1, Count(inventory, 3));
            Assert.Equal(1, Count(inventory, 1));
        }
        finally
        {
            DroppableItem.ItemPickedUp -= PickUp;
        }
    }

    [Fact]
    public void APotionEffectActsForItsDurationAndEnds()
    {
        CreatureScene.Build();
        Player player = Player.Instance;
        Potion added = null;
        bool removed = false;
        player.NotifyAddPotionEffect += p => added = p;
        player.NotifyRemovePotionEffect += () => removed = true;
        // Poison with 60 and 1 as its other arguments. After 2 the player is at 16 with the effect
        // still on; by 3.1 it has ended at 15 and ActivePotions is empty.
        player.AddPotionEffect(new PotionEffect(Potion.Poison.Id, 60, 1));
        Assert.Same(Potion.Poison, added);
        EngineLoop.RunFor(2f);
        Assert.Equal(16, player.Health);
        Assert.False(removed);
        EngineLoop.RunFor(1.1f);
        Assert.True(removed);
        Assert.Empty(player.ActivePotions);
        Assert.Equal(15, player.Health);
    }

    /// <summary>
    /// Same handler as in CreatureTests: the item is disposed only when its whole stack fit.
    /// </summary>
    private static void PickUp(DroppableItem item)
    {
        if (Player.Instance.Inventory.AddItemStackToInventory(item.ItemStack) && item.ItemStack.StackSize == 0)
            item.Dispose();
    }
}
