using System;

/// <summary>
/// A creature picks the nearest entity of a kind within range (that it sees, if sight is checked)
/// as its attack target; with a chance of n it looks only one time in n.
/// </summary>
public class EntityAiNearestAttackableTarget : EntityAiTarget
{
    private readonly Type _targetType;
    private readonly int _chance;
    private LivingEntity _target;

    public EntityAiNearestAttackableTarget(Mob mob, Type targetType, float range, int chance, bool checkSight)
        : base(mob, range, checkSight)
    {
        _targetType = targetType;
        _chance = chance;
    }

    public override bool ShouldExecute()
    {
        if (_chance > 0 && RandomInt(_chance) != 0)
        {
            return false;
        }
        _target = FindNearest<LivingEntity>(_mob, _targetType, _range, IsSuitableTarget);
        return _target != null;
    }

    public override void StartExecuting()
    {
        _mob.AttackTarget = _target;
        base.StartExecuting();
    }
}
