/*
 * Keeps passive creatures and monsters near caps derived from the view radius and, on timer ticks,
 * tries to spawn more across the map's chunks. Each tick callback checks its type's count against
 * the cap, then walks the chunks and runs Decorate on each until the cap is met. Decorate picks a
 * spawn group, tests random positions for collisions, light and distance from the player, and
 * instantiates the survivors on the main thread. Counts and caps are static and shared by every
 * instance; the constructor resets the counts, and IncrementMobsCount and DecrementMobsCount
 * change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools;
using UnityEngine;
using Random = System.Random;

public class MobGenerator : IDisposable
{
	/// <summary>
	/// Spawns must be more than 16 blocks from the player; this is compared against the squared
	/// distance.
	/// </summary>
	private const int _minMobGenerationDistanceSqr = 16 * 16;

	private static int _creatureMaxCount;
	private static int _monsterMaxCount;
	private readonly Map _map;

	private static int _creaturesCount;
	private static int _monstersCount;
	private static int _mobIndex;

	public MobGenerator()
	{
		// Single throws unless exactly one active Map is found.
		_map = NGUITools.FindActive<Map>().Single();
		float mul = 1f;

		switch (OptionsStorage.ChunkletLookRadius)
		{
			case 3:
				mul = 1.25f;
				break;
			case 2:
				mul = 1.50f;
				break;
			case 1:
				mul = 2.0f;
				break;
		}

		// Caps scale with the square of the loaded width: for radius 3, (4*2+1)^2/256 = 81/256 ≈
		// 0.316, and with mul 1.25 that gives 20*0.396 ≈ 7.9 creatures and 70*0.396 ≈ 27.7
		// monsters before rounding.
		float teta = Mathf.Pow(((OptionsStorage.ChunkletLookRadius + 1) * 2) + 1, 2f) / 256.0f;
		_creatureMaxCount = Vector3i.RoundToInt(20f * teta * mul);
		_monsterMaxCount = Vector3i.RoundToInt(70f * teta * mul);
		Logger.Log("Chunk Load: " + OptionsStorage.ChunkletLookRadius);
		Logger.Log((" Friendly Max: " + _creatureMaxCount));
		Logger.Log(("_aggressiveMaxCount: " + _monsterMaxCount));
		// Creatures and monsters use separate subscriptions with 400 and 200; Dispose must pass
		// the same pairs to unsubscribe.
		TimeController.Instance.SubscribeToTicksCustom(OnGenerateCreatures, 400);
		TimeController.Instance.SubscribeToTicksCustom(OnGenerateMonsters, 200);
		_creaturesCount = 0;
		_monstersCount = 0;
	}

	public void Dispose()
	{
		if (TimeController.Instance != null)
		{
			TimeController.Instance.UnsubscribeFromTicksCustom(OnGenerateCreatures, 400);
			TimeController.Instance.UnsubscribeFromTicksCustom(OnGenerateMonsters, 200);
		}
	}

	private void OnGenerateCreatures()
	{
		CheckGenerationCondition(CreatureType.Creature);
	}

	private void OnGenerateMonsters()
	{
		CheckGenerationCondition(CreatureType.Monster);
	}

	private void CheckGenerationCondition(CreatureType type)
	{
		if (GetMobCountOnMap(type) < GetMaxMobCountOnMap(type))
		{
			GenerateMobs(type);
		}
	}

	private static int GetMobCountOnMap(CreatureType type)
	{
		return type == CreatureType.Monster ? _monstersCount : _creaturesCount;
	}

	private static int GetMaxMobCountOnMap(CreatureType type)
	{
		switch (type)
		{
			case CreatureType.Monster:
				return _monsterMaxCount;
			case CreatureType.Creature:
				return _creatureMaxCount;
			default:
				return 0;
		}
	}

	private void GenerateMobs(CreatureType type)
	{
		foreach (Chunk chunk in _map)
		{
			// The cap is checked again before each chunk, so the walk stops as soon as the count
			// reaches it.
			if (GetMobCountOnMap(type) >= GetMaxMobCountOnMap(type))
			{
				return;
			}
			if (chunk != null && !chunk.IsDisposed)
			{
				Decorate(chunk, chunk.Randomizer, type);
			}
		}
	}

	/// <summary>
	/// Negative when the count already exceeds the cap.
	/// </summary>
	private static int GetAvailableGenerationAmount(CreatureType type)
	{
		int count = GetMobCountOnMap(type);
		int max = GetMaxMobCountOnMap(type);
		return max - count;
	}

	private int GetSpawnHeight(Chunk c, Random rnd, int x, int z)
	{
		byte standardHeight = c.HeightMap[x][z];
		// One time in three, the column is scanned upward from y 1 for the first cell where both
		// it and the cell above hold a null block. Otherwise, or when no such cell is found or the
		// lookup throws InvalidOperationException, the height map value is used.
		if (rnd.Next(0, 3) == 0)
		{
			try
			{
				for (int i = 1; i < standardHeight; i++)
				{
					if (_map.GetBlock(Chunk.ToWorldPosition(c.Position, x, i, z)) == null && _map.GetBlock(Chunk.ToWorldPosition(c.Position, x, i + 1, z)) == null)
					{
						return i;
					}
				}
			}
			catch (InvalidOperationException e)
			{
				Logger.Log(e);
				return standardHeight;
			}
		}
		return standardHeight;
	}

	public static void IncrementMobsCount(CreatureType type)
	{
		switch (type)
		{
			case CreatureType.Creature:
				_creaturesCount++;
				break;
			case CreatureType.Monster:
				_monstersCount++;
				break;
			default:
				throw new ArgumentOutOfRangeException("type");
		}
	}

	public static void DecrementMobsCount(CreatureType type)
	{
		switch (type)
		{
			case CreatureType.Creature:
				_creaturesCount--;
				break;
			case CreatureType.Monster:
				_monstersCount--;
				break;
			default:
				throw new ArgumentOutOfRangeException("type");
		}
	}

	public virtual void Decorate(Chunk chunk, Random rnd, CreatureType type = CreatureType.Creature)
	{
		if (chunk == null)
		{
			return;
		}
		// The biome is fixed to Plains, whatever the chunk holds.
		BiomeGenBase biome = BiomeGenBase.Plains;
		SpawnList spawnableList = biome.GetSpawnableList(type);
		SpawnListEntry entry = spawnableList.GetRandomItemWeighted(rnd);
		int groupCount = rnd.Next(entry.MinGroupCount, entry.MaxGroupCount + 1);

		double probability = rnd.NextDouble();

		// Larger groups are rarer: with groupCount 4 the attempt continues only when the draw is
		// at most 1/40. A groupCount of 0 gives 1/0, which is infinity in float math, so the
		// attempt always continues.
		if (probability > 1f / (10f * groupCount))
		{
			return;
		}

		List<Tuple<Mob, Vector3>> spawnList = new List<Tuple<Mob, Vector3>>();

		// Tries groupCount + 1 positions, capped at the room left under the cap; when that room is
		// zero or negative, no position is tried.
		for (int i = 0; i < Mathf.Clamp(groupCount + 1, 0, GetAvailableGenerationAmount(type)); i++)
		{
			int x = rnd.Next(0, Chunk.SizeX);
			int z = rnd.Next(0, Chunk.SizeZ);

			int y = GetSpawnHeight(chunk, rnd, x, z);

			Vector3i spawnCoord = new Vector3i(x, y, z);

			Mob mob = entry.MobPrefab;

			if (mob == null)
			{
				continue;
			}

			Vector3 mobPosition = Vector3i.Map2UnityPosition(Chunk.ToWorldPosition(chunk.Position, spawnCoord));
			AABB mobBoundingBox = mob.BoundingBox.TranslateEntityBB(mobPosition);
			List<AABB> others = _map.GetCollidingBoundingBoxes(mob, mobBoundingBox);
			bool noOthersOnTop = true;

			for (int j = 0; j < others.Count; j++)
			{
				AABB other = others[j];
				Vector3 otherCenter = other.Center;

				// A colliding box counts as on top only if it rises above the mob's lowest point
				// and shares its x and z centre.
				if (other.MaxY > mobBoundingBox.MinY)
				{
					if (Mathf.Approximately(otherCenter.x, mobBoundingBox.Center.x))
					{
						if (Mathf.Approximately(otherCenter.z, mobBoundingBox.Center.z))
						{
							noOthersOnTop = false;
							break;
						}
					}
				}
			}
			bool lightCondition = false;

			if (noOthersOnTop)
			{
				Vector3i mapPosition = Vector3i.Unity2MapPosition(mobBoundingBox.Center);

				BlockData mapBlockData = _map.GetBlockData(mapPosition);
				// Effective light is the largest of block light and sky light shifted by the
				// current sun offset, and never below 1; the cell at the box centre must also hold
				// no block.
				int light = Mathf.Max(1, mapBlockData.SkyLight + SunLightController.CurrentLightLevelOffset, mapBlockData.BlockLight);

				if (mapBlockData.Block == null && light >= mob.GetMinRequiredSpawnLight() && light <= mob.GetMaxRequiredSpawnLight() && light != 0)
				{
					lightCondition = true;
				}
			}
			bool distanceCondition = Vector3i.DistanceSquared(Chunk.ToWorldPosition(chunk.Position, spawnCoord), Player.Instance.Position3i) > _minMobGenerationDistanceSqr;

			if (noOthersOnTop && lightCondition && distanceCondition)
			{
				spawnList.Add(new Tuple<Mob, Vector3>(mob, Vector3i.Map2UnityPosition(Chunk.ToWorldPosition(chunk.Position, spawnCoord))));
			}
		}

		// Instantiation is gathered into one delegate so it runs on the main thread: directly when
		// already there, queued otherwise.
		Action addTask = delegate
		{
			for (int i = 0; i < spawnList.Count; i++)
			{
				Tuple<Mob, Vector3> pair = spawnList[i];
				Mob instance = EntityList.Instantiate<Mob>(pair.First, pair.Second);
				if (instance != null)
				{
					instance.SetPosition(chunk, pair.Second);
				}
			}
		};
		
		if(ThreadProcessor.IsMainThread)
		{
			addTask();
		}
		else
		{
			ThreadProcessor.AddTask(addTask, ThreadProcessor.Priority.MainThread);
		}
	}

	public static Mob ForceSpawnMob(Mob mob, Vector3 position)
	{
		if (mob == null)
		{
			return null;
		}
		Mob instance = EntityList.Instantiate<Mob>(mob, position);
		Vector3i mapPosition = Vector3i.Unity2MapPosition(position);
		Map map = NGUITools.FindActive<Map>().First();
		// The mob is placed at the map cell containing position, converted back to Unity space,
		// and handed that cell's chunk.
		instance.SetPosition(map.GetChunk(Chunk.ToChunkPosition(mapPosition)), Vector3i.Map2UnityPosition(mapPosition));

		return instance;
	}

	public static bool CanInstantiateMob(string id)
	{
		// ToDictionary throws if two entities share an Id.
		Dictionary<string, Entity> entitiesDictionary = EntityList.Instance.AllEntities.ToDictionary(x => x.Id);
		// Ids that are unknown, or that don't belong to a mob, are allowed; a mob is allowed only
		// while its type has room under its cap.
		if (!entitiesDictionary.ContainsKey(id))
		{
			return true;
		}
		Mob mob = entitiesDictionary[id] as Mob;
		if (mob == null)
		{
			return true;
		}
		return GetAvailableGenerationAmount(mob.CreatureType) > 0;
	}
}
