/// <summary>
/// One cell of a chunk: block id, block data, and sky and block light (0..15) packed in one byte.
/// </summary>
public struct BlockData
{
    /// <summary>
    /// What the map answers for a position whose chunk is not loaded.
    /// </summary>
    public static readonly BlockData Stub = new BlockData(null, 0, 15, 0) { IsStub = true };

    private byte _id;
    private byte _light;

    public BlockData(Block block) : this(block, 0, 0, 0)
    {
    }

    public BlockData(Block block, byte data, byte skyLight, byte blockLight)
        : this(block == null ? (byte)0 : block.Id, data, skyLight, blockLight)
    {
    }

    public BlockData(byte id) : this(id, 0, 0, 0)
    {
    }

    public BlockData(byte id, byte data, byte skyLight, byte blockLight) : this()
    {
        _id = id;
        Data = data;
        _light = (byte)((skyLight & 0xF) | (blockLight << 4));
    }

    public byte Id
    {
        get { return _id; }
    }

    /// <summary>
    /// The block of this cell from BlockSet; null for air.
    /// </summary>
    public Block Block
    {
        get { return BlockSet.Instance[_id]; }
    }

    public byte Data { get; set; }

    /// <summary>
    /// Low nibble sky light, high nibble block light: 31 is sky light 15 with block light 1.
    /// </summary>
    public byte Light
    {
        get { return _light; }
        set { _light = value; }
    }

    public byte SkyLight
    {
        get { return (byte)(_light & 0xF); }
        set { _light = (byte)((_light & 0xF0) | (value & 0xF)); }
    }

    public byte BlockLight
    {
        get { return (byte)(_light >> 4); }
        set { _light = (byte)((_light & 0xF) | (value << 4)); }
    }

    public bool IsStub { get; private set; }

    public bool IsEmpty
    {
        get { return _id == 0; }
    }

    public bool IsTransparent
    {
        get
        {
            Block block = Block;
            return block == null || block.IsTransparent;
        }
    }

    public bool IsObstacle
    {
        get
        {
            Block block = Block;
            return block != null && block.IsObstacle;
        }
    }

    public override string ToString()
    {
        return string.Format("({0}, data {1}, sky {2}, block {3})", _id, Data, SkyLight, BlockLight);
    }
}
