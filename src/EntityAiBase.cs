using System;
using UnityEngine;

/// <summary>
/// One task of a creature's AI. Tasks sharing a mutex bit never run together.
/// </summary>
public abstract class EntityAiBase
{
    public int MutexBits { get; protected set; }

    public virtual bool IsInterruptible
    {
        get { return true; }
    }

    public abstract bool ShouldExecute();

    public virtual bool ContinueExecuting()
    {
        return ShouldExecute();
    }

    public virtual void StartExecuting()
    {
    }

    public virtual void ResetTask()
    {
    }

    public virtual void UpdateTask()
    {
    }

    /// <summary>
    /// The nearest living entity of the type within the range that meets the condition, other
    /// than the creature itself.
    /// </summary>
    protected static T FindNearest<T>(LivingEntity self, Type type, float range, Predicate<T> condition) where T : LivingEntity
    {
        T nearest = null;
        float best = float.MaxValue;
        foreach (T entity in Entity.GetEntitiesInRange<T>(self.Position, range))
        {
            float distance = (entity.Position - self.Position).sqrMagnitude;
            if (entity != self && !entity.IsDead && type.IsInstanceOfType(entity) && distance < best && condition(entity))
            {
                nearest = entity;
                best = distance;
            }
        }
        return nearest;
    }

    protected static float DistanceSquared(Entity a, Entity b)
    {
        return (a.Position - b.Position).sqrMagnitude;
    }

    protected static bool IsAlive(LivingEntity entity)
    {
        return entity != null && !entity.IsDead;
    }

    protected static int RandomInt(int max)
    {
        return UnityEngine.Random.Range(0, max);
    }
}
