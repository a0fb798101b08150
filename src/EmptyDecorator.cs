/*
 * An IDecorator whose Decorate does nothing, leaving blocks, heights and biomes unchanged.
 */
using MC.Notchian;
using System;

public class EmptyDecorator : IDecorator
{
    public void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, Random random, int blockX, int blockY, int blockZ)
    {
    }
}
