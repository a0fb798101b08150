/*
 * Look-at task. On one check in fifty, ShouldExecute picks the nearest living entity of the type
 * within range, and StartExecuting sets a look time of 40 to 79 updates. UpdateTask turns toward
 * the target and counts down, and the task stops when time runs out or the target dies or leaves
 * range.
 */
using System;

/// <summary>
/// Now and then a creature watches the nearest entity of a kind within range for 2 to 4 seconds.
/// </summary>
public class EntityAiWatchClosest : EntityAiBase
{
    private readonly Mob _mob;
    private readonly Type _type;
    private readonly float _range;
    private LivingEntity _target;
    private int _lookTime;

    public EntityAiWatchClosest(Mob mob, Type type, float range)
    {
        _mob = mob;
        _type = type;
        _range = range;
        // Using bit 2 only lets this task run beside the bit-1 movement and targeting tasks.
        MutexBits = 2;
    }

    public override bool ShouldExecute()
    {
        if (RandomInt(50) != 0)
        {
            return false;
        }
        _target = FindNearest<LivingEntity>(_mob, _type, _range, e => true);
        return _target != null;
    }

    public override bool ContinueExecuting()
    {
        return IsAlive(_target) && DistanceSquared(_mob, _target) <= _range * _range && _lookTime > 0;
    }

    public override void StartExecuting()
    {
        _lookTime = 40 + RandomInt(40);
    }

    public override void ResetTask()
    {
        _target = null;
    }

    public override void UpdateTask()
    {
        _mob.LookHelper.SetLookPositionWithEntity(_target);
        _lookTime--;
    }
}
