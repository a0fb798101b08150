/*
 * Fills chunk block arrays with terrain and adds trees to them. Blocks live in a flat array
 * indexed as z + (y<<4) + (x<<11), so each x slice holds 128 rows of 16 z cells, and every method
 * writing that array uses this layout. The two ITerrainGenerationMethod classes build one column
 * at a time from a 2D simplex height map; one also carves caves with trilinearly interpolated 3D
 * noise, and both write the chunk's height map. StandardTreeDecorator later stamps trunks and leaf
 * spheres into the same array and height map, while TreeGenerator grows trees directly through Map
 * in world coordinates.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Map;
using Assets.Scripts.Tools;
using UnityEngine;
using Random = System.Random;

#region TerrainGenerationMethods

public class StandardTerrainMediumCaves : ITerrainGenerationMethod
{
    /// <summary>
    /// Vertical spacing, in blocks, of the sampled noise layers; horizontally only the chunk's four
    /// corner columns, at offsets 0 and 15, are sampled.
    /// </summary>
    private const int PivotPointsFrequency = 16;
    private const float NoiseXZScale = 0.013333333f;
    /// <summary>
    /// Vertical noise is stretched far less than horizontal noise: layer 1 sits at 16*0.667 ≈ 10.67
    /// in noise space, while neighbouring blocks differ by only 0.0133 in x and z.
    /// </summary>
    private const float NoiseYScale = 0.666666667f;
    /// <summary>
    /// Divisor for interpolating across the 15-block span between corner columns 0 and 15, so that
    /// x = 15 lands exactly on the far corner.
    /// </summary>
    public const float OneFifteenth = 0.0666666666f;
    private readonly Block _bedrock;

    private readonly Block _stone;
    private BlockData[] _blocks;

    public StandardTerrainMediumCaves()
    {
        _bedrock = BlockSet.Instance[(int)BlockType.Bedrock];
        _stone = BlockSet.Instance[(int)BlockType.Stone];
    }

    public void GenerateTerrain(Vector2i chunkPos, int noiseBlockOffset, Assets.Scripts.Map.Map.ChunkContent chunkContent)
    {
        _blocks = chunkContent.Blocks;
        // Chunk position times 16 gives the first block coordinate; the noise offset is then added
        // to X only, never to Z.
        int blockX = chunkPos.X<<4;
        int blockZ = chunkPos.Z<<4;
        int offset = blockX + noiseBlockOffset;
        // One layer per 16 blocks plus one extra, because each block reads both the layer below it
        // (cubeY) and the layer above it (cubeY + 1).
        int layers = Mathf.CeilToInt(Chunk.SizeY/PivotPointsFrequency) + 1;
        float[][] cornerNoise = new float[layers][];

        for (int i = 0; i < layers; i++)
        {
            float globalY = i*PivotPointsFrequency*NoiseYScale;
            // Corners are stored as [0] (x0, z0), [1] (x0, z15), [2] (x15, z0) and [3] (x15, z15);
            // the interpolation below pairs index k with k + 2 to move along x.
            cornerNoise[i] = new[]
            {
                PerlinSimplexNoise.noise(
                    offset*NoiseXZScale, blockZ*NoiseXZScale, globalY),
                PerlinSimplexNoise.noise(
                    offset*NoiseXZScale, (blockZ + PivotPointsFrequency - 1)*NoiseXZScale, globalY),
                PerlinSimplexNoise.noise(
                    (offset + PivotPointsFrequency - 1)*NoiseXZScale, blockZ*NoiseXZScale, globalY),
                PerlinSimplexNoise.noise(
                    (offset + PivotPointsFrequency - 1)*NoiseXZScale,
                    (blockZ + PivotPointsFrequency - 1)*NoiseXZScale, globalY)
            };
        }

        for (int x = 0; x < PivotPointsFrequency; x++)
        {
            int blockBasisX = blockX + x;
            int arrayX = x<<11;
            for (int z = 0; z < PivotPointsFrequency; z++)
            {
                int blockBasisZ = blockZ + z;
                // Height Map
                int globalBlockX = blockBasisX + noiseBlockOffset;
                // Surface height is simplex noise at a 1/80 block scale, multiplied by 16 and
                // centred on 62; for example, noise 0.5 gives 70.
                float surfaceNoise = PerlinSimplexNoise.noise(globalBlockX/80f, blockBasisZ/80f);
                float randomHeight = surfaceNoise*16;
                byte height = (byte)(randomHeight + 62);
                // Heights below 1 become 1, so the bedrock row at y 0 is never the surface;
                // heights above 128 are replaced by 96.
                if (height < 1)
                {
                    height = 1;
                }
                else if (height > 128)
                {
                    height = 96;
                }
                // Stays true until walking down from height meets the first solid cell; it decides
                // which cell gets the biome's top block and whether air keeps full sky light.
                bool shouldBeGrass = true;

                BlockData bedrock =
                    new BlockData(_bedrock, (byte)0, 1, 1) {SkyLight = 1};
                _blocks[z + arrayX] = bedrock;
                // Cells above the surface only get their Light field set; the block stored there
                // is left unchanged.
                for (int i = 127; i > height; i--)
                {
                    _blocks[z + (i<<4) + arrayX].Light = 31;
                }
                Block filler = BiomeGenBase.BiomeList[chunkContent.Biomes[x][z]].FillerBlock;
                Block top = BiomeGenBase.BiomeList[chunkContent.Biomes[x][z]].TopBlock;

                for (int i = height; i > 0; i--)
                {
                    int cubeY = i/PivotPointsFrequency;
                    int cubeY1 = cubeY + 1;
                    // Trilinear interpolation: val1..val4 interpolate the corners along x on the
                    // lower and upper layers at z 0 and z 15, val5 and val6 then interpolate along
                    // z, and density along y. With x = 15, val1 = c0 - 15*(c0 - c2)/15 = c2.
                    float val1 = cornerNoise[cubeY][0] - x*(cornerNoise[cubeY][0] - cornerNoise[cubeY][0 + 2])*OneFifteenth;
                    float val2 = cornerNoise[cubeY1][0] - x*(cornerNoise[cubeY1][0] - cornerNoise[cubeY1][0 + 2])*OneFifteenth;
                    float val3 = cornerNoise[cubeY][1] - x*(cornerNoise[cubeY][1] - cornerNoise[cubeY][1 + 2])*OneFifteenth;
                    float val4 = cornerNoise[cubeY1][1] - x*(cornerNoise[cubeY1][1] - cornerNoise[cubeY1][1 + 2])*OneFifteenth;

                    float val5 = val1 - z*(val1 - val3)*OneFifteenth;
                    float val6 = val2 - z*(val2 - val4)*OneFifteenth;

                    int y1 = cubeY*PivotPointsFrequency;
                    int y2 = cubeY1*PivotPointsFrequency;
                    // Weights the two layers by distance: for i = 20, y1 = 16 and y2 = 32, so
                    // density = (12*val5 + 4*val6)/16.
                    float density = (y2 - i)*val5 + (i - y1)*val6;
                    density /= (y2 - y1);

                    Block block = null;
                    // Low density means solid; cells at 0.5 or above keep a null block, and this
                    // is what hollows out caves below the surface.
                    if (density < 0.5)
                    {
                        if (!shouldBeGrass)
                        {
                            // The filler band is measured from the noise height, not from the
                            // first solid cell, so where that cell lies deeper than height - 3,
                            // everything below it is stone.
                            block = i < height - 3 ? _stone : filler;
                        }
                        else
                        {
                            shouldBeGrass = false;
                            block = top;
                            // The height map stores one above the topmost solid cell; a column
                            // with no solid cell keeps its previous height map value.
                            chunkContent.HeightMap[x][z] = (byte)(i + 1);
                        }
                    }

                    // Every cell from height down to 1 is overwritten, including air cells with a
                    // null block; air above the first solid cell gets sky light 15, and everything
                    // below it gets 1.
                    BlockData blockData = new BlockData(block, (byte)0, 1, 1)
                    {
                        SkyLight = (byte)(shouldBeGrass ? 15 : 1),
                        BlockLight = 1
                    };
                    _blocks[z + (i<<4) + arrayX] = blockData;
                }
            }
        }
    }

    public List<ProbabilityItemF<IDecorator>> Decorations { get; set; }

    private float GetBlockNoise(int blockX, int blockZ)
    {
        float surfaceNoise = PerlinSimplexNoise.noise(blockX/80f, blockZ/80f);
        float randomHeight = surfaceNoise*16;
        return randomHeight + 62;
    }
}

/// <summary>
/// Builds cave-free terrain: each column is bedrock, then stone, then one grass block at the noise
/// height, with an air cell carrying sky light above it.
/// </summary>
public class StandardTerrainMethodNoCaves : ITerrainGenerationMethod
{
    private readonly Block _bedrock;
    private readonly Block _dirtWithGrass;

    private readonly Block _stone;
    private BlockData[] _blocks;

    public StandardTerrainMethodNoCaves()
    {
        _bedrock = BlockSet.Instance[(int)BlockType.Bedrock];
        _dirtWithGrass = BlockSet.Instance[(int)BlockType.DirtWithGrass];
        _stone = BlockSet.Instance[(int)BlockType.Stone];
    }

    public void GenerateTerrain(Vector2i chunkPos, int noiseBlockOffset, Assets.Scripts.Map.Map.ChunkContent chunkContent)
    {
        _blocks = chunkContent.Blocks;
        // Unlike the cave method, the chunk origin comes from Chunk.SizeX and Chunk.SizeZ, and the
        // noise offset is folded into globalX for each block.
        int blockX = chunkPos.X*Chunk.SizeX;
        int blockZ = chunkPos.Z*Chunk.SizeZ;
        for (int x = 0; x < Chunk.SizeX; x++)
        {
            int globalX = blockX + x + noiseBlockOffset;
            int arrayX = x<<11;
            for (int z = 0; z < Chunk.SizeZ; z++)
            {
                // Height Map
                int globalZ = blockZ + z;
                byte height = (byte)GetBlockNoise(globalX, globalZ);
                if (height < 1)
                {
                    height = 1;
                }
                else if (height > 128)
                {
                    height = 96;
                }

                BlockData top = new BlockData(_dirtWithGrass, (byte)0, 1, 1);
                BlockData lighter = new BlockData(null, (byte)0, 1, 1) {SkyLight = 15};
                BlockData bedrock = new BlockData(_bedrock, (byte)0, 1, 1);
                // The air cell at height + 1 is written before the Light loop below, so that loop
                // also sets its Light to 31.
                SetBlock(x, height, z, top);
                SetBlock(x, height + 1, z, lighter);
                SetBlock(x, 0, z, bedrock);


                chunkContent.HeightMap[x][z] = (byte)(height + 1);
                for (int i = 127; i > height; i--)
                {
                    _blocks[z + (i<<4) + arrayX].Light = 31;
                }
                // Fills from just under the grass down to y 1, leaving the bedrock at y 0 in
                // place.
                for (int i = height - 1; i > 0; i--)
                {
                    BlockData blockData = new BlockData(_stone, (byte)0, 1, 1) {SkyLight = 15, BlockLight = 1};
                    _blocks[z + (i<<4) + arrayX] = blockData;
                }
            }
        }
    }

    private void SetBlock(int x, int y, int z, BlockData block)
    {
        _blocks[z + (y<<4) + (x<<11)] = block;
    }

    public List<ProbabilityItemF<IDecorator>> Decorations { get; set; }

    /// <summary>
    /// Column builder for a 3D array indexed [z, y, x] with heights[x, z]; x and z are local
    /// indexes, while blockX and blockZ are world coordinates and X gets the noise offset here.
    /// Unlike GenerateTerrain, it sets no Light above the surface.
    /// </summary>
    private void GenerateStandardTerrain(int x, int z, int blockX, int blockZ, int noiseBlockOffset, BlockData[,,] blocks,
        byte[,] heights)
    {
        if (blocks == null)
        {
            throw new ArgumentNullException("blocks");
        }
        if (heights == null)
        {
            throw new ArgumentNullException("heights");
        }
        int globalX = blockX + noiseBlockOffset;

        byte height = (byte)GetBlockNoise(globalX, blockZ);
        if (height < 1)
        {
            height = 1;
        }
        else if (height > 128)
        {
            height = 96;
        }

        BlockData topBlock = new BlockData(_dirtWithGrass, (byte)0, 1, 1);
        BlockData lightBlock = new BlockData(null, (byte)0, 1, 1) {SkyLight = 15};
        blocks[z, height, x] = topBlock;
        blocks[z, height + 1, x] = lightBlock;
        blocks[z, 0, x] = new BlockData(_bedrock, (byte)0, 1, 1);

        heights[x, z] = (byte)(height + 1);

        for (int i = height - 1; i > 0; i--)
        {
            var blockData = new BlockData(_stone, (byte)0, 1, 1) {SkyLight = 15, BlockLight = 1};
            blocks[z, i, x] = blockData;
        }
    }

    private float GetBlockNoise(int blockX, int blockZ)
    {
        float surfaceNoise = PerlinSimplexNoise.noise(blockX/80f, blockZ/80f);
        float randomHeight = surfaceNoise*16;
        return randomHeight + 62;
    }
}

#endregion

#region IDecorators

/// <summary>
/// Places at most one tree per call: a trunk of 7 to 11 blocks topped by a leaf sphere of radius 3
/// or 4, updating the height map and sky light as it goes.
/// </summary>
public class StandardTreeDecorator : IDecorator
{
    private const int TreeBorderPlace = 4;
    private readonly Block _leaves;
    private readonly Block _trunk;
    private BlockData[] _blocks;
    private byte[][] _heights;
    private byte[][] _biomes;

    public StandardTreeDecorator()
    {
        _leaves = BlockSet.Instance[(int)BlockType.Leaves];
        _trunk = BlockSet.Instance[(int)BlockType.Trunk];
    }

    #region IDecorator Members

    /// <summary>
    /// Stores the arrays in fields that the helper methods read, so the helpers only work while a
    /// Decorate call has bound them.
    /// </summary>
    public void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, Random random, int blockX, int blockY, int blockZ)
    {
        _blocks = blocks;
        _heights = heights;
        _biomes = biomes;
        if (IsAValidLocationForDecoration(blockX, blockY, blockZ))
        {
            CreateDecorationAt(blockX, blockY, blockZ, random);
        }
    }

    #endregion

    private bool IsAValidLocationForDecoration(int blockX, int blockY, int blockZ)
    {
        // Trunk x and z must be 4..11 and y must be 2..107. This keeps the largest tree inside the
        // array: radius 4 leaves reach 4 - 4 = 0 and 11 + 4 = 15, and 107 + 10 + 4 = 121 is below
        // 128.
        if (blockY >= 108 || blockX < TreeBorderPlace || blockZ < TreeBorderPlace ||
            blockX >= 12 || blockZ >= 12 || blockY < 2)
        {
            return false;
        }

        BlockData block = GetBlock(blockX, blockY - 1, blockZ);

        // The block below must be the biome's own top block, so trees only start on surface cells
        // and never on stone or filler.
        if (block.Id == (int)BlockType.Air || block.Id != BiomeGenBase.BiomeList[_biomes[blockX][blockZ]].TopBlock.Id)
        {
            return false;
        }

        // Clearance covers a 5 × 5 area over the 7 rows above the base; existing leaves and trunks
        // don't count as blocking, so trees may crowd together.
        for (int z = blockZ - 2; z <= blockZ + 2; z++)
        {
            for (int x = blockX - 2; x <= blockX + 2; x++)
            {
                int arrayX = x<<11;
                for (int y = blockY + 1; y < blockY + 8; y++)
                {
                    BlockData blockData = _blocks[z + (y<<4) + arrayX];
                    if (!blockData.IsEmpty && blockData.Block != _leaves && blockData.Block != _trunk)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    private void CreateDecorationAt(int blockX, int blockY, int blockZ, Random random)
    {
        // Next excludes its upper bound, so height is 6..10 and the trunk covers height + 1 cells;
        // for example, blockY 64 and height 6 give cells 64..70.
        int height = random.Next(6, 11);
        Vector3i localPosition = Chunk.ToLocalPosition(blockX, 0, blockZ);
        int localHeight = _heights[localPosition.x][localPosition.z];
        int arrayX = localPosition.x<<11;
        for (int h = blockY; h <= blockY + height; h++)
        {
            _blocks[localPosition.z + (h<<4) + arrayX] = new BlockData(_trunk, (byte)0, 1, 1)
            {
                SkyLight = 1,
                BlockLight = 1
            };
        }
        // The height map is raised to one above the trunk top only when that top is at or above
        // the current surface.
        if (blockY + height >= localHeight)
        {
            _heights[localPosition.x][localPosition.z] = (byte)(blockY + height + 1);
        }
        // Leaves are centred on the trunk's top cell; that cell keeps its trunk because only empty
        // cells receive leaves.
        CreateSphereAt(blockX, blockY + height, blockZ, random.Next(3, 5));
    }

    private void CreateSphereAt(int blockX, int blockY, int blockZ, int radius)
    {
        // Squared distances avoid a square root: with radius 3, offset (2, 2, 1) gives 9 and is
        // kept, while (2, 2, 2) gives 12 and is skipped.
        int squaredRadius = radius*radius;
        Vector3i thisTreeCenter = new Vector3i(blockX, blockY, blockZ);

        for (int x = blockX - radius; x <= blockX + radius; x++)
        {
            int arrayX = x<<11;
            for (int z = blockZ - radius; z <= blockZ + radius; z++)
            {
                Vector3i localPosition = Chunk.ToLocalPosition(x, 0, z);
                int localHeight = _heights[localPosition.x][localPosition.z];
                for (int y = blockY - radius; y <= blockY + radius; y++)
                {
                    int arrayY = y<<4;
                    if (Vector3i.DistanceSquared(thisTreeCenter, new Vector3i(x, y, z)) > squaredRadius ||
                        !_blocks[z + arrayY + arrayX].IsEmpty)
                    {
                        continue;
                    }
                    BlockData block = new BlockData(_leaves, (byte)0, 1, 1)
                    {
                        SkyLight = 1,
                        BlockLight = 1
                    };
                    arrayX = localPosition.x<<11;
                    _blocks[localPosition.z + arrayY + arrayX] = block;
                    // A leaf at or above the old surface becomes the new surface: sky light is
                    // zeroed in the cells from the old height up to the leaf, and the height map
                    // moves to y + 1.
                    if (y >= localHeight)
                    {
                        for (int i = localHeight; i < y; i++)
                        {
                            _blocks[localPosition.z + (i<<4) + arrayX].SkyLight = 0;
                        }
                        _heights[localPosition.x][localPosition.z] = (byte)(y + 1);
                    }
                }
            }
        }
    }

    private BlockData GetBlock(int x, int y, int z)
    {
        return _blocks[z + (y<<4) + (x<<11)];
    }

    public override string ToString()
    {
        return "Standard Tree";
    }
}

/// <summary>
/// Grows a tree directly in the live map in world coordinates: first a leaf blob flood-filled from
/// six blocks above the column's top block, then an 8-block trunk.
/// </summary>
public class TreeGenerator
{
	private readonly Block _leaves;
	private readonly Map _map;
	private readonly Block _trunkTree;

	public TreeGenerator(Map map)
	{
		_map = map;
		BlockSet blockSet = map.GetBlockSet();
        _trunkTree = blockSet["Wood"];
        _leaves = blockSet["Leaves"];
	}

	public void Generate(int x, int z)
	{
        // Leaves go in first, so the trunk written afterwards overwrites leaf cells in its own
        // column, from maxY (replacing the top block) up to maxY + 7.
        int maxY = GetMaxY(x, z);
        Generate(x, maxY + 6, z, 0);
        for (int i = 0; i < 8; i++)
        {
            _map.SetBlock(new BlockData(_trunkTree, (byte) 0, 1, 1), x, maxY + i, z);
        }
	}

	/// <summary>
	/// Depth-first flood fill through empty cells only. Calls with deep 0 through 6 place a leaf,
	/// so leaves reach at most 6 steps from the start. A placed leaf is no longer empty, so a cell
	/// first reached by a long path is never expanded again, and the blob's shape depends on visit
	/// order.
	/// </summary>
	private void Generate(int x, int y, int z, int deep)
	{
        if (deep > 6)
        {
            return;
        }
        deep++;
		if (_map.GetBlockData(x, y, z).IsEmpty)
		{
			_map.SetBlock(new BlockData(_leaves, (byte) 0, 1, 1), x, y, z);
			Generate(x - 1, y, z, deep);
			Generate(x + 1, y, z, deep);
			Generate(x, y - 1, z, deep);
			Generate(x, y + 1, z, deep);
			Generate(x, y, z - 1, deep);
			Generate(x, y, z + 1, deep);
		}
	}

	private int GetMaxY(int x, int z)
	{
		// Scans downward from 128 and returns the first non-empty y, or 0 when the whole column is
		// empty.
		for (int i = 128; i >= 0; i--)
		{
			if (!_map.GetBlockData(x, i, z).IsEmpty)
			{
				return i;
			}
		}
		return 0;
	}
}

#endregion
