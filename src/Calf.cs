using System.Collections.Generic;

/// <summary>
/// A cow's child: it follows its parents and grows up into a cow.
/// </summary>
public class Calf : Cow
{
    public Calf()
    {
        SetSize(0.6F, 0.6F);
    }

    public override int MaxHealth
    {
        get { return 5; }
    }

    public override string Id
    {
        get { return "Calf"; }
    }

    protected override void AwakeInternal()
    {
        GrowingAge = -24000;
        base.AwakeInternal();

        Tasks.AddTask(4, new EntityAiFollowParent(this, 0.25F));
        NotifyChangeMobState += OnMobGrows;
    }

    /// <summary>
    /// Replaces the calf with a cow that keeps its rotation and motion.
    /// </summary>
    private void OnMobGrows()
    {
        Mob cow = MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Cow"), Position);
        cow.Rotation = Rotation;
        cow.Motion = Motion;
        Dispose();
    }

    /// <summary>
    /// Calves drop nothing.
    /// </summary>
    public override List<ItemStack> GetLoot()
    {
        return null;
    }
}
