/*
 * Shelter task for EntityMob creatures that avoid the sun. While such a creature stands in
 * sunlight, ShouldExecute asks the random position generator for a spot that is not an obstacle
 * and has sky light below the maximum. StartExecuting paths there, and the task runs until the
 * path ends.
 */
using Assets.Scripts.Tools.PathFinding;

/// <summary>
/// A creature afraid of the sun and standing in it runs to a nearby block under cover.
/// </summary>
public class EntityAiFleeSun : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _speed;
    private Vector3i _shelter;

    public EntityAiFleeSun(Mob mob, float speed)
    {
        _mob = mob;
        _speed = speed;
        // Bit 1 is shared with the panic, restriction and targeting tasks.
        MutexBits = 1;
    }

    public override bool ShouldExecute()
    {
        var monster = _mob as EntityMob;
        if (monster == null || !monster.AvoidsSun || !_mob.IsInSunlight)
        {
            return false;
        }
        // A candidate block counts as cover only if its sky light is below LightComputer.MaxLight.
        Vector3i? shelter = RandomPositionGenerator.FindRandomTarget(_mob, 10, 3, p => !Entity.Map.GetBlockData(p).IsObstacle && Entity.Map.GetBlockData(p).SkyLight < LightComputer.MaxLight);
        if (shelter == null)
        {
            return false;
        }
        _shelter = shelter.Value;
        return true;
    }

    public override bool ContinueExecuting()
    {
        return !_mob.PathNavigate.NoPath;
    }

    public override void StartExecuting()
    {
        _mob.PathNavigate.TryMoveToXYZ(_shelter, _speed);
    }
}
