/*
 * Computes simplex noise: the input point is skewed onto a grid of triangles in 2-D or tetrahedra
 * in 3-D, its cell and the cell's corners are found, and each corner adds a gradient dot product
 * faded by distance. The corner gradients come from a shuffled, doubled permutation table built
 * once from a fixed seed, so the same input gives the same value on every run.
 */
using System;

namespace Assets.Scripts.Map
{
    /// <summary>
    /// 2-D and 3-D simplex noise with a fixed permutation; values lie roughly in [-1, 1].
    /// </summary>
    public static class PerlinSimplexNoise
    {
        /// <summary>
        /// Twelve directions to the midpoints of a cube's edges; Corner picks one by index modulo
        /// 12.
        /// </summary>
        private static readonly int[][] Gradients =
        {
            new[] {1, 1, 0}, new[] {-1, 1, 0}, new[] {1, -1, 0}, new[] {-1, -1, 0},
            new[] {1, 0, 1}, new[] {-1, 0, 1}, new[] {1, 0, -1}, new[] {-1, 0, -1},
            new[] {0, 1, 1}, new[] {0, -1, 1}, new[] {0, 1, -1}, new[] {0, -1, -1}
        };

        /// <summary>
        /// Skew and unskew factors: F maps input space onto the cell grid, and G maps cell corners
        /// back.
        /// </summary>
        private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1);
        private static readonly float G2 = (3 - (float)Math.Sqrt(3)) / 6;
        private const float F3 = 1f / 3;
        private const float G3 = 1f / 6;

        private static readonly int[] Perm = CreatePermutation();

        /// <summary>
        /// Shuffles 0..255 with an xorshift step from a fixed seed, then repeats it to 512 entries,
        /// so lookups such as ii + 1 + Perm[...] that reach 511 need no wrap.
        /// </summary>
        private static int[] CreatePermutation()
        {
            var p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            uint state = 2463534242;
            for (int i = 255; i > 0; i--)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                int j = (int)(state % (uint)(i + 1));
                int tmp = p[i];
                p[i] = p[j];
                p[j] = tmp;
            }
            var perm = new int[512];
            for (int i = 0; i < 512; i++)
                perm[i] = p[i & 255];
            return perm;
        }

        private static int Floor(float v)
        {
            // A cast truncates toward zero, so negatives step down one: -0.5 casts to 0, then
            // becomes -1.
            int i = (int)v;
            return v < i ? i - 1 : i;
        }

        private static float Corner(int gradient, float x, float y, float z, float falloff)
        {
            // Past the falloff radius the corner adds nothing; inside it, the weight is t to the
            // fourth power.
            float t = falloff - x * x - y * y - z * z;
            if (t < 0)
                return 0;
            int[] g = Gradients[gradient % 12];
            t *= t;
            return t * t * (g[0] * x + g[1] * y + g[2] * z);
        }

        public static float noise(float x, float y)
        {
            float s = (x + y) * F2;
            int i = Floor(x + s), j = Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t), y0 = y - (j - t);
            // x0 > y0 means the lower triangle, whose middle corner is (1, 0); for example x0 0.3
            // and y0 0.1 give i1 1 and j1 0.
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
            float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            float x2 = x0 - 1 + 2 * G2, y2 = y0 - 1 + 2 * G2;
            int ii = i & 255, jj = j & 255;
            // Gradients 8..11 lie on the y/z plane, so in 2-D they give (0, +-1).
            float n = Corner(Perm[ii + Perm[jj]], x0, y0, 0, 0.5f)
                + Corner(Perm[ii + i1 + Perm[jj + j1]], x1, y1, 0, 0.5f)
                + Corner(Perm[ii + 1 + Perm[jj + 1]], x2, y2, 0, 0.5f);
            return 70 * n;
        }

        public static float noise(float x, float y, float z)
        {
            float s = (x + y + z) * F3;
            int i = Floor(x + s), j = Floor(y + s), k = Floor(z + s);
            float t = (i + j + k) * G3;
            float x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);
            // The simplex is picked by the order of the offsets.
            int i1, j1, k1, i2, j2, k2;
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }
            // Only the low 8 bits of each cell index feed the table, so the noise repeats every
            // 256 cells.
            int ii = i & 255, jj = j & 255, kk = k & 255;
            float n = Corner(Perm[ii + Perm[jj + Perm[kk]]], x0, y0, z0, 0.6f)
                + Corner(Perm[ii + i1 + Perm[jj + j1 + Perm[kk + k1]]], x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3, 0.6f)
                + Corner(Perm[ii + i2 + Perm[jj + j2 + Perm[kk + k2]]], x0 - i2 + 2 * G3, y0 - j2 + 2 * G3, z0 - k2 + 2 * G3, 0.6f)
                + Corner(Perm[ii + 1 + Perm[jj + 1 + Perm[kk + 1]]], x0 - 1 + 3 * G3, y0 - 1 + 3 * G3, z0 - 1 + 3 * G3, 0.6f);
            return 32 * n;
        }
    }
}
