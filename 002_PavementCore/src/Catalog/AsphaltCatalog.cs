/*
 * Looks up characteristic asphalt concrete and SMA properties from the Rows table and adjusts them
 * for the climate zone and layer conditions. Get finds a row by mix, binder and layer flag, and
 * derives a shear temperature from the zone. That temperature picks a modulus column and a static
 * modulus. Get then applies optional corrections, recording each one in the result's Notes.
 * Binders and the Name overloads supply lists and labels for the input form. All data is static
 * and read-only, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pavement.Core.Catalog
{
    /// <summary>
    /// Таблицы Г.4 (слой покрытия) и Г.5 (слой основания): характеристические значения
    /// асфальтобетона и ЩМА (СМА).
    /// </summary>
    public static class AsphaltCatalog
    {
        /// <summary>
        /// Short aliases keep each line of the Rows table compact.
        /// </summary>
        const AsphaltMix S = AsphaltMix.Sma;
        const AsphaltMix D = AsphaltMix.Dense;

        /// <summary>
        /// One table line; Base separates base-layer rows from surface-layer rows, and Get matches
        /// on it exactly.
        /// </summary>
        private sealed class Row
        {
            public bool Base;
            public AsphaltMix Mix;
            public Binder Binder;
            /// <summary>
            /// Five moduli: index 0 becomes AsphaltProperties.E, and indices 1–4 are picked by
            /// shear temperature 20, 30, 40 and 50 through col in Get.
            /// </summary>
            public double[] E;
            public double E0, R, M, AlphaII, AlphaIII;
        }

        /// <summary>
        /// Positional factory so each table entry fits on one line; argument order follows the
        /// columns used in Rows.
        /// </summary>
        static Row R(bool b, AsphaltMix mix, Binder bin, double[] e, double e0, double r, double m, double a2, double a3)
            => new Row { Base = b, Mix = mix, Binder = bin, E = e, E0 = e0, R = r, M = m, AlphaII = a2, AlphaIII = a3 };

        /// <summary>Набор вяжущих для пары «тип × слой» — для выпадающего списка формы.</summary>
        public static IEnumerable<Binder> Binders(AsphaltMix mix, bool asBase = false) =>
            Rows.Where(r => r.Mix == mix && r.Base == asBase).Select(r => r.Binder);

        /// <summary>
        /// Zones up to 2 give 20, zone 3 gives 30, zone 4 gives 40 and any higher zone gives 50;
        /// Get relies on exactly these four values to index the E and static arrays.
        /// </summary>
        public static double ShearTemperature(int zone) => zone > 2 ? (zone == 3 ? 30 : zone == 4 ? 40 : 50) : 20;

        /// <summary>
        /// Throws ArgumentException when no row matches, e.g. SMA on Pg34_46 or Bnd130_200 as a
        /// surface layer. Example: Dense, Bnd70_100, surface, zone 3 gives T = 30, col = 2, E =
        /// 4150, EShear = 1450, EBend = 6400, R0 = 9.5, M = 5.5, Alpha = 5.9 and, with nmr16,
        /// EStatic = 340.
        /// </summary>
        public static AsphaltProperties Get(AsphaltMix mix, Binder binder, bool lowest, int zone,
                                            bool monolithicBelow = false, bool nmr16 = true, bool wideRange = false)
        {
            var p = new AsphaltProperties { AsBase = lowest };
            var row = Rows.FirstOrDefault(r => r.Mix == mix && r.Binder == binder && r.Base == lowest);
            // Rows hold no SMA base rows, so an SMA base layer reaches this branch and takes the
            // dense base row on the same binder.
            if (row is null && lowest)
            {
                // Щебёночно-мастичный асфальт как нижний слой — таких строк нет,
                // но характеристики сопоставимы с плотным асфальтобетоном основания.
                row = Rows.FirstOrDefault(r => r.Mix == AsphaltMix.Dense && r.Binder == binder && r.Base);
                if (row != null) p.Notes.Add("ЩМА как нижний асфальтобетонный слой — характеристики приняты как для асфальтобетона основания на том же вяжущем.");
            }
            if (row is null)
                throw new ArgumentException($"В таблицах Г.4, Г.5 нет асфальтобетона «{Name(mix)}» на вяжущем {Name(binder)}" +
                                            (lowest ? " для слоя основания." : "."));

            double T = ShearTemperature(zone);
            p.ShearTemperature = T;
            // Maps 20→1, 30→2, 40→3, 50→4: the shear column in E, and col - 1 indexes the
            // four-entry static arrays.
            int col = (int)(T / 10) - 1;

            p.E = row.E[0];
            p.EShear = row.E[col];
            p.EBend = row.E0;
            p.R0 = row.R;
            p.M = row.M;

            // For a base layer over monolithic layers, M is taken from the dense surface row on
            // the same binder; the note is added only when the value changes, e.g. Bnd70_100 goes
            // from 4.7 to 5.5.
            if (lowest && monolithicBelow)
            {
                var below = Rows.FirstOrDefault(r => !r.Base && r.Mix == AsphaltMix.Dense && r.Binder == binder);
                if (below is not null && Math.Abs(below.M - row.M) > 1e-9)
                {
                    p.M = below.M;
                    p.Notes.Add("Под асфальтобетоном монолитные слои — m принят как для слоя покрытия на том же вяжущем (сноска к таблице Г.5).");
                }
            }
            // Zones up to 2 use AlphaII and all others AlphaIII, the same split as the 20-degree
            // shear temperature.
            p.Alpha = zone <= 2 ? row.AlphaII : row.AlphaIII;

            // Base layers use one static table whatever the mix and nmr16; surface layers choose
            // by mix and nmr16.
            var statics = lowest ? StaticBase
                       : (mix == S ? (nmr16 ? StaticSmaLarge : StaticSmaSmall)
                                   : (nmr16 ? StaticDenseLarge : StaticDenseSmall));
            p.EStatic = statics[col - 1];

            // Only PG binders are corrected; for any other binder the flag just adds a note. M,
            // Alpha and EStatic are never changed here. Example: dense surface Pg58_70 has E 4100,
            // which becomes 3690, and R0 9.5, which becomes 10.45.
            if (wideRange)
            {
                if (IsPg(binder))
                {
                    p.E = Math.Round(p.E * 0.9, 1);
                    p.EShear = Math.Round(p.EShear * 0.9, 1);
                    p.EBend = Math.Round(p.EBend * 0.9, 1);
                    p.R0 = Math.Round(p.R0 * 1.1, 2);
                    p.Notes.Add("Диапазон эксплуатации марки PG более 95 — модули снижены на 10 %, Rизг увеличен на 10 % (сноски к таблицам Г.4, Г.5).");
                }
                else p.Notes.Add("Снижение модулей для широкого диапазона эксплуатации относится только к вяжущим марок PG.");
            }
            return p;
        }

        /// <summary>
        /// Covers the four PG grades that Name(Binder) labels with a temperature range.
        /// </summary>
        public static bool IsPg(Binder b) => b is Binder.Pg34_46 or Binder.Pg46_58
                                                or Binder.Pg58_70 or Binder.Pg70_82;

        public static string Name(AsphaltMix m) => m == AsphaltMix.Sma ? "ЩМА, SMA" : "асфальтобетон";

        /// <summary>
        /// Any value outside the listed cases, including Pbv40, falls to the default label.
        /// </summary>
        public static string Name(Binder b)
        {
            return b switch
            {
                Binder.Pg34_46 => "PG X (34,0–46,0) – Y",
                Binder.Pg46_58 => "PG X (46,1–58,0) – Y",
                Binder.Pg58_70 => "PG X (58,1–70,0) – Y",
                Binder.Pg70_82 => "PG X (70,1–82,0) – Y",
                Binder.Bnd130_200 => "БНД 130/200",
                Binder.Bnd100_130 => "БНД 100/130",
                Binder.Bnd70_100 => "БНД 70/100",
                Binder.Bnd50_70 => "БНД 50/70",
                Binder.Pbv130 => "ПБВ 130",
                Binder.Pbv90 => "ПБВ 90",
                Binder.Pbv60 => "ПБВ 60",
                _ => "ПБВ 40"
            };
        }

        /// <summary>
        /// Order matters: Get takes the first match, and Binders lists binders in table order. SMA
        /// has no Pg34_46 or Bnd130_200 rows and no base rows.
        /// </summary>
        private static readonly Row[] Rows = {
           R(false,S,Binder.Pg46_58,[2600,1400, 850, 400, 300],4500,9.3,5.0,5.4,6.3),
           R(false,S,Binder.Pg58_70,[3700,2350,1250, 550, 400],5500,9.5,5.5,5.2,5.9),
           R(false,S,Binder.Pg70_82,[4250,2950,1650, 820, 520],6300,9.8,6.0,5.0,5.6),
           R(false,S,Binder.Bnd100_130,[2700,1450, 900, 450, 320],4700,9.3,5.0,5.4,6.3),
           R(false,S,Binder.Bnd70_100,[3800,2450,1300, 600, 450],5700,9.5,5.5,5.2,5.9),
           R(false,S,Binder.Bnd50_70,[4400,3050,1700, 850, 550],6450,9.8,6.0,5.0,5.6),
           R(false,S,Binder.Pbv130,[1750, 900, 550, 300, 250],3300,9.3,4.5,5.6,6.6),
           R(false,S,Binder.Pbv90,[2500,1350, 820, 350, 300],4350,9.5,5.0,5.4,6.3),
           R(false,S,Binder.Pbv60,[3550,2300,1200, 550, 400],5300,9.8,5.5,5.2,5.9),
           R(false,S,Binder.Pbv40,[4100,2850,1600, 800, 500],6100,10.0,6.0,5.0,5.6),
           R(false,D,Binder.Pg34_46,[1950,1020, 650, 420, 250],3450,9.0,4.5,5.8,6.8),
           R(false,D,Binder.Pg46_58,[2900,1550, 950, 550, 350],5000,9.3,5.0,5.4,6.3),
           R(false,D,Binder.Pg58_70,[4100,2550,1400, 600, 450],6100,9.5,5.5,5.2,5.9),
           R(false,D,Binder.Pg70_82,[4700,3300,1800, 850, 550],7050,9.8,6.0,5.0,5.6),
           R(false,D,Binder.Bnd130_200,[2150,1100, 750, 500, 300],3650,9.0,4.5,5.8,6.8),
           R(false,D,Binder.Bnd100_130,[3000,1600,1000, 550, 350],5200,9.3,5.0,5.4,6.3),
           R(false,D,Binder.Bnd70_100,[4150,2700,1450, 650, 500],6400,9.5,5.5,5.2,5.9),
           R(false,D,Binder.Bnd50_70,[4800,3350,1850, 900, 600],7200,9.8,6.0,5.0,5.6),
           R(false,D,Binder.Pbv130,[1800, 950, 600, 350, 300],3300,9.3,4.5,5.6,6.6),
           R(false,D,Binder.Pbv90,[2800,1500, 900, 400, 350],4850,9.5,5.0,5.4,6.3),
           R(false,D,Binder.Pbv60,[4000,2450,1350, 550, 450],5950,9.8,5.5,5.2,5.9),
           R(false,D,Binder.Pbv40,[4600,3200,1750, 800, 550],6850,10.0,6.0,5.0,5.6),
           R(true ,D,Binder.Pg34_46,[1500, 750, 500, 320, 220],2950,8.0,4.3,5.8,6.8),
           R(true ,D,Binder.Pg46_58,[2250,1200, 800, 400, 300],4300,8.2,4.5,5.4,6.3),
           R(true ,D,Binder.Pg58_70,[3150,2000,1200, 500, 400],5200,8.5,4.7,5.2,5.9),
           R(true ,D,Binder.Pg70_82,[3600,2500,1500, 700, 500],5950,8.7,5.0,5.0,5.6),
           R(true ,D,Binder.Bnd130_200,[1600, 800, 550, 350, 250],3150,8.5,4.3,5.8,6.8),
           R(true ,D,Binder.Bnd100_130,[2300,1250, 850, 450, 350],4450,8.8,4.5,5.4,6.3),
           R(true ,D,Binder.Bnd70_100,[3250,2100,1250, 550, 450],5450,9.0,4.7,5.2,5.9),
           R(true ,D,Binder.Bnd50_70,[3700,2550,1550, 750, 520],6100,9.3,5.1,5.0,5.6),
           R(true ,D,Binder.Pbv130,[1400, 700, 450, 300, 200],2800,8.0,4.4,5.6,6.6),
           R(true ,D,Binder.Pbv90,[2150,1150, 750, 350, 300],4150,8.5,4.6,5.4,6.3),
           R(true ,D,Binder.Pbv60,[3050,1950,1150, 450, 350],5050,9.0,4.8,5.2,5.9),
           R(true ,D,Binder.Pbv40,[3500,2450,1450, 650, 450],5800,9.5,5.0,5.0,5.6),
        };

        /// <summary>
        /// Static moduli indexed by col - 1, so the entries run from shear temperature 20 to 50.
        /// </summary>
        private static readonly double[] StaticSmaLarge   = [340, 280, 240, 200];
        private static readonly double[] StaticSmaSmall   = [330, 270, 230, 190];
        private static readonly double[] StaticDenseLarge = [400, 340, 290, 240];
        private static readonly double[] StaticDenseSmall = [380, 320, 270, 220];
        private static readonly double[] StaticBase       = [390, 330, 280, 230];
    }
}
