/// <summary>
/// A child keeps within 3 to 16 blocks of the nearest grown animal of its kind.
/// </summary>
public class EntityAiFollowParent : EntityAiBase
{
    private readonly AnimalEntity _child;
    private readonly float _speed;
    private AnimalEntity _parent;
    private int _delay;

    public EntityAiFollowParent(AnimalEntity child, float speed)
    {
        _child = child;
        // MutexBits stays 0, so this task shares no bit with any other task.
        _speed = speed;
    }

    public override bool ShouldExecute()
    {
        if (!_child.IsChild)
        {
            return false;
        }
        // A grown animal counts if the child is an instance of its runtime type, meaning the same
        // class or a class derived from it, within a search radius of 8.
        AnimalEntity parent = FindNearest<AnimalEntity>(_child, typeof(AnimalEntity), 8f,
            a => !a.IsChild && a.GetType().IsInstanceOfType(_child));
        // 9 is 3 squared, so a parent already within 3 blocks does not start the task.
        if (parent == null || DistanceSquared(_child, parent) < 9f)
        {
            return false;
        }
        _parent = parent;
        return true;
    }

    public override bool ContinueExecuting()
    {
        if (!IsAlive(_parent) || !_child.IsChild)
        {
            return false;
        }
        float distance = DistanceSquared(_child, _parent);
        // 9 and 256 are the squares of 3 and 16, so the child follows until it is nearer than 3
        // blocks or farther than 16.
        return distance >= 9f && distance <= 256f;
    }

    public override void StartExecuting()
    {
        _delay = 0;
    }

    public override void ResetTask()
    {
        _parent = null;
    }

    public override void UpdateTask()
    {
        // The child re-paths every 10 updates; StartExecuting zeroes the delay so the first update
        // paths at once.
        if (--_delay <= 0)
        {
            _delay = 10;
            _child.PathNavigate.TryMoveToEntity(_parent, _speed);
        }
    }
}
