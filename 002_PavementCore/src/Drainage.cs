/*
 * Computes the required thickness of a drainage layer under either of two standards. Calculate
 * first checks the soil and zone for early exits, then takes the inflow from Table13 and the
 * capillary height from the sand type. The drying path multiplies the daily inflow by the Table14
 * coefficients and a reduction coefficient. It then reads an ordinate from chart curves, which
 * ChartBySlope and At interpolate from a CSV resource loaded once into Data. The absorbing path
 * iterates on thickness using PhiWinter or PhiWinterOdn. Warnings collect in the result's Notes
 * list and do not stop the calculation.
 */
namespace Pavement.Core;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// Дренирующий (морозозащитный) слой — глава 11 СП 34.13330.2021 и глава 5
/// ОДН 218.046—01. Слой рассчитывается по принципу осушения (водоотвод)
/// или по принципу поглощения воды.
/// </summary>
public static class Drainage
{
    /// <summary>
    /// Пылеватые разновидности грунта.
    /// </summary>
    public static bool IsSilty(SoilKind s) => s is SoilKind.SiltySand or
        SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam or
        SoilKind.LightSiltyLoam or SoilKind.HeavySiltyLoam;

    /// <summary>
    /// Runs the checks in a fixed order: exemptions, inflow, capillary height, scheme choice, then
    /// thickness. An early exit returns a result with only NotRequired and its reason set; every
    /// other field keeps its default.
    /// </summary>
    public static DrainageResult Calculate(DrainageInput d)
    {
        var r = new DrainageResult();

        // 11.1 [ОДН, примеч. к табл. 5.1]: на песках дренирующий слой не требуется.
        if (d.Soil == SoilKind.Sand)
        {
            r.NotRequired = true;
            r.NotRequiredReason = "грунт рабочего слоя — песок (дренирующий слой необходим на глинистых грунтах, супесях и песках с Kф < 0,5 м/сут, 11.1)";
            return r;
        }
        // Zones IV and higher are exempt only for moisture schemes 1 and 2; scheme 3 continues to
        // the full calculation.
        if (d.Zone >= 4 && d.MoistureScheme < 3)
        {
            r.NotRequired = true;
            r.NotRequiredReason = "ДКЗ IV–V при 1-й и 2-й схемах увлажнения (11.1)";
            return r;
        }

        (double q100, double qDay) = Table13(d.Zone, d.MoistureScheme, d.Soil);
        // 11.3: высокая насыпь на легко- и среднесуглинистых ДКЗ II.
        r.Q = q100;
        // The fixed 1.5 replaces the table value only when all three conditions hold: high
        // embankment, zone 2 and a non-silty soil.
        r.QDay = d.HighEmbankmentNonSilty && d.Zone == 2 && !IsSilty(d.Soil) ? 1.5 : qDay;
        // Applied after the override, so both can combine: 1.5 × 1.2 = 1.8.
        if (d.MedianStrip && d.Zone == 2) r.QDay *= 1.2;

        bool odn = d.Standard == Standard.Odn218046;
        // Only coarse sand differs between the standards (0.12 against 0.10). Any sand other than
        // Coarse or Medium gets 0.2.
        r.HCap = odn
            ? (d.Sand == DrainSand.Coarse ? 0.12 : d.Sand == DrainSand.Medium ? 0.15 : 0.2)
            : (d.Sand == DrainSand.Coarse ? 0.10 : d.Sand == DrainSand.Medium ? 0.15 : 0.2);

        // Local copy, so the 10 m rule can switch to the absorbing scheme without changing the
        // input.
        bool drying = d.Drying;
        // 5.16 [ОДН]: при L > 10 м дренирующий слой по водоотводу по низу
        // конструкции не рассчитывают — поглощающая схема.
        if (odn && drying && d.PathLength > 10)
        {
            drying = false;
            r.Notes.Add("Длина пути фильтрации более 10 м — дренирующий слой рассчитан на поглощение всей воды за расчётный период (5.16 ОДН).");
        }

        if (drying)
        {
            // Kф для осушения: не менее 1 м/сут по ОДН (5.8), не менее 2 м/сут по СП (11.4) — предупреждение.
            if (odn)
            {
                // These Kf checks only add notes; the calculation goes on with the given Kf.
                if (d.Kf < 1) r.Notes.Add("Для слоя, работающего по принципу осушения, Kф должен быть не менее 1 м/сут (5.8 ОДН).");
            }
            else if (d.Kf < 2)
            {
                r.Notes.Add("Для слоя, работающего по принципу осушения, Kф должен быть не менее 2 м/сут (11.4).");
            }
            (r.Kpik, r.Kg) = Table14(d.Zone, d.MoistureScheme, IsSilty(d.Soil), d.Category);
            r.Kvog = d.Kvog;
            // Kr is the product of one coefficient per measure, so an empty Measures list gives
            // 1.0. Under SP, silty soils ignore the measures altogether.
            r.Kr = odn
                ? d.Measures.Select(m => TableOdn55(m, d.Zone, d.MoistureScheme, d.Soil, r.Notes)).Aggregate(1.0, (a, b) => a * b)
                : (IsSilty(d.Soil) ? 1.0 : d.Measures.Select(m => Table15(m, d.MoistureScheme, d.Soil)).Aggregate(1.0, (a, b) => a * b));

            // Example: QDay 4, Kpik 1.6, Kg 1.2, Kvog 1, Kr 1 gives Qp = 4 × 1.6 × 1.2 / 1000 =
            // 0.00768.
            r.Qp = r.QDay * r.Kpik * r.Kg * r.Kvog * r.Kr / 1000.0;

            // Kf of exactly 10 still uses figure 13. Example: Qp 0.00768, width 7.5, two slopes
            // gives QLinear = 0.5 × 0.00768 × 7.5 = 0.0288; with Kf 5 the ratio is 0.00576.
            if (d.Kf <= 10)
            {
                r.Figure = 13;
                r.QLinear = (d.TwoSlope ? 0.5 : 1.0) * r.Qp * d.Width;
                r.Ratio = r.QLinear / d.Kf;                       // ОДН: 5.12
                r.A = ChartBySlope("f13", new[] { 0.02, 0.04 }, d.Slope, r.Ratio, r.Notes);
            }
            else
            {
                r.Figure = 14;
                r.Ratio = r.Qp / d.Kf;                            // ОДН: 5.13
                r.A = ChartBySlope("f14", new[] { 0.02, 0.03, 0.04, 0.05 }, d.Slope, r.Ratio, r.Notes);
            }
            // A negative chart ordinate is treated as 0. Example: A 0.2 and path length 7 give
            // HSat = 0.2 × 7 / 3.5 = 0.4.
            r.HSat = Math.Max(0, r.A) * d.PathLength / 3.5;
            r.HCalc = r.HSat + r.HCap;
        }
        else
        {
            if (d.Kf < 1) r.Notes.Add("Для слоя, работающего по принципу поглощения, Kф должен быть не менее 1 м/сут (11.4).");
            // 11.1 [Пример 4]: поглощающая схема через итерацию.
            double h = 0.3;
            for (int i = 0; i < 50; i++)
            {
                r.PhiWinter = odn
                    ? PhiWinterOdn(h, d.Porosity, d.Zone)
                    : PhiWinter(h, d.Porosity, d.Zone);
                // Example: Q 80, porosity 0.3, HCap 0.15 gives 80 / 300 + 0.045 = 0.3117, and
                // dividing by (1 − 0.55) gives about 0.693.
                double next = (r.Q / (1000.0 * d.Porosity) + 0.3 * r.HCap) / (1 - r.PhiWinter);
                if (Math.Abs(next - h) < 1e-6) { h = next; break; }
                h = next;
            }
            r.HCalc = h;
        }

        // The 0.2 floor applies to both schemes.
        r.HRequired = Math.Max(0.2, r.HCalc);                     // каждый слой не менее 20 см
        return r;
    }

    /// <summary>Таблица 13: приток воды Q и суточный приток qсут по ДКЗ, схеме увлажнения и грунту.</summary>
    internal static (double q100, double qDay) Table13(int zone, int scheme, SoilKind s)
    {
        // столбец: 0 — прочие грунты, 1 — суглинки и глины, 2 — пылеватые суглинки,
        // 3 — пылеватые супеси
        int column = s switch
        {
            SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam => 3,
            SoilKind.LightSiltyLoam or SoilKind.HeavySiltyLoam => 2,
            SoilKind.LightLoam or SoilKind.HeavyLoam or SoilKind.Clay => 1,
            _ => 0
        };
        // Scheme is clamped to 1..3 before indexing.
        if (zone <= 2)
        {
            // Rows are moisture schemes 1 to 3 and columns are the soil columns above. Zone values
            // of 2 or less, including 0, use this table.
            double[,] q = { { 15, 20, 35, 80 }, { 25, 50, 80, 130 }, { 60, 90, 130, 180 } };
            double[,] f = { { 2.5, 2, 3, 3.5 }, { 3, 3, 4, 4.5 }, { 3.5, 4, 4.5, 5 } };
            int s3 = Math.Max(1, Math.Min(3, scheme)) - 1;
            return (q[s3, column], f[s3, column]);
        }
        if (zone == 3)
        {
            double[,] q = { { 10, 10, 15, 30 }, { 15, 25, 30, 40 }, { 25, 40, 50, 60 } };
            double[,] f = { { 1.5, 1.5, 2, 3 }, { 2, 2, 2.5, 3 }, { 2.5, 2.5, 3.5, 4 } };
            int s3 = Math.Max(1, Math.Min(3, scheme)) - 1;
            return (q[s3, column], f[s3, column]);
        }
        // ДКЗ IV–V — без разделения по схемам увлажнения
        double[] qFlat = { 20, 20, 30, 40 };
        double[] fFlat = { 2, 2, 2.5, 3 };
        return (qFlat[column], fFlat[column]);
    }

    /// <summary>
    /// Таблица 14: Kпик и Kг по ДКЗ и схеме увлажнения; Kг учитывается только для пылеватых грунтов.
    /// </summary>
    internal static (double kpik, double kg) Table14(int zone, int scheme, bool silty, RoadCategory cat)
    {
        // Relies on enum order: any category declared at or before II takes the kgII row.
        bool highway = cat <= RoadCategory.II;
        int s = Math.Max(1, Math.Min(3, scheme)) - 1;
        double kpik, kgH, kgII;
        if (zone <= 2)
        {
            kpik = silty ? new[] { 1.5, 1.6, 1.7 }[s] : new[] { 1.5, 1.5, 1.6 }[s];
            kgII = new[] { 1.0, 1.2, 1.3 }[s];
            kgH = new[] { 1.0, 1.2, 1.2 }[s];
        }
        else if (zone == 3)
        {
            kpik = silty ? new[] { 1.5, 1.5, 1.6 }[s] : new[] { 1.4, 1.4, 1.5 }[s];
            kgII = new[] { 1.0, 1.1, 1.2 }[s];
            kgH = new[] { 1.0, 1.0, 1.1 }[s];
        }
        else
        {
            kpik = silty ? 1.3 : 1.5;
            kgII = 1.1;
            kgH = 1.0;
        }
        return (kpik, silty ? (highway ? kgII : kgH) : 1.0);
    }

    /// <summary>
    /// Таблица 15: Kр по мерам, снижающим приток воды (для непылеватых грунтов).
    /// </summary>
    internal static double Table15(InflowMeasure m, int scheme, SoilKind s)
    {
        // Row index: heavy soils 2, LightLoam 1, all others 0. Any measure other than the two
        // named ones falls to the default arm.
        bool heavy = s is SoilKind.HeavyLoam or SoilKind.Clay;     // тяжёлые суглинки и глины
        return m switch
        {
            InflowMeasure.ShoulderStrengthening => scheme == 1
                ? new[] { 0.7, 0.75, 0.8 }[heavy ? 2 : s == SoilKind.LightLoam ? 1 : 0]
                : new[] { 0.85, 0.95, 0.95 }[heavy ? 2 : s == SoilKind.LightLoam ? 1 : 0],
            InflowMeasure.MonolithicUpTo5 => scheme == 1 ? 0.8 : 0.9,
            _ => scheme == 1 ? 0.9 : 0.95,
        };
    }

    /// <summary>
    /// ОДН, таблица 5.5: Kр за укрепление обочин и за монолитный слой с пористостью до 5 %.
    /// </summary>
    internal static double TableOdn55(InflowMeasure m, int zone, int scheme, SoilKind s, List<string> notes)
    {
        // Heavy here means an enum value strictly between LightCoarseSandyLoam and LightLoam;
        // light means exactly the two light loams.
        bool heavy = s is > SoilKind.LightCoarseSandyLoam and < SoilKind.LightLoam;
        bool light = s is SoilKind.LightLoam or SoilKind.LightSiltyLoam;
        switch (m)
        {
            case InflowMeasure.ShoulderStrengthening:
                // For schemes other than 1 the shoulder measure adds a note and leaves Kr
                // unchanged.
                if (scheme != 1)
                {
                    notes.Add("Kр за укрепление обочин по таблице 5.5 ОДН учитывается только при 1-й схеме увлажнения.");
                    return 1.0;
                }
                if (zone <= 2)
                    return heavy ? 0.45 : (light ? 0.3 : 0.15);
                // ДКЗ III и IV
                if (heavy) return zone == 3 ? 0.4 : 0.35;
                notes.Add("Таблица 5.5 ОДН не даёт Kр за укрепление обочин для этого грунта в данной ДКЗ — принят 1,0.");
                return 1.0;
            case InflowMeasure.MonolithicUpTo5:
                // Zones IV and higher give 1.0 for this measure without adding a note.
                return zone <= 3 ? 0.1 : 1.0;
            default:
                notes.Add("Монолитные слои с пористостью 5–10 % в таблице 5.5 ОДН не предусмотрены — Kр принят 1,0.");
                return 1.0;
        }
    }

    // ОДН: коэффициент φзим по толщине слоя и пористости.
    internal static double PhiWinterOdn(double h, double n, int zone)
    {
        // Returning 0 makes the absorbing iteration's divisor equal to 1.
        if (zone >= 4) return 0;
        double[] ns = { 0.28, 0.32, 0.36, 0.4 };
        double[][] v =
        {
            new[] { 0.70, 0.60, 0.50, 0.40 },   // h ≤ 0,2 м
            new[] { 0.60, 0.50, 0.40, 0.35 },   // h ≤ 0,4 м
            new[] { 0.55, 0.45, 0.35, 0.30 },   // h > 0,4 м
        };
        // The row is picked by thickness band with no interpolation across bands; only porosity is
        // interpolated.
        double[] c = h <= 0.2 ? v[0] : (h <= 0.4 ? v[1] : v[2]);
        // Example: h 0.3 and n 0.30 select the middle row with k 0, so p = 0.60 + (0.50 − 0.60) ×
        // 0.02 / 0.04 = 0.55, and zone III gives 0.44.
        n = Math.Max(ns[0], Math.Min(ns[3], n));
        int k = 0;
        while (k < 2 && ns[k + 1] < n) k++;
        double p = c[k] + (c[k + 1] - c[k]) * (n - ns[k]) / (ns[k + 1] - ns[k]);
        return zone == 3 ? 0.8 * p : p;     // ДКЗ III
    }

    /// <summary>
    /// 11.1, приложение И.3: коэффициент φзим — билинейная интерполяция
    /// по толщине слоя и пористости.
    /// </summary>
    internal static double PhiWinter(double h, double n, int zone)
    {
        if (zone >= 4) return 0;
        double[] hs = { 0.10, 0.20, 0.30, 0.40, 0.50 };
        double[] ns = { 0.28, 0.32, 0.36, 0.40 };
        double[,] v =
        {
            { 0.78, 0.68, 0.59, 0.49 },
            { 0.71, 0.62, 0.52, 0.43 },
            { 0.65, 0.55, 0.46, 0.37 },
            { 0.58, 0.49, 0.40, 0.30 },
            { 0.51, 0.42, 0.33, 0.24 },
        };
        // Both arguments are clamped to the grid by GridFraction. Example: h 0.25, n 0.30 → fh 0.5,
        // fn 0.5. Then a0 0.665, a1 0.60, p 0.6325.
        double fh = GridFraction(hs, h, out int ih);
        double fn = GridFraction(ns, n, out int ii);
        double a0 = v[ih, ii] + (v[ih, ii + 1] - v[ih, ii]) * fn;
        double a1 = v[ih + 1, ii] + (v[ih + 1, ii + 1] - v[ih + 1, ii]) * fn;
        double p = a0 + (a1 - a0) * fh;
        return zone == 3 ? 0.8 * p : p;     // ДКЗ III
    }

    /// <summary>
    /// Ордината номограммы 13 или 14 (файл drainage.csv) с линейной интерполяцией
    /// между кривыми уклонов. Уклон вне номограммы заменяется ближайшим — с предупреждением.
    /// </summary>
    static double ChartBySlope(string chart, double[] slopes, double i, double x, List<string> notes)
    {
        // The 1e-9 tolerance keeps slopes equal to a grid end from raising a warning. The note
        // prints the slopes in per mille.
        if (i < slopes[0] - 1e-9 || i > slopes[^1] + 1e-9)
            notes.Add($"Уклон низа дренирующего слоя {i * 1000:0} ‰ вне номограммы — принят ближайший ({Math.Max(slopes[0], Math.Min(slopes[^1], i)) * 1000:0} ‰).");
        i = Math.Max(slopes[0], Math.Min(slopes[^1], i));
        int k = 0;
        while (k + 1 < slopes.Length - 1 && slopes[k + 1] < i) k++;
        double t = (i - slopes[k]) / (slopes[k + 1] - slopes[k]);
        // Keys are formatted "0.00" with the invariant culture, so they must match the curve
        // column text in the CSV exactly. A missing pair throws KeyNotFoundException.
        var lo = Data.Value[(chart, slopes[k].ToString("0.00", CultureInfo.InvariantCulture))];
        var hi = Data.Value[(chart, slopes[k + 1].ToString("0.00", CultureInfo.InvariantCulture))];
        if (x < lo[0].X || x < hi[0].X)
            notes.Add("Приток меньше начала номограммы — ордината получена продолжением кривой к началу координат.");
        // The two curve ordinates are blended linearly by slope.
        return At(lo, x) * (1 - t) + At(hi, x) * t;
    }

    static double At(List<(double X, double A)> p, double x)
    {
        // Below the first point the curve is taken as a straight line through the origin; x of 0
        // or less gives 0.
        if (x < p[0].X) return x <= 0 ? 0 : p[0].A * x / p[0].X;
        // Beyond the last point the curve is extended along the chord from the point ten places
        // earlier (or the first point, if there are fewer than 11) through the last point.
        if (x > p[^1].X)
        {
            var a = p[^1];
            var b = p[Math.Max(0, p.Count - 11)];
            return a.A + (b.A - a.A) * (x - a.X) / (b.X - a.X);
        }
        // Assumes points are in ascending X order, which the loader's sort guarantees.
        for (int i = 1; i < p.Count; i++)
            if (p[i].X >= x)
            {
                double d = p[i].X - p[i - 1].X;
                return d < 1e-15 ? p[i].A : p[i - 1].A + (p[i].A - p[i - 1].A) * (x - p[i - 1].X) / d;
            }
        return p[^1].A;
    }

    /// <summary>
    /// Lazy builds the dictionary on first use only and shares it across calls. Each data line
    /// reads chart;curve;x;ordinate.
    /// </summary>
    static readonly Lazy<Dictionary<(string Chart, string Curve), List<(double X, double A)>>> Data = new(() =>
    {
        var d = new Dictionary<(string, string), List<(double, double)>>();
        using var s = typeof(Drainage).Assembly.GetManifestResourceStream("Pavement.Core.Data.drainage.csv")!;
        using var rd = new StreamReader(s);
        string? line;
        while ((line = rd.ReadLine()) != null)
        {
            // Empty lines and lines beginning with '#' are skipped.
            if (line.Length == 0 || line[0] == '#') continue;
            var f = line.Split(';');
            var key = (f[0], f[1]);
            if (!d.TryGetValue(key, out var list)) d[key] = list = new List<(double, double)>();
            // Parses with the invariant culture, so decimal points read the same under any system
            // locale.
            list.Add((double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture)));
        }
        // ToList snapshots the keys, because assigning to the dictionary while enumerating Keys
        // would throw. Ordering by X is needed for the searches in At and ChartBySlope.
        foreach (var k in d.Keys.ToList())    // повторяющиеся абсциссы — усреднение ординат
            d[k] = d[k].GroupBy(t => t.Item1).Select(g => (g.Key, g.Average(t => t.Item2))).OrderBy(t => t.Item1).ToList();
        return d;
    });

    /// <summary>Доля отрезка сетки, в который попадает x (x ограничивается концами сетки).</summary>
    internal static double GridFraction(double[] xs, double x, out int i)
    {
        // After clamping, i stays at or below Length − 2, so xs[i + 1] exists and the fraction
        // lies in 0..1. Example: 0.6 on the thickness grid clamps to 0.5, giving i 3 and fraction
        // 1.
        x = Math.Max(xs[0], Math.Min(xs[^1], x));
        i = 0;
        while (i + 1 < xs.Length - 1 && xs[i + 1] < x) i++;
        return (x - xs[i]) / (xs[i + 1] - xs[i]);
    }
}
