/*
 * About one check in 120 the creature takes a spot from
 * RandomPositionGenerator.FindRandomTarget(mob, 10, 7), walks there at its speed, and runs until
 * its navigator has no path.
 */
using Assets.Scripts.Tools.PathFinding;

/// <summary>
/// Now and then a creature walks to a place it likes within 10 blocks.
/// </summary>
public class EntityAiWander : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _speed;
    private Vector3i _target;

    public EntityAiWander(Mob mob, float speed)
    {
        _mob = mob;
        _speed = speed;
        // EntityAiTarget also uses bit 1, so in EntityAITasks.CanUse the one with the larger
        // priority number gives way.
        MutexBits = 1;
    }

    public override bool ShouldExecute()
    {
        if (RandomInt(120) != 0)
        {
            return false;
        }
        _target = RandomPositionGenerator.FindRandomTarget(_mob, 10, 7);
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
