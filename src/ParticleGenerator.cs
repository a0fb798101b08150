/*
 * Spawns, tracks and recycles torch and furnace particle effects, one per position key. UpdateTick
 * asks nearby chunks for particles every 5 ticks and sweeps for finished effects every 20.
 * GenerateParticle reuses a tracked effect, a pooled instance or a new copy of the prefab.
 * Finished effects are deactivated on the main thread and pushed onto a per-type stack for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleGenerator : MonoBehaviour
{
	/// <summary>
	/// A radius of 1 covers the 3 by 3 chunks centred on the player's chunk.
	/// </summary>
	private const int ShowParticleRadius = 1;

	public static ParticleGenerator Instance { get; private set; }

	private Map _map;
	public ParticleType TorchParticle;
	public ParticleType FurnaceParticle;

	private GameObject _particlesContainer;
	private readonly Dictionary<Vector3i, ParticleType> _particles = new Dictionary<Vector3i, ParticleType>();
	private Vector3 _particlePosition = new Vector3 ();

	/// <summary>
	/// Pool of inactive effects per type. Awake creates stacks only for the types of the
	/// TorchParticle and FurnaceParticle prefabs, so both fields must be assigned.
	/// </summary>
	private readonly Dictionary<ParticleType.EnumParticleType, Stack<ParticleType>> _cacheParticles = new Dictionary<ParticleType.EnumParticleType, Stack<ParticleType>>();
	private readonly System.Random _rnd = new System.Random();
	private Vector2i _newChunkPos = default(Vector2i);

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			// A second instance throws instead of replacing the singleton.
			throw new InvalidOperationException("Duplicate ParticleGenerator");
		}
		if(_particlesContainer == null){
			_particlesContainer = new GameObject("ParticlesContainer");
		}
		_map = (Map)FindObjectOfType(typeof(Map));

		// create cache
		if (!_cacheParticles.ContainsKey(TorchParticle.Type))
		{
			_cacheParticles.Add(TorchParticle.Type, new Stack<ParticleType>());
		}
		if (!_cacheParticles.ContainsKey(FurnaceParticle.Type))
		{
			_cacheParticles.Add(FurnaceParticle.Type, new Stack<ParticleType>());
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	public void UpdateTick()
	{
		// generate particles for new chunks
		if (TimeController.Instance.Ticks % 5 == 0)
		{
			Vector2i chunkPos = Player.Instance.Chunk.Position;
			Vector3i playerPos = (Vector3i) Player.Instance.Position;
			for (int x = -ShowParticleRadius; x <= ShowParticleRadius; x++)
			{
				for (int z = -ShowParticleRadius; z <= ShowParticleRadius; z++)
				{
					_newChunkPos.Set(chunkPos.X + x, chunkPos.Z + z);
					Chunk chunk = _map.GetChunk(_newChunkPos);
					if (chunk != null) chunk.GenerateParticles(playerPos);
				}
			}
		}

		if (TimeController.Instance.Ticks % 20 == 0)
		{
			CheckParticleForRemove();
		}
	}

	private void CheckParticleForRemove()
	{
		// RemoveParticle only queues work, so _particles is not modified while this loop
		// enumerates it.
		foreach (var entry in _particles)
		{
			bool allParticlesDead = true;
			for (int i = 0; i < entry.Value.ParticleSystems.Length; i++)
			{
				var particleSystem = entry.Value.ParticleSystems[i];
				// IsAlive(true) includes child systems; one live system keeps the effect.
				if (particleSystem.IsAlive(true))
				{
					allParticlesDead = false;
					break;
				}
			}
			if (allParticlesDead)
			{
				RemoveParticle(entry.Key);
			}
		}
	}

	public void GenerateParticle(ParticleType particleType, Map map, Vector3 position, float rotation = 0)
	{
		_particlePosition.Set(position.x, position.y, position.z);
		ParticleType particle;
		_particles.TryGetValue((Vector3i)_particlePosition, out particle);
		if (particle == null)
		{
			particle = InstantiateParticle(particleType,
				position.x,
				position.y,
				position.z,
				rotation);
		}
		// An effect that is already playing is left alone until RemoveParticle pools it and clears
		// the flag.
		if (!particle.IsPlaying)
		{
			float delay = 0;
			particle.IsPlaying = true;
			var firstParticle = particle.ParticleSystems[0];
			particle.gameObject.SetActive(true);
			// Next(3, 5) yields 3 or 4 particles.
			firstParticle.Emit(_rnd.Next(3, 5));

			for (int i = 1; i < particle.ParticleSystems.Length; i++)
			{
				// Delays accumulate, each step under a second: with three systems, the second
				// starts within 1 s and the third within 2 s.
				delay += (float)_rnd.NextDouble();
				var particleSystem = particle.ParticleSystems[i];
				this.DelayedStart(() => particleSystem.Emit(_rnd.Next(3, 5)), delay);
			}
		}
	}

	private ParticleType InstantiateParticle(ParticleType particleType, float x, float y, float z, float rotation = 0)
	{
		Vector3 realPosition = new Vector3(x, y, z);
		var pos = (Vector3i) realPosition;
		// An effect already tracked at this position is dropped from the dictionary so that Add
		// below cannot hit a duplicate key.
		if (_particles.ContainsKey(pos))
		{
			_particles.Remove(pos);
		}
		ParticleType newParticle;
		if (_cacheParticles[particleType.Type].Count > 0)
		{
			newParticle = _cacheParticles[particleType.Type].Pop();
		}
		else
		{
			newParticle = (ParticleType) Instantiate(particleType);
		}
		newParticle.gameObject.transform.position = realPosition;
		newParticle.gameObject.transform.rotation = Quaternion.Euler(0, rotation, 0);
		newParticle.gameObject.transform.parent = _particlesContainer.transform;
		_particles.Add(pos, newParticle);
		return newParticle;
	}

	public void RemoveParticle(Vector3i pos)
	{
		if (_particles.ContainsKey(pos))
		{
			// The removal runs on the main thread. By then the entry may already be gone, so it is
			// checked again.
			ThreadProcessor.AddTask(() =>
			{
				if (!_particles.ContainsKey(pos))
				{
					return;
				}
				var particle = _particles[pos];
				particle.gameObject.SetActive(false);
				_cacheParticles[particle.Type].Push(particle);
				_particles.Remove(pos);
				// Clearing IsPlaying lets the pooled instance start again when reused.
				particle.IsPlaying = false;
			}, ThreadProcessor.Priority.MainThread);
		}
	}
}
