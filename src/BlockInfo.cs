/// <summary>
/// Holds one block change: a position relative to a chunk, that chunk's coordinates, and the new
/// and previous type and data; isValid checks which chunk the position lands in and the block type.
/// </summary>
public class BlockInfo
{
    private const int MIN_CHUNK_X_POS = 0;
    private const int MAX_CHUNK_X_POS = 31;
    private const int MIN_CHUNK_Z_POS = 0;
    private const int MAX_CHUNK_Z_POS = 31;
    private const int BLOCKS_PER_CHUNK = 16;
    private const int EMPTY_BLOCK_ID = 0;
    private const int LAST_BLOCK_ID = 118;

    public short x;
    public short y;
    public short z;
    public short chunkX;
    public short chunkZ;
    public byte blockType;
    public byte prevBlockType = 0xFF;

    public byte BlockData { get; set; }
    public byte PrevBlockData { get; set; }

    public bool isValid()
    {
        // Moves to the chunk the position falls in, e.g. chunkX 3 and x 40 give 3+2=5; C# division
        // truncates, so x -20 adds -1.
        short chunkX = (short) (this.chunkX + this.x/BLOCKS_PER_CHUNK);
        short chunkZ = (short) (this.chunkZ + this.z/BLOCKS_PER_CHUNK);
        return inRange(chunkX, MIN_CHUNK_X_POS, MAX_CHUNK_X_POS)
               && inRange(chunkZ, MIN_CHUNK_Z_POS, MAX_CHUNK_Z_POS)
               && inRange(blockType, EMPTY_BLOCK_ID, LAST_BLOCK_ID);
    }

    private bool inRange(int val, int min, int max)
    {
        if (val >= min && val <= max) return true;
        return false;
    }
}
