using System.Collections.Generic;
using Assets.Scripts.Settings;
using UnityEngine;

/// <summary>
/// An entity with health that walks: it moves by its forward and strafe inputs along its yaw,
/// jumps, takes fall damage and, when its AI is enabled, is driven by its tasks.
/// </summary>
public abstract class LivingEntity : Entity
{
    public AudioClip[] DamagedSounds;
    public AudioClip[] DieSounds;
    public ParticleSystem BreedingParticles;
    public Transform Head;

    protected List<IAnimation> _idleAnimations;
    protected Quaternion _defaultHeadRotation = Quaternion.identity;

    /// <summary>
    /// AI speeds walk at about six blocks a second per unit: 0.25 is an amble of 1.5.
    /// </summary>
    private const float AiSpeedScale = 0.25f;

    private LivingEntity _revengeTarget;
    private int _revengeTimer;
    private int _jumpTicks;
    private int _animationTicks;

    protected LivingEntity()
    {
        StepHeight = 0.5f;
        SearchRange = 16f;
        MoveSpeed = 0.25f;
    }

    public int Health { get; set; }

    public virtual int MaxHealth
    {
        get { return 20; }
    }

    public bool IsDead
    {
        get { return Health <= 0; }
    }

    /// <summary>
    /// Ticks since the entity was last near the player or hurt; despawning reads it.
    /// </summary>
    public int Age { get; set; }

    public int RecentlyHit { get; set; }

    /// <summary>
    /// The last attacker, forgotten after 100 ticks.
    /// </summary>
    public LivingEntity RevengeTarget
    {
        get { return _revengeTarget; }
        set
        {
            _revengeTarget = value;
            _revengeTimer = value != null ? 100 : 0;
        }
    }

    public virtual LivingEntity AttackTarget { get; set; }

    public virtual bool IsAiEnabled
    {
        get { return false; }
    }

    public EntitySenses EntitySenses { get; protected set; }

    public EntityAITasks Tasks { get; protected set; }

    public EntityAITasks TargetTasks { get; protected set; }

    public MoveEntityHelper MoveHelper { get; protected set; }

    public JumpEntityHelper JumpHelper { get; protected set; }

    public LookEntityHelper LookHelper { get; protected set; }

    public PathNavigate PathNavigate { get; protected set; }

    /// <summary>
    /// How far, in blocks, the entity looks for paths and targets.
    /// </summary>
    public float SearchRange { get; set; }

    public float MoveSpeed { get; set; }

    /// <summary>
    /// Speed the AI walks at, set by the move helper.
    /// </summary>
    public float AiMoveSpeed { get; set; }

    public float MoveForward { get; set; }

    /// <summary>
    /// Sideways input; positive is to the left.
    /// </summary>
    public float MoveStrafing { get; set; }

    public bool IsJumping { get; set; }

    public virtual int AttackPoints
    {
        get { return 3; }
    }

    /// <summary>
    /// Rare loot drops only from creatures hit in the last 100 ticks.
    /// </summary>
    public bool CanDropRareItems
    {
        get { return RecentlyHit > 0; }
    }

    public override bool CanBeCollidedWith
    {
        get { return !IsDead; }
    }

    /// <summary>
    /// Standing in direct sky light in the daytime.
    /// </summary>
    public bool IsInSunlight
    {
        get { return TimeController.Instance != null && TimeController.Instance.IsDaytime && Map.GetBlockData(Position3i).SkyLight == LightComputer.MaxLight; }
    }

    protected virtual bool CanDespawn
    {
        get { return false; }
    }

    protected virtual float LandMovementFactor
    {
        get { return 0.1f; }
    }

    public virtual void AttackEntityAsMob(Entity entity)
    {
        entity.DamageEntity(AttackPoints, this);
    }

    /// <summary>
    /// How much the entity likes to walk to the block; wandering picks the best of a few.
    /// </summary>
    public virtual float GetBlockPathWeight(Vector3i position)
    {
        BlockData data = Map.GetBlockData(position);
        return Mathf.Max(data.SkyLight + SunLightController.CurrentLightLevelOffset, data.BlockLight) / 15f - 0.5f;
    }

    public virtual void Jump()
    {
        Motion.y = 0.42f;
    }

    /// <summary>
    /// Turns the head, relative to the body, by yaw and pitch in degrees.
    /// </summary>
    public void SetHeadRotation(float yaw, float pitch)
    {
        if (Head != null)
        {
            Head.localRotation = _defaultHeadRotation * Quaternion.Euler(pitch, yaw, 0f);
        }
    }

    /// <summary>
    /// Plays the animation; walking animations wait until it ends.
    /// </summary>
    public void PlayAnimation(IAnimation animation)
    {
        if (Model != null && animation != null)
        {
            _animationTicks = Mathf.CeilToInt(animation.Play(Model) / TickTime);
        }
    }

    public void PlayIdleAnimation()
    {
        if (_idleAnimations != null && _idleAnimations.Count > 0)
        {
            PlayAnimation(_idleAnimations[Random.Range(0, _idleAnimations.Count)]);
        }
    }

    /// <summary>
    /// One tick: AI, jumping, moving, animation, chunk and light.
    /// </summary>
    public virtual void OnLivingUpdate()
    {
        if (_jumpTicks > 0)
        {
            _jumpTicks--;
        }
        if (_revengeTimer > 0 && --_revengeTimer == 0)
        {
            _revengeTarget = null;
        }
        Age++;
        if (IsAiEnabled)
        {
            DespawnEntity();
            if (!enabled)
            {
                return;
            }
            EntitySenses.ClearSensingCache();
            TargetTasks.OnUpdateTasks();
            Tasks.OnUpdateTasks();
            PathNavigate.OnUpdateNavigation();
            MoveHelper.OnUpdateMoveHelper();
            LookHelper.OnUpdateLook();
            JumpHelper.DoJump();
        }
        if (IsJumping)
        {
            if (IsInWater)
            {
                Motion.y += 0.04f;
            }
            else if (IsGrounded && _jumpTicks == 0)
            {
                Jump();
                _jumpTicks = 10;
            }
        }
        else
        {
            _jumpTicks = 0;
        }
        MoveWithHeading(MoveStrafing, MoveForward);
        if (IsAiEnabled)
        {
            UpdateAnimation();
        }
        UpdateChunk();
        ProcessEntityLighting();
    }

    protected override void AwakeInternal()
    {
        Health = MaxHealth;
        base.AwakeInternal();
    }

    protected override void OnUpdate()
    {
        OnLivingUpdate();
    }

    /// <summary>
    /// A fall of more than 3 blocks hurts by the blocks beyond 3.
    /// </summary>
    protected override void Fall(float fallDistance)
    {
        int damage = Mathf.CeilToInt(fallDistance - 3f);
        if (damage > 0)
        {
            DamageEntity(damage);
        }
    }

    /// <summary>
    /// Accelerates along the yaw by the inputs; friction is strong on the ground, weak in the air
    /// and in water.
    /// </summary>
    private void MoveWithHeading(float strafe, float forward)
    {
        if (IsInWater)
        {
            MoveRelative(strafe, forward, 0.02f);
            MoveEntity(Motion);
            Motion = new Vector3(Motion.x * 0.8f, Motion.y * 0.8f - 0.02f, Motion.z * 0.8f);
            return;
        }
        float friction = IsGrounded ? 0.546f : 0.91f;
        float speed = IsAiEnabled ? AiMoveSpeed * AiSpeedScale : LandMovementFactor;
        MoveRelative(strafe, forward, IsGrounded ? speed * 0.16277136f / (friction * friction * friction) : 0.02f);
        bool onLadder = IsOnLadder;
        if (onLadder)
        {
            Motion = new Vector3(Mathf.Clamp(Motion.x, -0.15f, 0.15f), Mathf.Max(Motion.y, -0.15f), Mathf.Clamp(Motion.z, -0.15f, 0.15f));
        }
        MoveEntity(Motion);
        if (onLadder && IsCollidedHorizontally)
        {
            Motion.y = 0.2f;
        }
        Motion = new Vector3(Motion.x * friction, (Motion.y - 0.08f) * 0.98f, Motion.z * friction);
    }

    private void MoveRelative(float strafe, float forward, float factor)
    {
        float length = Mathf.Sqrt(strafe * strafe + forward * forward);
        if (length < 0.01f)
        {
            return;
        }
        float scale = factor / Mathf.Max(1f, length);
        float yaw = Rotation.y * Mathf.Deg2Rad;
        float sin = Mathf.Sin(yaw), cos = Mathf.Cos(yaw);
        Motion.x += (forward * sin - strafe * cos) * scale;
        Motion.z += (forward * cos + strafe * sin) * scale;
    }

    private void UpdateAnimation()
    {
        if (Model == null || _animationTicks-- > 0)
        {
            return;
        }
        bool moving = Motion.x * Motion.x + Motion.z * Motion.z > 0.0001f;
        if (moving != Model.IsPlaying(Mob.WalkAnimation))
        {
            if (moving)
            {
                Model.Play(Mob.WalkAnimation, 1f, false);
            }
            else
            {
                Model.Stop();
            }
        }
    }

    /// <summary>
    /// Creatures that may despawn vanish at once beyond 128 blocks from the player, and now and
    /// then after 600 ticks beyond 32 blocks.
    /// </summary>
    private void DespawnEntity()
    {
        Player player = Player.Instance;
        if (!CanDespawn || player == null)
        {
            return;
        }
        float distance = (player.Position - Position).sqrMagnitude;
        if (distance > 128 * 128)
        {
            Dispose();
        }
        else if (distance < 32 * 32)
        {
            Age = 0;
        }
        else if (Age > 600 && Random.Range(0, 800) == 0)
        {
            Dispose();
        }
    }
}
