/*
 * Loads two tables lazily from embedded CSV resources on first use and interpolates them.
 * GeneralModulusRatio reads the modulus curves when the lower layer is weaker. Otherwise it builds
 * a two-layer system for LayeredElastic with load radius 1, so the diameter is 2 and the thickness
 * is hd*2, as BendingUnit also does. ShearUnit interpolates the shear table over angle and h/D,
 * and over the modulus ratio in log scale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Pavement.Core.Mechanics;

/// <summary>
/// Номограммы общего метода: кривые отношения модулей по h/D и таблица
/// удельных касательных напряжений по углу, h/D и отношению модулей.
/// Данные читаются из встроенных ресурсов.
/// </summary>
public static class Nomograms
{
    /// <summary>
    /// Each shear.csv row holds the angle, h/D and then one value per entry here, in this order,
    /// because ShearAt indexes the values by position in this array.
    /// </summary>
    public static readonly double[] ShearRatios =
        { 2, 3, 4, 5, 7, 10, 15, 20, 25, 30, 40, 50 };

    // ── кривые модуля: параметр кривой, точки (h/D, Y) ───────────────────────

    private static readonly Lazy<List<(double Ratio, List<(double X, double Y)> Pts)>> ModulusCurves =
        new(() => (from line in Lines("modulus.csv")
                   let p = (Ratio: P(line[0]), X: P(line[1]), Y: P(line[2]))
                   group p by p.Ratio into g
                   orderby g.Key
                   select (g.Key, g.OrderBy(x => x.X).Select(x => (x.X, x.Y)).ToList())).ToList());

    // ── касательные напряжения: угол → строки (h/D, значения по ShearRatios) ──

    private static readonly Lazy<SortedDictionary<double, List<(double Hd, double[] TauPerUnitLoad)>>> ShearTable =
        new(() =>
        {
            // A SortedDictionary keeps the angles ascending for ShearUnit's bracket search, and
            // each angle's rows are sorted by h/D once every line is read.
            var table = new SortedDictionary<double, List<(double Hd, double[] TauPerUnitLoad)>>();
            foreach (var line in Lines("shear.csv"))
            {
                var phi = P(line[0]);
                if (!table.TryGetValue(phi, out var rows)) table[phi] = rows = [];
                rows.Add((P(line[1]), line.Skip(2).Select(P).ToArray()));
            }
            foreach (var rows in table.Values)
                rows.Sort((x, y) => x.Hd.CompareTo(y.Hd));
            return table;
        });

    public const double NuAsphalt = 0.25;
    public const double NuBase = 0.35;

    /// <summary>
    /// Линейная интерполяция между кривыми номограммы модуля; ниже всех кривых —
    /// интерполяция до 1.
    /// </summary>
    public static double GeneralModulusRatio(double hd, double lowerToUpper)
    {
        // A zero or negative h/D leaves only the lower layer, so the ratio is returned unchanged.
        if (hd <= 0) return lowerToUpper;
        // нижний слой не слабее верхнего — расчёт по ПУП
        if (lowerToUpper >= 1)
            return LayeredElastic.EquivalentModulus(new[]
            {
                new ElasticLayer(1, NuBase, hd * 2, false),
                new ElasticLayer(lowerToUpper, NuBase, 0, false),
            }, 1, mean: false);

        // The curves come ordered by parameter, and the first curve whose value at hd reaches
        // lowerToUpper brackets the result together with the previous curve.
        var curves = ModulusCurves.Value;
        hd = Math.Min(hd, 4.0); // конец номограммы
        double prevRatio = 0, prevY = 0;
        foreach (var (ratio, pts) in curves)
        {
            var y = At(pts, hd);
            if (lowerToUpper <= y)
            {
                // Example: a previous curve 0.2 with Y 0.3 and this curve 0.3 with Y 0.5, with
                // lowerToUpper 0.4, give f 0.5 and a result of 0.25. Below the first curve,
                // prevRatio and prevY start from 0, and equal Y values give f 0.
                var f = y - prevY < 1e-12 ? 0 : (lowerToUpper - prevY) / (y - prevY);
                return prevRatio + (ratio - prevRatio) * f;
            }
            prevRatio = ratio;
            prevY = y;
        }
        // ниже всех кривых: асимптота 1.0
        var toUnit = (lowerToUpper - prevY) / (1 - prevY);
        // Above every curve, the result moves linearly from the last curve's parameter to 1 as
        // lowerToUpper goes from that curve's Y to 1. A last curve 0.8 with Y 0.9 and lowerToUpper
        // 0.95 give 0.9.
        return prevRatio + (1 - prevRatio) * toUnit;
    }

    /// <summary>Эквивалентный модуль двухслойной системы по общему методу.</summary>
    public static double GeneralModulus(double h, double d, double eUpper, double eLower)
        => eUpper * GeneralModulusRatio(h / d, eLower / eUpper);

    /// <summary>
    /// Удельное касательное напряжение по номограмме: линейная интерполяция по углу φ;
    /// вне сетки берётся ближайший край.
    /// </summary>
    public static double ShearUnit(double hd, double upperToLower, double phi)
    {
        var tab = ShearTable.Value;
        var phis = tab.Keys.ToArray();
        // The angle is clamped to the table's range, and i then becomes the last angle that is not
        // above it.
        phi = Math.Max(phis[0], Math.Min(phis[phis.Length - 1], phi));
        var i = 0;
        while (i + 1 < phis.Length && phis[i + 1] <= phi) i++;
        var f0 = ShearAt(tab[phis[i]], hd, upperToLower);
        if (i + 1 >= phis.Length || phi == phis[i]) return f0;
        var f1 = ShearAt(tab[phis[i + 1]], hd, upperToLower);
        return f0 + (f1 - f0) * (phi - phis[i]) / (phis[i + 1] - phis[i]);
    }

    private static double ShearAt(
        List<(double Hd, double[] TauPerUnitLoad)> rows, double hd, double ratio)
    {
        // h/D is clamped to the range of the rows, and h becomes the last row that is not above
        // it. tf is 0 on the last row.
        hd = Math.Max(rows[0].Hd, Math.Min(rows[rows.Count - 1].Hd, hd));
        var h = 0;
        while (h + 1 < rows.Count && rows[h + 1].Hd <= hd) h++;
        var tf = h + 1 < rows.Count ? (hd - rows[h].Hd) / (rows[h + 1].Hd - rows[h].Hd) : 0.0;
        // The ratio is clamped to 2..50 and bracketed in log scale. For 6, between 5 and 7, rf is
        // ln 1.2 / ln 1.4, about 0.54.
        var r = Math.Log(Math.Max(ShearRatios[0], Math.Min(ShearRatios[ShearRatios.Length - 1], ratio)));
        var i = 0;
        while (i + 1 < ShearRatios.Length && Math.Log(ShearRatios[i + 1]) <= r) i++;
        var j = Math.Min(i + 1, ShearRatios.Length - 1);
        var rf = j == i ? 0 : (r - Math.Log(ShearRatios[i])) / (Math.Log(ShearRatios[j]) - Math.Log(ShearRatios[i]));
        // Each bracketing row is first interpolated over the ratio, and the two results are then
        // blended by tf. On the last row both come from the same row.
        var t0 = rows[h].TauPerUnitLoad[i] + (rows[h].TauPerUnitLoad[j] - rows[h].TauPerUnitLoad[i]) * rf;
        var t1 = rows[Math.Min(h + 1, rows.Count - 1)];
        var t3 = t1.TauPerUnitLoad[i] + (t1.TauPerUnitLoad[j] - t1.TauPerUnitLoad[i]) * rf;
        return t0 + (t3 - t0) * tf;
    }

    /// <summary>
    /// Удельное радиальное напряжение на подошве верхнего слоя двухслойной системы,
    /// рассчитанное по ПУП.
    /// </summary>
    public static double BendingUnit(double hd, double upperToLower, bool smooth)
    {
        // The upper layer has modulus upperToLower and Poisson ratio 0.25 and sits on a
        // unit-modulus base with 0.35, under unit pressure and radius 1. smooth selects the
        // smooth-contact conditions at the interface.
        return LayeredElastic.RadialStressAtBottom(new[]
        {
            new ElasticLayer(upperToLower, NuAsphalt, hd * 2, smooth),
            new ElasticLayer(1, NuBase, 0, false),
        }, layer: 0, p: 1, a: 1);
    }

    private static double At(List<(double X, double Y)> pts, double hd)
    {
        // Values outside the h/D range of the points are held at the end values, and the points
        // must be sorted by X.
        if (hd <= pts[0].X) return pts[0].Y;
        for (var i = 1; i < pts.Count; i++)
            if (pts[i].X >= hd)
            {
                var (x0, y0) = pts[i - 1];
                var (x1, y1) = pts[i];
                return x1 - x0 < 1e-12 ? y1 : y0 + (y1 - y0) * (hd - x0) / (x1 - x0);
            }
        return pts[pts.Count - 1].Y;
    }

    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the process locale is.
    /// </summary>
    private static double P(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    private static IEnumerable<string[]> Lines(string name)
    {
        using var res = typeof(Nomograms).Assembly
                            .GetManifestResourceStream("Pavement.Core.Data." + name)
                        ?? throw new InvalidOperationException("Нет данных номограммы " + name);
        using var sr = new StreamReader(res);
        // All rows are read into a list before returning, so the stream is disposed before callers
        // enumerate. Blank lines and '#' lines are skipped, and fields are split on ';'.
        var result = new List<string[]>();
        string? line;
        while ((line = sr.ReadLine()) != null)
        {
            if (line.Length == 0 || line[0] == '#') continue;
            result.Add(line.Split(';'));
        }
        return result;
    }
}
