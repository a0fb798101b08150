/*
 * Projectile thrown by a PumpkinHead. On impact it damages any entity it hit by the thrower's
 * AttackPoints, shows crush particles using item 86, and disposes itself. It is never saved and
 * skips entity lighting.
 */
using UnityEngine;

public class PumpkinHeadHead : ThrowableEntity
{
    public PumpkinHeadHead()
    {
    }

    public override string Id
    {
        get { return "PumpkinHeadHead"; }
    }

    public override bool CanBeSaved
    {
        get { return false; }
    }

    protected override void OnImpact(MovingObjectPosition movingobjectposition)
    {
        var pumpkinHead = Thrower as PumpkinHead;
        // Hits on the thrower itself are ignored, and so is every hit when the thrower is not a
        // PumpkinHead. The projectile is not disposed in those cases.
        if (pumpkinHead == null || ReferenceEquals(movingobjectposition.EntityHit, pumpkinHead))
            return;

        if (movingobjectposition.EntityHit != null)
            movingobjectposition.EntityHit.DamageEntity(pumpkinHead.AttackPoints, Thrower);

        BlockCrushParticles.Instance.ShowCrashParticles(Vector3i.Unity2MapPosition(Position), Item, 15.0f);

        Dispose();
    }

    protected override Item Item
    {
        get { return ItemSet.Instance[86]; }
    }

    protected override void ProcessEntityLighting()
    {
    }

    protected override float ThrowSpeed
    {
        get { return 3.0f; }
    }
    protected override float Accuracy
    {
        get { return 0.7f; }
    }
}
