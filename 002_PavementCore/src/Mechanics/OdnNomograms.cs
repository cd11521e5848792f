/*
 * Loads one embedded CSV once into per-angle series and into two curve families keyed by modulus
 * ratio. Shear tries chart 3 for ratios of 5 and above when its curves cover hd, and otherwise
 * uses chart 2. Both charts interpolate between neighbouring curves in log ratio, scale the
 * reading and divide by an angle factor from S33 or S32. Readings outside the grid are reported
 * through flags rather than refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Pavement.Core.Mechanics;

/// <summary>
/// Номограммы касательных напряжений (карты 2 и 3), заданные таблицами во встроенном ресурсе.
/// Кривые интерполируются по отношению модулей в логарифмическом масштабе,
/// затем результат делится на множитель, зависящий от угла φ.
/// </summary>
public static class OdnNomograms
{
    /// <summary>Удельное касательное напряжение (на единицу нагрузки).</summary>
    public static double ShearUnit(double hd, double ratio, double phiDeg)
        => Shear(hd, ratio, phiDeg).Tau;

    /// <summary>
    /// Filled only by Shear, where Figure is set to 2 or 3.
    /// </summary>
    public sealed class ShearReading
    {
        public double Tau;
        public int Figure;          // 2 — карта 2, 3 — карта 3
        public bool Extrapolated;   // вне сетки номограммы
        public bool Approximate;    // приближённое значение
    }

    /// <summary>
    /// Отсчёт τ (на единицу нагрузки) по картам 2–3. При отношении модулей не меньше 5
    /// используется карта 3, если на ней есть значение, иначе карта 2.
    /// Выход за пределы сетки отмечается флагом.
    /// </summary>
    public static ShearReading Shear(double hd, double ratio, double phiDeg)
    {
        var d = Data.Value;
        // The small tolerances keep values that lie exactly on the grid bounds from being flagged.
        var ext = ratio > 50.000000001 || phiDeg < 1.999999999 || phiDeg > 46.000000001 || hd > 4.000000001;
        if (ratio >= 4.999999999)
        {
            // The ratio is capped at 50. NaN means hd lies left of a bracketing C33 curve, and
            // chart 2 is used instead.
            var c33 = Y33(d, hd, Math.Min(ratio, 50));
            if (!double.IsNaN(c33))
                return new ShearReading { Tau = 0.01 * c33 / Slope(d.S33, phiDeg), Figure = 3, Extrapolated = ext };
        }
        // Chart 2 readings are scaled by 0.1 and chart 3 readings by 0.01. Below ratio 4 or above
        // hd 2, chart 2 is also flagged as outside its grid.
        var c32 = Y32(d, hd, Math.Min(ratio, 50));
        return new ShearReading
        {
            Tau = 0.1 * c32 / Slope(d.S32, phiDeg), Figure = 2, Approximate = ratio < 3.999999999,
            Extrapolated = ext || ratio < 3.999999999 || hd > 2.000000001,
        };
    }

    private static double Y33(Tables d, double hd, double r)
    {
        // i stops at the first parameter that is not below r, or at the last index, so ratios
        // outside the family extrapolate linearly in log. Curves 5 and 10 with r 7 give a weight
        // of ln 1.4 / ln 2, about 0.49.
        var ratios = d.C33Ratios;
        var i = 1;
        while (i < ratios.Length - 1 && ratios[i] < r) i++;
        var a = ratios[i - 1];
        var b = ratios[i];
        var ya = Curve(d.C33[a], hd);
        var yb = Curve(d.C33[b], hd);
        if (double.IsNaN(ya) || double.IsNaN(yb)) return double.NaN;
        return ya + (yb - ya) * (Math.Log(r) - Math.Log(a)) / (Math.Log(b) - Math.Log(a));
    }

    private static double Y32(Tables d, double hd, double r)
    {
        var ratios = d.C32Ratios;
        var i = 1;
        while (i < ratios.Length - 1 && ratios[i] < r) i++;
        var a = ratios[i - 1];
        var b = ratios[i];
        // Curve32 fills in the points left of a curve's start, so chart 2 has no NaN fallback.
        var ya = Curve32(d, d.C32[a], hd);
        var yb = Curve32(d, d.C32[b], hd);
        return ya + (yb - ya) * (Math.Log(r) - Math.Log(a)) / (Math.Log(b) - Math.Log(a));
    }

    private static double Curve32(Tables d, List<(double Hd, double Y)> f, double hd)
    {
        // Left of f's start, hd is mapped onto the curve keyed exactly 50. drop is the point where
        // that curve reaches f's first value, and hd is scaled by drop / f[0].Hd. Example: f
        // starts at (0.5, 0.6) and the 50 curve reaches 0.6 at 0.25, so hd 0.3 reads the 50 curve
        // at 0.15.
        if (hd >= f[0].Hd) return Curve(f, hd);
        var first = d.C32[50];
        var drop = HdAt(first, f[0].Y);
        if (double.IsNaN(drop) || drop <= 0) return f[0].Y;
        var k = f[0].Hd / drop;
        var z = hd / k;
        if (z <= 0) return 1;
        // Below the first point of the 50 curve, the value runs linearly to 1 at zero.
        return z >= first[0].Hd ? Curve(first, z) : 1 + (first[0].Y - 1) * z / first[0].Hd;
    }

    /// <summary>hd в точке кривой, где её значение равно y (NaN, если такой точки нет).</summary>
    private static double HdAt(List<(double Hd, double Y)> f, double y)
    {
        // The curve is treated as falling with hd. A y at or above the first value is extrapolated
        // linearly toward 1 at hd 0, and a y of 1 or more gives 0.
        if (y >= f[0].Y) return y < 1 ? f[0].Hd * (1 - y) / (1 - f[0].Y) : 0;
        for (var i = 1; i < f.Count; i++)
            if (f[i].Y <= y)
            {
                var (x0, y0) = f[i - 1];
                var (x1, y1) = f[i];
                return x0 + (x1 - x0) * (y0 - y) / (y0 - y1);
            }
        return double.NaN;
    }

    /// <summary>Значение кривой в x: линейно внутри, за последней точкой — степенная экстраполяция.</summary>
    private static double Curve(List<(double Hd, double Y)> f, double x)
    {
        // A point left of the first h/D, beyond a 1e-9 tolerance, gives NaN. Y33 and Base32 use
        // this to detect that a curve does not cover the point.
        if (x < f[0].Hd - 1e-9) return double.NaN;
        for (var i = 1; i < f.Count; i++)
            if (x <= f[i].Hd)
            {
                var (x0, y0) = f[i - 1];
                var (x1, y1) = f[i];
                return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
            }
        // степенной закон по последней точке и точке на пять позиций раньше
        var a = f[Math.Max(0, f.Count - 6)];
        var b = f[f.Count - 1];
        // The exponent is the log-log slope. Points (2, 0.5) and (4, 0.25) give -1, so x 8 gives
        // 0.125.
        var k = Math.Log(b.Y / a.Y) / Math.Log(b.Hd / a.Hd);
        return b.Y * Math.Pow(x / b.Hd, k);
    }

    /// <summary>Значение кривой с первой точкой вместо значений левее неё.</summary>
    private static double Base32(List<(double Hd, double Y)> f, double x)
    {
        if (x <= f[0].Hd) return f[0].Y;
        var v = Curve(f, x);
        return double.IsNaN(v) ? f[0].Y : v;
    }

    /// <summary>Интерполяция таблицы t(r) в логарифмическом масштабе, 1.5 ≤ r ≤ 60.</summary>
    private static double Scale(List<(double R, double Y)> t, double r)
    {
        // r is clamped to 1.5..60 and bracketed in log scale in the same way as Y33.
        r = Math.Max(1.5, Math.Min(60, r));
        var lr = Math.Log(r);
        var i = 1;
        while (i < t.Count - 1 && Math.Log(t[i].R) < lr) i++;
        var (a, ya) = t[i - 1];
        var (b, yb) = t[i];
        return ya + (yb - ya) * (lr - Math.Log(a)) / (Math.Log(b) - Math.Log(a));
    }

    private static double Slope(List<(double Phi, double Y)> t, double phi)
    {
        // Linear in φ with no clamping, so angles outside the table extrapolate from the end pair.
        // At least two points are needed.
        var i = 1;
        while (i < t.Count - 1 && t[i].Phi < phi) i++;
        var (p0, y0) = t[i - 1];
        var (p1, y1) = t[i];
        return y0 + (y1 - y0) * (phi - p0) / (p1 - p0);
    }

    private static readonly Lazy<Tables> Data = new(() =>
    {
        var t = new Tables();
        using (var res = typeof(OdnNomograms).Assembly.GetManifestResourceStream("Pavement.Core.Data.odn-shear.csv")!)
        using (var sr = new StreamReader(res))
        {
            string? line;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Length == 0 || line[0] == '#') continue;
                var f = line.Split(';');
                // The first field tags the series, and rows with any other tag are ignored.
                switch (f[0])
                {
                    case "F32": t.F32.Add((Parse(f[1]), Parse(f[2]))); break;
                    case "A": t.A.Add((Parse(f[1]), Parse(f[2]))); break;
                    case "S32": t.S32.Add((Parse(f[1]), Parse(f[2]))); break;
                    case "S33": t.S33.Add((Parse(f[1]), Parse(f[2]))); break;
                    case "C33":
                    case "C32":
                        // C33 and C32 rows carry the curve parameter, then h/D and the value. Rows
                        // that share a parameter form one curve.
                        var tgt = f[0] == "C33" ? t.C33 : t.C32;
                        var key = Parse(f[1]);
                        if (!tgt.TryGetValue(key, out var lst)) tgt[key] = lst = [];
                        lst.Add((Parse(f[2]), Parse(f[3])));
                        break;
                }
            }
        }
        // Every series is sorted by its first field, because all the interpolation searches assume
        // ascending order.
        foreach (var seq in new[] { t.F32, t.A, t.S32, t.S33 }.Concat(t.C33.Values).Concat(t.C32.Values))
            seq.Sort((p, q) => p.Item1.CompareTo(q.Item1));
        // The sorted parameter arrays let Y33 and Y32 bracket a ratio without sorting the
        // dictionary keys each time.
        t.C33Ratios = t.C33.Keys.OrderBy(k => k).ToArray();
        t.C32Ratios = t.C32.Keys.OrderBy(k => k).ToArray();
        return t;
    });

    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator.
    /// </summary>
    internal static double Parse(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    private sealed class Tables
    {
        // карта 3: отсортированные параметры кривых
        public double[] C33Ratios;
        // карта 2: отсортированные параметры кривых
        public double[] C32Ratios;
        public List<(double Phi, double Y)> F32 = [];
        public List<(double Phi, double Y)> A = [];
        public List<(double Phi, double Y)> S32 = [];
        public List<(double Phi, double Y)> S33 = [];
        public Dictionary<double, List<(double Hd, double Y)>> C33 = [];
        public Dictionary<double, List<(double Hd, double Y)>> C32 = [];
    }
}
