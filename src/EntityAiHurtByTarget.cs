/// <summary>
/// A creature attacks whoever hurt it; calling for help, its kind within range join in.
/// </summary>
public class EntityAiHurtByTarget : EntityAiTarget
{
    private readonly bool _callForHelp;

    /// <summary>
    /// With range 16 and no sight check, the target is kept within 16 blocks and helpers are
    /// gathered from the same radius.
    /// </summary>
    public EntityAiHurtByTarget(Mob mob, bool callForHelp) : base(mob, 16f, false)
    {
        _callForHelp = callForHelp;
    }

    public override bool ShouldExecute()
    {
        return IsSuitableTarget(_mob.RevengeTarget);
    }

    public override void StartExecuting()
    {
        LivingEntity target = _mob.RevengeTarget;
        _mob.AttackTarget = target;
        if (_callForHelp)
        {
            foreach (Mob other in Entity.GetEntitiesInRange<Mob>(_mob.Position, _range))
            {
                // Only mobs of exactly the same class with no target yet join in; mobs already
                // fighting keep their own target.
                if (other != _mob && other.GetType() == _mob.GetType() && other.AttackTarget == null)
                {
                    other.AttackTarget = target;
                }
            }
        }
        // The base call resets the unseen counter.
        base.StartExecuting();
    }
}
