using MC.Notchian;

/// <summary>
/// Now and then (often for children) an animal grazes for 40 ticks: it eats the tall grass it
/// stands in or turns the grass under it to dirt, and gets its grass bonus.
/// </summary>
public class EntityAiEatGrass : EntityAiBase
{
    private readonly AnimalEntity _animal;
    private int _timer;

    public EntityAiEatGrass(AnimalEntity animal)
    {
        _animal = animal;
        MutexBits = 7;
    }

    public override bool ShouldExecute()
    {
        if (RandomInt(_animal.IsChild ? 50 : 1000) != 0)
        {
            return false;
        }
        Vector3i position = _animal.Position3i;
        return Is(position, WorldBlockType.Tall_grass) || Is(position + Vector3i.Down, WorldBlockType.Dirt_and_grass);
    }

    public override bool ContinueExecuting()
    {
        return _timer > 0;
    }

    public override void StartExecuting()
    {
        _timer = 40;
        _animal.PathNavigate.ClearPathEntity();
        _animal.PlayAnimation(_animal.EatGrassAnimation);
    }

    public override void ResetTask()
    {
        _timer = 0;
    }

    public override void UpdateTask()
    {
        if (--_timer != 4)
        {
            return;
        }
        Vector3i position = _animal.Position3i;
        if (Is(position, WorldBlockType.Tall_grass))
        {
            Entity.Map.SetBlock(new BlockData(null, 0, 15, 0), position.x, position.y, position.z);
            _animal.EatGrassBonus();
        }
        else if (Is(position + Vector3i.Down, WorldBlockType.Dirt_and_grass))
        {
            Entity.Map.SetBlock(new BlockData((byte)WorldBlockType.Dirt), position.x, position.y - 1, position.z);
            _animal.EatGrassBonus();
        }
    }

    private static bool Is(Vector3i position, WorldBlockType type)
    {
        return Entity.Map.GetBlockData(position).Id == (byte)type;
    }
}
