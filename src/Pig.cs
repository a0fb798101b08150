/*
 * Pig is an animal with lure item 166 and eight AI tasks registered under the numbers 0 to 8,
 * skipping 4. Its loot is item 68 with a count from NGUITools.RandomRange(1, 3). Breeding spawns a
 * Piglet at the pig's own position.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;

public class Pig : AnimalEntity
{
    public Pig()
    {
        SetSize(0.6f, 0.56f);
    }

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.Pig.GetRandomItem();
    }

    protected override void AwakeInternal()
    {
        // The idle list and the lure item are set before base.AwakeInternal, so they are already
        // in place while it runs.
        _idleAnimations = new List<IAnimation> {new ComplexIdleAnimation("Idle")};

        LuringItemId = 166;

        base.AwakeInternal();

        Tasks.AddTask(0, new EntityAiSwimming(this));
        Tasks.AddTask(1, new EntityAiPanic(this, 0.48f));
        Tasks.AddTask(2, new EntityAiMate(this, 0.25f));
        Tasks.AddTask(3, new EntityAiTempt(this, 0.3f, LuringItemId, false));
        Tasks.AddTask(5, new EntityAiEatGrass(this));
        Tasks.AddTask(6, new EntityAiWander(this, 0.25f));
        Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof (Player), 6.0f));
        Tasks.AddTask(8, new EntityAiLookIdle(this));
    }

    public override List<ItemStack> GetLoot()
    {
        var itemstacks = new List<ItemStack>();
        itemstacks.Add(new ItemStack(68, NGUITools.RandomRange(1, 3)));

        return itemstacks;
    }

    public override int MaxHealth
    {
        get { return 7; }
    }

    public override string Id
    {
        get { return "Pig"; }
    }

    public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
    {
        // The child comes from the Piglet prefab, not from a copy of this Pig.
        return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Piglet"), Position);
    }
}
