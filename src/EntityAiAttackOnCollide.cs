/*
 * Melee chase task. ShouldExecute needs a living target of the optional type and a path to it, and
 * StartExecuting sets off along that path. UpdateTask re-paths every few updates and strikes when
 * close, and ResetTask drops the path. With long memory, ContinueExecuting ignores a lost path and
 * UpdateTask re-paths even without sight.
 */
using System;

/// <summary>
/// A creature chases its attack target (of a kind, if given) and strikes it once a second when
/// within reach. With a long memory it keeps chasing a target it cannot see or reach.
/// </summary>
public class EntityAiAttackOnCollide : EntityAiBase
{
    private readonly Mob _mob;
    private readonly Type _targetType;
    private readonly float _speed;
    private readonly bool _longMemory;
    private int _attackTick;
    private int _repathDelay;

    public EntityAiAttackOnCollide(Mob mob, float speed, bool longMemory) : this(mob, null, speed, longMemory)
    {
    }

    public EntityAiAttackOnCollide(Mob mob, Type targetType, float speed, bool longMemory)
    {
        _mob = mob;
        _targetType = targetType;
        _speed = speed;
        _longMemory = longMemory;
        MutexBits = 3;
    }

    public override bool ShouldExecute()
    {
        LivingEntity target = _mob.AttackTarget;
        return IsAlive(target) && (_targetType == null || _targetType.IsInstanceOfType(target)) &&
            _mob.PathNavigate.GetPathToEntity(target) != null;
    }

    public override bool ContinueExecuting()
    {
        LivingEntity target = _mob.AttackTarget;
        return IsAlive(target) && (_longMemory || !_mob.PathNavigate.NoPath);
    }

    public override void StartExecuting()
    {
        _mob.PathNavigate.TryMoveToEntity(_mob.AttackTarget, _speed);
        _repathDelay = 0;
    }

    public override void ResetTask()
    {
        _mob.PathNavigate.ClearPathEntity();
    }

    public override void UpdateTask()
    {
        LivingEntity target = _mob.AttackTarget;
        _mob.LookHelper.SetLookPositionWithEntity(target);
        if ((_longMemory || _mob.EntitySenses.CanSee(target, false)) && --_repathDelay <= 0)
        {
            // RandomInt(7) gives 0 to 6, so the next re-path waits 4 to 10 updates.
            _repathDelay = 4 + RandomInt(7);
            _mob.PathNavigate.TryMoveToEntity(target, _speed);
        }
        // The cooldown counts down on every update, even while out of reach, and never goes below
        // zero.
        _attackTick = Math.Max(_attackTick - 1, 0);
        // This is compared with the squared distance: a mob of width 0.6 against a target of width
        // 0.6 gives 1.2 × 1.2 + 0.6 = 2.04, about 1.43 blocks.
        float reach = _mob.Width * 2f * _mob.Width * 2f + target.Width;
        if (DistanceSquared(_mob, target) <= reach && _attackTick == 0)
        {
            // 20 updates must pass between strikes.
            _attackTick = 20;
            _mob.AttackEntityAsMob(target);
        }
    }
}
