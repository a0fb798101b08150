/// <summary>
/// In the daytime a creature's paths stop short of the open sky.
/// </summary>
public class EntityAiRestrictSun : EntityAiBase
{
    private readonly Mob _mob;

    public EntityAiRestrictSun(Mob mob)
    {
        _mob = mob;
    }

    public override bool ShouldExecute()
    {
        return TimeController.Instance != null && TimeController.Instance.IsDaytime;
    }

    public override void StartExecuting()
    {
        _mob.PathNavigate.AvoidSun = true;
    }

    public override void ResetTask()
    {
        _mob.PathNavigate.AvoidSun = false;
    }
}
