using System.Collections.Generic;

/// <summary>
/// Where the map streamer gets its chunks from and sends the chunks it drops.
/// </summary>
public abstract class ChunkProviderBase
{
    public abstract List<Chunk> GetChunks(IList<Vector2i> positions);

    public Chunk GetChunk(Vector2i position)
    {
        return GetChunks(new[] {position})[0];
    }

    /// <summary>
    /// Stores the chunks; the list may hold nulls.
    /// </summary>
    public abstract void SaveChunks(List<Chunk> chunks);
}
