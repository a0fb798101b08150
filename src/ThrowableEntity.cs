using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A thrown object: it flies along a slowly falling curve until it hits a block or a living
/// entity other than its thrower, or for at most a minute.
/// </summary>
public abstract class ThrowableEntity : Entity
{
    private const int MaxFlightTicks = 1200;

    private int _ticksInAir;

    protected ThrowableEntity()
    {
        SetSize(0.25f, 0.25f);
    }

    /// <summary>
    /// Raised after the impact is handled.
    /// </summary>
    public event Action ImpactAction;

    public LivingEntity Thrower { get; private set; }

    /// <summary>
    /// Blocks per tick at the throw.
    /// </summary>
    protected virtual float ThrowSpeed
    {
        get { return 1.5f; }
    }

    /// <summary>
    /// 1 flies exactly along the ray; lower values scatter the throw.
    /// </summary>
    protected virtual float Accuracy
    {
        get { return 1f; }
    }

    protected abstract Item Item { get; }

    public void Initialize(LivingEntity thrower, Ray ray)
    {
        Thrower = thrower;
        Vector3 spread = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * (1f - Accuracy) * 0.1f;
        Motion = (ray.direction.normalized + spread).normalized * ThrowSpeed;
        Rotation = Quaternion.LookRotation(Motion).eulerAngles;
    }

    /// <summary>
    /// Any damage destroys it.
    /// </summary>
    public override void DamageEntity(int damage, Entity source = null)
    {
        Dispose();
    }

    protected abstract void OnImpact(MovingObjectPosition movingObjectPosition);

    protected override void OnUpdate()
    {
        if (++_ticksInAir > MaxFlightTicks)
        {
            Impact(null);
            return;
        }
        Vector3 start = Position + new Vector3(0f, Height * 0.5f, 0f);
        MovingObjectPosition hit = Trace(start, start + Motion);
        if (hit != null)
        {
            Position = hit.HitVector - new Vector3(0f, Height * 0.5f, 0f);
            Impact(hit);
            return;
        }
        Position += Motion;
        Motion = Motion * 0.99f - new Vector3(0f, 0.03f, 0f);
        UpdateChunk();
        ProcessEntityLighting();
    }

    private void Impact(MovingObjectPosition hit)
    {
        if (hit != null)
        {
            OnImpact(hit);
        }
        else
        {
            Dispose();
        }
        if (ImpactAction != null)
        {
            ImpactAction();
        }
    }

    /// <summary>
    /// The first solid block or living entity on the segment, sampled every tenth of a block. The
    /// thrower is skipped for the first five ticks.
    /// </summary>
    private MovingObjectPosition Trace(Vector3 from, Vector3 to)
    {
        float length = (to - from).magnitude;
        List<LivingEntity> entities = GetEntitiesInRange<LivingEntity>(from, length + 3f);
        int steps = Mathf.Max(1, Mathf.CeilToInt(length * 10f));
        for (int i = 1; i <= steps; i++)
        {
            Vector3 point = Vector3.Lerp(from, to, (float)i / steps);
            foreach (LivingEntity entity in entities)
            {
                if (entity.CanBeCollidedWith && (entity != Thrower || _ticksInAir > 5) &&
                    entity.BoundingBox.Expand(0.3f, 0.3f, 0.3f).IsVec3Inside(point))
                {
                    return new MovingObjectPosition(entity, point);
                }
            }
            if (Map != null && Map.GetBlockData(Vector3i.Unity2MapPosition(point)).IsObstacle)
            {
                return new MovingObjectPosition(null, point);
            }
        }
        return null;
    }
}
