using System;
using MC.Notchian;

/// <summary>
/// A kind of block: one shared instance per id, kept in BlockSet. Air has no Block (null).
/// </summary>
public class Block
{
    public Block(byte id, string name, bool isTransparent, bool isObstacle)
    {
        Id = id;
        Name = name;
        IsTransparent = isTransparent;
        IsObstacle = isObstacle;
    }

    public byte Id { get; private set; }
    public string Name { get; private set; }

    /// <summary>
    /// Light and the player pass through it (plants, ladders); air counts as transparent too.
    /// </summary>
    public bool IsTransparent { get; private set; }

    /// <summary>
    /// Entities collide with it; plants are passed through.
    /// </summary>
    public bool IsObstacle { get; private set; }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Raised with the block id, position and data when the player uses a bed, crafting table,
    /// chest or furnace.
    /// </summary>
    public static event Action<byte, Vector3i, byte> Clicked;

    /// <summary>
    /// The solid box of the block at the map position, in Unity coordinates: a slab fills the lower
    /// half, a bed 9/16.
    /// </summary>
    public AABB GetCollisionBoundingBox(BlockData data, Vector3i position)
    {
        float x = -position.x, top = Id == 44 ? 0f : Id == 26 ? 0.0625f : 0.5f;
        return new AABB(x - 0.5f, position.y - 0.5f, position.z - 0.5f, x + 0.5f, position.y + top, position.z + 0.5f);
    }

    public bool CanBlockBreak()
    {
        return Id != (byte)WorldBlockType.Bedrock;
    }

    /// <summary>
    /// The data kept for a chest or furnace block; null for other blocks.
    /// </summary>
    public TileEntity CreateTileEntity(Map map, int metadata)
    {
        switch (Id)
        {
            case 54:
                return new ChestTileEntity();
            case 61:
            case 62:
                return new FurnaceTileEntity();
            default:
                return null;
        }
    }

    /// <summary>
    /// Drops what the block gives on the ground at its position.
    /// </summary>
    public void HarvestBlock(Map map, Vector3i position)
    {
        Chunk chunk = map.GetChunk(Chunk.ToChunkPosition(position));
        ItemStack drop = ItemSet.GetHarvestDrop(this, chunk != null ? chunk.Randomizer : new Random());
        if (drop != null)
        {
            map.SurvivalController.AddDroppableItem(drop, Vector3i.Map2UnityPosition(position), true);
        }
    }

    /// <summary>
    /// Removes the block, spilling the items a chest or furnace held, and shows its debris lit by
    /// the light coefficient (0..1).
    /// </summary>
    public void BreakBlock(Map map, Vector3i position, float light)
    {
        Chunk chunk = map.GetChunk(Chunk.ToChunkPosition(position));
        TileEntity tileEntity = chunk != null ? chunk.RemoveTileEntity(position) : null;
        if (tileEntity != null)
        {
            foreach (ItemStack stack in tileEntity.Contents)
            {
                if (stack != null)
                {
                    map.SurvivalController.AddDroppableItem(stack, Vector3i.Map2UnityPosition(position), true);
                }
            }
        }
        BlockData above = map.GetBlockData(position + Vector3i.Up);
        map.SetBlock(new BlockData(null, 0, above.SkyLight, above.BlockLight), position.x, position.y, position.z);
        if (BlockCrushParticles.Instance != null)
        {
            BlockCrushParticles.Instance.ShowCrashParticles(position, ItemSet.Instance[Id], light * 15f);
        }
    }

    /// <summary>
    /// The player uses the block: a bed, crafting table, chest or furnace raises Clicked and takes
    /// the action; other blocks leave it.
    /// </summary>
    public bool Click(Vector3i position, byte metadata)
    {
        switch ((Assets.Scripts.Enums.Material)Id)
        {
            case Assets.Scripts.Enums.Material.Bed:
            case Assets.Scripts.Enums.Material.CraftingTable:
            case Assets.Scripts.Enums.Material.Chest:
            case Assets.Scripts.Enums.Material.Furnace:
            case Assets.Scripts.Enums.Material.BurningFurnace:
                if (Clicked != null)
                {
                    Clicked(Id, position, metadata);
                }
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Tiles of the 16 x 16 terrain texture atlas (row 0 at the top) shown on the faces.
    /// </summary>
    public int TopTexture { get; set; }
    public int SideTexture { get; set; }
    public int BottomTexture { get; set; }

    /// <summary>
    /// Block light (0..15) the block gives off.
    /// </summary>
    public byte LightEmission { get; set; }
}
