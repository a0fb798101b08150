using UnityEngine;

/// <summary>
/// A farm animal: fed its luring item while grown and rested it falls in love for 600 ticks and
/// looks for a partner; it prefers to walk on grass.
/// </summary>
public abstract class AnimalEntity : AgeableEntity
{
    private const short LoveTicks = 600;

    protected IAnimation _eatAnimation;

    private short _inLove;

    /// <summary>
    /// Ticks of love left; breeding particles show while it is above 0.
    /// </summary>
    public short InLove
    {
        get { return _inLove; }
        set
        {
            _inLove = value;
            SetBreedingParticlesEnabled(value > 0);
        }
    }

    public bool IsInLove
    {
        get { return _inLove > 0; }
    }

    /// <summary>
    /// Id of the item that lures the animal and makes it fall in love.
    /// </summary>
    public int LuringItemId { get; set; }

    public IAnimation EatGrassAnimation
    {
        get { return _eatAnimation; }
    }

    /// <summary>
    /// Feeds the animal the stack's item: when it is the luring item and the animal is grown,
    /// rested and not in love yet, one item is eaten and the animal falls in love.
    /// </summary>
    public bool Feed(ItemStack stack)
    {
        if (stack == null || stack.ItemId != LuringItemId || stack.StackSize == 0 || GrowingAge != 0 || IsInLove)
        {
            return false;
        }
        stack.StackSize--;
        InLove = LoveTicks;
        return true;
    }

    /// <summary>
    /// Eating grass makes a child grow up 1200 ticks sooner.
    /// </summary>
    public virtual void EatGrassBonus()
    {
        if (IsChild)
        {
            GrowingAge = Mathf.Min(GrowingAge + 1200, -1);
        }
    }

    public override float GetBlockPathWeight(Vector3i position)
    {
        Block ground = Map.GetBlockData(position + Vector3i.Down).Block;
        return ground != null && ground.Id == (byte)MC.Notchian.WorldBlockType.Dirt_and_grass ? 10f : base.GetBlockPathWeight(position);
    }

    /// <summary>
    /// A hurt animal is no longer in love.
    /// </summary>
    public override void DamageEntity(int damage, Entity source = null)
    {
        _inLove = 0;
        base.DamageEntity(damage, source);
    }

    public override void OnLivingUpdate()
    {
        base.OnLivingUpdate();
        if (_inLove > 0 && --_inLove == 0)
        {
            SetBreedingParticlesEnabled(false);
        }
    }
}
