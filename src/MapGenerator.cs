/*
 * Builds chunks for the map. Each requested position gets fresh content whose biome entries are
 * filled with one initial biome, terrain from the chosen generator, and biome decoration driven by
 * a Random seeded from the map seed and the chunk position. Mob placement is queued to
 * ThreadProcessor instead of being done inline. The GeneratorType given to the constructor fixes
 * both the generator and the biome.
 */
using System.Collections.Generic;
using System.Linq;
using MC.Notchian;
using System;
using static Assets.Scripts.Tools.Tools;
using Assets.Scripts.Map.Map;

public class MapGenerator
{
	private readonly ITerrainGenerationMethod _generator;
	private readonly Map _map;
	private readonly int _noiseBlockOffset;
	private readonly bool _setChangedFlag;
	private readonly MobGenerator _mobs;
	private readonly byte _initialBiome;
	
	public enum GeneratorType
	{
		Flat, CavesAndWood
	}

	public MapGenerator(GeneratorType type, int seed, bool setChangedFlag, MobGenerator mobGenerator)
	{
		// Single throws unless exactly one active Map is found.
		_map = NGUITools.FindActive<Map>().Single();
		_noiseBlockOffset = seed;
		_setChangedFlag = setChangedFlag;

		switch (type)
		{
            case GeneratorType.Flat:
				_generator = new FlatTerrainGenerator(_map);
                _initialBiome = 0;
				break;
            case GeneratorType.CavesAndWood:
                _initialBiome = 1;
				_generator = new StandardTerrainMediumCaves();
				break;
		}

		_mobs = mobGenerator;
	}

	/// <summary>
	/// Mobs are created only outside multiplayer; a null generator makes GetChunks skip them.
	/// </summary>
	public MapGenerator(GeneratorType type, int seed, bool setChangedFlag)
		: this(type, seed, setChangedFlag, !Globals.IsMultiplayerMode ? new MobGenerator() : null)
	{
	}

	public static readonly Assets.Scripts.Tools.Tools.Timer GenerationTimer = new Assets.Scripts.Tools.Tools.Timer();

	private Chunk GenerateChunk(Vector2i pos, int noiseBlockOffset)
	{
        ChunkContent chunkContent = ChunkContent.Create();

        for (int x = 0; x < chunkContent.Biomes.Length; x++)
        {
            for (int z = 0; z < Chunk.SizeZ; z++)
            {
                chunkContent.Biomes[x][z] = _initialBiome;
            }
        }

        _generator.GenerateTerrain(pos, noiseBlockOffset, chunkContent);
        
        // Decoration draws only from this derived seed, so it depends on map seed and position.
        int chunkSeed = Chunk.GenerateChunkSeed(_map.Seed, pos);
		Random rnd = new Random(chunkSeed);

        // Chunk coordinates become block coordinates: chunk X = 3 gives block 48.
        BiomeGenBase.BiomeList[_initialBiome].Decorate(chunkContent, pos.X << 4, pos.Z << 4, rnd);

        Chunk chunk = new Chunk(pos, chunkContent, chunkSeed)
        {
			WasChanged = _setChangedFlag
		};

        return chunk;
	}

	public List<Chunk> GetChunks(IList<Vector2i> newCoords)
    {
        // Timing is recorded only for single-chunk requests.
        if (newCoords.Count == 1)
        {
            GenerationTimer.StartAverageTimer();
        }

        var chunks = newCoords.Select(newCoord => GenerateChunk(newCoord, _noiseBlockOffset)).Where(c => !ReferenceEquals(c, null)).ToList();

		ThreadProcessor.AddTask(() =>
		{
			if (_mobs != null)
			{
				for (int i = 0; i < chunks.Count; i++)
				{
					var chunk = chunks[i];
					// The task may run after a chunk is disposed, so such chunks are skipped.
					if (chunk != null && !chunk.IsDisposed)
					{
						_mobs.Decorate(chunk, chunk.Randomizer, CreatureType.Creature);
					}
				}
			}
		});

		if (newCoords.Count == 1)
		{
			GenerationTimer.StopAverageTimer();
		}
		return chunks;
	}
}
