/*
 * Places one flower at chunk-local x, y, z, with full sky light, when the block below matches the
 * top block of that column's biome; y below 2 is rejected, so the ground read at y - 1 is never
 * layer 0.
 */
using MC.Notchian;
using System;

public class FlowerDecorator : IDecorator
{
    private readonly Block _flower;

    public FlowerDecorator()
	{
	    _flower = BlockSet.Instance[(int) WorldBlockType.Flower];
	}

	public void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, Random random, int x, int y, int z)
	{
        if (y < 2)
        {
            return;
        }

		BlockData ground = blocks[z + ((y - 1) << 4) + (x << 11)];
	    BiomeGenBase biome = BiomeGenBase.BiomeList[biomes[x][z]];
		Block topBlock = biome.TopBlock;

	    if (ground.Id == topBlock.Id)
	    {
	        blocks[z + (y << 4) + (x << 11)] = new BlockData(_flower)
	        {
	            SkyLight = 15,
	            BlockLight = 0
	        };
	    }
	}
}
