/// <summary>
/// A creature that attacks from a distance.
/// </summary>
public interface IRangedAttackMob
{
    void AttackEntityWithRangedAttack(LivingEntity target);
}
