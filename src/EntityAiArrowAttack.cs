/*
 * Ranged attack task for a host that must be both an IRangedAttackMob and a Mob, since the
 * constructor casts it. ShouldExecute caches the attack target, UpdateTask moves toward it or
 * holds position, looks at it and counts down a shot timer, and ResetTask clears the target and
 * both counters. Shots happen only through the host's ranged attack callback.
 */
using UnityEngine;

/// <summary>
/// A ranged attacker walks until its target is within range and has been in sight for a second,
/// then attacks it at intervals between the minimum and maximum, longer the farther it is.
/// </summary>
public class EntityAiArrowAttack : EntityAiBase
{
    private readonly IRangedAttackMob _host;
    private readonly Mob _mob;
    private readonly float _speed;
    private readonly int _minInterval;
    private readonly int _maxInterval;
    private readonly float _range;
    private LivingEntity _target;
    private int _seeTime;
    /// <summary>
    /// -1 means no shot is scheduled, so the first update sets the timer to the interval instead of
    /// firing.
    /// </summary>
    private int _attackTime = -1;

    public EntityAiArrowAttack(IRangedAttackMob host, float speed, int minInterval, int maxInterval, float range)
    {
        _host = host;
        _mob = (Mob)host;
        _speed = speed;
        _minInterval = minInterval;
        _maxInterval = maxInterval;
        _range = range;
        MutexBits = 3;
    }

    public override bool ShouldExecute()
    {
        _target = _mob.AttackTarget;
        return IsAlive(_target);
    }

    public override bool ContinueExecuting()
    {
        // The task keeps running while a path remains even after the target is gone, and
        // UpdateTask then returns early.
        return ShouldExecute() || !_mob.PathNavigate.NoPath;
    }

    public override void ResetTask()
    {
        _target = null;
        _seeTime = 0;
        _attackTime = -1;
    }

    public override void UpdateTask()
    {
        if (!IsAlive(_target))
        {
            return;
        }
        float distance = DistanceSquared(_mob, _target);
        bool canSee = _mob.EntitySenses.CanSee(_target, false);
        _seeTime = canSee ? _seeTime + 1 : 0;
        if (distance <= _range * _range && _seeTime >= 20)
        {
            _mob.PathNavigate.ClearPathEntity();
        }
        else
        {
            _mob.PathNavigate.TryMoveToEntity(_target, _speed);
        }
        _mob.LookHelper.SetLookPositionWithEntity(_target);
        // distance is squared, so Sqrt gives the real distance: with range 15, intervals 20 to 60
        // and distance 7.5, the interval is floor(0.5 × 40 + 20) = 40 ticks.
        int interval = Mathf.FloorToInt(Mathf.Sqrt(distance) / _range * (_maxInterval - _minInterval) + _minInterval);
        // If the timer reaches zero while the target is out of range or sight, no shot is fired
        // and the timer stays at zero. It drops to -1 on the next update and is then reset to the
        // interval.
        if (--_attackTime == 0)
        {
            if (distance <= _range * _range && canSee)
            {
                _host.AttackEntityWithRangedAttack(_target);
                _attackTime = interval;
            }
        }
        else if (_attackTime < 0)
        {
            _attackTime = interval;
        }
    }
}
