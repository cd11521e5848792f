/*
 * Solves a dense square system by Gaussian elimination with row pivoting, then back substitution,
 * and overwrites both the matrix and the right-hand side passed in.
 */
using System;

namespace Pavement.Core.Mechanics;

/// <summary>Решение плотной линейной системы с выбором главного элемента.</summary>
internal static class Linear
{
    public static double[] Solve(double[,] a, double[] b)
    {
        int n = b.Length;
        for (var i = 0; i < n; i++)
        {
            var r = i;
            for (var j = i + 1; j < n; j++)
                if (Math.Abs(a[j, i]) > Math.Abs(a[r, i])) r = j;
            // After the largest remaining entry of column i is picked as pivot, a magnitude below
            // 1e-300 is treated as a singular system and throws.
            if (Math.Abs(a[r, i]) < 1e-300) throw new InvalidOperationException("Вырожденная система");
            if (r != i)
            {
                for (var k = 0; k < n; k++) (a[i, k], a[r, k]) = (a[r, k], a[i, k]);
                (b[i], b[r]) = (b[r], b[i]);
            }
            for (var j = i + 1; j < n; j++)
            {
                var f = a[j, i] / a[i, i];
                // A row that is already zero in this column needs no elimination.
                if (f == 0) continue;
                for (var k = i; k < n; k++) a[j, k] -= f * a[i, k];
                b[j] -= f * b[i];
            }
        }
        var x = new double[n];
        for (var i = n - 1; i >= 0; i--)
        {
            var s = b[i];
            for (var j = i + 1; j < n; j++) s -= a[i, j] * x[j];
            x[i] = s / a[i, i];
        }
        return x;
    }
}
