/*
 * Young sheep that follows a parent, is never sheared, drops nothing, has no idle animations and,
 * on each state-change notification, replaces itself with an adult sheep carrying its rotation and
 * motion.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class Lamb : Sheep
{
	#region Constructors

	public Lamb()
	{
		SetSize(0.7F, 0.7F);
	}

	#endregion

	#region Properties

	protected new ImportedModel Model
	{
		get
		{
			return base.Model;
		}
	}

	public override int MaxHealth
	{
		get
		{
			return 4;
		}
	}

	public override string Id
	{
		get
		{
			return "Lamb";
		}
	}

	public override bool IsSheared
	{
		get
		{
			return false;
		}
	}

	#endregion

	#region Methods

	protected override void AwakeInternal()
	{
		// A negative starting age set before the base call, the same value Chick and Foal use.
		GrowingAge = -24000;
		base.AwakeInternal();

        // Cleared after the base call, so any idle list the base set up is discarded.
        _idleAnimations = null;
		Tasks.AddTask(4, new EntityAiFollowParent(this, 0.25F));
        NotifyChangeMobState += OnMobGrows;
	}

    private void OnMobGrows()
    {
        var adult = MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Sheep"), Position);
        adult.Rotation = Rotation;
        adult.Motion = Motion;
        Dispose();
    }

	public override List<ItemStack> GetLoot()
	{
		return null;
	}

	public override List<ItemStack> GetResources()
	{
		return null;
	}

	#endregion
}
