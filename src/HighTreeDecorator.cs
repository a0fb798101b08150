/*
 * Grows a tall tree: a wood trunk capped by a leaf block, with square leaf layers that widen and
 * then narrow going down. Decorate stores the arrays in fields so that the location check, the
 * trunk builder and the leaf builder all work on the same chunk data. The check runs before
 * anything is built. The height map is raised wherever the trunk top or leaves pass a column's
 * recorded height.
 */
using MC.Notchian;
using UnityEngine;
using System;

public class HighTreeDecorator : IDecorator
{
	/// <summary>
	/// Margin from the chunk edges; it is larger than both the widest leaf layer (radius 3) and the
	/// ±2 space scan.
	/// </summary>
	private const int TreeBorderPlace = 4;
	
    private readonly Block _leaves;
    private readonly Block _trunk;

	private BlockData[] _blocks;
	private byte[][] _heights;
	private byte[][] _biomes;

    public HighTreeDecorator()
	{
		_leaves = BlockSet.Instance[(int) WorldBlockType.Leaves];
		_trunk = BlockSet.Instance[(int) WorldBlockType.Wood];
	}

	public void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, System.Random random, int blockX, int blockY, int blockZ)
	{
		_blocks = blocks;
		_heights = heights;
		_biomes = biomes;
	    if (!IsAValidLocationForDecoration(blockX, blockY, blockZ))
	    {
	        return;
	    }
	    CreateDecorationAt(blockX, blockY, blockZ, random);
	}

    private bool IsAValidLocationForDecoration(int blockX, int blockY, int blockZ)
    {
        // A blockY below 107 plus a trunk of at most 21 keeps the top at 127, the highest level
        // the index layout holds. Rejecting y below 2 keeps the ground read at y - 1 off layer 0.
        if (blockY >= 107 ||
            blockX < TreeBorderPlace ||
            blockZ < TreeBorderPlace ||
            blockX >= Chunk.SizeZ - TreeBorderPlace ||
            blockZ >= Chunk.SizeZ - TreeBorderPlace ||
            blockY < 2)
        {
            return false;
        }

        // Requires biome ground below and a 5 by 5 area, 19 levels tall, holding nothing but air,
        // leaves or trunk.
        if (!SpaceAboveIsEmpty(blockX, blockY, blockZ, 2, 2, 20))
        {
            return false;
        }

        return true;
    }

    private void CreateDecorationAt(int blockX, int blockY, int blockZ, System.Random random)
    {
        // Next excludes its upper bound, so the length is 16 to 21. The loop below places length +
        // 1 trunk blocks, and the last one is replaced by a leaf block.
        int trunkLength = random.Next(16, 22);
        Vector3i columnPos = Chunk.ToLocalPosition(blockX, 0, blockZ);
        int columnHeight = _heights[columnPos.x][columnPos.z];

	    for (int currY = blockY; currY <= blockY + trunkLength; currY++)
	    {
	        BlockData newBlock = new BlockData(_trunk) { SkyLight = 1, BlockLight = 1 };
	        Vector3i trunkPos = Chunk.ToLocalPosition(blockX, currY, blockZ);
	        _blocks[trunkPos.z + (trunkPos.y << 4) + (trunkPos.x << 11)] = newBlock;
	    }

	    BlockData block = new BlockData(_leaves) { SkyLight = 1, BlockLight = 1 };
	    Vector3i localPos = Chunk.ToLocalPosition(blockX, blockY + trunkLength, blockZ);
	    _blocks[localPos.z + (localPos.y << 4) + (localPos.x << 11)] = block;

	    // Height holds the first level above the tallest block, hence the + 1.
	    if (blockY + trunkLength >= columnHeight)
	    {
	        _heights[columnPos.x][columnPos.z] = (byte) (blockY + trunkLength + 1);
	    }

	    CreateSquareLeaves(blockX, blockY, blockZ, 1, trunkLength);
    }

    private BlockData GetBlock(int x, int y, int z)
    {
        return _blocks[z + (y << 4) + (x << 11)];
    }

	private void CreateSquareLeaves(int blockX, int blockY, int blockZ, int radius, int trunkLength)
	{
		int layerCount = 0;
		// Layers run from just under the top down to above the lower third. Every third layer the
		// radius grows while above two thirds of the trunk and shrinks below it. For length 18 at
		// blockY 60: layers 77–75 have radius 1, 74–72 radius 2, 71–69 radius 3, and 68–67 radius
		// 2.
		for (int y = blockY + trunkLength - 1; y > blockY + (trunkLength / 3); --y)
		{
			var arrayY = y << 4;
		    for (int x = blockX - radius; x <= blockX + radius; x++)
		    {
		        var arrayX = x << 11;
		        for (int z = blockZ - radius; z <= blockZ + radius; z++)
		        {
                    Vector3i columnPos = Chunk.ToLocalPosition(x, 0, z);
                    int index = z + arrayY + arrayX;
		        	if (_blocks[index].IsEmpty == false)
		        	{
		        		continue;
		        	}

		            BlockData block = new BlockData(_leaves) { SkyLight = 1, BlockLight = 1 };
		            _blocks[index] = block;

					int columnHeight = _heights[columnPos.x][columnPos.z];
					// A leaf above the column's recorded height zeroes sky light from the old
					// height up to just below the leaf, then becomes the new height.
					if (y >= columnHeight)
					{
						arrayX = columnPos.x << 11;
		                for (int h = columnHeight; h < y; h++)
		                {
		                    _blocks[(columnPos.z + (h << 4) + arrayX)].SkyLight = 0;
		                }

		                _heights[columnPos.x][columnPos.z] = (byte) (y + 1);
		            }
		        }	
		    }
			if (y < blockY + ((2 * trunkLength) / 3))
			{
				if(++layerCount%3 == 0)
				{
					--radius;
				}
			}
			else
			{
				if (++layerCount % 3 == 0)
				{
					++radius;
				}
			}
		}
	}
	
	private bool SpaceAboveIsEmpty(int blockX, int blockY, int blockZ, int depthAround, int widthAround, int heightAbove)
	{
        BlockData ground = GetBlock(blockX, blockY - 1, blockZ);
        if (ground.Id == 0 || BiomeGenBase.BiomeList[_biomes[blockX][blockZ]].TopBlock.Id != ground.Id)
		{
			return false;
		}

		for (int z = blockZ - depthAround; z <= blockZ + depthAround; z++)
		{
			for (int x = blockX - widthAround; x <= blockX + widthAround; x++)
			{
				var arrayX = x << 11;
				for (int y = blockY + 1; y < blockY + heightAbove; y++)
				{
					var blockData = _blocks[z + (y << 4) + arrayX];
					if (!blockData.IsEmpty && blockData.Block != _leaves && blockData.Block != _trunk)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

    public override string ToString()
    {
        return "High Tree";
    }

}
