/*
 * Turkey is an animal with lure item 153 and, unlike Pig and Sheep, no eat-grass task. It always
 * drops exactly one of item 161. Breeding spawns another full Turkey, because CreateChild looks up
 * the prefab by the turkey's own Id.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;

public class Turkey : AnimalEntity
{
    public Turkey()
    {
        SetSize(0.8f, 1f);
    }

    protected override UnityEngine.Material GetSkin()
    {
        return MaterialsLibrary.Instance.Turkey.GetRandomItem();
    }

    protected override void AwakeInternal()
    {
        LuringItemId = 153;

        base.AwakeInternal();

        // The idle list is assigned after base.AwakeInternal, whereas Pig and Sheep set theirs
        // before the base call.
        _idleAnimations = new List<IAnimation> {new IdleComplexFlyAnimation(), new SimpleIdleAnimation("Idle")};

        PathNavigate.AvoidsWater = true;

        Tasks.AddTask(0, new EntityAiSwimming(this));
        Tasks.AddTask(1, new EntityAiPanic(this, 0.48f));
        Tasks.AddTask(2, new EntityAiMate(this, 0.2f));
        Tasks.AddTask(3, new EntityAiTempt(this, 0.25f, LuringItemId, false));
        Tasks.AddTask(6, new EntityAiWander(this, 0.2f));
        Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof (Player), 6.0f));
        Tasks.AddTask(8, new EntityAiLookIdle(this));
    }

    public override int MaxHealth
    {
        get { return 5; }
    }

    public override string Id
    {
        get { return "Turkey"; }
    }

    public override List<ItemStack> GetLoot()
    {
        return new List<ItemStack>() {new ItemStack(161, 1)};
    }

    public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
    {
        // Id is "Turkey", so the child is an adult turkey rather than a separate young prefab.
        return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById(Id), Position);
    }
}
