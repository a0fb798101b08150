/*
 * Cow mob that sets its eating animation, lure item and AI tasks, drops randomised loot and breeds
 * by spawning a calf prefab at its own position.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;
 
public class Cow : AnimalEntity
{
	#region Constructors

	public Cow()
	{
		SetSize(1.2F, 1.2F);
	}

	#endregion

	#region Methods

	protected override void AwakeInternal()
	{
		// Assigned before the base call; LuringItemId is later passed to the tempt task.
		_eatAnimation = new EatAnimation();
		LuringItemId = 155;

		base.AwakeInternal();

		PathNavigate.AvoidsWater = true;
		// Priority 4 is left empty; Chick, Foal and Lamb put their follow-parent task there.
		Tasks.AddTask(0, new EntityAiSwimming(this));
		Tasks.AddTask(1, new EntityAiPanic(this, 0.48F));
		Tasks.AddTask(2, new EntityAiMate(this, 0.2F));
		Tasks.AddTask(3, new EntityAiTempt(this, 0.25F, LuringItemId, false));
		Tasks.AddTask(5, new EntityAiEatGrass(this));
		Tasks.AddTask(6, new EntityAiWander(this, 0.2F));
		Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof(Player), 6.0F));
		Tasks.AddTask(8, new EntityAiLookIdle(this));
	}

	protected override Material GetSkin()
	{
		return MaterialsLibrary.Instance.Cow.GetRandomItem();
	}

	public override List<ItemStack> GetLoot()
	{
		List<ItemStack> loot = new List<ItemStack>
		                       {
		                           new ItemStack(69, NGUITools.RandomRange(1, 3))
		                       };

		int chanceToDrop = NGUITools.RandomRange(0, 2);
		if (chanceToDrop != 0)
			loot.Add(new ItemStack(ItemSet.Instance[152]));
		return loot;
	}

	public override int MaxHealth
	{
		get
		{
			return 10;
		}
	}

	public override string Id
	{
		get
		{
			return "Cow";
		}
	}

	public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
	{
		return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Calf"), Position);
	}

	#endregion
}
