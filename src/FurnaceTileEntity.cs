/// <summary>
/// A furnace: slot 0 is smelted, slot 1 is the fuel, slot 2 the output. It works on the game clock,
/// one step a tick; whoever reads it first brings it up to the current tick, so it also works
/// while nobody looks.
/// </summary>
public class FurnaceTileEntity : TileEntity
{
    public const int CookTime = 200;

    private readonly object _lock = new object();
    private readonly ItemStack[] _contents = new ItemStack[3];
    private int _burnTime;
    private int _cookTime;
    private int _currentItemBurnTime;
    private long _lastTick = -1;

    public override string Id
    {
        get { return "Furnace"; }
    }

    public override ItemStack[] Contents
    {
        get
        {
            Update();
            return _contents;
        }
    }

    /// <summary>
    /// Ticks the current fuel still burns.
    /// </summary>
    public int FurnaceBurnTime
    {
        get { Update(); return _burnTime; }
        set { Update(); _burnTime = value; }
    }

    /// <summary>
    /// Ticks the current item has been smelting, up to CookTime.
    /// </summary>
    public int FurnaceCookTime
    {
        get { Update(); return _cookTime; }
        set { Update(); _cookTime = value; }
    }

    /// <summary>
    /// Ticks the last fuel burns in all.
    /// </summary>
    public int CurrentItemBurnTime
    {
        get { Update(); return _currentItemBurnTime; }
        set { Update(); _currentItemBurnTime = value; }
    }

    public bool IsBurning
    {
        get { return FurnaceBurnTime > 0; }
    }

    private void Update()
    {
        lock (_lock)
        {
            long now = TimeController.Instance != null ? TimeController.Instance.Ticks : _lastTick;
            if (_lastTick < 0 || now < _lastTick)
            {
                _lastTick = now;
            }
            while (_lastTick < now)
            {
                _lastTick++;
                if (!Step())
                {
                    _lastTick = now;
                }
            }
        }
    }

    /// <summary>
    /// One tick: the fuel burns down, new fuel is lit while there is something to smelt, and a
    /// burning furnace smelts one item every CookTime ticks. Returns false once nothing more can
    /// happen.
    /// </summary>
    private bool Step()
    {
        bool canSmelt = CanSmelt();
        if (_burnTime > 0)
        {
            _burnTime--;
        }
        ItemStack fuel = _contents[1];
        if (_burnTime == 0 && canSmelt && fuel != null && fuel.Item != null && fuel.Item.BurnTime > 0)
        {
            _currentItemBurnTime = _burnTime = fuel.Item.BurnTime;
            if (--fuel.StackSize == 0)
            {
                _contents[1] = null;
            }
        }
        if (_burnTime > 0 && canSmelt)
        {
            if (++_cookTime == CookTime)
            {
                _cookTime = 0;
                Smelt();
            }
        }
        else
        {
            _cookTime = 0;
        }
        return _burnTime > 0 || (canSmelt && _contents[1] != null);
    }

    private bool CanSmelt()
    {
        ItemStack input = _contents[0];
        if (input == null || input.Item == null || input.Item.SmeltingResult == 0)
        {
            return false;
        }
        ItemStack output = _contents[2];
        return output == null || (output.ItemId == input.Item.SmeltingResult && output.StackSize < output.MaxStackSize);
    }

    private void Smelt()
    {
        ItemStack input = _contents[0];
        if (_contents[2] == null)
        {
            _contents[2] = new ItemStack(input.Item.SmeltingResult, 1);
        }
        else
        {
            _contents[2].StackSize++;
        }
        if (--input.StackSize == 0)
        {
            _contents[0] = null;
        }
    }
}
