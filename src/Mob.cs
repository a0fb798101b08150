/*
 * Base for AI-driven creatures. It builds the sensing, task, movement and path helpers, keeps a
 * per-type count in MobGenerator, applies damage with a blood tint and knockback, and offers
 * random and flood-fill block searches. Awake increments that count and destroy decrements it.
 * Damage runs through VisualizeDamage and, when fatal, Kill and Die, which waits out the death
 * tilt, raises Killed, may show a soul and then disposes. Start applies the subclass's GetSkin to
 * the ImportedModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Settings;
using UnityEngine;

public abstract class Mob : LivingEntity
{
	#region Events

	/// <summary>
	/// Static, so one subscriber hears harvests and kills from every mob; DoHarvest lets subclasses
	/// raise Harvested.
	/// </summary>
	public static event Action<Mob> Harvested;
    public static event Action<Mob> Killed;
    public event Action<CreatureType> MobDestroyed;

    #endregion
    #region Constants

    public const string WalkAnimation = "Walk";

    #endregion

    #region Static

    protected static void DoHarvest(Mob mob)
    {
        if (Harvested != null)
            Harvested(mob);
    }

    private static void DoKilled(Mob mob)
    {
        if (Killed != null)
            Killed(mob);
    }

    #endregion

    #region Properties

    public override bool IsAiEnabled
    {
        get
        {
            return true;
        }
    }

    public IEnumerable<IAnimation> AttackAnimation { get; protected set; }

    public virtual CreatureType CreatureType
    {
        get
        {
            return CreatureType.Creature;
        }
    }

    public Entity EntityToAttack { get; set; }

    #endregion

    #region Fields

    public AudioClip[] AttackSounds;
    
    #endregion

    #region Initialization

    // ReSharper disable once RedundantOverridenMember
    protected override void AwakeInternal()
	{
		base.AwakeInternal();

		EntitySenses = new EntitySenses(this);
		Tasks = new EntityAITasks();
		TargetTasks = new EntityAITasks();
		MoveHelper = new MoveEntityHelper(this);
		JumpHelper = new JumpEntityHelper(this);
		LookHelper = new LookEntityHelper(this);
		PathNavigate = new PathNavigate(this, Entity.Map, SearchRange);

		// Balanced by DecrementMobsCount in DestroyInternal; CreatureType must return the same
		// value at both points or the counts drift.
		MobGenerator.IncrementMobsCount(CreatureType);
		
    }

    public override void OnLivingUpdate()
    {
        base.OnLivingUpdate();
        // Counts down by one per update from the 100 set when damage has a source.
        if (RecentlyHit > 0)
            RecentlyHit--;
    }

    #endregion

    #region Debug Visualization

    private void OnDrawGizmosSelected()
    {
		if (!Application.isPlaying && Application.isEditor)
			return;

		Bounds3i bounds = new Bounds3i(Vector3i.Unity2MapPosition(transform.position), 0);
		Bounds simpleBounds = Bounds3i.MapToUnityBounds(bounds);
		Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(simpleBounds.center, simpleBounds.size);
        // The yellow box and line mark where an unfinished path ends.
        if (PathNavigate.CurrentPath != null && !PathNavigate.CurrentPath.IsFinished)
        {
            var finalPoint = PathNavigate.CurrentPath.FinalPathPoint;
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(finalPoint.PointVec, Vector3.one);
            Gizmos.DrawLine(Position, finalPoint.PointVec);
        }
    }
    #endregion

    #region Updating

    protected override void UpdateInternal()
	{

        // Recovers a mob without a chunk: it logs, looks up the chunk from its position and
        // registers itself if absent, all before the base update runs.
        if (Chunk == null)
        {
            Logger.LogError("Entity ", name, " has not Chunk assigned!");

            var chunkPos = Chunk.ToChunkPosition (Vector3i.Unity2MapPosition(Transform.position));
            Chunk = Entity.Map.GetChunk (chunkPos);
            if (!Chunk.Entities.Contains(this))
                Chunk.AddEntity (this);

        }

	    base.UpdateInternal();
	}

	#endregion

	#region Properties

	public virtual int SightRadius
	{
		get
		{
			return 5;
		}
	}

	#endregion
	#region Public methods

	public override void DamageEntity(int damage, Entity source = null)
	{
		Age = 0;
		SetBreedingParticlesEnabled(false);
		
        // A mob already at zero health ignores further hits, so Kill runs only once per death from
        // here.
        if (Health <= 0)
            return;

		Health -= damage;
	    VisualizeDamage();
        if (source != null) 
            RecentlyHit = 100;

       
        // A fatal hit returns right after Kill, so no hurt sound or knockback follows.
        if (Health <= 0) 
        {
            Kill();
            return;
        }

        PlayDamagedSound();
        if (source != null)
        {
            // Do knockback
            RevengeTarget = source == this ? null : (LivingEntity)source;
            // The direction is normalised before its vertical part is replaced, so a height
            // difference shortens the push; e.g. a source at (0,0,0) and the mob at (3,0,4) give
            // (0.24, 0.3, 0.32).
            var motion = (Position - source.Position).normalized * 0.4F;
            motion.Set(motion.x, 0.3F, motion.z);
            AddVelocity(motion);
        }
        else
        {
            // Damage without a source only makes the mob hop, after a random delay of up to 0.9
            // seconds.
            this.DelayedStart(() =>
            {
                AddVelocity(0, 0.3f, 0);
            }, UnityEngine.Random.Range(0, 0.9f));
        }

	}
	
	#endregion


    #region Methods

    private void VisualizeDamage()
    {
        // Severity is the share of health lost, computed in float; e.g. 7 of 10 left gives 0.3.
        Model.ShowBlood(1 - (float)Health / MaxHealth);
    }

    protected void PlayDamagedSound() 
	{
		PlaySound(Audio.GetRandomSound(DamagedSounds));
	}
	
	private void PlayDyingSound()
	{
		PlaySound(Audio.GetRandomSound(DieSounds));
	}
	
	#endregion

	#region Properties

    /// <summary>
    /// Every mob's model must be an ImportedModel, because the cast throws otherwise.
    /// </summary>
    public new ImportedModel Model 
    { 
        get
        {
            return (ImportedModel)base.Model; 
        }
    }

	#endregion

	#region Public methods

	public virtual void Kill()
	{
        Enabled = false;
		Chunk.RemoveEntity(this);
		// Other coroutines are stopped before Die starts, so Die itself is not cut off.
		StopAllCoroutines();
        Model.Stop();
        PlayDyingSound();
		StartCoroutine(Die());
	}

	public override void Jump()
	{
		base.Jump();
        Model.Play("Jump", 1.0f, false);
	}

	private IEnumerator Die()
	{
		MoveHelper.Stop();
        yield return new WaitForSeconds(Model.PlayDie());
        DoKilled(this);
		// The soul effect shows only when the player is within 16 blocks, compared as squared
		// distance against 256.
		if (Vector3i.DistanceSquared(Player.Instance.Position3i, Position3i) < 16 * 16)
			yield return new WaitForSeconds(SoulFx.ShowSoul(this));
		Dispose();
	}
	
    protected IEnumerator Rotate(Vector3 newRotation)
	{
		var currentY = Rotation.y;
		var targetY = newRotation.y;
		float lastY;
		do
		{
			lastY = currentY;
			// Turns the yaw by at most 180 degrees per second, one step per frame; a 90-degree
			// turn at 60 frames per second takes about 30 frames.
			currentY = Mathf.MoveTowardsAngle(currentY, targetY, 180.0F * Time.deltaTime);
			Rotation = new Vector3(newRotation.x, currentY, newRotation.z);
		    yield return null;
		} while (!Mathf.Approximately(lastY, currentY));
		// Snaps to the exact target once a step no longer changes the yaw.
		Rotation = newRotation;
	}

    /// <summary>
    /// The default attack does nothing; attacking subclasses override it.
    /// </summary>
    protected virtual IEnumerator Attack(Player player)
    {
        yield break;
    }

    protected Vector3i? FindBlockRandom(Vector3i from, Predicate<BlockDataPosition> condition)
    {
        // The default search area is a box of SightRadius around the mob's block.
        var lookBounds = new Bounds3i(Vector3i.Unity2MapPosition(Position), SightRadius);
        return FindBlockRandom(from, condition, lookBounds);
    }

	protected Vector3i? FindBlockRandom(Vector3i from, Predicate<BlockDataPosition> condition, Bounds3i lookBounds)
	{
	    const int numberOfTries = 3;
	    return FindBlockRandom(from, condition, lookBounds, numberOfTries);
	}

	protected Vector3i? FindBlockRandom(Vector3i from, Predicate<BlockDataPosition> condition, Bounds3i lookBounds, int numberOfTries)
	{
		for (int i = 0; i < numberOfTries; ++i)
		{
			var posXZ = new Vector2i(NGUITools.RandomRange(lookBounds.Min.x, lookBounds.Max.x), NGUITools.RandomRange(lookBounds.Min.z, lookBounds.Max.z));
			var chunkPos = Chunk.ToChunkPosition(posXZ);
			var localPos = Chunk.ToLocalPosition((Vector3i)posXZ);
			// The candidate is the column's height-map value minus one at the random x and z.
			var pos = new Vector3i(posXZ.X, Entity.Map.GetChunk(chunkPos).HeightMap[localPos.x][localPos.z] - 1, posXZ.Z);
            var lookTentacles = new Bounds3i(pos, 1);
            bool isNextToObstactle = true;
            foreach (var t in lookTentacles)
            {
                isNextToObstactle = false;
                break;
            }

            // A candidate equal to the start or outside the bounds is skipped and uses up one of
            // the tries, and null is returned once all tries fail.
            if (isNextToObstactle || pos == from || !lookBounds.Contains(pos))
                continue;
			
            if (condition(new BlockDataPosition(Entity.Map.GetBlockData(pos), pos)))
                return pos;
		}
		return null;
	}

	private Vector3i? FindBlockFloodFill(Vector3i from, Predicate<BlockDataPosition> condition)
	{
	    BlockData start = Entity.Map.GetBlockData(from);
	    Bounds3i lookBounds = new Bounds3i(Vector3i.Unity2MapPosition(Position), SightRadius);
	    Queue<Vector3i> queue = new Queue<Vector3i>();
	    HashSet<Vector3i> history = new HashSet<Vector3i>();
        // A start outside the sight box yields null at once, and a matching start is returned as
        // it is.
        if (!lookBounds.Contains(from))
            return null;
        
	    if (condition(new BlockDataPosition(Entity.Map.GetBlockData(from), from)))
	        return from;
        queue.Enqueue(from);
        while (queue.Count > 0)
        {
            Vector3i currentPos = queue.Dequeue();
            // Breadth-first search over straight and diagonal neighbours inside the sight box;
            // history keeps each cell tested once, so matches closer in steps are found first.
            foreach (var dir in Vector3i.Directions.Concat(Vector3i.DiagonalDirections))
            {
                Vector3i newPos = dir + currentPos;
                if (!lookBounds.Contains(newPos))
                    continue;
                if (history.Contains(newPos))
                    continue;
                
                history.Add(newPos);
                BlockData currentBlock = Entity.Map.GetBlockData(newPos);
                if (condition(new BlockDataPosition(currentBlock, newPos)))
                    return newPos;
                
                // Only open cells resting on an obstacle are expanded, so the search spreads over
                // walkable ground while obstacle cells can still match.
                if(currentBlock.IsObstacle)
                    continue;
                
                if (Entity.Map.GetBlockData(newPos + Vector3i.Down).IsObstacle)
                    queue.Enqueue(newPos);
            }
        }
	    return null;
	}

	#endregion

	#region MonoBehaviour

	// ReSharper disable once RedundantOverridenMember
	protected override void StartInternal()
	{
        // Head is optional; when present, its starting local rotation is kept as the default.
        if (Head != null)
            _defaultHeadRotation = Head.localRotation;
		base.StartInternal();

	    // Applied after the base start; ImportedModel copies the material into its own clone.
	    Model.Skin = GetSkin();
	}

	#endregion

	#region Protected methods

    protected abstract Material GetSkin();

	#endregion

	/// <summary>
	/// Null by default; Chicken.LayEgg treats a null list as nothing to drop.
	/// </summary>
	public virtual List<ItemStack> GetLoot()
	{
		return null;
	}

	public virtual List<ItemStack> GetResources()
	{
		return null;
	}

	#region Spawn

	public virtual int GetMinRequiredSpawnLight()
	{
		return 9;
	}

    public virtual int GetMaxRequiredSpawnLight()
    {
        return 15;
    }

	#endregion

    public void SetBreedingParticlesEnabled(bool isEnabled)
    {
        if (BreedingParticles == null)
            return;
		
        if (isEnabled)
            BreedingParticles.Play();
        else
            BreedingParticles.Stop();
    }

	protected override void DestroyInternal()
	{
		base.DestroyInternal();
		// Undoes the increment made in AwakeInternal.
		MobGenerator.DecrementMobsCount(CreatureType);
        SetBreedingParticlesEnabled(false);
	}

	protected void PlayAttackSound()
	{
		PlaySound(Audio.GetRandomSound(AttackSounds));
	}
}
