/*
 * Fills a chunk's block array with flat ground: bedrock on layer 0, dirt on layers 1 to 48, and
 * grass on layer 49. It also sets light on the empty levels above the ground. The constructor
 * looks up the three block types once from the shared block set. GenerateTerrain then writes
 * straight into the ChunkContent it is handed and records 50 as each column's height. Positions
 * the map rejects return before any write.
 */
using MC.Notchian;
using System;
using System.Collections.Generic;

public class FlatTerrainGenerator : ITerrainGenerationMethod
{
	private readonly Map _map;
	private readonly Block _bedrock;
	private readonly Block _dirtWithGrass;
	private readonly Block _dirt;
	/// <summary>
	/// Level of the grass layer; the height map stores the level one above it, 50.
	/// </summary>
	public const int GroundHeight = 49;
	
	public FlatTerrainGenerator(Map map)
	{
		if (map == null) { throw new ArgumentNullException("map"); }

		_map = map;
		_bedrock = BlockSet.Instance[(int)WorldBlockType.Bedrock];
		_dirtWithGrass = BlockSet.Instance[(int)WorldBlockType.Dirt_and_grass];
		_dirt = BlockSet.Instance[(int)WorldBlockType.Dirt];
	}

	public void GenerateTerrain(Vector2i chunkPos, int noiseBlockOffset, Assets.Scripts.Map.Map.ChunkContent chunkContent)
	{
		if (!_map.IsCorrectChunkPosition(chunkPos))
		{
			return;
		}

	    for (int x = 0; x < Chunk.SizeX; x++)
	    {
	        // Blocks are laid out as z + (y << 4) + (x << 11), so each x slab spans 2048 entries:
	        // 128 levels of 16 z cells. For x = 1, z = 2 the column starts at 2050, and level 49
	        // sits at 2050 + 784 = 2834.
	        int arrayX = x << 11;
	        for (int z = 0; z < Chunk.SizeZ; z++)
	        {
		        bool aboveTop = true;
		        chunkContent.Blocks[z + arrayX] = new BlockData(_bedrock) {SkyLight = 1};

		        var columnIndex = z + arrayX;
		        // Levels 127 down to 50 keep their existing entries and only have Light set to 31.
		        for (int y = 127; y > GroundHeight; y--)
		        {
			        chunkContent.Blocks[columnIndex + (y << 4)].Light = 31;
		        }

				// Level 49 comes first in this downward loop, so it gets grass and the height
				// entry, while levels 48 to 1 get plain dirt.
				for (int y = GroundHeight; y > 0; y--)
				{
					Block availableBlock;
                    if (y < GroundHeight)
                    {
                        availableBlock = _dirt;
                    }
					else
					{
                        aboveTop = false;
                        availableBlock = _dirtWithGrass;
						chunkContent.HeightMap[x][z] = GroundHeight + 1;
					}
					chunkContent.Blocks[columnIndex + (y << 4)] = new BlockData(availableBlock)
					{
						SkyLight = (aboveTop ? (byte)15 : (byte)1),
						BlockLight = 1
					};
				}
	        }
	    }
	}

	public List<ProbabilityItemF<IDecorator>> Decorations { get; set; }

	private void GenerateStandardTerrain(int x, int z, BlockData[,,] blocks, byte[,] heights)
	{
		if (blocks == null) { throw new ArgumentNullException("blocks"); }
		if (heights == null) { throw new ArgumentNullException("heights"); }

		bool aboveTop = true;
		blocks[z, 0, x] = new BlockData(_bedrock) { SkyLight = 1 };

		for (int y = 63; y > 0; y--)
		{
			Block availableBlock;
			if (y > 62)
			{
				availableBlock = null;
			}
			else if (y < 62)
			{
				availableBlock = _dirt;
			}
			else
			{
				aboveTop = false;
				availableBlock = _dirtWithGrass;
				heights[x, z] = 63;
			}
			blocks[z, y, x] = new BlockData(availableBlock)
			{
				SkyLight = aboveTop ? (byte)15 : (byte)1,
				BlockLight = 1
			};
		}
	}
}
