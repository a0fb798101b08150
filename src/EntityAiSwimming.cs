/// <summary>
/// Keeps a creature afloat: in water it jumps most ticks.
/// </summary>
public class EntityAiSwimming : EntityAiBase
{
    private readonly Mob _mob;

    public EntityAiSwimming(Mob mob)
    {
        _mob = mob;
        MutexBits = 4;
    }

    public override bool ShouldExecute()
    {
        return _mob.IsInWater;
    }

    public override void UpdateTask()
    {
        if (RandomInt(10) < 8)
        {
            _mob.JumpHelper.SetJumping();
        }
    }
}
