/// <summary>
/// Placeholder for a chunk that cannot be had (outside the map, or not sent by the server): all air.
/// </summary>
public class StubChunk : Chunk
{
    public StubChunk(Vector2i position)
        : base(position, Assets.Scripts.Map.Map.ChunkContent.Create(), 0)
    {
    }
}
