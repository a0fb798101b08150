/*
 * Return-home task. ShouldExecute records home and, once the squared block distance reaches the
 * squared search range, picks a random point toward home. StartExecuting paths there, and the task
 * runs until the path ends.
 */
using Assets.Scripts.Tools.PathFinding;

/// <summary>
/// A creature that strays more than its search range from where it first stood walks back
/// towards there.
/// </summary>
public class EntityAiMoveTowardsRestriction : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _speed;
    private Vector3i? _home;
    private Vector3i _target;

    public EntityAiMoveTowardsRestriction(Mob mob, float speed)
    {
        _mob = mob;
        _speed = speed;
        MutexBits = 1;
    }

    public override bool ShouldExecute()
    {
        if (_home == null)
        {
            // Home is the block where the mob stood at the first ShouldExecute call, and it is
            // never changed afterward.
            _home = _mob.Position3i;
        }
        if (Vector3i.DistanceSquared(_mob.Position3i, _home.Value) < _mob.SearchRange * _mob.SearchRange)
        {
            return false;
        }
        _target = RandomPositionGenerator.FindRandomTargetTowards(_mob, 16, 7, Vector3i.Map2UnityPosition(_home.Value));
        return true;
    }

    public override bool ContinueExecuting()
    {
        return !_mob.PathNavigate.NoPath;
    }

    public override void StartExecuting()
    {
        _mob.PathNavigate.TryMoveToXYZ(_target, _speed);
    }
}
