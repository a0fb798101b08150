/*
 * Base for mobs that attack in response. Targeting a player sets IsAngry. An attack runs as a
 * coroutine that plays a random attack clip and waits for its length, then plays the sound and
 * deals AttackPoints damage.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Tools;
using UnityEngine;

public abstract class PassiveMob : AnimalEntity
{
    public virtual bool IsAngry { get; set; }

    protected IEnumerator Attack(Entity entity)
    {
        Model.Stop();
        // With no attack clips the damage lands at once, with no wait.
        if (AttackAnimation != null && AttackAnimation.Count() > 0)
        {
            yield return new WaitForSeconds(Model.Play(AttackAnimation.GetRandomItem().GetAnimation()));
        }

        PlayAttackSound();

        entity.DamageEntity(AttackPoints, this);
    }

    public override void AttackEntityAsMob(Entity entity)
    {
        StartCoroutine(Attack(entity));
    }

    public override LivingEntity AttackTarget
    {
        set
        {
            // IsAngry is only ever set to true here; other targets leave it unchanged.
            if (value is Player)
            {
                IsAngry = true;
            }

            base.AttackTarget = value;
        }
    }

    public override int GetMinRequiredSpawnLight()
    {
        return 1;
    }

    public override int GetMaxRequiredSpawnLight()
    {
        return 15;
    }

    public override AgeableEntity CreateChild(AgeableEntity ageableEntity)
    {
        return null;
    }
}
