/*
 * Fixed lookup tables and small formulas that turn road category, pavement type, lane count,
 * reliability level, axle load and asphalt course into design coefficients. All members are static
 * and keep no state. Type-and-category lookups return null for pairs a table does not cover, so
 * callers must check the result before using it.
 */
namespace Pavement.Core
{
    /// <summary>Нормативные таблицы ВСН 46-83.</summary>
    public static class Norms
    {
        public const double Vr = 0.1;

        /// <summary>Коэффициент полосности по числу полос и направленности движения.</summary>
        public static double FPol(int lanes, bool oneWay)
        {
            // Zero, negative and single-lane counts all give 1.0, whatever the direction flag
            // says.
            if (lanes <= 1) return 1.0;
            if (oneWay)
            {
                // One-way roads only tell two lanes (0.9) apart from three or more (0.7).
                switch (lanes) { case 2: return 0.9; default: return 0.7; }
            }
            // Two-way counts from 2 to 5 each have their own value; six or more lanes all get
            // 0.35.
            switch (lanes)
            {
                case 2: return 0.55;
                case 3: return 0.5;
                case 4: return 0.45;
                case 5: return 0.4;
                default: return 0.35;
            }
        }

        /// <summary>Коэффициент прочности k_n по типу одежды и категории.</summary>
        public static double? Kn(PavementType type, RoadCategory cat)
        {
            // Capital pavement has no category V entry and lightweight has entries only for III–V.
            // Every other type has only IV. All remaining pairs fall through to null.
            switch (type)
            {
                case PavementType.Capital:
                    switch (cat)
                    {
                        case RoadCategory.IA: case RoadCategory.IB: case RoadCategory.IC: return 1.62;
                        case RoadCategory.II: return 1.49;
                        case RoadCategory.III: return 1.42;
                        case RoadCategory.IV: return 1.38;
                    }
                    break;
                case PavementType.Lightweight:
                    switch (cat)
                    {
                        case RoadCategory.III: return 1.32;
                        case RoadCategory.IV: return 1.26;
                        case RoadCategory.V: return 1.23;
                    }
                    break;
                default:
                    if (cat == RoadCategory.IV) return 1.14;
                    break;
            }
            return null;
        }

        /// <summary>
        /// Нормативные коэффициенты прочности по типу одежды и категории.
        /// Возвращает (Eу, Eсд, Eн) или null, если сочетание не задано.
        /// </summary>
        public static (double Elastic, double Shear, double Kn)? Strength(PavementType type, RoadCategory cat)
        {
            // Covers the same pairs as Kn, except that lightweight category V has no entry here
            // and returns null. For example, capital category II yields (1.2, 1.0, 0.95).
            switch (type)
            {
                case PavementType.Capital:
                    switch (cat)
                    {
                        case RoadCategory.IA: case RoadCategory.IB: case RoadCategory.IC: return (1.5, 1.1, 0.98);
                        case RoadCategory.II: return (1.2, 1.0, 0.95);
                        case RoadCategory.III: return (1.17, 1.0, 0.92);
                        case RoadCategory.IV: return (1.15, 1.0, 0.90);
                    }
                    break;
                case PavementType.Lightweight:
                    switch (cat)
                    {
                        case RoadCategory.III: return (1.15, 1.0, 0.90);
                        case RoadCategory.IV: return (1.06, 0.94, 0.85);
                    }
                    break;
                default:
                    if (cat == RoadCategory.IV) return (1.02, 0.87, 0.82);
                    break;
            }
            return null;
        }

        /// <summary>Минимальный требуемый модуль упругости E_min, МПа, по типу одежды и категории.</summary>
        public static double? EminTable(PavementType type, RoadCategory cat)
        {
            // Lightweight pavement is tabulated here only for III and IV, so a lightweight
            // category V request returns null.
            switch (type)
            {
                case PavementType.Capital:
                    switch (cat)
                    {
                        case RoadCategory.IA: case RoadCategory.IB: case RoadCategory.IC: return 330;
                        case RoadCategory.II: return 325;
                        case RoadCategory.III: return 310;
                        case RoadCategory.IV: return 250;
                    }
                    break;
                case PavementType.Lightweight:
                    switch (cat)
                    {
                        case RoadCategory.IV: return 180;
                        case RoadCategory.III: return 235;
                    }
                    break;
                default:
                    if (cat == RoadCategory.IV) return 110;
                    break;
            }
            return null;
        }

        /// <summary>Коэффициент нормированного отклонения по уровню надёжности (линейная интерполяция по таблице).</summary>
        public static double NormalDeviation(double kn)
        {
            // t holds reliability levels in ascending order and u the matching factors. Both
            // arrays must stay the same length, and t must stay sorted for the search below.
            double[] t = { 0.70, 0.75, 0.80, 0.82, 0.85, 0.90, 0.92, 0.95, 0.98 };
            double[] u = { 0.52, 0.68, 0.84, 0.93, 1.06, 1.32, 1.48, 1.71, 2.19 };
            // Levels at or below 0.70 clamp to 0.52. Levels above 0.98 fall through the loop and
            // clamp to 2.19.
            if (kn <= t[0]) return u[0];
            // Finds the first node at or above kn, with a 1e-9 tolerance so an exact node returns
            // its own value, and interpolates from the previous node. For example, 0.93 lies
            // between 0.92 and 0.95 and gives 1.48 + 0.23·(0.01/0.03) ≈ 1.557.
            for (int i = 1; i < t.Length; i++)
                if (kn <= t[i] + 1e-9)
                    return u[i - 1] + (u[i] - u[i - 1]) * (kn - t[i - 1]) / (t[i] - t[i - 1]);
            return u[u.Length - 1];
        }

        /// <summary>Коэффициент C в зависимости от осевой нагрузки (линейно).</summary>
        public static double EminC(double axleKn)
            => 3.55 + (3.20 - 3.55) * (axleKn - 100.0) / 15.0;

        /// <summary>Коэффициент K₂: 0.85 для нижнего слоя, иначе 0.8.</summary>
        public static double K2(AsphaltCourse course) => course != AsphaltCourse.Lower ? 0.8 : 0.85;

        public static string Name(RoadCategory c) => c == RoadCategory.IA ? "IА" : c == RoadCategory.IB ? "IБ" : c == RoadCategory.IC ? "IВ" : c.ToString();
        /// <summary>
        /// Any type that is neither lightweight nor capital is labelled transitional.
        /// </summary>
        public static string Name(PavementType t) => t == PavementType.Lightweight ? "облегчённый" : t == PavementType.Capital ? "капитальный" : "переходный";
    }
}
