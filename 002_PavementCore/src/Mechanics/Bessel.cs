/*
 * Computes the Bessel functions J0 and J1 of the first kind. Each function uses a rational
 * function of x² when |x| < 8. At and above 8 it uses a large-argument form: an amplitude that
 * falls as 1/sqrt(|x|), times a cosine-and-sine combination of a shifted argument, corrected by
 * short series in z = 8/|x|.
 */
using System;

namespace Pavement.Core.Mechanics
{
    /// <summary>Функции Бесселя первого рода нулевого и первого порядков — полиномиальные приближения.</summary>
    internal static class Bessel
    {
        public static double J0(double x)
        {
            double ax = Math.Abs(x);
            // The branch switches at |x| = 8, where z = 8/|x| reaches 1 and the series in z² are
            // used from there on. At x = 0 the result is the ratio of the two constant terms, just
            // above 1.
            if (ax < 8.0)
            {
                double y = x * x;
                double num = 57568490574.0 + y * (-13362590354.0 + y * (651619640.7 + y * (-11214424.18
                    + y * (77392.33017 + y * (-184.9052456)))));
                double den = 57568490411.0 + y * (1029532985.0 + y * (9494680.718 + y * (59272.64853
                    + y * (267.8532712 + y))));
                return num / den;
            }
            // J0 is even, so only |x| is used here and the sign of x never matters.
            double z = 8.0 / ax, z2 = z * z;
            double xx = ax - 0.785398164;
            double p1 = 1.0 + z2 * (-0.001098628627 + z2 * (0.00002734510407 + z2 * (-0.000002073370639
                + z2 * 0.0000002093887211)));
            double q1 = -0.01562499995 + z2 * (0.0001430488765 + z2 * (-0.000006911147651
                + z2 * (0.0000007621095161 - z2 * 0.0000000934935152)));
            return Math.Sqrt(0.636619772 / ax) * (Math.Cos(xx) * p1 - z * Math.Sin(xx) * q1);
        }

        public static double J1(double x)
        {
            double ax = Math.Abs(x);
            // In this branch the numerator carries a factor of x, so J1(0) = 0 and negative x give
            // a negative result directly.
            if (ax < 8.0)
            {
                double y = x * x;
                double num = x * (72362614232.0 + y * (-7895059235.0 + y * (242396853.1 + y * (-2972611.439
                    + y * (15704.4826 + y * (-30.16036606))))));
                double den = 144725228442.0 + y * (2300535178.0 + y * (18583304.74 + y * (99447.43394
                    + y * (376.9991397 + y))));
                return num / den;
            }
            double z = 8.0 / ax, z2 = z * z;
            double xx = ax - 2.356194491;
            double p1 = 1.0 + z2 * (0.00183105 + z2 * (-0.00003516396496 + z2 * (0.000002457520174
                + z2 * (-0.0000002403370190))));
            double q1 = 0.04687499995 + z2 * (-0.0002002690873 + z2 * (0.000008449199096
                + z2 * (-0.00000088228987 + z2 * 0.0000001057874120)));
            double r = Math.Sqrt(0.636619772 / ax) * (Math.Cos(xx) * p1 - z * Math.Sin(xx) * q1);
            // The large-argument form is computed from |x|, so the sign is restored here to keep
            // J1 odd.
            return x < 0 ? -r : r;
        }
    }
}
