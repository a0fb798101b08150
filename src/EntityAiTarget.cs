/// <summary>
/// Base of the tasks that choose whom a creature attacks. The target is kept while it lives,
/// stays within range and (when sight is checked) is not out of sight for 60 ticks.
/// </summary>
public abstract class EntityAiTarget : EntityAiBase
{
    protected readonly Mob _mob;
    protected readonly float _range;
    private readonly bool _checkSight;
    private int _unseenTicks;

    protected EntityAiTarget(Mob mob, float range, bool checkSight)
    {
        _mob = mob;
        _range = range;
        _checkSight = checkSight;
        MutexBits = 1;
    }

    public override bool ContinueExecuting()
    {
        LivingEntity target = _mob.AttackTarget;
        if (!IsAlive(target) || DistanceSquared(_mob, target) > _range * _range)
        {
            return false;
        }
        if (_checkSight)
        {
            _unseenTicks = _mob.EntitySenses.CanSee(target, false) ? 0 : _unseenTicks + 1;
        }
        return _unseenTicks <= 60;
    }

    public override void StartExecuting()
    {
        _unseenTicks = 0;
    }

    public override void ResetTask()
    {
        _mob.AttackTarget = null;
    }

    protected bool IsSuitableTarget(LivingEntity target)
    {
        return IsAlive(target) && target != _mob && (!_checkSight || _mob.EntitySenses.CanSee(target, false));
    }
}
