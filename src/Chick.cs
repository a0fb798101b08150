/*
 * Young chicken that follows a parent and, on each state-change notification, swaps itself for an
 * adult chicken; its null loot and resources mean it drops nothing and lays no eggs.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;
 
public class Chick : Chicken
{
	#region Properties

	public override int MaxHealth
	{
		get
		{
			return 3;
		}
	}

	#endregion

	#region Methods

	protected override void AwakeInternal()
	{
		GrowingAge = -24000;
		base.AwakeInternal();

		// Priority 4 fills the gap Chicken leaves between tempting (3) and grass eating (5).
		Tasks.AddTask(4, new EntityAiFollowParent(this, 0.28f));

        // Set after the base call, replacing the flying idle animation Chicken installs.
        _idleAnimations = new List<IAnimation>{ new SimpleIdleAnimation("Idle") };
        NotifyChangeMobState += OnMobGrows;
	}

    private void OnMobGrows()
    {
        var adult = MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Chicken"), Position);
        adult.Rotation = Rotation;
        adult.Motion = Motion;
        Dispose();
    }

	public override List<ItemStack> GetLoot()
	{
		return null;
	}

	public override string Id
	{
		get
		{
			return "Chick";
		}
	}

	public override List<ItemStack> GetResources()
	{
		return null;
	}

	protected override Material GetSkin()
	{
		return MaterialsLibrary.Instance.Chick.GetRandomItem();
	}

	#endregion
}
