/*
 * Supplies ОДН design table data and the calculations built on it. It classifies asphalt mixes by
 * their position in OdnMix, looks up asphalt moduli, strengths and unit weights, and computes
 * design subgrade moisture. Moisture takes a MoistureInput and reads the base value from Table
 * P.2.1 through WTable. It then applies the relief, cut, measure and non-heaving-layer corrections
 * and a normal-deviation factor, and returns a MoistureResult with its notes; that moisture then
 * feeds SoilModulus and Cohesive. Asphalt picks a bending table from the mix class and a row from
 * the binder, and takes a modulus column from the zone's shear temperature.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pavement.Core.Catalog
{
    /// <summary>
    /// Bending and dynamic-modulus tables index their rows by the OdnBinder value, except the cold
    /// tables, which index by the cold mix's offset from ColdB.
    /// </summary>
    public static class OdnCatalog
    {
        public static bool IsDense(OdnMix m) => m <= OdnMix.DenseD;
        /// <summary>
        /// Each predicate compares against a range in OdnMix declaration order; IsPorous spans both
        /// the porous and high-porous ranges, so high-porous mixes also pass IsPorous, and Asphalt
        /// relies on that when choosing modulus and static tables.
        /// </summary>
        public static bool IsPorous(OdnMix m) => m >= OdnMix.PorousCoarse && m <= OdnMix.HighPorousSand;
        public static bool IsHighPorous(OdnMix m) => m >= OdnMix.HighPorousCoarse && m <= OdnMix.HighPorousSand;
        /// <summary>
        /// Open-ended range: any value at or after ColdB counts as cold, and Asphalt indexes the
        /// four-row cold tables by the offset from ColdB.
        /// </summary>
        public static bool IsCold(OdnMix m) => m >= OdnMix.ColdB;
        public static bool HasMark(OdnMix m) => m >= OdnMix.DenseA && m <= OdnMix.DenseD;

        /// <summary>
        /// Cold mixes offer no binder choice, high-porous ones only the three grades their bend
        /// table covers, and all others every OdnBinder value in declaration order.
        /// </summary>
        public static IEnumerable<OdnBinder> Binders(OdnMix m)
        {
            if (IsCold(m)) return Array.Empty<OdnBinder>();
            if (IsHighPorous(m)) return new[] { OdnBinder.B40_60, OdnBinder.B60_90, OdnBinder.B90_130 };
            return Enum.GetValues(typeof(OdnBinder)).Cast<OdnBinder>();
        }

        // Bending tables by binder grade: high-dense, dense, porous, high-porous, cold.
        static readonly double[,] HdBend = { // E, m, alpha (zones up to II), alpha (other zones), R0
            { 8600, 6, 5.0, 5.6, 10.0 }, { 6000, 5.5, 5.2, 5.9, 9.8 }, { 4600, 5, 5.4, 6.3, 9.5 },
            { 3500, 4.5, 5.8, 6.8, 9.3 }, { 2500, 4.3, 5.9, 7.1, 9 } };
        /// <summary>
        /// Rows follow binder order from 40/60 to 200/300, as in Name(OdnBinder); Asphalt reads E
        /// into EBend, m into M, one of the two alphas by zone, and R0.
        /// </summary>
        static readonly double[,] DenseBend = {
            { 6000, 6, 5.0, 5.6, 10.0 }, { 4500, 5.5, 5.2, 5.9, 9.8 }, { 3600, 5, 5.4, 6.3, 9.5 },
            { 2600, 4.5, 5.8, 6.8, 9.3 }, { 2000, 4.3, 5.9, 7.1, 9 } };
        static readonly double[,] PorousBend = {
            { 3600, 4.5, 5.8, 6.8, 8.3 }, { 2800, 4.3, 5.9, 7.1, 8 }, { 2200, 4, 6.3, 7.6, 7.8 },
            { 1800, 3.75, 6.6, 8.2, 7.6 }, { 1400, 3.7, 6.7, 8.2, 7.1 } };
        /// <summary>
        /// Only three rows, so Asphalt rejects binders above 90/130 before indexing this table.
        /// </summary>
        static readonly double[,] HighPorousBend = { // only binders 40/60, 60/90, 90/130
            { 3000, 4.3, 5.9, 7.1, 5.5 }, { 2100, 4, 6.3, 7.6, 5.65 }, { 1700, 3.8, 6.5, 7.9, 5.5 } };
        // Table P.3.1, high-porous sand R0 by binder grade; none given for 90/130
        static readonly double[] HighPorousSandR0 = { 6.5, 6.2, double.NaN };
        /// <summary>
        /// Rows here are cold mixes in order from ColdB, not binder grades.
        /// </summary>
        static readonly double[,] ColdBend = {
            { 2600, 3, 8.0, 10.3, 4.9 }, { 2200, 2.5, 9.8, 13.4, 4.6 },
            { 1800, 2, 13.2, 19.5, 4.2 }, { 1500, 2, 13.2, 19.5, 3.9 } };

        // Table P.3.2 — dynamic modulus by binder grade: columns +10/20/30/40/50 °C
        static readonly double[,] DenseE = {
            { 4400, 2600, 1550, 850, 520 }, { 3200, 1800, 1100, 650, 460 },
            { 2400, 1200, 700, 550, 420 }, { 1500, 800, 670, 460, 380 }, { 1200, 600, 500, 420, 360 } };
        /// <summary>
        /// Same row and column layout as DenseE; high-porous mixes read it too, because they pass
        /// IsPorous.
        /// </summary>
        static readonly double[,] PorousE = {
            { 2800, 1700, 900, 540, 390 }, { 2000, 1200, 700, 460, 360 },
            { 1400, 800, 510, 380, 350 }, { 1100, 600, 400, 340, 340 }, { 950, 450, 350, 330, 330 } };
        /// <summary>
        /// One +10 °C modulus per cold mix, indexed by offset from ColdB; Asphalt also uses it as
        /// the shear modulus.
        /// </summary>
        static readonly double[] ColdE = { 1300, 1100, 900, 750 };

        // Table P.3.3 — static modulus by ОДН mixture type, columns 20/30/40/50 °C
        static readonly double[][] StaticDense =
        {
            new double[] { 480, 420, 360, 300 }, new double[] { 400, 350, 300, 250 },
            new double[] { 320, 280, 240, 200 }, new double[] { 300, 270, 220, 200 }, new double[] { 200, 180, 160, 150 },
        };
        /// <summary>
        /// Rows are coarse, fine and sand; each high-porous mix shares the row of its grain size.
        /// </summary>
        static readonly double[][] StaticPorous =
        {
            new double[] { 360, 320, 280, 250 }, new double[] { 290, 250, 220, 200 }, new double[] { 250, 225, 200, 190 },
        };
        /// <summary>
        /// Asphalt indexes this by the cold mix offset, not by a temperature column.
        /// </summary>
        static readonly double[] StaticCold = { 180, 170, 160, 150 };

        // Table P.2.1, rows scheme 1/2/3: [0] sandy loam, [1] silty sand, [2] light loam, [3] other soils
        static readonly Dictionary<int, double[][]> TableP21 = new Dictionary<int, double[][]>
        {
            [11] = new[] { new[] { 0.53, 0.57, 0.62, 0.65 }, new[] { 0.55, 0.59, 0.65, 0.67 }, new[] { 0.57, 0.62, 0.67, 0.70 } },
            [12] = new[] { new[] { 0.57, 0.57, 0.62, 0.65 }, new[] { 0.59, 0.62, 0.67, 0.70 }, new[] { 0.62, 0.65, 0.70, 0.75 } },
            [13] = new[] { new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.62, 0.65, 0.70, 0.75 }, new[] { 0.65, 0.70, 0.75, 0.80 } },
            [21] = new[] { new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.65, 0.67, 0.70, 0.75 } },
            [22] = new[] { new[] { 0.57, 0.59, 0.62, 0.67 }, new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.62, 0.64, 0.67, 0.72 } },
            [23] = new[] { new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.66, 0.68, 0.71, 0.76 }, new[] { 0.68, 0.70, 0.73, 0.78 } },
            [24] = new[] { new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.65, 0.67, 0.70, 0.75 } },
            [25] = new[] { new[] { 0.65, 0.67, 0.70, 0.75 }, new[] { 0.68, 0.70, 0.73, 0.78 }, new[] { 0.70, 0.72, 0.75, 0.80 } },
            [26] = new[] { new[] { 0.62, 0.64, 0.67, 0.72 }, new[] { 0.65, 0.67, 0.70, 0.75 }, new[] { 0.67, 0.69, 0.72, 0.77 } },
            [31] = new[] { new[] { 0.55, 0.57, 0.60, 0.63 }, new[] { 0.59, 0.61, 0.63, 0.67 }, new[] { 0.59, 0.61, 0.63, 0.67 } },
            [32] = new[] { new[] { 0.58, 0.60, 0.63, 0.66 }, new[] { 0.62, 0.64, 0.66, 0.70 }, new[] { 0.62, 0.64, 0.66, 0.70 } },
            [33] = new[] { new[] { 0.55, 0.57, 0.60, 0.63 }, new[] { 0.59, 0.61, 0.63, 0.67 }, new[] { 0.59, 0.61, 0.63, 0.67 } },
            [40] = new[] { new[] { 0.53, 0.55, 0.57, 0.60 }, new[] { 0.57, 0.58, 0.60, 0.64 }, new[] { 0.57, 0.58, 0.60, 0.64 } },
            [50] = new[] { new[] { 0.52, 0.53, 0.54, 0.57 }, new[] { 0.55, 0.56, 0.57, 0.60 }, new[] { 0.55, 0.56, 0.57, 0.60 } },
        };

        // Table P.2.6 of ОДН — {E, rho kg/m3, φ, C MPa}
        public static readonly IReadOnlyList<GranularSoil> Sands = new[]
        {
            G("odn-sand-coarse-0", "Песок крупный, пылевато-глинистой фракции 0 %", 130, 2000, new double[] { 35, 33, 32, 31, 29 }, new double[] { .004, .003, .003, .003, .003 }, SandSize.Coarse),
            G("odn-sand-coarse-5", "Песок крупный, пылевато-глинистой фракции 5 %", 130, 2000, new double[] { 34, 31, 36, 29, 28 }, new double[] { .005, .004, .004, .003, .003 }, SandSize.Coarse), // 36° at 10^4 looks like a typo; kept as tabulated
            G("odn-sand-medium-0", "Песок средней крупности, пылевато-глинистой фракции 0 %", 120, 1950, new double[] { 32, 30, 30, 28, 27 }, new double[] { .004, .004, .003, .003, .002 }, SandSize.Medium),
            G("odn-sand-medium-5", "Песок средней крупности, пылевато-глинистой фракции 5 %", 120, 1950, new double[] { 33, 30, 29, 28, 26 }, new double[] { .005, .004, .003, .003, .002 }, SandSize.Medium),
            G("odn-sand-fine-0", "Песок мелкий, пылевато-глинистой фракции 0 %", 100, 1850, new double[] { 31, 28, 27, 26, 25 }, new double[] { .003, .003, .002, .002, .002 }, SandSize.Fine),
            G("odn-sand-fine-5", "Песок мелкий, пылевато-глинистой фракции 5 %", 100, 1850, new double[] { 31, 27, 26, 25, 24 }, new double[] { .005, .004, .004, .004, .003 }, SandSize.Fine),
            G("odn-sand-fine-8", "Песок мелкий, пылевато-глинистой фракции 8 %", 100, 1850, new double[] { 31, 27, 26, 25, 23 }, new double[] { .006, .005, .004, .003, .002 }, SandSize.Fine),
        };

        /// <summary>
        /// Mark 1 or lower gives 0.95, mark 2 gives 0.9, any higher mark 0.8; for example DenseB
        /// with mark 2 gives 0.9, while a porous or cold mix gives 0.8 whatever the mark.
        /// </summary>
        public static double K2(OdnMix mix, int mark)
        {
            if (mix == OdnMix.HighDense) return 1.0;
            if (IsDense(mix)) return mark <= 1 ? 0.95 : mark == 2 ? 0.9 : 0.8;
            return 0.8;
        }

        /// <summary>
        /// Converts density in kg/m³ to unit weight by ×9.81/1000, rounded to two decimals: 2400 →
        /// 23.544 → 23.54.
        /// </summary>
        public static double Gamma(double rho) => Math.Round(rho * 9.81 / 1000.0, 2);

        /// <summary>
        /// Validates the soil, then the subzone, then the scheme, and reads the table keyed by
        /// zone*10 plus the subzone, or plus 0 for zones without subzones. For example zone 2,
        /// subzone 3, scheme 2 and light loam give key 23, row 1, column 2 → 0.71. For zones
        /// without subzones the subzone argument is ignored.
        /// </summary>
        public static double WTable(int zone, int subzone, int scheme, SoilKind soil, List<string> notes = null)
        {
            var col = MoistureColumn(soil, notes);
            if (col < 0) throw new ArgumentException("Для несвязного грунта расчётная влажность не определяется (таблицы П.2.5, П.2.6).");
            int sub = Subzones(zone);
            if (sub > 0 && (subzone < 1 || subzone > sub)) throw new ArgumentException($"Для ДКЗ {SoilCatalog.ZoneName(zone)} укажите подзону 1…{sub} (рис. П.2.2 ОДН).");
            if (scheme < 1 || scheme > 3) throw new ArgumentException("Схема увлажнения: 1, 2 или 3.");
            return TableP21[zone * 10 + (sub > 0 ? subzone : 0)][scheme - 1][col];
        }

        // Table P.2.3: no correction in zone I; base measures and shoulders only for scheme 1;
        // high compaction gives 0.03 everywhere but zone II.
        public static double? Delta2(MoistureMeasure m, int zone, int scheme)
        {
            if (zone < 2) return null;
            if ((SoilCatalog.IsItem1(m) || m == MoistureMeasure.ShouldersBound || m == MoistureMeasure.ShouldersStone) && scheme != 1) return null;
            // High compaction is handled here rather than by SoilCatalog.Delta2: it gives 0.03 in
            // zone III and above and no correction in zone II.
            return m == MoistureMeasure.HighCompaction ? (zone != 2 ? (double?)0.03 : null) : SoilCatalog.Delta2(m, zone);
        }

        public static MoistureResult Moisture(MoistureInput m)
        {
            // WTable throws for granular soils and for an invalid subzone or scheme, so Moisture
            // fails before any correction is applied.
            var res = new MoistureResult
            {
                WTable = WTable(m.Zone, m.Subzone, m.MoistureScheme, m.Soil, null),
                Delta1 = m.Relief == Relief.Mountain ? 0.05 : m.Relief == Relief.Foothill ? 0.03 : 0,
                T = Norms.NormalDeviation(m.Kn),
            };
            // Called only for its note: WTable above ran with no notes list, so the heavy-loam or
            // clay substitution is recorded here into the result instead.
            MoistureColumn(m.Soil, res.Notes);
            if (m.CutOrLowFill)
            {
                res.Delta = 0.03;
                res.Notes.Add("Возвышение земляного полотна не обеспечено — W̄таб увеличена на 0,03 (примечание к таблице П.2.1).");
            }
            double withBase = 0, other = 0;
            // Distinct means a measure listed twice still counts only once.
            foreach (var meas in m.Measures.Distinct())
            {
                var d = Delta2(meas, m.Zone, m.MoistureScheme);
                if (d == null)
                {
                    res.Notes.Add($"Мероприятие «{SoilCatalog.Name(meas)}» поправки не даёт (таблица П.2.3 ОДН, примечание).");
                    continue;
                }
                // Among the three monolithic base measures only the largest correction
                // counts; every other measure adds on top. For example, base corrections 0.02 and
                // 0.03 plus one other 0.01 give Delta2 = 0.04.
                if (SoilCatalog.IsItem1(meas)) withBase = Math.Max(withBase, d.Value);
                else other += d.Value;
            }
            res.Delta2 = withBase + other;
            // Delta3 is based on the table moisture plus the cut/low-fill increase only, without
            // the relief or measure corrections.
            res.Delta3 = SoilCatalog.Delta3(res.WTable + res.Delta, m.NonHeavingThickness, res.Notes);
            // Worked example: WTable 0.65, Delta 0.03, Delta1 0 and Delta2 0.04 give 0.64; with T
            // = 1.32 the factor is 1.132, so Wp = 0.7245 before Delta3 is subtracted.
            res.Wp = (res.WTable + res.Delta + res.Delta1 - res.Delta2) * (1 + 0.1 * res.T) - res.Delta3;
            // Actual moisture can only raise Wp; a lower or equal reading leaves the calculated
            // value in place and ActualUsed false.
            if (m.Actual.HasValue && m.Actual.Value > res.Wp)
            {
                res.Wp = m.Actual.Value;
                res.ActualUsed = true;
                res.Notes.Add("Фактическая влажность больше расчётной — принята фактическая.");
            }
            return res;
        }

        // Table P.2.5: modulus from W̄p (silty sand interpolated between its own moisture rows)
        public static double SoilModulus(SoilKind s, double w, List<string> notes = null)
            => s == SoilKind.SiltySand
                ? SoilCatalog.Lerp(new[] { .50, .55, .60, .65, .70, .75, .80, .85, .90, .95 },
                    new[] { 96.0, 90, 84, 78, 72, 66, 60, 54, 48, 43 }, w, "влажность", notes)
                : SoilCatalog.ModulusB4(s, w, notes);

        /// <summary>
        /// The same design moisture drives both the modulus and the strength lookup; ΣNp is passed
        /// only to the strength lookup.
        /// </summary>
        public static SoilProperties Cohesive(SoilKind s, double wp, double sumNp, List<string> notes = null)
        {
            var (c, phi, cStatic, phiStatic) = SoilCatalog.StrengthB5(s, wp, sumNp, notes);
            return new SoilProperties { E = SoilModulus(s, wp, notes), C = c, Phi = phi, CStatic = cStatic, PhiStatic = phiStatic, Gamma = MaterialCatalog.SoilGamma(s) };
        }

        /// <summary>
        /// Derives Gamma from the tabulated density (2000 kg/m³ → 19.62) and tags each entry with
        /// the ОДН standard; IsPgs is left false.
        /// </summary>
        static GranularSoil G(string id, string name, double e, double rho, double[] phi, double[] c, SandSize size) => new GranularSoil
        { Id = id, Name = name, E = e, Gamma = Gamma(rho), Phi = phi, C = c, Size = size, Standard = Standard.Odn218046 };

        // Flags φ = 36° for coarse sand with 5 % fines near ΣNp = 1e4 as a likely typo.
        public static string TypoNote(GranularSoil g, double sumNp)
            => g.Id == "odn-sand-coarse-5" && sumNp > 1e3 && sumNp < 1e5
                ? "В таблице П.2.6 ОДН для крупного песка 5 % при ΣNp = 10⁴ указано φ = 36° (по-видимому, опечатка; в ГОСТ Р 71404-2024 — 30°). Расчёт выполнен по ОДН." : null;

        // Table P.2.1 columns: sandy loam, silty sand, light loam (also heavy loam & clays), rest;
        // -1 ⇒ granular
        internal static int MoistureColumn(SoilKind s, List<string> notes = null)
        {
            switch (s)
            {
                case SoilKind.LightSandyLoam: return 0;
                case SoilKind.SiltySand: return 1;
                case SoilKind.LightLoam: return 2;
                case SoilKind.HeavyLoam:
                case SoilKind.Clay:
                    // The note is added only when a list is passed, so WTable's call from
                    // Moisture, which gets null, adds nothing here.
                    notes?.Add("Таблица П.2.1 ОДН не содержит тяжёлых суглинков и глин — W̄табл принята по столбцу «суглинок лёгкий».");
                    return 2;
                case SoilKind.SiltySandyLoam:
                case SoilKind.HeavySiltySandyLoam:
                case SoilKind.LightSiltyLoam:
                case SoilKind.HeavySiltyLoam:
                    return 3;
                // Every kind not named above is treated as granular, and WTable turns this into an
                // ArgumentException.
                default: return -1;
            }
        }

        public static int Subzones(int zone) => zone == 3 ? 3 : zone == 2 ? 6 : zone == 1 ? 3 : 0;

        /// <summary>
        /// Fills in the bending parameters from the class table, then the dynamic, shear and static
        /// moduli, then K2 and the unit weight; each rejection is an ArgumentException raised
        /// before a result is returned.
        /// </summary>
        public static AsphaltProperties Asphalt(OdnMix mix, OdnBinder binder, int mark, int zone)
        {
            var a = new AsphaltProperties();
            double temp = OdnNorms.ShearTemperature(zone);
            a.ShearTemperature = temp;
            int col = (int)(temp / 10) - 1; // 0 for +10, 1 for 20, 2 for 30, 3 for 40, 4 for 50
            int bc = (int)binder;
            bool hotzone = zone <= 2;
            // row defaults to the binder index; only the cold branch replaces it with the mix
            // offset.
            double[,] tab; int row = bc;
            if (IsCold(mix)) { tab = ColdBend; row = (int)mix - (int)OdnMix.ColdB; }
            else if (IsHighPorous(mix))
            {
                // Guards the three-row HighPorousBend, so binders 130/200 and 200/300 are rejected
                // here.
                if (bc > (int)OdnBinder.B90_130) throw new ArgumentException("Таблица П.3.1 ОДН даёт высокопористый асфальтобетон только на БНД 40/60, 60/90, 90/130.");
                tab = HighPorousBend;
            }
            else if (IsPorous(mix)) tab = PorousBend;
            else tab = mix == OdnMix.HighDense ? HdBend : DenseBend;
            a.EBend = tab[row, 0]; a.M = tab[row, 1];
            a.Alpha = hotzone ? tab[row, 2] : tab[row, 3];
            a.R0 = tab[row, 4];
            // High-porous sand keeps E, m and alpha from HighPorousBend but overrides R0 from its
            // own array; the NaN entry makes 90/130 fail here.
            if (mix == OdnMix.HighPorousSand)
            {
                if (double.IsNaN(HighPorousSandR0[bc])) throw new ArgumentException("Для песчаного высокопористого асфальтобетона на БНД 90/130 таблица П.3.1 R0 не даёт.");
                a.R0 = HighPorousSandR0[bc];
            }
            if (IsCold(mix))
            {
                // Table P.3.2 gives cold-mix modulus at +10 °C only; it's used for shear too
                a.E = a.EShear = ColdE[row];
                a.EStatic = StaticCold[row];
                a.Notes.Add("Для холодного асфальтобетона таблица П.3.2 даёт модуль только при +10 °C — он принят и для расчёта на сдвиг.");
            }
            else
            {
                var et = IsPorous(mix) ? PorousE : DenseE;
                // E always comes from the +10 °C column; only EShear follows the zone's shear
                // temperature, so 40 °C reads column 3.
                a.E = et[bc, 0]; a.EShear = et[bc, col];
                // Note 1 to P.3.2: porous mix at calculation temperature ≥30 °C —
                // modulus ×1.2 for coarse, ×1.1 for fine/high-porous fine
                if (IsPorous(mix) && temp >= 30)
                {
                    // Sand mixes, porous or high-porous, get factor 1.0 and therefore no change
                    // and no note.
                    double f = mix == OdnMix.PorousCoarse || mix == OdnMix.HighPorousCoarse ? 1.2
                        : mix == OdnMix.PorousFine || mix == OdnMix.HighPorousFine ? 1.1 : 1.0;
                    if (f > 1) { a.EShear *= f; a.Notes.Add($"Пористый асфальтобетон при {temp:0} °C: модуль увеличен на {(f - 1) * 100:0} % для {(f > 1.15 ? "крупнозернистой" : "мелкозернистой")} смеси (примечание 1 к таблице П.3.2)."); }
                }
                if (IsPorous(mix))
                {
                    var stT = StaticPorous[mix == OdnMix.PorousCoarse || mix == OdnMix.HighPorousCoarse ? 0 : mix == OdnMix.PorousFine || mix == OdnMix.HighPorousFine ? 1 : 2];
                    // Static tables start at +20 °C, one column later than the dynamic ones, hence
                    // col - 1: at 40 °C col is 3 and the static value comes from column 2.
                    a.EStatic = stT[col - 1];
                }
                else a.EStatic = StaticDense[mix == OdnMix.HighDense ? 0 : (int)mix - 1][col - 1];
            }
            a.K2 = K2(mix, mark);
            // High-porous is tested before porous because it also passes IsPorous; it gets 2100
            // kg/m³, against 2300 for porous.
            a.Gamma = Gamma(IsCold(mix) ? 2300 : IsHighPorous(mix) ? 2100 : IsPorous(mix) ? 2300 : 2400);
            return a;
        }

        /// <summary>
        /// The discard arm gives the Дх name to every value not listed above.
        /// </summary>
        public static string Name(OdnMix m) => m switch
        {
            OdnMix.HighDense => "высокоплотный",
            OdnMix.DenseA => "плотный тип А", OdnMix.DenseB => "плотный тип Б", OdnMix.DenseV => "плотный тип В",
            OdnMix.DenseG => "плотный тип Г", OdnMix.DenseD => "плотный тип Д",
            OdnMix.PorousCoarse => "пористый крупнозернистый", OdnMix.PorousFine => "пористый мелкозернистый", OdnMix.PorousSand => "пористый песчаный",
            OdnMix.HighPorousCoarse => "высокопористый крупнозернистый", OdnMix.HighPorousFine => "высокопористый мелкозернистый", OdnMix.HighPorousSand => "высокопористый песчаный",
            OdnMix.ColdB => "холодный Бх", OdnMix.ColdV => "холодный Вх", OdnMix.ColdG => "холодный Гх", _ => "холодный Дх",
        };

        /// <summary>
        /// Picks the label by the binder's integer value and prefixes it, so index 1 gives "БНД
        /// 60/90".
        /// </summary>
        public static string Name(OdnBinder b) => new[] { "40/60", "60/90", "90/130", "130/200", "200/300" }[(int)b].Insert(0, "БНД ");
    }

    /// <summary>
    /// The defaults (zone II, subzone 1, scheme 1, light loam, Kn 0.9) form an input that passes
    /// WTable's checks and reads key 21.
    /// </summary>
    public sealed class MoistureInput
    {
        public int Zone = 2, Subzone = 1, MoistureScheme = 1;
        public SoilKind Soil = SoilKind.LightLoam;
        public bool CutOrLowFill;
        public Relief Relief;
        /// <summary>
        /// Duplicates are allowed; Moisture applies each distinct measure once.
        /// </summary>
        public List<MoistureMeasure> Measures = new List<MoistureMeasure>();
        public double NonHeavingThickness;
        /// <summary>
        /// Null means no measured value; a value matters only when it exceeds the calculated Wp.
        /// </summary>
        public double? Actual;
        public double Kn = 0.9;
    }

    public sealed class MoistureResult
    {
        /// <summary>
        /// Each term of the Wp formula is kept separately: Delta is the cut/low-fill increase, and
        /// Delta2 is the combined measure correction after the base-measure maximum is taken.
        /// </summary>
        public double WTable, Delta, Delta1, Delta2, T, Delta3, Wp;
        public bool ActualUsed;
        public List<string> Notes = new List<string>();
    }

    public sealed class SoilProperties
    {
        /// <summary>
        /// CStatic and PhiStatic hold the second strength pair returned by SoilCatalog.StrengthB5,
        /// alongside C and Phi.
        /// </summary>
        public double E, C, Phi, CStatic, PhiStatic, Gamma;
    }

    public sealed class GranularSoil
    {
        /// <summary>
        /// TypoNote matches on Id, so the coarse 5 % sand's Id string must stay unchanged.
        /// </summary>
        public string Id, Name;
        public double E, Gamma;
        /// <summary>
        /// Each sand fills both arrays with five values in the same column order; the third Phi of
        /// the coarse 5 % entry is the value TypoNote reports.
        /// </summary>
        internal double[] C, Phi;
        public SandSize Size;
        public bool IsPgs;
        public Standard Standard;
        /// <summary>
        /// Returning Name lets lists and combo boxes show the Russian description directly.
        /// </summary>
        public override string ToString() => Name;
    }
}
