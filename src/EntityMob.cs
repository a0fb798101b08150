/// <summary>
/// A hostile monster: it spawns in the dark, may despawn far from the player, and some burn in
/// sunlight.
/// </summary>
public abstract class EntityMob : Mob
{
    private int _sunTicks;

    public override CreatureType CreatureType
    {
        get { return CreatureType.Monster; }
    }

    protected virtual bool IsAfraidOfSunlight
    {
        get { return false; }
    }

    /// <summary>
    /// Whether the creature flees the sun.
    /// </summary>
    public bool AvoidsSun
    {
        get { return IsAfraidOfSunlight; }
    }

    protected override bool CanDespawn
    {
        get { return true; }
    }

    /// <summary>
    /// The item a kill rarely drops.
    /// </summary>
    public abstract ItemStack GetRareDropItem();

    public override int GetMinRequiredSpawnLight()
    {
        return 1;
    }

    public override int GetMaxRequiredSpawnLight()
    {
        return 7;
    }

    /// <summary>
    /// Monsters like dark places.
    /// </summary>
    public override float GetBlockPathWeight(Vector3i position)
    {
        return -base.GetBlockPathWeight(position);
    }

    /// <summary>
    /// A monster afraid of the sun loses 1 health a second in it.
    /// </summary>
    public override void OnLivingUpdate()
    {
        base.OnLivingUpdate();
        if (IsAfraidOfSunlight && enabled && IsInSunlight)
        {
            if (++_sunTicks % 20 == 0)
            {
                DamageEntity(1);
            }
        }
        else
        {
            _sunTicks = 0;
        }
    }
}
