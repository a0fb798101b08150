/*
 * Panic task. While the mob has a revenge target, ShouldExecute picks a random point from the
 * position generator and StartExecuting paths there at the given speed. The task runs until the
 * path ends.
 */
using Assets.Scripts.Tools.PathFinding;

/// <summary>
/// A creature hurt in the last 100 ticks runs to a random place nearby.
/// </summary>
public class EntityAiPanic : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _speed;
    private Vector3i _target;

    public EntityAiPanic(Mob mob, float speed)
    {
        _mob = mob;
        _speed = speed;
        // Bit 1 is shared with the shelter, restriction and targeting tasks.
        MutexBits = 1;
    }

    public override bool ShouldExecute()
    {
        if (_mob.RevengeTarget == null)
        {
            return false;
        }
        _target = RandomPositionGenerator.FindRandomTarget(_mob, 5, 4);
        return true;
    }

    public override void StartExecuting()
    {
        _mob.PathNavigate.TryMoveToXYZ(_target, _speed);
    }

    public override bool ContinueExecuting()
    {
        return !_mob.PathNavigate.NoPath;
    }
}
