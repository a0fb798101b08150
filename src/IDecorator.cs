using System;

/// <summary>
/// Adds features (trees, plants, ores) to a generated chunk; x and z are local, y is where to start.
/// </summary>
public interface IDecorator
{
    void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, Random random, int x, int y, int z);
}
