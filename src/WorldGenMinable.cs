/*
 * Carves a vein of one block id into existing blocks. A random line is chosen around x + 8, z + 8
 * and just below y, and a chain of small ellipsoids along that line replaces the blocks inside
 * each one. Air, bedrock, layer 0 and levels from one below a column's height upward are left
 * unchanged.
 */
using MC.Notchian;
using UnityEngine;
using System;

public class WorldGenMinable : IDecorator
{
	private readonly byte _minableBlockId;
	private readonly int _numberOfBlocks;

	public WorldGenMinable(byte minableBlockId, int numberOfBlocks)
	{
		_minableBlockId = minableBlockId;
	    _numberOfBlocks = numberOfBlocks;
	}

    public void Decorate(BlockData[] blocks, byte[][] heights, byte[][] biomes, System.Random random, int x, int y, int z)
	{
        // An angle in [0, π) sets the line's direction; its half-length is numberOfBlocks / 8.
        float angle = (float)random.NextDouble() * Mathf.PI;
	    var sin = Mathf.Sin(angle)*_numberOfBlocks/8.0F;
	    float startX = x + 8 + sin;
	    float endX = x + 8 - sin;
		
        var cos = Mathf.Cos(angle)*_numberOfBlocks/8.0F;
        float startZ = z + 8 + cos;
        float endZ = z + 8 - cos;
        // Next(3) - 2 puts each end 0 to 2 levels below y.
        float startY = y + random.Next(3) - 2;
        float endY = y + random.Next(3) - 2;

	    // numberOfBlocks must be positive, as it divides every step; the loop visits
	    // numberOfBlocks + 1 centres.
	    for (int step = 0; step <= _numberOfBlocks; step++)
	    {
	        float centerX = startX + (endX - startX)*step/_numberOfBlocks;
	        float centerY = startY + (endY - startY)*step/_numberOfBlocks;
	        float centerZ = startZ + (endZ - startZ)*step/_numberOfBlocks;
	        float spread = (float) random.NextDouble()*_numberOfBlocks/16.0F;
	        // The radius swells mid-vein. With 16 blocks the spread is under 1, giving a radius
	        // under 1 at the ends and under 1.5 at step 8; it is never below 0.5.
	        float radius = ((Mathf.Sin(step*Mathf.PI/_numberOfBlocks) + 1.0F)*spread + 1.0F)/2.0F;
			
            int minX = Mathf.FloorToInt(centerX - radius);
	        // minY is at least 1, so layer 0 is never touched.
	        int minY = Mathf.Max(Mathf.FloorToInt(centerY - radius), 1);
	        int minZ = Mathf.FloorToInt(centerZ - radius);
            int maxX = Mathf.FloorToInt(centerX + radius);
	        int maxY = Mathf.FloorToInt(centerY + radius);
		    int maxZ = Mathf.FloorToInt(centerZ + radius);

	        for (int blockX = minX; blockX <= maxX; blockX++)
	        {
	            // Block centres (+0.5) are tested axis by axis, so x rows outside the ellipsoid
	            // skip their inner loops.
	            float tmpX = (blockX + 0.5F - centerX)/radius;
	            tmpX *= tmpX;
	            if (tmpX < 1.0F)
	            {
	                for (int blockZ = minZ; blockZ <= maxZ; blockZ++)
	                {
	                    float tmpZ = (blockZ + 0.5F - centerZ) / radius;
	                    tmpZ *= tmpZ;
	                    if (tmpX + tmpZ < 1.0F)
	                    {
	                        for (int blockY = minY; blockY <= maxY; blockY++)
	                        {
	                            Vector3i inChunkPos = Chunk.ToLocalPosition(blockX, blockY, blockZ);
	                            // Skips the surface block and everything above it, given heights
	                            // that hold the level above the surface, as the flat generator
	                            // writes them.
	                            if (blockY >= heights[inChunkPos.x][inChunkPos.z] - 1)
	                            {
	                                continue;
	                            }
	                            float tmpY = (blockY + 0.5F - centerY)/radius;
	                            tmpY *= tmpY;

	                            int index = inChunkPos.z + (inChunkPos.y << 4) + (inChunkPos.x << 11);
                                var currBlock = blocks[index];

                                if (tmpX + tmpY + tmpZ < 1.0F && currBlock.Id != 0 && currBlock.Id != (byte)WorldBlockType.Bedrock)
	                            {
	                                blocks[index] = new BlockData(_minableBlockId);
	                            }
	                        }
	                    }
	                }
	            }
	        }
	    }
	}
}
