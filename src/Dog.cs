/*
 * Dog mob built directly on Mob; its AI covers swimming, panic, wandering, watching the player and
 * idle looking, with no mating or tempting.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;
 
public class Dog : Mob
{
	#region Constructors

	public Dog()
	{
		SetSize(0.9F, 1.2F);
	}

	#endregion

	#region Properties

	public override int MaxHealth
	{
		get
		{
			return 7;
		}
	}

	public override string Id
	{
		get
		{
			return "Dog";
		}
	}

	#endregion

	#region Methods

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.Dog.GetRandomItem();
    }

	protected override void AwakeInternal()
	{
	    // Assigned before the base call, unlike Chick, which overwrites its list afterwards.
	    _idleAnimations = new List<IAnimation>{ new ComplexIdleAnimation("Idle") };
		base.AwakeInternal();

		// The farm animals set AvoidsWater to true, but the dog paths through water.
		PathNavigate.AvoidsWater = false;
		Tasks.AddTask(0, new EntityAiSwimming(this));
		Tasks.AddTask(1, new EntityAiPanic(this, 0.48F));
		Tasks.AddTask(2, new EntityAiWander(this, 0.25F));
		Tasks.AddTask(3, new EntityAiWatchClosest(this, typeof(Player), 6.0F));
		Tasks.AddTask(4, new EntityAiLookIdle(this));
	}

	#endregion
}
