/*
 * Wolf chases and attacks at 1.4 times its MoveSpeed of 0.3, which is 0.42, and mates and wanders
 * at 0.3. Like Spider it leaps at targets and uses the light-level target task with 9. Unlike
 * Spider, its hurt-by-target task gets true.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Tools;

public class Wolf : PassiveMob
{
    public Wolf()
    {
        SetSize(1.2f, 1.1f);
    }

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.Wolf.GetRandomItem();
    }

    protected override void AwakeInternal()
    {
        _idleAnimations = new List<IAnimation> {new SimpleIdleAnimation("Idle"), new SimpleIdleAnimation("Idle2"), new ComplexIdleAnimation("Idle3")};
        AttackAnimation = new List<IAnimation> {new AttackSimpleAnimation()};

        base.AwakeInternal();

        // Set after base.AwakeInternal, so the tasks below are built with 0.3.
        MoveSpeed = 0.3f;
        PathNavigate.AvoidsWater = true;
        
        Tasks.AddTask(1, new EntityAiSwimming(this));
        Tasks.AddTask(3, new EntityAiLeapAtTarget(this,0.4f));
        Tasks.AddTask(4, new EntityAiAttackOnCollide(this, MoveSpeed * 1.4f, true));
        Tasks.AddTask(6, new EntityAiMate(this, MoveSpeed));
        Tasks.AddTask(7, new EntityAiWander(this, MoveSpeed));
        Tasks.AddTask(9, new EntityAiWatchClosest(this, typeof (Player), 8.0f));
        Tasks.AddTask(9, new EntityAiLookIdle(this));
        // The true argument here differs from Spider's false.
        TargetTasks.AddTask(1, new EntityAiHurtByTarget(this, true));
        TargetTasks.AddTask(2, new EntityAiNearestAttackableTargetByLightLevel(this, typeof (Player), 16.0f, 0, true, 9));
    }

    public override int MaxHealth
    {
        get { return 8; }
    }

    public override string Id
    {
        get { return "Wolf"; }
    }

    public override int AttackPoints
    {
        get { return 2; }
    }
}
