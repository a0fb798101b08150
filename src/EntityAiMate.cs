/// <summary>
/// An animal in love walks to another of its kind in love within 8 blocks; after 60 ticks
/// together they make a child and rest for 6000 ticks.
/// </summary>
public class EntityAiMate : EntityAiBase
{
    private const float Range = 8f;

    private readonly AnimalEntity _animal;
    private readonly float _speed;
    private AnimalEntity _mate;
    private int _delay;

    public EntityAiMate(AnimalEntity animal, float speed)
    {
        _animal = animal;
        _speed = speed;
        MutexBits = 3;
    }

    public override bool ShouldExecute()
    {
        if (!_animal.IsInLove)
        {
            return false;
        }
        // Both the type filter and the predicate go by the animal's own class, and FindNearest
        // already excludes the animal itself.
        _mate = FindNearest<AnimalEntity>(_animal, _animal.GetType(), Range, a => a.GetType() == _animal.GetType() && a.IsInLove);
        return _mate != null;
    }

    public override bool ContinueExecuting()
    {
        // The task runs at most 60 updates unless the mate dies or is no longer in love.
        return IsAlive(_mate) && _mate.IsInLove && _delay < 60;
    }

    public override void ResetTask()
    {
        _mate = null;
        _delay = 0;
    }

    public override void UpdateTask()
    {
        _animal.LookHelper.SetLookPositionWithEntity(_mate);
        _animal.PathNavigate.TryMoveToEntity(_mate, _speed);
        // A child can come only on the 60th update, and only if the pair are within 3 blocks by
        // then. Either way the task then ends, resets and may start again.
        if (++_delay >= 60 && DistanceSquared(_animal, _mate) < 9f)
        {
            SpawnChild();
        }
    }

    private void SpawnChild()
    {
        AgeableEntity child = _animal.CreateChild(_mate);
        if (child == null)
        {
            return;
        }
        // Both parents get growing age 6000 and lose their love state only when CreateChild
        // returns a child.
        _animal.GrowingAge = 6000;
        _mate.GrowingAge = 6000;
        _animal.InLove = 0;
        _mate.InLove = 0;
    }
}
