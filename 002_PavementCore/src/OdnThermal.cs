/*
 * Computes the thickness of a frost-protection layer under a pavement on heaving soil. Calculate
 * validates the input, sums the thermal resistance of the given layers and the zone factor δ, then
 * runs ForIsoline for the integer isolines around the requested one and interpolates between them.
 * ForIsoline repeats Step, which takes an assumed thickness, reads the nomogram curves and returns
 * the thickness they require, until the two agree. The curves come from an embedded CSV parsed
 * once into Data. Out-of-range cases append messages to the result's shared Notes list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Pavement.Core
{
    /// <summary>
    /// Теплотехнический расчёт морозозащитного слоя по приложению 4 ОДН 218.046-01.
    /// Все материалы (λ слоёв и морозозащитного слоя) расчёт получает на вход; Hмз подбирается итерационно.
    /// </summary>
    public static class OdnThermal
    {
        /// <summary>
        /// Built on first access and then reused; a Lazy with a factory runs the parse once, even
        /// under concurrent access.
        /// </summary>
        static readonly Lazy<Tables> Data = new Lazy<Tables>(() =>
        {
            var t = new Tables();
            string[] lines;
            using (var s = typeof(OdnThermal).Assembly.GetManifestResourceStream("Pavement.Core.Data.odn-frost.csv"))
            using (var r = new StreamReader(s))
                lines = r.ReadToEnd().Split(new[] { '\r', '\n' });
            // Splitting on CR and LF separately leaves an empty entry after each CRLF, and the
            // loop skips those as well as lines starting with #. A data line is
            // kind;panel;curve;x;y. Kind HY fills the depth curves; any other kind fills the
            // isoline curves.
            foreach (var line in lines)
            {
                if (line.Length == 0 || line[0] == '#') continue;
                var f = line.Split(';');
                var d = f[0] == "HY" ? t.Hy : t.Iso;
                var key = (f[1], f[2]);
                if (!d.TryGetValue(key, out var pts)) d[key] = pts = new List<(double, double)>();
                pts.Add((double.Parse(f[3], CultureInfo.InvariantCulture), double.Parse(f[4], CultureInfo.InvariantCulture)));
            }
            // Interp needs every curve sorted by strictly increasing x. Points are therefore
            // sorted, and any point not above the previously kept x by more than 1e-9 is dropped.
            // Because the sort is stable, the first duplicate in file order survives.
            foreach (var d in new[] { t.Hy, t.Iso })
                foreach (var k in d.Keys.ToList())
                {
                    var pts = d[k].OrderBy(p => p.x).ToList();
                    var dedup = new List<(double x, double y)>();
                    foreach (var p in pts) if (dedup.Count == 0 || p.x > dedup[dedup.Count - 1].x + 1e-9) dedup.Add(p);
                    d[k] = dedup;
                }
            return t;
        });

        internal enum CpRow { SiltySand, LightSandyLoam, SiltySandyLoam, LightLoam, HeavyLoam }

        /// <summary>Понижающий коэффициент δ по ДКЗ: ДКЗ II — 1 для нечётной подзоны, иначе 0,95; ДКЗ III — 0,9;
        /// ДКЗ IV — 0,85. Для остальных ДКЗ принят 1,0 (в запас) с примечанием.</summary>
        internal static double Delta(int zone, int subzone, List<string> notes)
        {
            // Zone 2 tests subzone parity, so subzone 3 gives 1 and subzone 2 gives 0.95. The
            // default note is added without a duplicate check, and a null notes list is allowed.
            switch (zone)
            {
                case 2: return subzone % 2 == 1 ? 1 : 0.95;
                case 3: return 0.9;
                case 4: return 0.85;
                default:
                    notes?.Add($"Для ДКЗ {ZoneName(zone)} понижающий коэффициент δ в п. 4.11 не установлен — принят 1,0 (в запас).");
                    return 1;
            }
        }

        static string ZoneName(int z) => z == 5 ? "V" : z == 1 ? "I" : z.ToString(CultureInfo.InvariantCulture);

        /// <summary>Kод — поправка на срок службы: зависит от номера изолинии (I–II или далее) и срока службы.</summary>
        internal static double Kod(int iso, int years) => (iso <= 2, years) switch
        {
            (true, < 10) => 0.7, (false, < 10) => 0.8,
            (true, < 20) => 0.85, (false, < 20) => 0.9,
            _ => 1
        };

        /// <summary>
        /// Indexed by isoline minus one, so only isolines 1–10 are valid. ForIsoline applies this
        /// factor only for moisture scheme 1.
        /// </summary>
        internal static double Kuvl(int iso) => new[] { .8, .65, .55, .45, .4, .35, .3, .3, .25, .25 }[iso - 1];

        /// <summary>
        /// Rows are isolines 1–10. The column is the group's enum value minus one, so only groups
        /// with values 1–4 are valid. For example, isoline 5 with a group of value 3 gives 1.35.
        /// </summary>
        internal static double Spuch(int iso, HeavingGroup g) => new[,]
        {
            {.7,1.4,2.1,2.8},{.6,1.25,1.85,2.5},{.55,1.1,1.65,2.2},{.5,1.0,1.5,2.0},{.45,.9,1.35,1.8},
            {.4,.8,1.2,1.6},{.35,.7,1.05,1.4},{.3,.6,.9,1.2},{.25,.5,.75,1.0},{.2,.4,.6,.8}
        }[iso - 1, (int)g - 1];

        /// <summary>
        /// Plain sand has no row of its own and is mapped to the silty-sand row, with a note added
        /// once. Any soil kind not listed falls to the heavy-loam row.
        /// </summary>
        internal static CpRow CpSoil(SoilKind s, List<string> notes) => s switch
        {
            SoilKind.Sand => WithNote("Таблица 4.10 не содержит строки для непылеватых песков — Ср принят как для песка пылеватого.", notes, CpRow.SiltySand),
            SoilKind.SiltySand => CpRow.SiltySand,
            SoilKind.LightCoarseSandyLoam or SoilKind.LightSandyLoam => CpRow.LightSandyLoam,
            SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam => CpRow.SiltySandyLoam,
            SoilKind.LightLoam or SoilKind.LightSiltyLoam => CpRow.LightLoam,
            _ => CpRow.HeavyLoam
        };

        internal static double Cp(CpRow row, double hod, int bin)
        {
            var a = new[] {
                new[] {0.60,0.55,0.50,0.50,0.45,0.45,0.40,0.40,0.35},
                new[] {0.70,0.65,0.60,0.60,0.55,0.55,0.50,0.50,0.45},
                new[] {0.75,0.70,0.65,0.65,0.60,0.60,0.55,0.55,0.50},
                new[] {0.80,0.75,0.70,0.70,0.65,0.65,0.60,0.60,0.55},
                new[] {0.85,0.80,0.75,0.75,0.70,0.70,0.65,0.65,0.60} };
            double[] hs = { 0.5, 1.0, 1.5, 2.0 };
            // py holds the values at the four depths in hs. The first comes from column bin; the
            // other three come from columns 3, 5 and 7 for bins 0 and 1, or from columns 4, 6 and
            // 8 for bin 2.
            double[] py = { a[(int)row][bin], bin < 2 ? a[(int)row][3] : a[(int)row][4], bin < 2 ? a[(int)row][5] : a[(int)row][6], bin < 2 ? a[(int)row][7] : a[(int)row][8] };
            // Depths outside 0.5–2.0 clamp to the end values. Inside that range, the segment is
            // interpolated over its 0.5 width. For example, silty sand in bin 0 at depth 1.25
            // gives 0.50 + (0.45 − 0.50)·0.25/0.5 = 0.475.
            if (hod <= hs[0]) return py[0];
            if (hod >= hs[3]) return py[3];
            int i = hod < 1 ? 0 : hod < 1.5 ? 1 : 2;
            return py[i] + (py[i + 1] - py[i]) * (hod - hs[i]) / 0.5;
        }

        static int Bin(double hpr) => hpr <= 50 ? 0 : hpr <= 100 ? 1 : 2;
        static string BinName(int bin) => bin == 1 ? "51–100" : bin == 0 ? "0–50" : "> 100";
        static CpRow WithNote(string note, List<string> notes, CpRow r) { if (notes != null && !notes.Contains(note)) notes.Add(note); return r; }

        public static double FrostLayerLambda(ThermalSand s) => s == ThermalSand.Coarse ? 2.03 : s == ThermalSand.Fine ? 2.115 : s == ThermalSand.Silty ? 2.0 : 2.175;

        /// <summary>
        /// Итерация по Hмз — приложение 4 ОДН: по принятому Hмз определяется требуемое Hмз, и расчёт повторяется,
        /// пока они не совпадут (до 40 итераций). После 10 итераций новое Hмз берётся как среднее принятого и полученного.
        /// Для дробного номера изолинии результат интерполируется между соседними изолиниями.
        /// </summary>
        public static OdnThermalResult Calculate(OdnThermalInput t)
        {
            // Fractional isolines are allowed; these bounds keep both neighbouring integers inside
            // the 1–10 tables.
            if (t.Isoline < 1 || t.Isoline > 10) throw new ArgumentException("Номер изолинии рис. 4.5 должен быть от I до X.");
            if (t.Group == HeavingGroup.None) throw new ArgumentException("Для непучинистого грунта морозозащитный слой не требуется.");
            if (t.LambdaFrostLayer <= 0) throw new ArgumentException("Задайте коэффициент теплопроводности морозозащитного слоя λмз.");
            if (t.MoistureScheme == 3 && t.GroundwaterDepth == null) throw new ArgumentException("Для 3-й схемы увлажнения задайте расстояние до расчётного УГВ (номограмма рис. 4.6 по Hy).");
            foreach (var l in t.Layers) if (l.Lambda <= 0) throw new ArgumentException($"Слой «{l.Name}»: задайте коэффициент теплопроводности λ (таблица П.5.1 ОДН).");

            var r = new OdnThermalResult { Layers = t.Layers, LambdaFrostLayer = t.LambdaFrostLayer, Isoline = t.Isoline };
            r.R0 = t.Layers.Sum(l => l.H / l.Lambda);
            // Must be set before ForIsoline runs, because Step reads r.Delta.
            r.Delta = Delta(t.Zone, t.Subzone, r.Notes);

            // The 1e-9 nudges make a value within rounding of an integer use a single isoline. For
            // 4.3, isolines 4 and 5 are both computed and Hmz = H4 + (H5 − H4)·0.3.
            int b = (int)Math.Floor(t.Isoline + 1e-9), c = (int)Math.Ceiling(t.Isoline - 1e-9);
            var i1 = ForIsoline(t, b, r);
            r.Isolines.Add(i1);
            if (c != b) { var i2 = ForIsoline(t, c, r); r.Isolines.Add(i2); r.Hmz = i1.Hmz + (i2.Hmz - i1.Hmz) * (t.Isoline - b); }
            else r.Hmz = i1.Hmz;
            return r;
        }

        static OdnThermalIsoline ForIsoline(OdnThermalInput t, int n, OdnThermalResult r)
        {
            // These three factors depend only on the isoline and the input, so they are fixed once
            // for all steps.
            var iso = new OdnThermalIsoline {
                Number = n,
                Spuch = Spuch(n, t.Group),
                Kod = Kod(n, t.ServiceYears),
                Kuvl = t.MoistureScheme == 1 ? Kuvl(n) : 1
            };
            double hPave = t.Layers.Sum(l => l.H);
            double hmz = Math.Max(0, t.InitialThickness);
            // If 40 steps pass without agreement, the last step stands. Its computed Hmz, not the
            // assumed one, becomes the isoline result.
            for (int it = 0; it < 40; it++)
            {
                var step = Step(t, iso, hPave, hmz, r);
                iso.Steps.Add(step);
                if (Math.Abs(step.Hmz - hmz) <= 0.01) break;   // принятое и полученное Hмз совпали
                // стабилизация: после 10 итераций берём среднее принятого и полученного Hмз,
                // чтобы итерации не колебались
                hmz = it < 10 ? step.Hmz : 0.5 * (hmz + step.Hmz);
            }
            return iso;
        }

        /// <summary>
        /// From an assumed frost-layer thickness, this derives the total depth, the nomogram
        /// reading and the thickness that reading requires.
        /// </summary>
        static OdnThermalStep Step(OdnThermalInput t, OdnThermalIsoline iso, double hPave, double hmz, OdnThermalResult r)
        {
            var s = new OdnThermalStep { HmzAssumed = hmz, Hod = hPave + hmz };
            // Hy can drop below 0.5 or go negative, and the nomogram then clamps it to the 0.5
            // curve. For schemes other than 3 it stays null.
            if (t.MoistureScheme == 3) s.Hy = t.GroundwaterDepth.Value - s.Hod;
            var row = CpSoil(t.Soil, r.Notes);

            OdnThermalStep chk = null;
            // Cp depends on the frost-depth interval, which is only known after the nomogram is
            // read, so intervals are tried from the lowest up. A pass is accepted when its depth
            // falls in that interval or a lower one. At pass 2 any depth qualifies, so s always
            // ends up holding the accepted values.
            for (int pass = 0; pass < 3 && chk == null; pass++)
            {
                s.Cp = Cp(row, s.Hod, pass);
                s.X = t.LAllowed / (iso.Spuch * s.Cp);
                (s.Hpr, s.Rpr) = Nomogram(s.X, s.Hy, iso.Number, r.Notes);
                if (Bin(s.Hpr) <= pass) { s.Interval = BinName(pass); chk = s; }
            }
            if (chk == null) s.Interval = BinName(2);
            // Example: Rpr 1.0 with Kod 0.9, Kuvl 1 and δ 0.95 gives Rtr 0.855. With R0 0.5 and λ
            // 2.0 the step returns 0.71, and a negative difference gives 0.
            s.Rtr = s.Rpr * iso.Kod * iso.Kuvl * r.Delta;
            s.Hmz = Math.Max(0, (s.Rtr - r.R0) * t.LambdaFrostLayer);
            return s;
        }

        /// <summary>Номограмма рис. 4.6 ОДН: x = lдоп/(Спуч·Ср) → hпр(доп) [см] и Rr сниж [(м²·°С)/Вт] по Hy и номеру изолинии (I–X).
        /// Hy менее 0,5 м и Hy более 3,0 м — кривые 0,5 и 3,0 м; иначе линейная интерполяция по Hy между ближайшими кривыми.</summary>
        internal static (double hpr, double rr) Nomogram(double x, double? hy, int iso, List<string> notes)
        {
            if (x > 30) { AddOnce(notes, "lдоп/(Спуч·Ср) более 30 см — за пределами номограммы рис. 4.6, принято 30 см (в запас)."); x = 30; }
            string panel = x <= 6 ? "U" : "L";
            if (hy == null) return Read(panel, "I", x, iso, notes);

            var curves = new[] { "0.5", "1.0", "1.5", "2.0", "2.5", "3.0" };
            var ys = new[] { 0.5, 1.0, 1.5, 2.0, 2.5, 3.0 };
            double h = hy.Value;
            // A note is added only when Hy lies strictly outside 0.5–3.0; the edge values read
            // their own curve without a note.
            if (h <= 0.5) { if (h < 0.5) AddOnce(notes, "Hy менее 0,5 м — принята кривая Hy = 0,5 м номограммы рис. 4.6."); return Read(panel, curves[0], x, iso, notes); }
            if (h >= 3.0) { if (h > 3.0) AddOnce(notes, "Hy более 3,0 м — принята кривая Hy = 3,0 м номограммы рис. 4.6."); return Read(panel, curves[5], x, iso, notes); }
            // The loop always stops, because h is below 3.0 here. For Hy 1.2 it stops at i = 1, so
            // curves 1.0 and 1.5 are read and both outputs are weighted with k = 0.4.
            int i = 0; while (h > ys[i + 1]) i++;
            var a = Read(panel, curves[i], x, iso, notes);
            var b = Read(panel, curves[i + 1], x, iso, notes);
            double k = (h - ys[i]) / (ys[i + 1] - ys[i]);
            return (a.hpr + (b.hpr - a.hpr) * k, a.rr + (b.rr - a.rr) * k);
        }

        static (double hpr, double rr) Read(string panel, string curve, double x, int iso, List<string> notes)
        {
            var pts = Data.Value.Hy[(panel, curve)];
            double hpr = Interp(pts, x);
            if (x > pts[pts.Count - 1].x) AddOnce(notes, "Точка вышла за верхнюю границу номограммы рис. 4.6 — hпр(доп) принята по краю поля.");
            // The second stage reads the isoline curve at the depth just found. A missing isoline
            // curve gives 0, and negative values are raised to 0.
            var rr = Data.Value.Iso.TryGetValue((panel, Roman(iso)), out var ip) ? Math.Max(0, Interp(ip, hpr)) : 0;
            return (hpr, rr);
        }

        internal static string Roman(int n) => new[] { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" }[n - 1];

        /// <summary>
        /// Needs a non-empty list sorted by x. Arguments outside the range take the y of the nearer
        /// end point.
        /// </summary>
        static double Interp(List<(double x, double y)> pts, double x)
        {
            if (x <= pts[0].x) return pts[0].y;
            for (int i = 1; i < pts.Count; i++)
                if (pts[i].x >= x)
                {
                    var a = pts[i - 1]; var b = pts[i];
                    if (b.x - a.x < 1e-12) return b.y;
                    return a.y + (b.y - a.y) * (x - a.x) / (b.x - a.x);
                }
            return pts[pts.Count - 1].y;
        }

        static void AddOnce(List<string> notes, string s) { if (notes != null && !notes.Contains(s)) notes.Add(s); }

        sealed class Tables
        {
            /// <summary>
            /// Hy holds depth curves keyed by panel and Hy curve label; Iso holds resistance curves
            /// keyed by panel and Roman isoline number.
            /// </summary>
            public readonly Dictionary<(string, string), List<(double x, double y)>> Hy = new Dictionary<(string, string), List<(double, double)>>();
            public readonly Dictionary<(string, string), List<(double x, double y)>> Iso = new Dictionary<(string, string), List<(double, double)>>();
        }
    }
}
