/*
 * Configures a zombie mob. On awake it fills in its idle and attack animations, calls the base
 * setup, then sets its speed and registers its AI and targeting tasks by priority number. It also
 * rolls loot, with a small chance of a rare item. An attack runs as a coroutine that turns the
 * zombie toward its target before the sound plays and damage is applied.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Zombie : EntityMob
{
	public Zombie()
	{
	}

	/// <summary>
	/// The animation lists are assigned before base.AwakeInternal, and the speed and tasks are set
	/// up after it.
	/// </summary>
	protected override void AwakeInternal()
	{
		var idle = new List<IAnimation>();
		idle.Add(new ComplexIdleAnimation("Idle"));
		_idleAnimations = idle;
		var attack = new List<IAnimation>();
		attack.Add(new AttackSimpleAnimation());
		AttackAnimation = attack;
		base.AwakeInternal();
		// The tasks below receive MoveSpeed as a float value, so each keeps 0.23 even if MoveSpeed
		// changes later.
		MoveSpeed = 0.23f;
		PathNavigate.CanPassClosedWoodenDoors = true;
		Tasks.AddTask(0, new EntityAiSwimming(this));
		Tasks.AddTask(1, new EntityAiRestrictSun(this));
		Tasks.AddTask(2, new EntityAiFleeSun(this, MoveSpeed));
		Tasks.AddTask(3, new EntityAiBreakDoor(this));
		// The attack chase runs at 1.5 times the walk speed: 0.23 × 1.5 = 0.345.
		Tasks.AddTask(4, new EntityAiAttackOnCollide(this, typeof(Player), MoveSpeed * 1.5f, false));
		Tasks.AddTask(5, new EntityAiMoveTowardsRestriction(this, MoveSpeed));
		Tasks.AddTask(6, new EntityAiWander(this, MoveSpeed));
		Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof(Player), 8f));
		// Two tasks share priority 7, so watching the closest player and idle looking are
		// registered at the same level.
		Tasks.AddTask(7, new EntityAiLookIdle(this));
		TargetTasks.AddTask(1, new EntityAiHurtByTarget(this, false));
		TargetTasks.AddTask(2, new EntityAiNearestAttackableTarget(this, typeof(Player), 16f, 0, true));
	}

	protected override Material GetSkin()
	{
		return Assets.Scripts.Tools.Tools.GetRandomItem<Material>(MaterialsLibrary.Instance.Zombie);
	}

	public override string Id
	{
		get
		{
			return "Zombie";
		}
	}

	public override int MaxHealth
	{
		get
		{
			return 20;
		}
	}

	protected override bool IsAfraidOfSunlight
	{
		get
		{
			return true;
		}
	}

	public override List<ItemStack> GetLoot()
	{
		var list = new List<ItemStack>();
		// When the roll gives zero, no regular loot stack is added.
		var lootCount = (byte)NGUITools.RandomRange(0, 2);

		if (lootCount != 0)
		{
			list.Add(new ItemStack(ItemSet.Instance[70], lootCount));
		}

		// Random.Range with int arguments excludes the maximum, so 0..199 is drawn and values
		// below 5 hit: a 5-in-200 chance, or 2.5%.
		if (CanDropRareItems && Random.Range(0, 200) < 5 && GetRareDropItem() is ItemStack item && item != null)
		{
			list.Add(item);
		}

		return list;
	}

	public override ItemStack GetRareDropItem()
	{
		// Three int outcomes, 0, 1 and 2, each map to one rare item with count 1 and data 0.
		switch (Random.Range(0, 3))
		{
			case 0: return new ItemStack(ItemSet.Instance[107], 1, 0);
			case 1: return new ItemStack(ItemSet.Instance[166], 1, 0);
			case 2: return new ItemStack(ItemSet.Instance[168], 1, 0);
		}

		return null;
	}

	#region Zombie's attack

	/// <summary>
	/// Stops the current model animation and plays a random attack clip when one exists. It then
	/// turns the zombie toward the target on the horizontal plane only, by using its own height for
	/// the target point.
	/// </summary>
	protected IEnumerator Attack(Entity entity)
	{
		Model.Stop();

		if (AttackAnimation != null && AttackAnimation.Count() > 0)
		{
			Model.Play(Assets.Scripts.Tools.Tools.GetRandomItem<IAnimation>(AttackAnimation).GetAnimation());
		}

		// rotation to player
		var newRotation = Quaternion.LookRotation(new Vector3(entity.Position.x, Position.y, entity.Position.z) - Position).eulerAngles;

		// The sound and the damage wait until the Rotate coroutine finishes, so the hit lands
		// after the turn.
		yield return StartCoroutine(Rotate(newRotation));

		PlayAttackSound();
		entity.DamageEntity(AttackPoints, this);
	}

	/// <summary>
	/// Attacks for the specified entity as a mob.
	/// </summary>
	public override void AttackEntityAsMob(Entity entity)
	{
		// Returns at once; the attack itself runs over later frames.
		StartCoroutine(Attack(entity));
	}

	#endregion
}
