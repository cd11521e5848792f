/*
 * Computes the design moisture of a subgrade soil and looks up the elastic modulus and strength of
 * cohesive and granular soils from ОДН 218.046–01 tables, which are held here as read-only static
 * arrays. Moisture chains WTable, Delta2 and Delta3 into Wp. Cohesive feeds that Wp into ModulusB4
 * and StrengthB5, while Strength reads a granular entry found by FindGranular. Values between
 * table points come from the shared piecewise-linear Lerp, which clamps out-of-range inputs to the
 * end columns. Callers may pass a notes list that collects messages about clamping and ignored
 * measures; passing null silences them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pavement.Core.Catalog
{
    /// <summary>
    /// ОДН 218.046–01: расчётная влажность грунта земляного полотна (таблицы В.1, В.2, номограмма В.2),
    /// модули упругости и прочностные характеристики связных (таблицы В.4, В.5, В.7) и несвязных грунтов.
    /// </summary>
    public static class SoilCatalog
    {
        /// <summary>Столбец таблицы В.1 по виду грунта (0 супесь лёгкая, 1 песок пылеватый,
        /// 2 суглинок и глина, 3 супесь пылеватая и суглинок лёгкий пылеватый). -1 — несвязный грунт.</summary>
        internal static int MoistureColumn(SoilKind s) => s switch
        {
            SoilKind.LightSandyLoam => 0,
            SoilKind.SiltySand => 1,
            SoilKind.LightLoam or SoilKind.HeavyLoam or SoilKind.HeavySiltyLoam or SoilKind.Clay => 2,
            SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam or SoilKind.LightSiltyLoam => 3,
            _ => -1,
        };

        /// <summary>
        /// A soil counts as cohesive exactly when it has a Table B.1 column, so every kind that
        /// falls to the -1 default arm is treated as granular.
        /// </summary>
        public static bool IsCohesive(SoilKind s) => MoistureColumn(s) >= 0;

        /// <summary>Расчётная влажность Wт (таблица В.1), доля по массе, к ОДН 218.046–01.
        /// <paramref name="subzone"/>: 1–4 (подзоны ДКЗ II), 1–2 (подзоны ДКЗ III) или 0 (ДКЗ IV, V).
        /// <paramref name="scheme"/>: 1 — нет местного повышения УГВ, 2 — возможно иногда/во влажный
        /// период, 3 — неблагоприятный режим увлажнения/периодические застои (приложение В.1.2).</summary>
        public static double WTable(int zone, int subzone, int scheme, SoilKind soil)
        {
            // The soil column is resolved first, so a granular soil is rejected before any zone or
            // scheme check runs.
            int c = MoistureColumn(soil);
            if (c < 0) throw new ArgumentException(
                "Для несвязного грунта расчётная влажность не определяется (характеристики по таблицам В.6, В.7).");
            if (zone < 2 || zone > 5) throw new ArgumentException("Таблица В.1 охватывает ДКЗ II–V.");
            if (zone == 2 && (subzone < 1 || subzone > 4)) throw new ArgumentException("Для ДКЗ II укажите подзону II1–II4.");
            if (zone == 3 && (subzone < 1 || subzone > 2)) throw new ArgumentException("Для ДКЗ III укажите подзону III1 или III2.");
            if (scheme < 1 || scheme > 3) throw new ArgumentException("Схема увлажнения: 1, 2 или 3.");
            // The key matches the TableB1 keys: zone 2 with subzone 3 gives 23. Zones 4 and 5 drop
            // the subzone, giving 40 and 50, which is why their subzone is never validated.
            int key = zone * 10 + (zone <= 3 ? subzone : 0);
            // The scheme picks the row and the soil picks the column. For example, zone 3, subzone
            // 1, scheme 2 and Clay (column 2) read TableB1[31][1][2] = 0.63.
            return TableB1[key][scheme - 1][c];
        }

        /// <summary>Поправка Δ2 за мероприятие (таблица В.2) по графе ДКЗ II–V;
        /// null — мероприятие в этой ДКЗ поправки не даёт.</summary>
        public static double? Delta2(MoistureMeasure m, int zone)
        {
            // Each array lists the Table B.2 columns for zones II, III, IV and V in that order.
            // The default arm covers compaction and any unlisted measure, and gives no correction
            // in zone II.
            var col = m switch
            {
                MoistureMeasure.MonolithicGranular => new double?[] { 0.04, 0.04, 0.03, 0.03 },
                MoistureMeasure.MonolithicSandyLoam => new double?[] { 0.05, 0.05, 0.05, 0.04 },
                MoistureMeasure.MonolithicLoam => new double?[] { 0.08, 0.08, 0.06, 0.05 },
                MoistureMeasure.ShouldersBound => new double?[] { 0.05, 0.04, 0.03, 0.02 },
                MoistureMeasure.ShouldersStone => new double?[] { 0.02, 0.02, 0.02, 0.02 },
                MoistureMeasure.PipeDrainage => new double?[] { 0.05, 0.03, null, null },
                MoistureMeasure.Waterproofing => new double?[] { 0.05, 0.05, 0.03, 0.03 },
                _ => new double?[] { null, 0.03, 0.03, 0.03 },                                       // уплотнение Купл > 1,00
            };
            // The zone index is clamped rather than validated: zone 2 maps to 0 and zone 5 to 3, a
            // zone below 2 uses column II and a zone above 5 uses column V. For example,
            // PipeDrainage in zone 4 reads index 2 and returns null.
            return col[Math.Max(0, Math.Min(3, zone - 2))];
        }

        /// <summary>
        /// These three monolithic-layer measures are not additive: Moisture keeps only the largest
        /// of their corrections.
        /// </summary>
        internal static bool IsItem1(MoistureMeasure m) =>
            m is MoistureMeasure.MonolithicGranular or MoistureMeasure.MonolithicSandyLoam or MoistureMeasure.MonolithicLoam;

        /// <summary>Поправка Δ3 (номограмма В.2) по толщине слоёв из непучинистых материалов h
        /// (0,75–1,75 м) и табличной влажности W̄табл (0,75–0,90; выше 0,90 — по кривой 4).</summary>
        public static double Delta3(double wTable, double h, List<string>? notes = null)
        {
            // Thickness up to 0.75 m or table moisture below 0.75 gives a zero correction without
            // any note.
            if (h <= 0.75 || wTable < 0.75) return 0;
            // Out-of-range inputs are clamped to the edge of the nomogram and noted, so the
            // interpolation below never runs past the curves.
            if (h > 1.75) { notes?.Add("Толщина слоёв из непучинистых материалов более 1,75 м — Δ3 принята по краю номограммы В.2."); h = 1.75; }
            if (wTable > 0.9) { notes?.Add("W̄табл более 0,90 Wт — Δ3 по кривой 4 номограммы В.2."); wTable = 0.9; }
            // The loop finds the segment with FigB2W[i] < wTable ≤ FigB2W[i+1]. It stops at i = 2,
            // so i+1 always indexes an existing curve.
            int i = 0;
            while (i < FigB2W.Length - 2 && wTable > FigB2W[i + 1]) i++;
            // Each neighbouring curve is read at h, and the result is interpolated linearly in
            // moisture. For example, wTable 0.82 and h 1.0 give i = 1, d0 = 0.0130 and d1 =
            // 0.0240, so Δ3 = 0.0130 + 0.011·0.4 = 0.0174.
            double d0 = Curve(FigB2[i], h), d1 = Curve(FigB2[i + 1], h);
            return d0 + (d1 - d0) * (wTable - FigB2W[i]) / (FigB2W[i + 1] - FigB2W[i]);
        }

        /// <summary>
        /// Performs piecewise-linear interpolation of Δ3 over thickness along one curve. The result
        /// is zero at or below the first point and the last value beyond the last point.
        /// </summary>
        private static double Curve((double h, double d)[] pts, double h)
        {
            if (h <= pts[0].h) return 0;
            for (int i = 1; i < pts.Length; i++)
                if (h <= pts[i].h) return pts[i - 1].d + (pts[i].d - pts[i - 1].d) * (h - pts[i - 1].h) / (pts[i].h - pts[i - 1].h);
            return pts[^1].d;
        }

        /// <summary>Расчётная влажность грунта Wр.</summary>
        public static MoistureResult Moisture(MoistureInput m)
        {
            // Δ is 0.03 for a cut or low fill, and Δ1 is 0.05 for mountain and 0.03 for foothill
            // relief. T comes from Norms.NormalDeviation of the reliability Kn.
            var r = new MoistureResult
            {
                WTable = WTable(m.Zone, m.Subzone, m.MoistureScheme, m.Soil),
                Delta = m.CutOrLowFill ? 0.03 : 0,
                Delta1 = m.Relief == Relief.Mountain ? 0.05 : m.Relief == Relief.Foothill ? 0.03 : 0,
                T = Norms.NormalDeviation(m.Kn),
            };
            double maxItem1 = 0, sum = 0;
            // Distinct keeps a measure that is listed twice from being counted twice.
            foreach (var mv in m.Measures.Distinct())
            {
                var v = Delta2(mv, m.Zone);
                // A measure with no Table B.2 value in this zone is reported in the notes and
                // skipped, and adds nothing.
                if (v is null) { r.Notes.Add($"Мероприятие «{Name(mv)}» в ДКЗ {ZoneName(m.Zone)} поправки не даёт (таблица В.2)."); continue; }
                // The monolithic-layer measures contribute only their maximum, and all others are
                // summed. For example, in zone 2 MonolithicGranular (0.04), MonolithicLoam (0.08)
                // and Waterproofing (0.05) give Δ2 = 0.08 + 0.05 = 0.13.
                if (IsItem1(mv)) maxItem1 = Math.Max(maxItem1, v.Value); else sum += v.Value;
            }
            r.Delta2 = maxItem1 + sum;
            // Δ3 is taken from the unadjusted table moisture, not from the corrected value.
            r.Delta3 = Delta3(r.WTable, m.NonHeavingThickness, r.Notes);
            // Wp = (Wт + Δ + Δ1 − Δ2)·(1 + Vr·t) − Δ3. Δ3 is subtracted after scaling, so the
            // reliability factor does not multiply it.
            r.Wp = (r.WTable + r.Delta + r.Delta1 - r.Delta2) * (1 + Norms.Vr * r.T) - r.Delta3;
            // A surveyed moisture replaces the computed one only when it is larger; a smaller
            // survey value is ignored.
            if (m.Actual is double fact && fact > r.Wp)
            {
                r.Wp = fact; r.ActualUsed = true;
                r.Notes.Add("Фактическая влажность по обследованию больше расчётной — принята фактическая.");
            }
            return r;
        }

        /// <summary>Модуль упругости связных грунтов по влажности (таблица В.4).</summary>
        public static double ModulusB4(SoilKind s, double w, List<string>? notes = null) =>
            Lerp(WB4, TableB4[RowB4(s)], w, "влажность", notes);

        /// <summary>
        /// Maps a soil to its Table B.4 row, grouping kinds that share a row. Sand,
        /// LightCoarseSandyLoam and any other granular kind throw. For example, LightLoam at w =
        /// 0.72 reads row 3 between 41 and 34, giving 41 − 7·0.4 = 38.2.
        /// </summary>
        private static int RowB4(SoilKind s) => s switch
        {
            SoilKind.SiltySand => 0,
            SoilKind.LightSandyLoam => 1,
            SoilKind.SiltySandyLoam or SoilKind.HeavySiltySandyLoam => 2,
            SoilKind.LightLoam or SoilKind.HeavyLoam => 3,
            SoilKind.LightSiltyLoam or SoilKind.HeavySiltyLoam => 4,
            SoilKind.Clay => 5,
            _ => throw new ArgumentException("Модуль несвязного грунта — по таблице В.6."),
        };

        /// <summary>
        /// The test compares underlying enum values, so every SoilKind declared from LightLoam
        /// onward uses the loam tables. Reordering the enum changes which tables are used.
        /// </summary>
        private static bool LoamGroup(SoilKind s) => s >= SoilKind.LightLoam;  // суглинок и глина — таблица В.7, пески и супеси — В.5

        /// <summary>Сцепление cN и угол внутреннего трения φN связного грунта при влажности w и
        /// заменяющей нагрузке ΣNp (таблица В.5 для песков пылеватых и супесей, В.7 — для суглинков
        /// и глин) и статические cст, φст при ΣNp = 1; между табличными значениями — линейная интерполяция.</summary>
        public static (double c, double phi, double cStatic, double phiStatic) StrengthB5(SoilKind s, double w, double sumNp, List<string>? notes = null)
        {
            // Granular soils are rejected here because only the cohesive moisture tables apply.
            if (!IsCohesive(s)) throw new ArgumentException("Прочность несвязного грунта — по таблице В.7.");
            bool loam = LoamGroup(s);
            var ws = loam ? WLoam : WSandyLoam;
            var cTab = loam ? CLoam : CSandyLoam;
            var pTab = loam ? PhiLoam : PhiSandyLoam;
            // ΣNp is clamped to the table range before any lookup.
            double n = ClampN(sumNp, notes);
            // The first stage interpolates each of the five ΣNp columns along moisture. Only the
            // first column receives notes, so a moisture clamp is reported once rather than five
            // times.
            var c1 = Enumerable.Range(0, 5).Select((j, k) => Lerp(ws, cTab.Select(r => r[j]).ToArray(), w, "влажность", k == 0 ? notes : null)).ToArray();
            // φ uses the same moisture, so any clamp message has already been recorded by the c
            // pass.
            var p1 = Enumerable.Range(0, 5).Select(j => Lerp(ws, pTab.Select(r => r[j]).ToArray(), w, null, null)).ToArray();
            // The second stage interpolates linearly in ΣNp itself. For example, loam at w = 0.70
            // and ΣNp = 5500 gives c = 0.013 − 0.004·0.5 = 0.011. The static values are the ΣNp =
            // 1 column.
            return (Lerp(NB5, c1, n, null, null), Lerp(NB5, p1, n, null, null), c1[0], p1[0]);
        }

        /// <summary>Характеристики связного грунта при расчётной влажности Wр и заменяющей нагрузке ΣNp.</summary>
        public static SoilProperties Cohesive(SoilKind s, double wp, double sumNp, List<string>? notes = null)
        {
            // The modulus and the strength use the same Wp and share one notes list, so clamps
            // from both lookups are reported together. Gamma comes from MaterialCatalog.SoilGamma.
            var (c, phi, c0, p0) = StrengthB5(s, wp, sumNp, notes);
            return new SoilProperties { E = ModulusB4(s, wp, notes), C = c, Phi = phi, CStatic = c0, PhiStatic = p0, Gamma = MaterialCatalog.SoilGamma(s) };
        }

        // ---- Несвязные грунты: модуль упругости и прочностные характеристики (таблица В.7) ----

        private static GranularSoil G(string id, string name, double e, double gamma, double[] c, double[] phi, SandSize size, bool pgs = false)
            => new() { Id = id, Name = name, E = e, Gamma = gamma, C = c, Phi = phi, Size = size, IsPgs = pgs };

        /// <summary>
        /// The local Granular list is searched before OdnCatalog.Sands and the first Id match wins,
        /// so a duplicate Id in the second list is shadowed. An unknown id throws.
        /// </summary>
        public static GranularSoil FindGranular(string id) =>
            Granular.Concat(OdnCatalog.Sands).FirstOrDefault(g => g.Id == id)
            ?? throw new ArgumentException($"Нет песка «{id}» в справочнике.");

        /// <summary>Характеристики несвязного грунта по заменяющей нагрузке (таблица В.7).</summary>
        public static SoilProperties Strength(GranularSoil g, double sumNp, List<string>? notes = null)
        {
            // E and γ are fixed per entry. c and φ are interpolated by ΣNp over the entry's
            // five-value arrays, which must align with the NB5 columns, and element 0 gives the
            // static values.
            double n = ClampN(sumNp, notes);
            return new SoilProperties { E = g.E, Gamma = g.Gamma, C = Lerp(NB5, g.C, n, null, null), Phi = Lerp(NB5, g.Phi, n, null, null), CStatic = g.C[0], PhiStatic = g.Phi[0] };
        }

        /// <summary>Коэффициент Kд: 1 — связный грунт земляного полотна; 2 — несвязный грунт под
        /// песчаным слоем или без основания из связанных материалов над ним; 3 / 4 / 4,5 — песок
        /// мелкий / средней крупности / крупный под основанием из связанных материалов.</summary>
        public static double Kd(bool checkedIsSubgrade, bool cohesiveSubgrade, bool sandLayerAbove, bool boundBaseAbove, SandSize size)
        {
            // For the subgrade, a cohesive soil gives 1, and a granular one gives 2 if a sand
            // layer lies above or no bound base exists. For a layer that is not the subgrade,
            // cohesiveSubgrade and sandLayerAbove are ignored, and only the absence of a bound
            // base gives 2.
            if (checkedIsSubgrade)
            {
                if (cohesiveSubgrade) return 1;
                if (sandLayerAbove || !boundBaseAbove) return 2;
            }
            else if (!boundBaseAbove) return 2;
            // Under a bound base the sand size decides: Medium gives 4, Coarse gives 4.5, and Fine
            // or any other size gives 3.
            return size switch { SandSize.Medium => 4, SandSize.Coarse => 4.5, _ => 3 };
        }

        /// <summary>
        /// ΣNp at or below 1 becomes 1 silently. Values above 10⁶ become 10⁶ with a note, while
        /// exactly 10⁶ passes without one.
        /// </summary>
        private static double ClampN(double sumNp, List<string>? notes)
        {
            if (sumNp <= 1) return 1;
            if (sumNp > 1e6) { notes?.Add("ΣNp более 10⁶ — cN и φN приняты по графе 10⁶ (примечание 2 к таблицам В.5, В.7)."); return 1e6; }
            return sumNp;
        }

        /// <summary>
        /// xs must be ascending and ys the same length. Interpolation is piecewise-linear inside
        /// the range, and outside it the end value is returned instead of extrapolating; notes are
        /// written only when what is not null.
        /// </summary>
        internal static double Lerp(double[] xs, double[] ys, double x, string? what, List<string>? notes)
        {
            if (x <= xs[0])
            {
                // The 1e-9 tolerance keeps rounding noise just below the first grid point from
                // producing a note.
                if (x < xs[0] - 1e-9 && what is not null) notes?.Add($"Значение «{what}» {x:0.###} меньше табличного — принято {xs[0]:0.###}.");
                return ys[0];
            }
            // The 1e-12 tolerance lets a value a hair above a grid point fall into that segment
            // instead of reaching the clamp branch.
            for (int i = 1; i < xs.Length; i++)
                if (x <= xs[i] + 1e-12) return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
            if (what is not null) notes?.Add($"Значение «{what}» {x:0.###} больше табличного — принято {xs[^1]:0.###}.");
            return ys[^1];
        }

        /// <summary>
        /// Any zone other than 2–5 is labelled I.
        /// </summary>
        public static string ZoneName(int zone) => zone switch { 5 => "V", 4 => "IV", 3 => "III", 2 => "II", _ => "I" };

        /// <summary>
        /// Supplies the measure text used in the notes Moisture writes. The default arm labels
        /// compaction and any unlisted measure.
        /// </summary>
        public static string Name(MoistureMeasure m) => m switch
        {
            MoistureMeasure.MonolithicGranular => "основание и рабочий слой из монолитных слоёв: ОМС, обработанные ЩГПС, укреплённый крупнообломочный грунт и песок",
            MoistureMeasure.MonolithicSandyLoam => "основание и рабочий слой из монолитных слоёв: укреплённые супеси",
            MoistureMeasure.MonolithicLoam => "основание и рабочий слой из монолитных слоёв: укреплённые пылеватые пески, суглинки",
            MoistureMeasure.ShouldersBound => "укрепление обочин асфальтобетоном или монолитными слоями",
            MoistureMeasure.ShouldersStone => "укрепление обочин каменными материалами без вяжущего",
            MoistureMeasure.PipeDrainage => "дренаж с продольными трубчатыми дренами",
            MoistureMeasure.Waterproofing => "гидроизолирующие прослойки из полимерных материалов",
            _ => "уплотнение рабочего слоя до Купл более 1,00",
        };

        /// <summary>
        /// The default arm serves Clay and any value not listed.
        /// </summary>
        public static string Name(SoilKind s) => s switch
        {
            SoilKind.Sand => "Песок",
            SoilKind.SiltySand => "Песок пылеватый (очень тонкий)",
            SoilKind.LightCoarseSandyLoam => "Супесь лёгкая крупная",
            SoilKind.LightSandyLoam => "Супесь лёгкая песчанистая",
            SoilKind.SiltySandyLoam => "Супесь пылеватая",
            SoilKind.HeavySiltySandyLoam => "Супесь тяжёлая пылеватая",
            SoilKind.LightLoam => "Суглинок лёгкий песчанистый",
            SoilKind.HeavyLoam => "Суглинок тяжёлый песчанистый",
            SoilKind.LightSiltyLoam => "Суглинок лёгкий пылеватый",
            SoilKind.HeavySiltyLoam => "Суглинок тяжёлый пылеватый",
            _ => "Глина",
        };

        // ===================== ДАННЫЕ =====================

        // Таблица В.1 — Расчётная влажность Wт (доля по массе), ключ — ДКЗ×10+подзона (для ДКЗ II/III),
        // 0 — ДКЗ IV/V. Столбцы — вид грунта (MoistureColumn), по строке — схема увлажнения 1–3.
        private static readonly Dictionary<int, double[][]> TableB1 = new()
        {
            [21] = new[] { new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.65, 0.67, 0.70, 0.75 } },
            [22] = new[] { new[] { 0.57, 0.59, 0.62, 0.67 }, new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.62, 0.64, 0.67, 0.72 } },
            [23] = new[] { new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.66, 0.68, 0.71, 0.76 }, new[] { 0.68, 0.70, 0.73, 0.78 } },
            [24] = new[] { new[] { 0.60, 0.62, 0.65, 0.70 }, new[] { 0.63, 0.65, 0.68, 0.73 }, new[] { 0.65, 0.67, 0.70, 0.75 } },
            [31] = new[] { new[] { 0.55, 0.57, 0.60, 0.63 }, new[] { 0.59, 0.61, 0.63, 0.67 }, new[] { 0.59, 0.61, 0.63, 0.67 } },
            [32] = new[] { new[] { 0.58, 0.60, 0.63, 0.66 }, new[] { 0.62, 0.64, 0.66, 0.70 }, new[] { 0.62, 0.64, 0.66, 0.70 } },
            [40] = new[] { new[] { 0.53, 0.55, 0.57, 0.60 }, new[] { 0.57, 0.58, 0.60, 0.64 }, new[] { 0.57, 0.58, 0.60, 0.64 } },
            [50] = new[] { new[] { 0.52, 0.53, 0.54, 0.57 }, new[] { 0.55, 0.56, 0.57, 0.60 }, new[] { 0.55, 0.56, 0.57, 0.60 } },
        };

        /// <summary>
        /// These are the table moistures of the four nomogram curves, matched by index to the FigB2
        /// rows.
        /// </summary>
        private static readonly double[] FigB2W = { 0.75, 0.80, 0.85, 0.90 };
        /// <summary>
        /// Each row holds (thickness, Δ3) points ascending in thickness. The first row starts at
        /// 0.75 and the others at 0.77, so Curve gives zero up to those thicknesses.
        /// </summary>
        private static readonly (double h, double d)[][] FigB2 =
        {
            new[] { (0.75,0.0), (0.80,0.0005), (1.00,0.0015), (1.20,0.0030), (1.40,0.0045), (1.60,0.0060), (1.75,0.0075) },
            new[] { (0.77,0.0), (0.80,0.0030), (1.00,0.0130), (1.20,0.0205), (1.40,0.0270), (1.60,0.0330), (1.75,0.0370) },
            new[] { (0.77,0.0), (0.80,0.0040), (1.00,0.0240), (1.20,0.0395), (1.40,0.0520), (1.60,0.0640), (1.75,0.0720) },
            new[] { (0.77,0.0), (0.80,0.0050), (0.90,0.0190), (1.00,0.0320), (1.20,0.0540), (1.40,0.0730), (1.50,0.0830), (1.60,0.0900), (1.75,0.1000) },
        };

        // Таблица В.4 — Модуль упругости E связных грунтов, МПа: строки — пылеватый песок,
        // супесь лёгкая песчанистая, супесь пылеватая и тяжёлая пылеватая, суглинки песчанистые,
        // суглинки пылеватые, глины; столбцы — влажность 0,50–0,95.
        private static readonly double[] WB4 = { 0.50, 0.55, 0.60, 0.65, 0.70, 0.75, 0.80, 0.85, 0.90, 0.95 };
        /// <summary>
        /// Row order is fixed by RowB4, and columns align with WB4.
        /// </summary>
        private static readonly double[][] TableB4 =
        {
            new[] { 96.0, 90.0, 84.0, 78.0, 72.0, 66.0, 60.0, 54.0, 48.0, 43.0 },
            new[] { 70.0, 60.0, 56.0, 53.0, 49.0, 45.0, 43.0, 42.0, 41.0, 40.0 },
            new[] { 108.0, 90.0, 72.0, 54.0, 46.0, 38.0, 32.0, 27.0, 26.0, 25.0 },
            new[] { 108.0, 90.0, 72.0, 50.0, 41.0, 34.0, 29.0, 25.0, 24.0, 23.0 },
            new[] { 108.0, 90.0, 72.0, 54.0, 46.0, 38.0, 32.0, 27.0, 26.0, 25.0 },
            new[] { 108.0, 90.0, 72.0, 50.0, 41.0, 34.0, 29.0, 25.0, 24.0, 23.0 },
        };

        // Графы ΣNp таблиц В.5, В.7.
        private static readonly double[] NB5 = { 1, 1e3, 1e4, 1e5, 1e6 };
        // Суглинки и глины: строки — влажность, графы — ΣNp.
        private static readonly double[] WLoam = { 0.60, 0.65, 0.70, 0.75, 0.80, 0.90 };
        /// <summary>
        /// Rows align with the six WLoam moistures and columns with the five NB5 values.
        /// </summary>
        private static readonly double[][] CLoam = // [строка влажности][ΣNp]
        {
            new[] { 0.030, 0.030, 0.016, 0.014, 0.012 },
            new[] { 0.024, 0.019, 0.013, 0.011, 0.009 },
            new[] { 0.019, 0.013, 0.009, 0.007, 0.006 },
            new[] { 0.015, 0.009, 0.006, 0.005, 0.004 },
            new[] { 0.011, 0.007, 0.005, 0.003, 0.002 },
            new[] { 0.008, 0.004, 0.004, 0.002, 0.001 },
        };
        /// <summary>
        /// φ for loams and clays uses the same layout as CLoam.
        /// </summary>
        private static readonly double[][] PhiLoam =
        {
            new[] { 24.0, 20.0, 14.5, 11.0, 9.0 },
            new[] { 21.0, 15.0, 11.0, 8.0, 7.0 },
            new[] { 18.0, 11.5, 8.5, 6.5, 5.5 },
            new[] { 15.0, 10.0, 7.5, 5.0, 4.0 },
            new[] { 13.0, 8.0, 5.0, 3.0, 2.5 },
            new[] { 11.5, 6.5, 3.5, 2.2, 2.0 },
        };
        /// <summary>
        /// This grid has seven moistures, including 0.85, against six for loams, so CSandyLoam and
        /// PhiSandyLoam need seven rows.
        /// </summary>
        private static readonly double[] WSandyLoam = { 0.60, 0.65, 0.70, 0.75, 0.80, 0.85, 0.90 };
        private static readonly double[][] CSandyLoam =
        {
            new[] { 0.014, 0.012, 0.008, 0.006, 0.005 },
            new[] { 0.013, 0.010, 0.008, 0.006, 0.004 },
            new[] { 0.012, 0.009, 0.006, 0.005, 0.004 },
            new[] { 0.011, 0.008, 0.005, 0.004, 0.003 },
            new[] { 0.010, 0.007, 0.005, 0.004, 0.003 },
            new[] { 0.009, 0.007, 0.004, 0.003, 0.003 },
            new[] { 0.008, 0.004, 0.003, 0.003, 0.003 },
        };
        private static readonly double[][] PhiSandyLoam =
        {
            new[] { 36.0, 24.0, 18.0, 14.0, 12.0 },
            new[] { 36.0, 23.5, 17.0, 14.0, 12.0 },
            new[] { 35.0, 23.5, 17.0, 14.0, 12.0 },
            new[] { 35.0, 23.0, 17.0, 14.0, 12.0 },
            new[] { 34.0, 23.0, 17.0, 14.0, 12.0 },
            new[] { 34.0, 22.0, 15.0, 12.0, 10.0 },
            new[] { 33.0, 21.0, 12.5, 10.0, 8.0 },
        };

        // ---- Несвязные грунты ----
        // Сцепление c (МПа) и угол φ (град.) по графам ΣNp; первая графа — статические cст, φст.
        private static readonly double[] PgsC = { 0.030, 0.030, 0.030, 0.030, 0.030 };   // ПГС
        /// <summary>
        /// ПГС values are equal across all columns, so ΣNp does not change them.
        /// </summary>
        private static readonly double[] PgsPhi = { 45.0, 45.0, 45.0, 45.0, 45.0 };
        private static readonly double[] CoarseC1 = { 0.004, 0.003, 0.003, 0.003, 0.003 }; // пески гравелистые и крупные (до 1 %)
        private static readonly double[] CoarsePhi1 = { 35.0, 33.0, 32.0, 31.0, 29.0 };
        private static readonly double[] CoarseC5 = { 0.005, 0.004, 0.004, 0.003, 0.003 }; // пески крупные (св. 1 до 5 %)
        private static readonly double[] CoarsePhi5 = { 34.0, 31.0, 30.0, 29.0, 28.0 };
        private static readonly double[] MediumC1 = { 0.004, 0.004, 0.003, 0.003, 0.002 }; // песок средний (до 1 %)
        private static readonly double[] MediumPhi1 = { 32.0, 30.0, 30.0, 28.0, 27.0 };
        private static readonly double[] MediumC5 = { 0.005, 0.004, 0.003, 0.003, 0.002 }; // пески средние и мелкие (св. 1 до 5 %)
        private static readonly double[] MediumPhi5 = { 33.0, 30.0, 29.0, 28.0, 26.0 };
        private static readonly double[] FineC1 = { 0.003, 0.003, 0.002, 0.002, 0.002 };   // песок мелкий (до 1 %)
        private static readonly double[] FinePhi1 = { 31.0, 28.0, 27.0, 26.0, 25.0 };
        private static readonly double[] FineC5 = { 0.005, 0.004, 0.004, 0.004, 0.003 };   // песок мелкий (св. 1 до 5 %)
        private static readonly double[] FinePhi5 = { 31.0, 27.0, 26.0, 25.0, 24.0 };
        private static readonly double[] FineC8 = { 0.006, 0.005, 0.004, 0.003, 0.002 };   // пески очень мелкие, однородные, тонкие и супесь
        private static readonly double[] FinePhi8 = { 31.0, 27.0, 26.0, 25.0, 23.0 };

        /// <summary>
        /// Each entry gives E, γ, the c and φ arrays and a SandSize for Kd. Several entries share
        /// one array pair, and all ПГС entries are marked Coarse, so Kd gives them 4.5 under a
        /// bound base.
        /// </summary>
        public static readonly IReadOnlyList<GranularSoil> Granular = new[]
        {
            G("pgs-coarse", "ПГС по ГОСТ Р 71329 на крупном и повышенной крупности песке (гравия 35 % и более)", 170, 20.0, PgsC, PgsPhi, SandSize.Coarse, pgs: true),
            G("pgs-medium", "ПГС по ГОСТ Р 71329 на среднем песке (гравия 35 % и более)", 155, 20.0, PgsC, PgsPhi, SandSize.Coarse, pgs: true),
            G("pgs-fine", "ПГС по ГОСТ Р 71329 на мелком и очень мелком песке (гравия 35 % и более)", 130, 20.0, PgsC, PgsPhi, SandSize.Coarse, pgs: true),
            // пески и супесь
            G("s33063-coarse", "Песок гравелистый и крупный по ГОСТ 33063 (пылевидных и глинистых частиц до 1 %)", 130, 18.0, CoarseC1, CoarsePhi1, SandSize.Coarse),
            G("s32730-coarse", "Песок очень крупный, повышенной крупности, крупный по ГОСТ 32730 (пылевато-глинистой фракции св. 1 до 5 %)", 130, 18.0, CoarseC5, CoarsePhi5, SandSize.Coarse),
            G("s32824-coarse", "Песок повышенной крупности и крупный по ГОСТ 32824 (пылевато-глинистой фракции св. 1 до 5 %)", 130, 18.0, CoarseC5, CoarsePhi5, SandSize.Coarse),
            G("s33063-medium", "Песок средний по ГОСТ 33063 (пылевидных и глинистых частиц до 1 %)", 120, 17.5, MediumC1, MediumPhi1, SandSize.Medium),
            G("s32730-medium", "Песок средний по ГОСТ 32730 (пылевато-глинистой фракции св. 1 до 5 %)", 120, 17.5, MediumC5, MediumPhi5, SandSize.Medium),
            G("s32824-medium", "Песок средний по ГОСТ 32824 (пылевато-глинистой фракции св. 1 до 5 %)", 120, 17.5, MediumC5, MediumPhi5, SandSize.Medium),
            G("s32730-fine", "Песок мелкий по ГОСТ 32730 (пылевато-глинистой фракции св. 1 до 5 %)", 120, 17.5, MediumC5, MediumPhi5, SandSize.Fine),
            G("s32824-fine", "Песок мелкий по ГОСТ 32824 (пылевато-глинистой фракции св. 1 до 5 %)", 120, 17.5, MediumC5, MediumPhi5, SandSize.Fine),
            G("s33063-fine1", "Песок мелкий по ГОСТ 33063 (пылевидных и глинистых частиц до 1 %)", 100, 17.0, FineC1, FinePhi1, SandSize.Fine),
            G("s33063-fine5", "Песок мелкий по ГОСТ 33063 (пылевидных и глинистых частиц св. 1 до 5 %)", 100, 17.0, FineC5, FinePhi5, SandSize.Fine),
            G("s32824-vfine", "Песок очень мелкий по ГОСТ 32824 (пылевато-глинистой фракции св. 5 до 8 %)", 100, 17.0, FineC8, FinePhi8, SandSize.Fine),
            G("s33063-uniform", "Песок однородный по ГОСТ 33063", 75, 17.0, FineC8, FinePhi8, SandSize.Fine),
            G("s32824-thin", "Песок тонкий по ГОСТ 32824", 75, 16.5, FineC8, FinePhi8, SandSize.Fine),
            G("light-coarse-sandy-loam", "Супесь лёгкая крупная песчанистая", 65, 18.5, FineC8, FinePhi8, SandSize.Fine)
        };
    }
}
