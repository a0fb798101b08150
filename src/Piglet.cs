/*
 * Young pig that starts with GrowingAge -24000 and follows a parent. When its state changes, it
 * replaces itself with a full Pig that keeps the same position, rotation and motion.
 */
using Assets.Scripts.Tools;

public class Piglet : Pig
{
    public Piglet()
    {
        SetSize(0.45f, 0.45f);
    }

    protected override void AwakeInternal()
    {
        GrowingAge = -24000;

        base.AwakeInternal();

        // Clears the idle list that Pig.AwakeInternal just set.
        _idleAnimations = null;

        Tasks.AddTask(4, new EntityAiFollowParent(this, 0.28f));
        NotifyChangeMobState += OnMobGrows;
    }

    void OnMobGrows()
    {
        Mob mob = MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Pig"), Position);
        mob.Rotation = Rotation;
        mob.Motion = Motion;
        // Dispose comes after Rotation and Motion have been copied to the new Pig.
        Dispose();
    }

    public override int MaxHealth
    {
        get { return 4; }
    }

    public override string Id
    {
        get { return "Piglet"; }
    }
}
