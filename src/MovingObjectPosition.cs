using UnityEngine;

/// <summary>
/// What a moving object hit: an entity, or a block when EntityHit is null, and where.
/// </summary>
public class MovingObjectPosition
{
    public MovingObjectPosition(Entity entityHit, Vector3 hitVector)
    {
        EntityHit = entityHit;
        HitVector = hitVector;
    }

    public Entity EntityHit { get; private set; }

    public Vector3 HitVector { get; private set; }
}
