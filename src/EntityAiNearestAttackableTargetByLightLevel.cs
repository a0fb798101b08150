using System;
using UnityEngine;

/// <summary>
/// Like the nearest attackable target, but only while the light where the creature stands is at
/// most the given level: such creatures turn hostile in the dark.
/// </summary>
public class EntityAiNearestAttackableTargetByLightLevel : EntityAiNearestAttackableTarget
{
    private readonly int _lightLevel;

    public EntityAiNearestAttackableTargetByLightLevel(Mob mob, Type targetType, float range, int chance, bool checkSight, int lightLevel)
        : base(mob, targetType, range, chance, checkSight)
    {
        _lightLevel = lightLevel;
    }

    public override bool ShouldExecute()
    {
        return IsDark() && base.ShouldExecute();
    }

    public override bool ContinueExecuting()
    {
        return IsDark() && base.ContinueExecuting();
    }

    private bool IsDark()
    {
        BlockData data = Entity.Map.GetBlockData(_mob.Position3i);
        return Mathf.Max(data.SkyLight + SunLightController.CurrentLightLevelOffset, data.BlockLight) <= _lightLevel;
    }
}
