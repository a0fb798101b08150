/*
 * Horse mob that sets its lure item, eating animation and AI tasks, drops an item only on a random
 * roll and breeds by spawning a foal prefab at its own position.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;
 
public class Horse : AnimalEntity
{
    #region Constructors

	public Horse()
	{
		SetSize(1.65F, 1.75F);
	}

	#endregion

	#region Methods

	protected override void AwakeInternal()
	{
		LuringItemId = 155;
		_eatAnimation = new EatAnimation();

        base.AwakeInternal();

		PathNavigate.AvoidsWater = true;
		// Priority 4 stays free for the follow-parent task that Foal adds.
		Tasks.AddTask(0, new EntityAiSwimming(this));
		// A panic speed of 0.58 is above the 0.48 used by the cow and chicken.
		Tasks.AddTask(1, new EntityAiPanic(this, 0.58F));
		Tasks.AddTask(2, new EntityAiMate(this, 0.2F));
		Tasks.AddTask(3, new EntityAiTempt(this, 0.25F, LuringItemId, false));
		Tasks.AddTask(5, new EntityAiEatGrass(this));
		Tasks.AddTask(6, new EntityAiWander(this, 0.2F));
		Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof(Player), 6.0F));
		Tasks.AddTask(8, new EntityAiLookIdle(this));
	}

	protected override Material GetSkin()
	{
		return MaterialsLibrary.Instance.Horse.GetRandomItem();
	}

	public override List<ItemStack> GetLoot()
	{
		// The list may stay empty: item 152 is added only when the roll is not 0.
		List<ItemStack> loot = new List<ItemStack>();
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
			return "Horse";
		}
	}

	public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
	{
		return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Foal"), Position);
	}

	#endregion
}
