/*
 * Sheep whose wool state lives in its SheepModel, since IsSheared reads and sets the model's mesh
 * swap. Shearing marks an adult as sheared and calls Mob.DoHarvest, and eating grass lets an adult
 * regrow its wool. An unsheared sheep drops one of item 35, GetResources returns a random count of
 * it, and breeding spawns a Lamb.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Tools;

public class Sheep : AnimalEntity
{
    public Sheep()
    {
        SetSize(0.9f, 1f);
    }

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.Sheep.GetRandomItem();
    }

    protected override void AwakeInternal()
    {
        // The idle list, eat animation and lure item are set before base.AwakeInternal, so they
        // exist while it runs.
        _idleAnimations = new List<IAnimation> {new SimpleIdleAnimation("Idle")};
        _eatAnimation = new EatAnimation();

        LuringItemId = 155;

        base.AwakeInternal();

        PathNavigate.AvoidsWater = true;

        Tasks.AddTask(0, new EntityAiSwimming(this));
        Tasks.AddTask(1, new EntityAiPanic(this, 0.58f));
        Tasks.AddTask(2, new EntityAiMate(this, 0.23f));
        Tasks.AddTask(3, new EntityAiTempt(this, 0.25f, LuringItemId, false));
        Tasks.AddTask(5, new EntityAiEatGrass(this));
        Tasks.AddTask(6, new EntityAiWander(this, 0.23f));
        Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof (Player), 6.0f));
        Tasks.AddTask(8, new EntityAiLookIdle(this));
    }

    public override List<ItemStack> GetLoot()
    {
        List<ItemStack> itemstacks = new List<ItemStack>();
        if (!IsSheared)
        {
            itemstacks.Add(new ItemStack(35, 1));
        }

        return itemstacks;
    }

    public override int MaxHealth
    {
        get { return 7; }
    }

    #region SheepOptions

    public override string Id
    {
        get { return "Sheep"; }
    }

    /// <summary>
    /// Hides the base Model behind a cast, which throws if the model is not a SheepModel.
    /// </summary>
    protected SheepModel Model
    {
        get { return (SheepModel) base.Model; }
    }

    public virtual bool IsSheared
    {
        get { return Model.IsShaved; }
        set { Model.IsShaved = value; }
    }

    public void Shear()
    {
        // Shearing a sheep twice throws, while shearing a child is ignored and leaves it
        // unsheared.
        if (IsSheared)
            throw new System.InvalidOperationException("Sheep already sheared");

        if (IsChild)
            return;

        IsSheared = true;
        
        Mob.DoHarvest(this);
    }
    #endregion

    public override List<ItemStack> GetResources()
    {
        var list = new List<ItemStack>();
        list.Add(new ItemStack(35, NGUITools.RandomRange(1, 3)));
        return list;
    }

    public override void EatGrassBonus()
    {
        // Only adults regrow wool; the base bonus runs for every sheep.
        if (!IsChild)
        {
            IsSheared = false;
        }

        base.EatGrassBonus();
    }

    public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
    {
        return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Lamb"), Position);
    }
}
