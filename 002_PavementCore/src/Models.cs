/*
 * Runs a pavement strength design and holds its results. Designer.Calculate validates the input,
 * takes reliability and strength coefficients from manual overrides or from the ODN 218.046-01 or
 * GOST R 58818 tables, derives the normal deviation, then computes the traffic load and one chain
 * of general moduli from the subgrade up. The elastic deflection, shear and bending checks all
 * read that chain. Elastic returns its part, while Shear and Bending write into the shared
 * DesignResult, and any of the three may add warnings. Each result exposes Ok by comparing K with
 * the required value less a 1e-9 tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pavement.Core.Mechanics;

namespace Pavement.Core
{
    /// <summary>Результат расчёта состава движения (приложение Д).</summary>
    public sealed class TrafficResult
    {
        /// <summary>
        /// Filled by TrafficLoad; FPol and Kn hold either manual values or values from the table of
        /// the selected standard.
        /// </summary>
        public double FPol;
        public double Kc;
        public double Kn;     // коэффициент вероятности отклонений
        public double Q;
        public double Trdg;
        public int Tsl;
        public double SumNS;
        public double Np;
        public double SumNp;  // суммарное число приложений расчётной нагрузки
        public int Formula;   // 4 или 6
    }

    /// <summary>Одна «ступень» приведения модулей.</summary>
    public sealed class ModulusStep
    {
        /// <summary>
        /// One entry per merged layer group from ModulusChain, ordered top to bottom; EGeneral
        /// equals E times Ratio and becomes LowerE of the step above.
        /// </summary>
        public string Layer;
        public double H;      // расчётная толщина
        public double E;
        public double HD;     // hi/D
        public double LowerE; // модуль нижележащего слоя
        public double LowerRatio;
        public double Ratio;  // ki по номограмме
        public double EGeneral;
    }

    /// <summary>Расчёт по допускаемому упругому прогибу.</summary>
    public sealed class ElasticResult
    {
        public double EminFormula;
        public double C;
        public double? EminTable;
        public double Emin;
        public double EGeneral;
        public double K;
        public double KRequired;
        public bool Kpr1Applied;
        public List<ModulusStep> Steps = new List<ModulusStep>();
        /// <summary>
        /// The tolerance lets a K equal to KRequired up to rounding still pass, so floating error
        /// cannot fail a K of exactly 1.00 against 1.00.
        /// </summary>
        public bool Ok => K >= KRequired - 1e-9;
    }

    /// <summary>Расчёт на сдвиг.</summary>
    public sealed class ShearResult
    {
        /// <summary>
        /// One entry per checked layer per pass; Static marks the second pass, and Figure is set
        /// only in the ODN branch.
        /// </summary>
        public string Layer;
        public bool IsSubgrade;
        public bool Static;
        public double HUpper;
        public double D;
        public double HD;
        public double EUpper;
        public double ELower;
        public double Ratio;
        public double Phi;
        public double TauUnit;
        public double P;
        public double T;
        public double C;
        public double Kd;
        public double GammaAvg;
        public double Z;
        public double PhiTg;
        public double TLimit;
        public double K;
        public double KRequired;
        public double PhiLimit;
        public int Figure;          // номер использованного рисунка ОДН
        public bool Ok => K >= KRequired - 1e-9;
    }

    /// <summary>Расчёт на растяжение при изгибе.</summary>
    public sealed class BendingResult
    {
        /// <summary>
        /// Describes the check at the bottom of the contiguous top asphalt package.
        /// </summary>
        public string Layer;
        public double H;
        public double D;
        public double HD;
        public double EUpper;
        public double ELower;
        public double Ratio;
        public double SigmaUnit;
        public double P;
        public double Kv;
        public double Sigma;
        public bool Smooth;
        public double R0;
        public double Alpha;
        public double M;
        public double SumNp;
        public double K1;
        public double K2;
        public double T;
        public double RN;
        public double K;
        public double KRequired;
        public bool Ok => K >= KRequired - 1e-9;
    }

    public sealed class DesignResult
    {
        public TrafficResult Traffic;
        public double Kn;        // коэффициент надёжности
        public double KprElastic;
        public double KprShear;
        public double T;         // коэффициент нормального отклонения
        public ElasticResult Elastic;
        public List<ShearResult> Shear = new List<ShearResult>();
        public BendingResult Bending;
        public List<string> Warnings = new List<string>();
        /// <summary>
        /// A skipped check leaves Elastic or Bending null and counts as passed; an empty Shear list
        /// also passes because All is true over no items.
        /// </summary>
        public bool Ok => (Elastic == null || Elastic.Ok) && Shear.All(s => s.Ok) && (Bending == null || Bending.Ok);
    }

    public static class Designer
    {
        /// <summary>
        /// Полный расчёт конструкции на прочность:
        /// 1) состав движения и суммарное число приложений расчётной нагрузки;
        /// 2) приведение модулей упругости по слоям;
        /// 3) на упругий прогиб;
        /// 4) на сдвиг;
        /// 5) на растяжение при изгибе.
        /// </summary>
        public static DesignResult Calculate(DesignInput input)
        {
            // Runs before any table lookup so that no layers, non-positive thickness or moduli, or
            // a missing traffic description fail with a clear message first.
            Validate(input);
            var result = new DesignResult();

            // Кн и Кпр — по таблице 3.1 ОДН 218.046-01 либо по таблице 5 ГОСТ Р 58818
            if (input.Standard == Standard.Odn218046)
            {
                var kns = OdnNorms.ReliabilityLevels(input.Type, input.Category);
                // Without a manual Kn, the first reliability level the ODN table lists is taken;
                // an empty list means the table has no such pavement type for this category.
                double kn = input.Kn ?? (kns.Length > 0 ? kns[0]
                    : throw new ArgumentException($"Таблица 3.1 ОДН не предусматривает {Norms.Name(input.Type)} одежду для категории {Norms.Name(input.Category)} — задайте Кн и Кпр вручную."));
                var strength = OdnNorms.Strength(input.Type, input.Category, kn);
                // The ?? operators below read strength.Value only when a manual Kpr is missing, so
                // this guard ensures that read happens only when the table gave a row for this Kn.
                if (strength == null && (input.KprElastic == null || input.KprShear == null))
                    throw new ArgumentException($"Таблица 3.1 ОДН не содержит Кн = {kn:0.00} для этой категории и типа одежды" +
                        (kns.Length > 0 ? " (допустимые: " + string.Join("; ", kns.Select(l => l.ToString("0.00"))) + ")" : "")
                        + " — задайте Кпр вручную.");
                result.Kn = kn;
                result.KprElastic = input.KprElastic ?? strength.Value.Elastic;
                result.KprShear = input.KprShear ?? strength.Value.Shear;
            }
            else
            {
                var strength = Norms.Strength(input.Type, input.Category);
                // In the GOST branch all three of Kn, KprElastic and KprShear must be given
                // manually when table 5 has no entry.
                if (strength == null && (input.Kn == null || input.KprElastic == null || input.KprShear == null))
                    throw new ArgumentException("Для категории " + Norms.Name(input.Category) + " и типа «" + Norms.Name(input.Type) +
                        "» таблица 5 не даёт коэффициентов надёжности и прочности — задайте их вручную (ГОСТ Р 58818).");

                result.Kn = input.Kn ?? strength.Value.Kn;
                result.KprElastic = input.KprElastic ?? strength.Value.Elastic;
                result.KprShear = input.KprShear ?? strength.Value.Shear;
            }
            // T depends only on Kn and is used later in the bending design resistance through the
            // factor 1 − Vr·T.
            result.T = Norms.NormalDeviation(result.Kn);

            result.Traffic = TrafficLoad(input);

            // Computed once and shared by all three checks, so each sees the same general modulus
            // on top of every layer.
            var chain = ModulusChain(input);

            result.Elastic = Elastic(input, result, chain);
            Shear(input, result, chain);
            Bending(input, result, chain);
            return result;
        }

        /// <summary>Расчётная интенсивность — приложение Д.</summary>
        public static TrafficResult TrafficLoad(DesignInput input)
        {
            var t = input.Traffic;
            bool odn = input.Standard == Standard.Odn218046;
            // FPol and kn each take a manual value first and otherwise come from the selected
            // standard's table; a missing kn entry throws instead of defaulting.
            var r = new TrafficResult
            {
                FPol = t.FPol ?? (odn ? OdnNorms.FPol(t.Lanes) : Norms.FPol(t.Lanes, t.OneWay)),
                Q = t.Q,
                Tsl = t.Tsl,
                Trdg = t.Trdg,
                Kn = t.Kn ?? (odn
                    ? (OdnNorms.Kn(input.Type, input.Category)
                       ?? throw new ArgumentException($"Таблица 3.3 ОДН не даёт kn для категории {Norms.Name(input.Category)} и типа «{Norms.Name(input.Type)}» — задайте его вручную."))
                    : (Norms.Kn(input.Type, input.Category)
                       ?? throw new ArgumentException($"Таблица 4 не даёт kn для категории {Norms.Name(input.Category)} и типа «{Norms.Name(input.Type)}» — задайте его вручную."))),
            };
            // Kc is the growth sum 1 + q + … + q^(Tsl−1) in closed form, which divides by zero at
            // q = 1, so that case uses Tsl. Example: q = 1.04, Tsl = 2 gives (1.0816 − 1)/0.04 =
            // 2.04.
            r.Kc = Math.Abs(t.Q - 1.0) < 1e-12 ? t.Tsl
                : (Math.Pow(t.Q, t.Tsl) - 1) / (t.Q - 1);

            // qNorm = q^(Tsl−1) relates first-year and last-year intensity; with q = 1.04 and Tsl
            // = 2 it is 1.04.
            double qNorm = Math.Pow(t.Q, t.Tsl - 1);

            // Formula 6 starts from last-year intensity Np, either given or computed from vehicles
            // when LastYear is set; dividing Kc by qNorm brings it back to a first-year basis.
            if (t.Np.HasValue || t.LastYear)
            {
                // With a given Np the vehicle mix is not used, so SumNS is reported as 0.
                r.SumNS = t.Np.HasValue ? 0
                    : t.Vehicles.Sum(v => v.N * v.S);
                r.Np = t.Np ?? r.FPol * r.SumNS;
                r.SumNp = 0.7 * r.Np * r.Kc / qNorm * r.Trdg * r.Kn;
                r.Formula = 6;
            }
            else
            {
                // Formula 4 starts from first-year vehicle counts; Np is then reported as the
                // last-year value by multiplying by qNorm.
                r.SumNS = t.Vehicles.Sum(v => v.N * v.S);
                r.SumNp = 0.7 * r.FPol * r.Kc * r.Trdg * r.Kn * r.SumNS;
                r.Np = r.FPol * r.SumNS * qNorm;
                r.Formula = 4;
            }
            // Also catches zero vehicle counts or a zero Trdg or kn, since each makes SumNp zero.
            if (r.SumNp < 1) throw new ArgumentException("Суммарное число приложений нагрузки меньше 1 — проверьте состав движения.");
            return r;
        }

        /// <summary>
        /// Merges consecutive layers with the same name and modulus within 1e-9 by summing HCalc;
        /// topIndex keeps the index of the last input layer merged. Example: A(5, 300), A(4, 300),
        /// B(10, 200) give A(9, topIndex 1) and B(10, topIndex 2).
        /// </summary>
        static List<(string name, double h, double E, int topIndex)> ElasticLayers(DesignInput input)
        {
            var list = new List<(string name, double h, double E, int topIndex)>();
            for (int i = 0; i < input.Layers.Count; i++)
            {
                var l = input.Layers[i];
                if (list.Count > 0 && list[list.Count - 1].name == l.Name && Math.Abs(list[list.Count - 1].E - l.E) < 1e-9)
                {
                    var t = list[list.Count - 1];
                    list[list.Count - 1] = (t.name, t.h + l.HCalc, t.E, i);
                }
                else list.Add((l.Name, l.HCalc, l.E, i));
            }
            return list;
        }

        /// <summary>
        /// Works upward from the subgrade: each group's general modulus is E times the nomogram
        /// ratio for h/D and Elower/E. Returns steps top to bottom and an array where lower[j] is
        /// the general modulus on top of input layer j, and lower[Layers.Count] is the subgrade
        /// modulus.
        /// </summary>
        static (double[] lower, List<ModulusStep> steps) ModulusChain(DesignInput input)
        {
            double D = input.Load.D;
            var layers = ElasticLayers(input);
            var lower = new double[input.Layers.Count + 1];
            lower[input.Layers.Count] = input.Subgrade.E;

            var steps = new List<ModulusStep>();
            double Elower = input.Subgrade.E;
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                var (name, h, E, topIdx) = layers[i];
                double ratio = Nomograms.GeneralModulusRatio(h / D, Elower / E);
                double general = E * ratio;
                // Inserting at 0 keeps steps ordered top to bottom although the loop runs
                // bottom-up.
                steps.Insert(0, new ModulusStep
                {
                    Layer = name, H = h, E = E, HD = h / D,
                    LowerE = Elower, LowerRatio = Elower / E, Ratio = ratio, EGeneral = general,
                });
                // накопленная толщина до верха группы
                double cum = 0;
                // Walks from the group's last input layer up to its first, stopping at the
                // previous group's topIndex, so each input layer gets the modulus at its own top.
                // For a group of layers 0 and 1 with 5 and 4 cm, layer 1 uses 4/D and layer 0 uses
                // 9/D.
                for (int j = topIdx; j >= 0 && (i == 0 || j > layers[i - 1].topIndex); j--)
                {
                    cum += input.Layers[j].HCalc;
                    lower[j] = E * Nomograms.GeneralModulusRatio(cum / D, Elower / E);
                }
                // The group's general modulus becomes the base for the group above; after the
                // loop, lower[0] is the modulus of the whole structure.
                Elower = general;
            }
            return (lower, steps);
        }

        static ElasticResult Elastic(DesignInput input, DesignResult r, (double[] lower, List<ModulusStep> steps) chain)
        {
            var load = input.Load;
            bool odn = input.Standard == Standard.Odn218046;
            // The deflection check is skipped above 115 kN axle load under GOST and above 130 kN
            // under ODN; the null result with a warning counts as passed in DesignResult.Ok.
            if (!odn && load.Axle > 115.0 + 1e-9)
            {
                r.Warnings.Add("Расчёт по допускаемому упругому прогибу при нагрузке на ось более 115 кН не проводят (9.3.1).");
                return null;
            }
            if (odn && load.Axle > 130.0 + 1e-9)
            {
                r.Warnings.Add("ОДН 218.046-01 даёт параметр формулы 3.10 только для нагрузок до 130 кН; расчёт по упругому прогибу не выполнен (3.14).");
                return null;
            }

            ElasticResult e;
            if (odn)
            {
                e = new ElasticResult { C = OdnNorms.EminC(load.Axle), EminTable = OdnNorms.EminTable(input.Type, input.Category) };
                // ODN formula 3.10 has no pressure factor. Example: ΣNp = 1e6 and C = 3.25 give
                // 98.65·(6 − 3.25) ≈ 271.3.
                e.EminFormula = 98.65 * (Math.Log10(r.Traffic.SumNp) - e.C);
                if (input.Zone >= 5)
                {
                    e.EminFormula *= 0.85;   // примечание 2 к п. 3.25 ОДН
                    r.Warnings.Add("V дорожно-климатическая зона: требуемый модуль по формуле 3.10 уменьшен на 15 % (примечание 2 к п. 3.25).");
                }
                if (r.Traffic.SumNp < 4e4)
                    r.Warnings.Add("ΣNp менее 4·10⁴ — формула 3.10 применяется за пределами области (примечание 1 к п. 3.25); определяющим является минимум по таблице 3.4.");
            }
            else
            {
                e = new ElasticResult { C = Norms.EminC(load.Axle), EminTable = Norms.EminTable(input.Type, input.Category) };
                // The GOST variant scales the same expression by √(P/0.6), so P = 0.6 leaves it
                // unchanged.
                e.EminFormula = Math.Sqrt(load.P / 0.6) * 98.65 * (Math.Log10(r.Traffic.SumNp) - e.C);
            }
            // The required modulus is the larger of formula and table; a missing table value
            // counts as 0, leaving the formula to decide.
            e.Emin = Math.Max(e.EminFormula, e.EminTable ?? 0);
            e.KRequired = r.KprElastic;
            // If the input allows it, for non-capital GOST pavements on categories IV and V,
            // KRequired drops to 1.00 when the table minimum exceeds the formula value by more
            // than KprElastic. Example: 200/150 = 1.33 > 1.17.
            if (!odn && input.Kpr1ForLowTraffic && input.Type != PavementType.Capital &&
                (input.Category == RoadCategory.IV || input.Category == RoadCategory.V) &&
                e.EminTable != null && e.EminTable.Value / e.EminFormula > r.KprElastic)
            {
                e.KRequired = 1.00;
                e.Kpr1Applied = true;
            }
            e.Steps = chain.steps;
            e.EGeneral = chain.lower[0];
            // Compares the general modulus at the surface of the whole structure with the required
            // minimum.
            e.K = e.EGeneral / e.Emin;
            return e;
        }

        static void Shear(DesignInput input, DesignResult r, (double[] lower, List<ModulusStep> steps) chain)
        {
            var layers = input.Layers;
            // With StaticCheck every check runs twice, dynamic then static, and the second pass
            // takes the static cohesion and friction angle.
            foreach (bool isStatic in input.StaticCheck ? new[] { false, true } : new[] { false })
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    var l = layers[i];
                    // Only granular layers are checked. Index 0 is skipped because ShearCheck
                    // averages over the layers above it, and for the top layer there are none.
                    if (l.Kind != LayerKind.Granular || i == 0) continue;
                    r.Shear.Add(ShearCheck(input, r, i, chain.lower[i], l.Name, false, isStatic,
                        isStatic ? l.CStatic : l.C, isStatic ? l.PhiStatic : l.Phi, l.Kd, l.PhiStatic));
                }
                // The subgrade is checked in every pass, with all input layers as the upper part
                // and its own modulus as eLower.
                var s = input.Subgrade;
                r.Shear.Add(ShearCheck(input, r, layers.Count, s.E, s.Name, true, isStatic,
                    isStatic ? s.CStatic : s.C, isStatic ? s.PhiStatic : s.Phi, s.Kd, s.PhiStatic));
            }
        }

        /// <summary>
        /// Treats all layers above index below as one upper layer with total thickness H,
        /// thickness-weighted modulus and weighted unit weight. That ratio to eLower and H/D select
        /// the unit shear stress; K is the limit stress divided by the active stress T = τ̄·P.
        /// </summary>
        static ShearResult ShearCheck(DesignInput input, DesignResult r, int below, double eLower, string name, bool subgrade,
            bool isStatic, double c, double phi, double kd, double phiStatic)
        {
            bool odn = input.Standard == Standard.Odn218046;
            var upper = input.Layers.Take(below).ToList();
            double H = upper.Sum(l => l.HCalc);
            // Example: 10 cm at 400 and 20 cm at 100 give (4000 + 2000)/30 = 200; the static pass
            // weights EStaticV instead of EShearV.
            double Eupper = upper.Sum(l => (isStatic ? l.EStaticV : l.EShearV) * l.HCalc) / H;
            double gammaAvg = upper.Sum(l => l.Gamma * l.HCalc) / H;
            double d = isStatic ? input.Load.DStatic : input.Load.D;
            // Z is H divided by 100; the ODN limit formula multiplies it back by 100.
            var res = new ShearResult
            {
                Layer = name, IsSubgrade = subgrade, Static = isStatic,
                HUpper = H, D = d, HD = H / d, EUpper = Eupper, ELower = eLower,
                Ratio = Eupper / eLower, Phi = phi, P = input.Load.P, C = c, Kd = kd,
                GammaAvg = gammaAvg, Z = H / 100.0, KRequired = r.KprShear,
            };
            if (odn)
            {
                // The ODN reading returns its figure number and flags for continued or
                // out-of-range curves; flagged values are still used, only warned about.
                var read = OdnNomograms.Shear(res.HD, res.Ratio, phi);
                res.TauUnit = read.Tau;
                res.Figure = read.Figure;
                if (read.Approximate) r.Warnings.Add($"Сдвиг в слое «{name}»: Eв/Eн = {res.Ratio:0.0} меньше 4 — τ̄ по рис. 3.2 получено продолжением кривых; рекомендуется проверить по номограмме ОДН.");
                else if (read.Extrapolated) r.Warnings.Add($"Сдвиг в слое «{name}»: точка за пределами номограммы (Eв/Eн = {res.Ratio:0.0}, φ = {phi:0.#}°, hв/D = {res.HD:0.00}) — значение по продолжению кривых.");
                res.T = res.TauUnit * res.P;
                // The ODN limit always takes the tangent of the static friction angle, while the
                // nomogram above read the phi of the current pass.
                res.PhiLimit = phiStatic;
                res.PhiTg = Math.Tan(phiStatic * Math.PI / 180.0);
                // Here kd scales only cohesion; the friction term grows with depth and with
                // average unit weight.
                res.TLimit = c * kd + 0.1 * (gammaAvg / 9810.0) * (res.Z * 100.0) * res.PhiTg;   // Z в см
                res.K = res.TLimit / res.T;
                return res;
            }
            // Ratios below the first tabulated ratio or above 50 are still used; the warning says
            // the edge curve was taken.
            if (res.Ratio < Nomograms.ShearRatios[0] - 1e-9)
                r.Warnings.Add($"Сдвиг в слое «{name}»: Eв/Eн = {res.Ratio:0.00} меньше 2 — значение номограмм принято по крайней кривой.");
            if (res.Ratio > 50.0 + 1e-9)
                r.Warnings.Add($"Сдвиг в слое «{name}»: Eв/Eн = {res.Ratio:0.0} больше 50 — значение номограмм принято по крайней кривой.");
            res.TauUnit = Nomograms.ShearUnit(res.HD, res.Ratio, phi);
            res.T = res.TauUnit * res.P;
            res.PhiLimit = phi;
            res.PhiTg = Math.Tan(phi * Math.PI / 180.0);
            // Unlike the ODN branch, kd multiplies both the cohesion and the friction term.
            res.TLimit = kd * (c + 0.001 * gammaAvg * res.Z * res.PhiTg);
            res.K = res.TLimit / res.T;
            return res;
        }

        static void Bending(DesignInput input, DesignResult r, (double[] lower, List<ModulusStep> steps) chain)
        {
            // Transitional pavements get no bending check, and the check also needs at least one
            // asphalt layer on top.
            if (input.Type == PavementType.Transitional) return;
            var layers = input.Layers;
            int b = 0;
            while (b < layers.Count && layers[b].Kind == LayerKind.Asphalt) b++;    // верхние асфальтобетонные слои
            if (b == 0) return;

            // The contiguous top asphalt layers form one package; its lowest layer supplies R0, α,
            // m, the course and k2.
            var upper = layers.Take(b).ToList();
            var bottom = upper[b - 1];
            var below = b < layers.Count ? layers[b] : null;
            bool odn = input.Standard == Standard.Odn218046;
            // GOST uses the smooth-contact nomogram unless the layer below is organic-bound; ODN
            // always uses the other curve.
            bool smooth = !odn && (below == null || below.Kind != LayerKind.OrganicBound);
            bool stiffBelow = below == null || below.Kind == LayerKind.Unbound || below.Kind == LayerKind.Granular;
            double H = upper.Sum(l => l.HCalc), d = input.Load.D;
            var res = new BendingResult
            {
                Layer = bottom.Name, H = H, D = d, HD = H / d,
                EUpper = upper.Sum(l => l.EBendV * l.HCalc) / H,
                ELower = chain.lower[b],
                Smooth = smooth, P = input.Load.P, Kv = input.Load.Kv,
                R0 = bottom.R0, Alpha = bottom.Alpha, M = bottom.M,
                SumNp = r.Traffic.SumNp, T = r.T, KRequired = r.KprShear,
            };
            // The upper modulus is the EBendV average weighted by thickness; the lower is the
            // chain modulus on top of the first non-asphalt layer.
            res.Ratio = res.EUpper / res.ELower;
            res.SigmaUnit = Nomograms.BendingUnit(res.HD, res.Ratio, smooth);
            res.Sigma = res.SigmaUnit * res.P * res.Kv;
            // Example: α = 5.9, m = 5.5, ΣNp = 1e6 give 1e6^(1/5.5) ≈ 12.3 and K1 ≈ 0.48.
            res.K1 = res.Alpha / Math.Pow(res.SumNp, 1.0 / res.M);
            if (odn)
            {
                res.K2 = bottom.K2 ?? 1.0;                 // таблица 3.6
                if (bottom.K2 == null) r.Warnings.Add($"Для слоя «{bottom.Name}» не задан k2 по таблице 3.6 ОДН — принят 1,0.");
            }
            else res.K2 = (b >= 2 && stiffBelow) ? 0.8 : Norms.K2(bottom.Course);   // таблица Д.3
            // RN is R0 scaled by K1, K2 and 1 − Vr·T, so a higher Kn, through a larger T, lowers
            // the design resistance.
            res.RN = res.R0 * res.K1 * res.K2 * (1 - Norms.Vr * res.T);
            res.K = res.RN / res.Sigma;
            // Runs after the arithmetic, so r.Bending is assigned only when R0, m and α are all
            // positive.
            if (res.R0 <= 0 || res.M <= 0 || res.Alpha <= 0)
                throw new ArgumentException($"Для слоя «{bottom.Name}» не заданы R0, m, α (таблица Г.5).");
            r.Bending = res;
        }

        static void Validate(DesignInput input)
        {
            // Checks for at least one layer, a positive H and E for each layer, a positive
            // subgrade modulus, either Np or some vehicles, and a positive service life.
            if (input.Layers.Count == 0) throw new ArgumentException("Не задана конструкция дорожной одежды.");
            foreach (var l in input.Layers)
            {
                if (l.H <= 0) throw new ArgumentException($"Слой «{l.Name}»: толщина должна быть больше нуля.");
                if (l.E <= 0) throw new ArgumentException($"Слой «{l.Name}»: не задан модуль упругости.");
            }
            if (input.Subgrade.E <= 0) throw new ArgumentException("Не задан модуль упругости грунта рабочего слоя.");
            var t = input.Traffic;
            if (t.Np == null && t.Vehicles.Count == 0) throw new ArgumentException("Не задан состав движения.");
            if (t.Tsl <= 0) throw new ArgumentException("Срок службы должен быть больше нуля.");
        }
    }

}
