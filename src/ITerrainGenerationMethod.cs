/// <summary>
/// Fills the blocks, height map and light of a new chunk.
/// </summary>
public interface ITerrainGenerationMethod
{
    void GenerateTerrain(Vector2i chunkPos, int noiseBlockOffset, Assets.Scripts.Map.Map.ChunkContent chunkContent);
}
