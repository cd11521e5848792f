using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Pavement.Core;

/// <summary>
/// Исходные данные проверки на морозоустойчивость — приложение И СП.
/// </summary>
public sealed class FrostInput
{
    public SoilKind Soil;
    /// <summary>Группа по пучинистости грунта рабочего слоя, таблица И.1.</summary>
    public HeavingGroup Group;
    public int MoistureScheme = 1;
    /// <summary>Расчётная глубина промерзания, м.</summary>
    public double? ZFreeze;
    /// <summary>Средняя глубина промерзания, м — расчётная принимается в 1,38 раза больше.</summary>
    public double? ZFreezeAverage;
    /// <summary>Глубина залегания грунтовых вод в расчётный период, м.</summary>
    public double? GroundwaterDepth;
    /// <summary>Толщина слоёв из укреплённого грунта, см — добавляется к толщине одежды.</summary>
    public double StabilizedThickness;
    /// <summary>lдоп для покрытия, см.</summary>
    public double LAllowed = 4.0;
    public Standard Standard;
    /// <summary>k — коэффициент уплотнения грунта рабочего слоя.</summary>
    public double Compaction = 0.98;
    /// <summary>Относительная влажность грунта wпр.</summary>
    public double Moisture = 0.6;
}

public sealed class FrostResult
{
    public List<string> Notes = new();
    public bool NotRequired;
    public string? NotRequiredReason;
    public double Z;
    public double LAllowed;
    public double LAllowedEffective;
    public double Kugv, Kpl, Kgr, Knagr, Kvl, Kz;
    /// <summary>Допустимое пучение, приведённое к средним условиям.</summary>
    public double LMean;
    /// <summary>Требуемая толщина по номограммам, см.</summary>
    public double HRequired;
    public double HActual;
    /// <summary>
    /// Once Refined is set, it alone decides the deficit, with Hmz taken in metres and reported in
    /// centimetres.
    /// </summary>
    public double Deficit => Refined is null ? Math.Max(0, HRequired - HActual) : Refined.Hmz * 100;
    /// <summary>Результат уточнения — требуемая толщина Hмз.</summary>
    public OdnThermalResult? Refined;
    /// <summary>
    /// Small tolerances absorb rounding; a refined Hmz under 5 mm counts as passing.
    /// </summary>
    public bool Ok => NotRequired || HActual >= HRequired - 1e-9
        || Refined != null && Refined.Hmz < 0.005;
}

public static class Frost
{
    public static FrostResult Check(FrostInput f, double pavementThicknessCm, int serviceYears)
    {
        var r = new FrostResult { HActual = pavementThicknessCm + f.StabilizedThickness };
        // Throws when neither depth is given. Example: average 1.2 m → 1.656 m.
        double z = f.ZFreeze ?? (f.ZFreezeAverage ?? throw new ArgumentException("Не задана глубина промерзания.")) * 1.38;
        r.Z = z;
        bool odn = f.Standard == Standard.Odn218046;

        // 10.3: грунт рабочего слоя непучинистый — проверка не нужна.
        if (odn)
        {
            // ODN skips the depth and two-thirds checks and uses only the heaving group.
            if (f.Group == HeavingGroup.None) return NotRequired(r, "грунт рабочего слоя непучинистый (таблица 4.1 ОДН)");
        }
        else
        {
            if (z < 0.6) return NotRequired(r, "глубина промерзания менее 0,6 м (10.3)");
            if (f.Group == HeavingGroup.None) return NotRequired(r, "грунт рабочего слоя непучинистый (10.3)");
            // HActual is in cm and z in m. Example: z 1.5 m → the limit is 100 cm.
            if (r.HActual > 2.0 / 3.0 * z * 100) return NotRequired(r, "общая толщина дорожной одежды превышает 2/3 глубины промерзания (10.3)");
        }

        r.LAllowed = f.LAllowed;
        // 10.4: lдоп для покрытия с асфальтобетонными слоями при эксплуатации более 10 лет — 0,8 lдоп.
        r.LAllowedEffective = !odn && serviceYears > 10 ? 0.8 * f.LAllowed : f.LAllowed;

        bool heavy = HeavyCurve(f.Soil);
        // Under ODN the groundwater depth is counted from the bottom of the pavement (depth −
        // HActual/100).
        double? hy = f.GroundwaterDepth.HasValue
            ? (odn ? f.GroundwaterDepth.Value - r.HActual / 100.0 : f.GroundwaterDepth.Value)
            : null;
        // Depths under 0.5 m read the curve at 0.5. Without groundwater data the fixed 0.53 or
        // 0.43 is used.
        r.Kugv = hy is { } h ? Curve("kugv", heavy ? "1" : "2", Math.Max(h, 0.5)) : (heavy ? 0.53 : 0.43);
        r.Kpl = Kpl(f.Soil, f.Compaction);
        r.Kgr = Kgr(f.Soil);
        r.Knagr = Curve("knagr", heavy ? "1" : "2", z);
        r.Kvl = Kvl(f.Moisture);
        // Examples: z 2.25 → 1.04; z 3 → 1.12; deeper values are held at the z = 3 value.
        r.Kz = z <= 2 ? 1.0 : (z <= 2.5 ? 1.0 + 0.16 * (z - 2) : 1.08 + 0.08 * (Math.Min(z, 3) - 2.5));
        if (z > 3) r.Notes.Add("Глубина промерзания более 3,0 м — Kz пр принят для 3,0 м.");

        r.LMean = r.LAllowedEffective / (r.Kugv * r.Kpl * r.Kgr * r.Knagr * r.Kvl * r.Kz);

        // Group II uses curve IIb under scheme 1 and IIa otherwise. Other groups use the enum name
        // as the curve key.
        string curve = f.Group == HeavingGroup.II
            ? (f.MoistureScheme == 1 ? "IIb" : "IIa")
            : f.Group.ToString();
        r.HRequired = RequiredThickness(curve, z * 100, r.LMean, r.Notes);
        return r;
    }

    static FrostResult NotRequired(FrostResult r, string why)
    {
        r.NotRequired = true; r.NotRequiredReason = why;
        return r;
    }

    /// <summary>
    /// Требуемая толщина по номограммам для zпр = 100, 150 и 200 см
    /// с линейной интерполяцией по глубине промерзания.
    /// </summary>
    internal static double RequiredThickness(string curve, double zCm, double lMean, List<string>? notes)
    {
        double At(double zc) => ThicknessOnChart("z" + zc.ToString(CultureInfo.InvariantCulture), curve, lMean);
        double[] zs = { 100, 150, 200 };
        if (zCm <= zs[0])
        {
            if (zCm < zs[0]) notes?.Add("Глубина промерзания менее 1,0 м — требуемая толщина по графику для zпр = 100 см (в запас).");
            return At(zs[0]);
        }
        if (zCm >= zs[2])
        {
            if (zCm > zs[2]) notes?.Add("Глубина промерзания более 2,0 м — требуемая толщина по графику для zпр = 200 см, влияние глубины учтено коэффициентом Kz пр.");
            return At(zs[2]);
        }
        // Example: z 175 cm → charts z150 and z200, each weighted 0.5.
        double lo = zCm < 150 ? 100 : 150, hi = lo + 50;
        return At(lo) + (At(hi) - At(lo)) * (zCm - lo) / 50;
    }

    /// <summary>Пучение по номограмме при заданной толщине одежды hCm.</summary>
    internal static double HeaveAt(string curve, double zCm, double hCm)
    {
        double At(double zc)
        {
            var p = Data.Value[("z" + zc.ToString(CultureInfo.InvariantCulture), curve)];
            // Outside the curve the end ordinates are held, with no extrapolation.
            if (hCm <= p[0].X) return p[0].A;
            for (int i = 1; i < p.Count; i++)
                if (p[i].X >= hCm) return p[i - 1].A + (p[i].A - p[i - 1].A) * (hCm - p[i - 1].X) / (p[i].X - p[i - 1].X);
            return p[^1].A;
        }
        double[] zs = { 100, 150, 200 };
        if (zCm <= zs[0]) return At(zs[0]);
        if (zCm >= zs[2]) return At(zs[2]);
        double lo = zCm < 150 ? 100 : 150;
        return At(lo) + (At(lo + 50) - At(lo)) * (zCm - lo) / 50;
    }

    /// <summary>Kугв и Kнагр по графикам (файл frost.csv).</summary>
    internal static double KugvCurve(bool heavy, double hy) => Curve("kugv", heavy ? "1" : "2", Math.Max(hy, 0.5));
    internal static double KnagrCurve(bool heavy, double z) => Curve("knagr", heavy ? "1" : "2", z);

    /// <summary>Толщина по номограмме для заданного пучения l.</summary>
    static double ThicknessOnChart(string chart, string curve, double l)
    {
        var pts = Data.Value[(chart, curve)];
        // The curve is read in order of X, and the first point at or below l is taken. Allowed
        // heave at or above the first ordinate needs no thickness.
        if (l >= pts[0].A) return 0;
        for (int i = 1; i < pts.Count; i++)
            if (pts[i].A <= l)
                return pts[i - 1].X + (pts[i].X - pts[i - 1].X) * (pts[i - 1].A - l) / (pts[i - 1].A - pts[i].A);
        // за концом графика — продолжение по логарифмической оси
        var a = pts[^1]; var b = pts[Math.Max(0, pts.Count - 15)];
        // Extends linearly in log(ordinate) using the point up to 14 places back, so ordinates
        // must be positive.
        double slope = (Math.Log(a.A) - Math.Log(b.A)) / (a.X - b.X);
        return a.X + (Math.Log(l) - Math.Log(a.A)) / slope;
    }

    /// <summary>
    /// Ордината кривой графика с линейной интерполяцией между точками.
    /// </summary>
    static double Curve(string chart, string curve, double x)
    {
        var pts = Data.Value[(chart, curve)];
        if (x <= pts[0].X) return pts[0].A;
        for (int i = 1; i < pts.Count; i++)
            if (pts[i].X >= x)
            {
                double d = pts[i].X - pts[i - 1].X;
                return d < 1e-12 ? pts[i].A : pts[i - 1].A + (pts[i].A - pts[i - 1].A) * (x - pts[i - 1].X) / d;
            }
        return pts[^1].A;
    }

    static readonly Lazy<Dictionary<(string Chart, string Curve), List<(double X, double A)>>> Data = new(LoadCurves);

    // Грунты, для которых принимается кривая 1 графиков Kугв и Kнагр.
    internal static bool HeavyCurve(SoilKind s) =>
        s is SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam || s >= SoilKind.LightLoam;

    /// <summary>Kгр по виду грунта.</summary>
    internal static double Kgr(SoilKind s) => s <= SoilKind.LightCoarseSandyLoam
        ? 1.0 : s < SoilKind.LightLoam ? 1.1 : s != SoilKind.Clay ? 1.3 : 1.5;

    // Kпл по виду грунта и коэффициенту уплотнения.
    internal static double Kpl(SoilKind s, double kupl)
    {
        bool sandy = s is SoilKind.Sand or SoilKind.LightCoarseSandyLoam;
        // Rounding first makes 0.979 count as 0.98 → 1.0.
        kupl = Math.Round(kupl, 2);
        // Over-compacted non-sandy soil gets 0.8.
        if (kupl >= 1.0) return sandy ? 1.0 : 0.8;
        if (kupl >= 0.98) return 1.0;
        if (kupl >= 0.95) return sandy ? 1.1 : 1.2;
        if (kupl >= 0.90) return sandy ? 1.2 : 1.3;
        return sandy ? 1.3 : 1.5;
    }

    /// <summary>Kвл: 1,0 при wпр ≤ 0,60, линейно до 1,3 при wпр ≥ 0,90.</summary>
    internal static double Kvl(double w) => w <= 0.60 ? 1.0 : w >= 0.90 ? 1.3 : 1.0 + (w - 0.60);

    /// <summary>Кривые номограмм и графиков из ресурса frost.csv.</summary>
    static Dictionary<(string, string), List<(double, double)>> LoadCurves()
    {
        var d = new Dictionary<(string, string), List<(double, double)>>();
        using var s = typeof(Frost).Assembly.GetManifestResourceStream("Pavement.Core.Data.frost.csv")!;
        using var rd = new StreamReader(s);
        string? line;
        while ((line = rd.ReadLine()) != null)
        {
            if (line.Length == 0 || line[0] == '#') continue;
            var f = line.Split(';');
            var key = (f[0], f[1]);
            if (!d.TryGetValue(key, out var list)) d[key] = list = new();
            list.Add((double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture)));
        }
        // Sorted by X, but unlike drainage.csv, duplicate abscissas are kept.
        foreach (var list in d.Values)
            list.Sort((p, q) => p.Item1.CompareTo(q.Item1));
        return d;
    }
}
