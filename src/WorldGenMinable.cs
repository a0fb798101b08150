using MC.Notchian;
using UnityEngine;
using System;

/// <summary>
/// Places an ore vein of the given block along a random line, about numberOfBlocks long.
/// </summary>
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
        // A random angle in [0, pi) sets the direction of the vein; the ends lie numberOfBlocks/8
        // either side of x+8, z+8.
        float f = (float)random.NextDouble() * 3.1415927f;
	    var sin = Mathf.Sin(f)*_numberOfBlocks/8.0F;
	    float d = x + 8 + sin;
	    float d1 = x + 8 - sin;
		
        var cos = Mathf.Cos(f)*_numberOfBlocks/8.0F;
        float d2 = z + 8 + cos;
        float d3 = z + 8 - cos;
        // Each end height is y-2, y-1 or y.
        float d4 = y + random.Next(3) - 2;
        float d5 = y + random.Next(3) - 2;

	    for (int k = 0; k <= _numberOfBlocks; k++)
	    {
	        float d13 = d + (d1 - d)*k/_numberOfBlocks;
	        float d14 = d4 + (d5 - d4)*k/_numberOfBlocks;
	        float d15 = d2 + (d3 - d2)*k/_numberOfBlocks;
	        float d16 = (float) random.NextDouble()*_numberOfBlocks/16.0F;
	        // Radius swells towards the middle of the line; the sine is 0 at both ends and 1
	        // halfway.
	        float d17 = ((Mathf.Sin(k*Mathf.PI/_numberOfBlocks) + 1.0F)*d16 + 1.0F)/2.0F;
			
            int startX = Mathf.FloorToInt(d13 - d17);
	        // startY is at least 1, so layer 0 is never touched.
	        int startY = Mathf.Max(Mathf.FloorToInt(d14 - d17), 1);
	        int startZ = Mathf.FloorToInt(d15 - d17);
            int endX = Mathf.FloorToInt(d13 + d17);
	        int endY = Mathf.FloorToInt(d14 + d17);
		    int endZ = Mathf.FloorToInt(d15 + d17);

	        for (int l = startX; l <= endX; l++)
	        {
	            float tmpX = (l + 0.5F - d13)/d17;
	            tmpX *= tmpX;
	            if (tmpX < 1.0F)
	            {
	                for (int k1 = startZ; k1 <= endZ; k1++)
	                {
	                    float tmpZ = (k1 + 0.5F - d15) / d17;
	                    tmpZ *= tmpZ;
	                    if (tmpX + tmpZ < 1.0F)
	                    {
	                        for (int l1 = startY; l1 <= endY; l1++)
	                        {
	                            Vector3i inChunkPos = Chunk.ToLocalPosition(l, l1, k1);
	                            // Blocks at or above the column height minus one are skipped, so
	                            // veins stay below the surface.
	                            if (l1 >= heights[inChunkPos.x][inChunkPos.z] - 1)
	                            {
	                                continue;
	                            }
	                            float tmpY = (l1 + 0.5F - d14)/d17;
	                            tmpY *= tmpY;

	                            // Flat index: z in the low 4 bits, y times 16, x times 2048.
	                            int index = inChunkPos.z + (inChunkPos.y << 4) + (inChunkPos.x << 11);
                                var currBlock = blocks[index];

                                // Only solid blocks inside the ellipsoid are replaced; id 0 and id
                                // 7 are kept.
                                if (tmpX + tmpY + tmpZ < 1.0F && currBlock.Id != 0 && currBlock.Id != 7)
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
