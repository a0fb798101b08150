/*
 * Leap task. On one check in five, ShouldExecute allows a leap from the ground at a living target
 * 2 to 4 blocks away. StartExecuting sets the jump motion once, and the task runs until the mob
 * lands again.
 */
using UnityEngine;

/// <summary>
/// Now and then a creature on the ground leaps at its target when it is 2 to 4 blocks away.
/// </summary>
public class EntityAiLeapAtTarget : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _leapMotionY;

    public EntityAiLeapAtTarget(Mob mob, float leapMotionY)
    {
        _mob = mob;
        _leapMotionY = leapMotionY;
        // Value 5 sets bits 1 and 4.
        MutexBits = 5;
    }

    public override bool ShouldExecute()
    {
        LivingEntity target = _mob.AttackTarget;
        if (!IsAlive(target) || !_mob.IsGrounded)
        {
            return false;
        }
        float distance = DistanceSquared(_mob, target);
        return distance >= 4f && distance <= 16f && RandomInt(5) == 0;
    }

    public override bool ContinueExecuting()
    {
        return !_mob.IsGrounded;
    }

    public override void StartExecuting()
    {
        Vector3 delta = _mob.AttackTarget.Position - _mob.Position;
        float horizontal = Mathf.Sqrt(delta.x * delta.x + delta.z * delta.z);
        Vector3 motion = _mob.Motion;
        // Horizontal motion is the unit direction to the target times 0.4 plus a fifth of the
        // current motion: a still mob with its target 3 blocks along x gets (0.4, leapMotionY, 0).
        _mob.Motion = new Vector3(delta.x / horizontal * 0.4f + motion.x * 0.2f, _leapMotionY, delta.z / horizontal * 0.4f + motion.z * 0.2f);
    }
}
