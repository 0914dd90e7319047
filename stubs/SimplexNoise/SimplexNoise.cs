// Stands in for the SimplexNoise helper that AsteroidsBase uses to thin out asteroid fields: real
// 3D simplex noise (skewed simplex grid, 12 edge gradients, radial falloff), values in [-1, 1].
using System;

public static class SimplexNoise
{
    private static readonly int[][] Grad =
    {
        new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
        new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
        new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 }
    };

    private static readonly int[] Perm = MakePermutation();

    /// <summary>
    /// A fixed shuffle of 0..255 (a small linear congruential generator), doubled so that indexes
    /// up to 511 need no wrapping.
    /// </summary>
    private static int[] MakePermutation()
    {
        var p = new int[256];
        for (int i = 0; i < 256; i++) p[i] = i;
        uint seed = 12345;
        for (int i = 255; i > 0; i--)
        {
            seed = seed * 1664525 + 1013904223;
            int j = (int)((seed >> 8) % (uint)(i + 1));
            int t = p[i]; p[i] = p[j]; p[j] = t;
        }
        var perm = new int[512];
        for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
        return perm;
    }

    public static double noise(double x, double y, double z)
    {
        const double F3 = 1.0 / 3.0;
        const double G3 = 1.0 / 6.0;

        // Skew into the simplex grid to find the cell.
        double s = (x + y + z) * F3;
        int i = (int)Math.Floor(x + s);
        int j = (int)Math.Floor(y + s);
        int k = (int)Math.Floor(z + s);
        double t = (i + j + k) * G3;
        double x0 = x - (i - t);
        double y0 = y - (j - t);
        double z0 = z - (k - t);

        // Which of the six tetrahedra of the cube holds the point.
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

        double x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
        double x2 = x0 - i2 + 2 * G3, y2 = y0 - j2 + 2 * G3, z2 = z0 - k2 + 2 * G3;
        double x3 = x0 - 1 + 3 * G3, y3 = y0 - 1 + 3 * G3, z3 = z0 - 1 + 3 * G3;

        int ii = i & 255, jj = j & 255, kk = k & 255;
        double n0 = Corner(Perm[ii + Perm[jj + Perm[kk]]], x0, y0, z0);
        double n1 = Corner(Perm[ii + i1 + Perm[jj + j1 + Perm[kk + k1]]], x1, y1, z1);
        double n2 = Corner(Perm[ii + i2 + Perm[jj + j2 + Perm[kk + k2]]], x2, y2, z2);
        double n3 = Corner(Perm[ii + 1 + Perm[jj + 1 + Perm[kk + 1]]], x3, y3, z3);

        // Scaled so that the result stays within [-1, 1].
        return 32.0 * (n0 + n1 + n2 + n3);
    }

    private static double Corner(int hash, double x, double y, double z)
    {
        double t = 0.6 - x * x - y * y - z * z;
        if (t < 0) return 0.0;
        int[] g = Grad[hash % 12];
        t *= t;
        return t * t * (g[0] * x + g[1] * y + g[2] * z);
    }
}
