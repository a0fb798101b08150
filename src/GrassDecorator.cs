/*
 * Puts a tall grass block at x, y, z, with sky light 15, only when y is at least 2 and the block
 * beneath it is the top block of the column's biome.
 */
using MC.Notchian;
using System;

public class GrassDecorator : IDecorator
{
    private readonly Block _grass;

    public GrassDecorator()
	{
		_grass = BlockSet.Instance[(int) WorldBlockType.Tall_grass];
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
			blocks[z + (y << 4) + (x << 11)] = new BlockData(_grass)
			{
                SkyLight = 15,
                BlockLight = 0
			};
		}
	}
}
