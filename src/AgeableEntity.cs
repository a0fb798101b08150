using System;

/// <summary>
/// A creature that grows: a negative growing age counts up to 0, when the child becomes an adult;
/// a positive one (after breeding) counts down to 0, when it may breed again.
/// </summary>
public abstract class AgeableEntity : Mob
{
    /// <summary>
    /// Raised when a child grows up.
    /// </summary>
    public event Action NotifyChangeMobState;

    public int GrowingAge { get; set; }

    public bool IsChild
    {
        get { return GrowingAge < 0; }
    }

    /// <summary>
    /// Spawns the child of this creature and the partner; null when it has none.
    /// </summary>
    public abstract AgeableEntity CreateChild(AgeableEntity partner);

    public override void OnLivingUpdate()
    {
        base.OnLivingUpdate();
        if (GrowingAge < 0)
        {
            if (++GrowingAge == 0 && NotifyChangeMobState != null)
            {
                NotifyChangeMobState();
            }
        }
        else if (GrowingAge > 0)
        {
            GrowingAge--;
        }
    }
}
