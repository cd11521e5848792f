/*
 * A second set of normative tables next to Norms: preset design loads, reliability levels with
 * strength factors, lane factor, k_n, minimum elastic modulus with its axle coefficient, and shear
 * temperature by zone. The preset loads are properties that build a new Load on every read, so
 * changing one returned object never affects later reads. The reliability table is a flat row
 * array queried with LINQ, so one added row extends both the level list and the strength lookup.
 * FPol puts four and five lanes at 0.35, and ShearTemperature gives 20 for zone 2 and below and 50
 * above zone 4.
 */
using System.Linq;

namespace Pavement.Core
{
    /// <summary>
    /// Нормативные таблицы ОДН 218.046-01. ВСН 46-83 см. <see cref="Norms"/>.
    /// </summary>
    public static class OdnNorms
    {
        // ---------- Нагрузки ----------
        /// <summary>Нагрузка А1: 100 кН, p=0.6 МПа, D=37 см, D₀=33 см.</summary>
        public static Load A1 => new Load { Axle = 100.0, P = 0.6, D = 37, DStatic = 33 };
        /// <summary>Нагрузка А2: 110 кН, p=0.6 МПа, D=39 см, D₀=34 см.</summary>
        public static Load A2 => new Load { Axle = 110.0, P = 0.6, D = 39, DStatic = 34 };
        /// <summary>Нагрузка А3: 130 кН, p=0.6 МПа, D=42 см, D₀=37 см.</summary>
        public static Load A3 => new Load { Axle = 130.0, P = 0.6, D = 42, DStatic = 37 };

        // ---------- Надёжность и коэффициенты прочности по табл. 3.1 ----------
        private sealed class Row
        {
            /// <summary>
            /// One table row: a pavement type, the categories it applies to, a reliability level
            /// and its two strength factors.
            /// </summary>
            public PavementType Type;
            public RoadCategory[] Cats;
            public double Kn;
            public double Elastic;
            public double Shear;
        }

        /// <summary>
        /// Must stay declared above Table31, because static initializers run in text order. Rows
        /// built before it would get a null list and throw in Contains.
        /// </summary>
        private static readonly RoadCategory[] I = { RoadCategory.IA, RoadCategory.IB, RoadCategory.IC };
        private static RoadCategory[] C(RoadCategory c) => new[] { c };

        /// <summary>
        /// For capital category IV, ReliabilityLevels yields 0.95, 0.90, 0.85, 0.80. Pairs absent
        /// here, such as capital category V, give an empty array.
        /// </summary>
        private static readonly Row[] Table31 = new[]
        {
            R(PavementType.Capital, I, 0.98, 1.50, 1.10),
            R(PavementType.Capital, I, 0.95, 1.30, 1.00),
            R(PavementType.Capital, C(RoadCategory.II), 0.98, 1.38, 1.10),
            R(PavementType.Capital, C(RoadCategory.II), 0.95, 1.20, 1.00),
            R(PavementType.Capital, C(RoadCategory.III), 0.98, 1.29, 1.10),
            R(PavementType.Capital, C(RoadCategory.III), 0.95, 1.17, 1.00),
            R(PavementType.Capital, C(RoadCategory.III), 0.90, 1.10, 0.94),
            R(PavementType.Capital, C(RoadCategory.IV), 0.95, 1.17, 1.00),
            R(PavementType.Capital, C(RoadCategory.IV), 0.90, 1.10, 0.94),
            R(PavementType.Capital, C(RoadCategory.IV), 0.85, 1.06, 0.90),
            R(PavementType.Capital, C(RoadCategory.IV), 0.80, 1.02, 0.87),
            R(PavementType.Lightweight, C(RoadCategory.III), 0.98, 1.29, 1.10),
            R(PavementType.Lightweight, C(RoadCategory.III), 0.95, 1.17, 1.00),
            R(PavementType.Lightweight, C(RoadCategory.III), 0.90, 1.10, 0.94),
            R(PavementType.Lightweight, C(RoadCategory.IV), 0.95, 1.17, 1.00),
            R(PavementType.Lightweight, C(RoadCategory.IV), 0.90, 1.10, 0.94),
            R(PavementType.Lightweight, C(RoadCategory.IV), 0.85, 1.06, 0.90),
            R(PavementType.Lightweight, C(RoadCategory.IV), 0.80, 1.02, 0.87),
            R(PavementType.Lightweight, C(RoadCategory.V), 0.95, 1.13, 1.00),
            R(PavementType.Lightweight, C(RoadCategory.V), 0.90, 1.06, 0.94),
            R(PavementType.Lightweight, C(RoadCategory.V), 0.80, 0.98, 0.87),
            R(PavementType.Lightweight, C(RoadCategory.V), 0.70, 0.90, 0.80),
            R(PavementType.Transitional, C(RoadCategory.IV), 0.95, 1.17, 1.00),
            R(PavementType.Transitional, C(RoadCategory.IV), 0.90, 1.10, 0.94),
            R(PavementType.Transitional, C(RoadCategory.IV), 0.85, 1.06, 0.90),
            R(PavementType.Transitional, C(RoadCategory.IV), 0.80, 1.02, 0.87),
            R(PavementType.Transitional, C(RoadCategory.V), 0.95, 1.13, 1.00),
            R(PavementType.Transitional, C(RoadCategory.V), 0.90, 1.06, 0.94),
            R(PavementType.Transitional, C(RoadCategory.V), 0.80, 0.98, 0.87),
            R(PavementType.Transitional, C(RoadCategory.V), 0.70, 0.90, 0.80),
        };

        private static Row R(PavementType t, RoadCategory[] c, double kn, double el, double sh)
            => new Row { Type = t, Cats = c, Kn = kn, Elastic = el, Shear = sh };

        /// <summary>Уровни надёжности по табл. 3.1 (по убыванию) для типа одежды/категории.</summary>
        public static double[] ReliabilityLevels(PavementType type, RoadCategory cat)
            => Table31.Where(r => r.Type == type && r.Cats.Contains(cat)).Select(r => r.Kn).OrderByDescending(k => k).ToArray();

        /// <summary>Коэффициенты прочности по табл. 3.1: (по упругому прогибу, по сдвигу).</summary>
        public static (double Elastic, double Shear)? Strength(PavementType type, RoadCategory cat, double kn)
        {
            // Matches only tabulated levels, within 1e-6, with no interpolation. Capital category
            // III at 0.90 gives (1.10, 0.94), but 0.91 gives null.
            var r = Table31.FirstOrDefault(x => x.Type == type && x.Cats.Contains(cat) && System.Math.Abs(x.Kn - kn) < 1e-6);
            return r == null ? null : (r.Elastic, r.Shear);
        }

        // ---------- Коэффициент полосности ----------
        /// <summary>1 полоса — 1; 2 — 0.55; 3 — 0.50; 4–5 — 0.35; более 5 — 0.30.</summary>
        public static double FPol(int lanes) => lanes <= 1 ? 1.0 : (lanes == 2 ? 0.55 : lanes == 3 ? 0.50 : (lanes <= 5 ? 0.35 : 0.30));

        // ---------- Коэффициент прочности k_n ----------
        /// <summary>
        /// k_n по типу одежды и категории: капитальный 1.49/1.49/1.38/1.31 (кат. I–IV),
        /// облегчённый 1.47/1.32/1.26/1.06 (кат. II–V), переходный 1.19/1.16/1.04 (кат. III–V).
        /// </summary>
        public static double? Kn(PavementType type, RoadCategory cat)
        {
            // Enum values up to 2 share slot 0, and each higher value maps to itself minus 2. The
            // five-slot arrays therefore cover values up to 6; a larger value indexes past the end
            // and throws.
            int i = (int)cat <= 2 ? 0 : (int)cat - 2; // 0..4
            // Any type other than capital or lightweight uses the third array.
            var arr = type == PavementType.Capital
                ? new double?[] { 1.49, 1.49, 1.38, 1.31, null }
                : (type == PavementType.Lightweight
                   ? new double?[] { null, 1.47, 1.32, 1.26, 1.06 }
                   : new double?[] { null, null, 1.19, 1.16, 1.04 });
            return arr[i];
        }

        // ---------- Минимальный модуль упругости ----------
        /// <summary>Коэффициент C: линейно при A ≤ 110 — 3.55→3.25 (от 100 кН); при A &gt; 110 — 3.25→3.05 (на 20 кН).</summary>
        public static double EminC(double axle)
        {
            // Piecewise linear and continuous at 110 kN, where both pieces give 3.25. For example,
            // 100 kN gives 3.55, 115 kN gives 3.25 − 0.20·5/20 = 3.20, and 130 kN gives 3.05.
            // Loads beyond the ends are extrapolated along the nearer piece.
            if (axle <= 110.0) return 3.55 + (3.25 - 3.55) * (axle - 100.0) / 10.0;
            return 3.25 + (3.05 - 3.25) * (axle - 110.0) / 20.0;
        }

        /// <summary>E_min, МПа: капитальный 230/220/200, облегчённый 210/200/150/100, переходный 100/50.</summary>
        public static double? EminTable(PavementType type, RoadCategory cat)
        {
            // Same slot mapping as Kn. A null slot means no value is given for that pair, such as
            // capital pavement in the last two slots.
            int i = (int)cat <= 2 ? 0 : (int)cat - 2; // 0..4
            var arr = type == PavementType.Capital
                ? new double?[] { 230, 220, 200, null, null }
                : (type == PavementType.Lightweight
                   ? new double?[] { null, 210, 200, 150, 100 }
                   : new double?[] { null, null, null, 100, 50 });
            return arr[i];
        }

        // ---------- Расчётная температура при проверке на сдвиг ----------
        /// <summary>Расчётная температура по дорожно-климатической зоне: 1–2 — 20, 3 — 30, 4 — 40, прочие — 50.</summary>
        public static double ShearTemperature(int zone) => zone <= 2 ? 20 : (zone == 3 ? 30 : zone == 4 ? 40 : 50);
    }
}
