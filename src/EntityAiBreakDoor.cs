/*
 * Door-breaking task. When the mob is blocked sideways on a path, ShouldExecute checks the path's
 * current point and the block above it for a door and remembers it. UpdateTask looks at the door
 * and, on the 240th update, replaces it with an empty block. ContinueExecuting stops once the
 * count passes 240, the door is gone, or the mob is 2 or more blocks away.
 */
using UnityEngine;

/// <summary>
/// A creature stopped by a wooden door on its path hits it for 12 seconds and breaks it.
/// </summary>
public class EntityAiBreakDoor : EntityAiBase
{
    private const int BreakTicks = 240;

    private readonly Mob _mob;
    private Vector3i _door;
    private int _breakTime;

    public EntityAiBreakDoor(Mob mob)
    {
        _mob = mob;
    }

    public override bool ShouldExecute()
    {
        if (!_mob.IsCollidedHorizontally || _mob.PathNavigate.NoPath)
        {
            return false;
        }
        Vector3i next = _mob.PathNavigate.CurrentPath.CurrentPoint.Position;
        // y is 0 and 1: the door may be at the path point or one block above it.
        for (int y = 0; y < 2; y++)
        {
            _door = next + new Vector3i(0, y, 0);
            if (IsDoor(_door))
            {
                return true;
            }
        }
        return false;
    }

    public override bool ContinueExecuting()
    {
        // A squared distance under 4 keeps the mob within 2 blocks of the door's position.
        return _breakTime <= BreakTicks && IsDoor(_door) && (Vector3i.Map2UnityPosition(_door) - _mob.Position).sqrMagnitude < 4f;
    }

    public override void StartExecuting()
    {
        _breakTime = 0;
    }

    public override void UpdateTask()
    {
        _mob.LookHelper.SetLookPosition(Vector3i.Map2UnityPosition(_door));
        if (++_breakTime == BreakTicks)
        {
            Entity.Map.SetBlock(new BlockData(null, 0, 0, 0), _door.x, _door.y, _door.z);
        }
    }

    private static bool IsDoor(Vector3i position)
    {
        Block block = Entity.Map.GetBlockData(position).Block;
        return block != null && block.Name == "Wooden Door";
    }
}
