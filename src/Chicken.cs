/*
 * Adult chicken that registers its AI tasks, lays eggs on a random timer, glides when falling and
 * breeds by spawning a chick. OnLivingUpdate counts the egg timer down once per update, for adults
 * only, and calls LayEgg, which drops whatever GetResources returns; a subclass returning null
 * lays nothing.
 */
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;
 
public class Chicken : AnimalEntity
{
	#region Fields

	private int _timeUntilNextEgg;

	#endregion

	#region Constructors

	public Chicken()
	{
		SetSize(0.5F, 0.7F);
	}

	#endregion

	#region Methods

	protected override Material GetSkin()
	{
		return MaterialsLibrary.Instance.Chicken.GetRandomItem();
	}

	protected override void AwakeInternal()
	{
		// Set before the base call and passed below to the tempt task as the luring item.
		LuringItemId = 153;

		base.AwakeInternal();

        _idleAnimations = new List<IAnimation>{ new IdleSimpleFlyAnimation() };
		// Integer Random.Range excludes its top, so the next egg comes after 6000 to 11999
		// updates.
		_timeUntilNextEgg = Random.Range(0, 6000) + 6000;

		PathNavigate.AvoidsWater = true;
		Tasks.AddTask(0, new EntityAiSwimming(this));
		Tasks.AddTask(1, new EntityAiPanic(this, 0.48F));
		Tasks.AddTask(2, new EntityAiMate(this, 0.25F));
		Tasks.AddTask(3, new EntityAiTempt(this, 0.25F, LuringItemId, false));
		Tasks.AddTask(5, new EntityAiEatGrass(this));
		Tasks.AddTask(6, new EntityAiWander(this, 0.25F));
		Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof(Player), 6.0F));
		Tasks.AddTask(8, new EntityAiLookIdle(this));
	}

	public override List<ItemStack> GetLoot()
	{
		List<ItemStack> loot = new List<ItemStack>
		                       {
		                           new ItemStack(161, 1)
		                       };
		int chanceToDrop = NGUITools.RandomRange(0, 2);
		if (chanceToDrop != 0)
			loot.Add(new ItemStack(ItemSet.Instance[163]));
		return loot;
	}

	public override int MaxHealth
	{
		get
		{
			return 5;
		}
	}

	public override string Id
	{
		get
		{
			return "Chicken";
		}
	}

	public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
	{
		// The partner argument is ignored; the chick appears at this parent's position.
		return (AgeableEntity)MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Chick"), Position);
	}

	public override void OnLivingUpdate()
	{
		base.OnLivingUpdate();
		// Each airborne update with downward motion keeps 60% of it, e.g. -1.0 becomes -0.6 and
		// then -0.36, giving a slow glide.
		if (!IsGrounded && Motion.y < 0.0F)
			Motion.y *= 0.6F;

		if (!IsChild)
		{
			_timeUntilNextEgg--;
			if (_timeUntilNextEgg <= 0)
			{
				LayEgg();
				_timeUntilNextEgg = Random.Range(0, 6000) + 6000;
			}
		}
	}

	/// <summary>
	/// Empty override, so a fall runs none of the base fall handling.
	/// </summary>
	protected override void Fall(float fallDistance)
	{}

	private void LayEgg()
	{
		List<ItemStack> eggsToDrop = GetResources();
		if (eggsToDrop == null)
			return;

		foreach (var eggStack in eggsToDrop)
			Entity.Map.SurvivalController.AddDroppableItem(eggStack, Position, true);
	}

	public override List<ItemStack> GetResources()
	{
		List<ItemStack> eggs = new List<ItemStack>{new ItemStack(164, 1)};
		return eggs;
	}

	#endregion
}
