/*
 * Mob that can climb, since IsOnLadder is true whenever it collides horizontally. It leaps at
 * targets, attacks on collision and strikes back when hurt. Its target task takes Player, a range
 * of 16.0 and a light level of 9. Loot is up to two of item 172, plus item 173 one time in three
 * when rare drops are allowed.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Tools;

public class Spider : PassiveMob
{
    public Spider()
    {
        SetSize(1.2f, 0.4f);
    }

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.Spider.GetRandomItem();
    }

    protected override void AwakeInternal()
    {
        _idleAnimations = new List<IAnimation> {new EmptyAnimation()};
        AttackAnimation = new List<IAnimation> {new AttackSimpleAnimation()};

        base.AwakeInternal();

        // MoveSpeed is set after base.AwakeInternal and then passed to the attack and wander
        // tasks.
        MoveSpeed = 0.5f;
        PathNavigate.AvoidsWater = true;

        Tasks.AddTask(1, new EntityAiSwimming(this));
        Tasks.AddTask(3, new EntityAiLeapAtTarget(this,0.4f));
        Tasks.AddTask(4, new EntityAiAttackOnCollide(this, MoveSpeed, true));
        Tasks.AddTask(7, new EntityAiWander(this, MoveSpeed));
        Tasks.AddTask(9, new EntityAiLookIdle(this));
        TargetTasks.AddTask(1, new EntityAiHurtByTarget(this, false));
        TargetTasks.AddTask(2, new EntityAiNearestAttackableTargetByLightLevel(this, typeof (Player), 16.0f, 0, true, 9));
    }

    public override int MaxHealth
    {
        get { return 16; }
    }

    public override string Id
    {
        get { return "Spider"; }
    }

    public override List<ItemStack> GetLoot()
    {
        List<ItemStack> itemstacks = new List<ItemStack>();
        // A count of 0 adds no stack at all.
        byte count = (byte)NGUITools.RandomRange(0, 2);
        if (count != 0)
        {
            itemstacks.Add(new ItemStack(ItemSet.Instance[172], count));
        }

        // Random.Range(0, 3) yields 0, 1 or 2, so the rare item drops one time in three.
        if (CanDropRareItems && Random.Range(0, 3) == 0)
        {
            itemstacks.Add(new ItemStack(ItemSet.Instance[173], 1));
        }

        return itemstacks;
    }

    public override int AttackPoints
    {
        get { return 2; }
    }

    public override bool IsOnLadder
    {
        get { return IsCollidedHorizontally; }
    }
}
