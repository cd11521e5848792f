/*
 * Turns a PavementProject into a ProjectResult in stages. BuildInput first maps the project to a
 * DesignInput. The strength design follows, then the frost check with an optional refined thermal
 * calculation, then the drainage calculation, each of the last two only when the project enables
 * it. Each stage catches ArgumentException and adds its message to r.Errors, so one failing stage
 * does not stop the later ones. Only a failure in BuildInput returns early, because later stages
 * read r.Input. BuildSubgrade stores Wp in the result during BuildInput, and the frost check reads
 * it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pavement.Core.Catalog;

namespace Pavement.Core.Project
{
    /// <summary>Полный расчёт проекта: прочность, морозоустойчивость и осушение.</summary>
    public static class ProjectCalculator
    {
        /// <summary>Выполняет все расчёты, включённые в проекте.</summary>
        public static ProjectResult Calculate(PavementProject p)
        {
            // Every stage writes into this one result object, and the errors of all stages are
            // collected in its Errors list.
            var r = new ProjectResult { Project = p };
            // Return early here because the design, the refined frost calculation and the drainage
            // step all read r.Input.
            try { r.Input = BuildInput(p, r); }
            catch (ArgumentException ex) { r.Errors.Add(ex.Message); return r; }

            // If the design fails, only its message is recorded, and the frost and drainage checks
            // still run.
            try { r.Design = Designer.Calculate(r.Input); }
            catch (ArgumentException ex) { r.Errors.Add(ex.Message); }

            if (p.CheckFrost)
            {
                try
                {
                    // r.Wp is set by BuildSubgrade only for a cohesive subgrade. For a sand
                    // subgrade it stays null, and 0.6 is passed instead.
                    r.Frost = Frost.Check(new FrostInput
                    {
                        Soil = p.Subgrade.Soil,
                        Group = p.HeavingGroup,
                        MoistureScheme = p.MoistureScheme,
                        LAllowed = p.LAllowed,
                        ZFreeze = p.ZFreeze,
                        ZFreezeAverage = p.ZFreezeAverage,
                        GroundwaterDepth = p.GroundwaterDepth,
                        Compaction = p.Subgrade.Compaction,
                        Moisture = r.Wp ?? 0.6,
                        StabilizedThickness = p.StabilizedThickness,
                        Standard = p.Standard,
                    }, r.TotalThickness, p.Tsl);
                }
                catch (ArgumentException ex) { r.Errors.Add("Морозоустойчивость: " + ex.Message); }

                // Уточнённый расчёт по ОДН 218.046-01: только в варианте «ОДН 218.046-01» и
                // только когда морозозащитный слой требуется, а проверка не выполнена.
                var f = r.Frost;
                // r.Frost is null when Frost.Check threw, and the refined calculation is then
                // skipped.
                if (f != null && p.Standard == Standard.Odn218046 && p.OdnRefinedFrost
                    && !f.NotRequired && !f.Ok)
                {
                    // Layers are paired by index. BuildInput adds exactly one input layer per
                    // project layer in the same order, so i addresses the same layer in both
                    // lists. InitialThickness is the shortfall converted from cm to m, for example
                    // 60 cm required and 45 cm actual give 0.15 m.
                    try
                    {
                        // Допустимое пучение — эффективное, после поправочных коэффициентов.
                        f.Refined = OdnThermal.Calculate(new OdnThermalInput
                        {
                            Isoline = p.OdnIsoline,
                            Group = p.HeavingGroup,
                            Soil = p.Subgrade.Soil,
                            MoistureScheme = p.MoistureScheme,
                            Zone = p.Zone,
                            Subzone = p.Subzone,
                            ServiceYears = p.Tsl,
                            LAllowed = f.LAllowedEffective,
                            GroundwaterDepth = p.GroundwaterDepth,
                            Layers = p.Layers.Select((l, i) => new ThermalLayer
                            {
                                Name = r.Input.Layers[i].Name,
                                H = l.H / 100.0,                       // см → м
                                Lambda = LayerLambda(l, r.Input.Layers[i].Name, r.Notes),
                            }).ToList(),
                            LambdaFrostLayer = p.FrostLayerLambda ?? OdnThermal.FrostLayerLambda(p.FrostLayerSand),
                            InitialThickness = (f.HRequired - f.HActual) / 100.0,
                        });
                    }
                    catch (ArgumentException ex) { r.Errors.Add("Уточнённый расчёт морозозащитного слоя: " + ex.Message); }
                }
            }

            if (p.CheckDrainage)
            {
                try
                {
                    // The drainage inputs come straight from the project. Only the thickness below
                    // needs the built layers.
                    r.Drainage = Drainage.Calculate(new DrainageInput
                    {
                        Zone = p.Zone,
                        MoistureScheme = p.MoistureScheme,
                        Soil = p.Subgrade.Soil,
                        Category = p.Category,
                        Drying = p.Drying,
                        Sand = p.DrainSand,
                        Kf = p.Kf,
                        Porosity = p.Porosity,
                        Slope = p.Slope,
                        Width = p.Width,
                        PathLength = p.PathLength,
                        TwoSlope = p.TwoSlope,
                        Kvog = p.Kvog,
                        Measures = p.InflowMeasures.ToList(),
                        HighEmbankmentNonSilty = p.HighEmbankmentNonSilty,
                        MedianStrip = p.MedianStrip,
                        Standard = p.Standard,
                    });
                    // This is the summed thickness of all granular layers, for example 20 + 30 =
                    // 50. It is set only when Drainage.Calculate did not throw.
                    r.DrainLayerThickness = r.Input.Layers.Where(l => l.Kind == LayerKind.Granular).Sum(l => l.H);
                }
                catch (ArgumentException ex) { r.Errors.Add("Осушение: " + ex.Message); }
            }

            // The result is returned even when errors occurred, so callers must check r.Errors.
            return r;
        }

        /// <summary>Проект — в DesignInput ядра. Замечания о принятых по нормам значениях попадают в notes.</summary>
        public static DesignInput BuildInput(PavementProject p, ProjectResult r = null)
        {
            // Without a result object, notes go into a list that nobody reads afterwards.
            var notes = r?.Notes ?? new List<string>();
            // An empty construction is rejected here, so later code can index the last layer
            // safely.
            if (p.Layers.Count == 0)
                throw new ArgumentException("Не задана конструкция: добавьте слои на вкладке «Конструкция».");

            // This flag selects the ODN rule for the Kd of sand layers below.
            bool odn = p.Standard == Standard.Odn218046;

            var input = new DesignInput
            {
                Standard = p.Standard,
                Zone = p.Zone,
                Category = p.Category,
                Type = p.Type,
                Kn = p.Kn,
                KprElastic = p.KprElastic,
                KprShear = p.KprShear,
                StaticCheck = p.StaticCheck,
                Kpr1ForLowTraffic = p.Kpr1ForLowTraffic,
                Load = LoadFor(p),
                Traffic = new Traffic
                {
                    Vehicles = p.Vehicles.Select(v =>
                    {
                        // Коэффициент S — из справочника по типу автомобиля, стандарту и группе нагрузок;
                        // если его там нет, остаётся заданный.
                        var q = VehicleCatalog.S(v.TypeId, p.Standard, p.LoadGroup);
                        // A catalog S replaces the user-entered S whenever the catalog has an
                        // entry for this vehicle type.
                        return new Vehicle
                        {
                            TypeId = v.TypeId,
                            Name = v.Name,
                            N = v.N,
                            S = q ?? v.S,
                        };
                    }).ToList(),
                    LastYear = p.LastYear,
                    Np = p.Np,
                    Lanes = p.Lanes,
                    OneWay = p.OneWay,
                    FPol = p.FPol,
                    Q = p.Q,
                    Tsl = p.Tsl,
                    Trdg = p.Trdg,
                    Kn = p.KnTraffic,
                },
            };
            // Kv is applied to the load chosen by LoadFor after that choice.
            input.Load.Kv = p.Kv;

            // Приведённое число нагружений на полосе — нужно раньше слоёв: влияет на C, φ песков и Ep песков.
            var traffic = Designer.TrafficLoad(input);
            // sumNp is passed to every granular layer and to the subgrade, whose strength values
            // depend on it.
            double sumNp = traffic.SumNp;

            // Нижний слой асфальтобетона в конструкции.
            int lowestAsphaltIndex = p.Layers.FindLastIndex(l =>
                l.Source == LayerSource.Asphalt || l.Source == LayerSource.Custom && l.Kind == LayerKind.Asphalt);
            // Layers run from the surface down. lowestAsphaltIndex is -1 when there is no asphalt,
            // and then no layer is flagged as lowest. Custom layers of asphalt kind also count.
            for (int i = 0; i < p.Layers.Count; i++)
            {
                // Layers are indexed from the surface down, so index 0 is the top layer.
                var pl = p.Layers[i];
                // The error shows a 1-based layer number, matching the numbering users see.
                if (pl.H <= 0)
                    throw new ArgumentException($"Слой {i + 1} «{pl.Name}»: толщина должна быть больше нуля.");
                // The bottom layer has no layer below it and gets null. BuildLayer only uses this
                // value to decide whether asphalt rests on a bound layer.
                var pBelow = i + 1 < p.Layers.Count ? p.Layers[i + 1] : null;
                input.Layers.Add(BuildLayer(pl, i, lowestAsphalt: i == lowestAsphaltIndex, pBelow,
                    p.Zone, sumNp, notes, p.Standard));
            }

            // Kd песчаных слоёв, не заданный вручную. По ОДН 218.046-01 — по крупности песка под связным
            // слоем, иначе 1; в остальных вариантах — по справочнику.
            for (int i = 0; i < input.Layers.Count; i++)
            {
                var l = input.Layers[i];
                // A manual Kd was already applied in BuildLayer, so it is not overwritten here.
                if (l.Kind != LayerKind.Granular || p.Layers[i].Kd.HasValue) continue;
                // Only the layer directly above counts, and only if it is asphalt, organic-bound
                // or inorganic-bound.
                bool boundLayerAbove = i > 0 && IsBound(input.Layers[i - 1].Kind);
                // Only catalog sand layers have a soil record. Custom and material layers of
                // granular kind fall back to fine sand.
                var soil = p.Layers[i].Source == LayerSource.Granular
                    ? SoilCatalog.FindGranular(p.Layers[i].CatalogId) : null;
                // A granular layer flagged IsPgs in the catalog is treated as coarse. Under ODN,
                // for example, coarse sand under asphalt gives 4.5, medium sand 4, fine or unknown
                // sand 3, and any sand without a bound layer directly above gives 1.
                var size = soil == null ? SandSize.Fine : soil.IsPgs ? SandSize.Coarse : soil.Size;
                l.Kd = odn
                    ? (boundLayerAbove ? size switch { SandSize.Coarse => 4.5, SandSize.Medium => 4, _ => 3 } : 1)
                    : SoilCatalog.Kd(false, false, false, boundLayerAbove, size);
            }

            // The subgrade is built last because it reads the finished layer list: total
            // thickness, the kind of the bottom layer and whether any granular layer exists.
            input.Subgrade = BuildSubgrade(p, input, sumNp, r, notes);
            return input;
        }

        /// <summary>λ слоя, Вт/(м·К).</summary>
        public static double LayerLambda(ProjectLayer pl, string name, List<string> notes)
        {
            // Notes get the layer name as a prefix, and an identical note is added only once even
            // if LayerLambda runs again for the same layer.
            void Note(string s)
            {
                s = name + ": " + s;
                if (!notes.Contains(s)) notes.Add(s);
            }
            // A λ entered by the user wins over every rule below.
            if (pl.Lambda != null) return pl.Lambda.Value;
            switch (pl.Source)
            {
                case LayerSource.Asphalt:
                    // λ асфальтобетона — по ОДН 218.046-01, таблица П.5.1.
                    switch (pl.OdnMix)
                    {
                        case OdnMix.PorousCoarse: case OdnMix.PorousFine: case OdnMix.PorousSand:
                            return 1.25;                                            // ОДН 218.046-01, таблица П.5.1, п. 3
                        case OdnMix.HighPorousCoarse: case OdnMix.HighPorousFine: case OdnMix.HighPorousSand:
                            Note("λ высокопористого асфальтобетона по таблице П.5.1 — 1,10–1,00 Вт/(м·К), принято 1,05.");
                            return 1.05;
                        // These cold mixes return 0, the same value returned for any source or
                        // material that matches no rule.
                        case OdnMix.ColdB: case OdnMix.ColdV: case OdnMix.ColdG: case OdnMix.ColdD:
                            return 0;
                        default:
                            return 1.4;                                             // ОДН 218.046-01, таблица П.5.1, п. 18
                    }
                case LayerSource.Granular:
                    // IsPgs is checked first, then a case-insensitive "пылеват" in the name, then
                    // the sand size. Anything other than medium sand gets 2.32.
                    var g = SoilCatalog.FindGranular(pl.CatalogId);
                    if (g.IsPgs) return 0;
                    if (g.Name.IndexOf("пылеват", StringComparison.OrdinalIgnoreCase) >= 0) return 2.2;
                    return g.Size == SandSize.Medium ? 2.44 : 2.32;
                case LayerSource.Material:
                    // A null catalog id becomes an empty string, so the checks below do not throw
                    // and fall through to 0.
                    var id = pl.CatalogId ?? "";
                    // The substring checks run before the suffix checks. An id containing
                    // "crushed-" therefore gets 1.86 and the note even if it ends with one of the
                    // suffixes below.
                    if (id.Contains("crushed-") || id.Contains("wedge-") || id.Contains("macadam"))
                    {
                        Note("λ принят как для щебня из гранита — 1,86 Вт/(м·К) (таблица П.5.1, п. 24); для известнякового щебня — 1,39.");
                        return 1.86;
                    }
                    if (id.StartsWith("odn-gravel-"))
                        return 1.86;
                    if (id.EndsWith("styro-concrete") || id.EndsWith("agloporite-bit")) return 0.23;
                    if (id.EndsWith("keramzit-bit")) return 0.64;
                    if (id.EndsWith("light-gravel-bit")) return 0.52;
                    if (id.EndsWith("ashslag-cem")) return 0.7;
                    // A material id that matches no rule gets 0.
                    return 0;
                default: return 0;
            }
        }

        /// <summary>
        /// Groups A1–A3 come from the ODN norms. Any group not listed falls through to a custom
        /// load built from the project's axle load and pressure.
        /// </summary>
        private static Load LoadFor(PavementProject p) => p.LoadGroup switch
        {
            LoadGroup.A10 => Load.A10,
            LoadGroup.A115 => Load.A115,
            LoadGroup.A1 => OdnNorms.A1,
            LoadGroup.A2 => OdnNorms.A2,
            LoadGroup.A3 => OdnNorms.A3,
            _ => Load.Custom(p.CustomAxle, p.CustomPressure),
        };

        /// <summary>
        /// These three kinds count as bound layers, both for the Kd rules and for the asphalt
        /// "bound below" check.
        /// </summary>
        private static bool IsBound(LayerKind k) => k is LayerKind.Asphalt or LayerKind.OrganicBound or LayerKind.InorganicBound;

        private static Layer BuildLayer(ProjectLayer pl, int index, bool lowestAsphalt, ProjectLayer below,
            int zone, double sumNp, List<string> notes, Standard std)
        {
            // An unnamed layer is called "Слой N", with N being 1-based.
            var l = new Layer
            {
                Name = string.IsNullOrWhiteSpace(pl.Name) ? $"Слой {index + 1}" : pl.Name,
                H = pl.H,
                CalcH = pl.CalcH,
            };
            switch (pl.Source)
            {
                // Both branches pick the course the same way: an explicit course wins, otherwise
                // the lowest asphalt layer is Lower, the top layer is Top, and any other layer is
                // Intermediate. A single asphalt layer at index 0 is also the lowest, so it
                // becomes Lower.
                case LayerSource.Asphalt:
                    AsphaltProperties a;
                    if (std == Standard.Odn218046)
                    {
                        // Under ODN the properties depend on mix, binder, mark and zone, and this
                        // branch also sets K2.
                        a = OdnCatalog.Asphalt(pl.OdnMix, pl.OdnBinder, pl.OdnMark, zone);
                        foreach (var n in a.Notes) notes.Add(l.Name + ": " + n);
                        l.Kind = LayerKind.Asphalt;
                        l.E = a.E;
                        l.EShear = a.EShear;
                        l.EBend = a.EBend;
                        l.EStatic = a.EStatic;
                        l.R0 = a.R0;
                        l.M = a.M;
                        l.Alpha = a.Alpha;
                        l.Gamma = a.Gamma;
                        l.K2 = a.K2;
                        l.Course = pl.Course ?? (lowestAsphalt ? AsphaltCourse.Lower : index == 0 ? AsphaltCourse.Top : AsphaltCourse.Intermediate);
                        break;
                    }
                    // A catalog material below counts as bound by its catalog kind. A custom layer
                    // below counts if its kind is bound but not asphalt. Any other layer below, or
                    // none, counts as not bound.
                    bool boundBelow = below != null && (below.Source == LayerSource.Material
                        ? IsBound(MaterialCatalog.Find(below.CatalogId).Kind)
                        : below.Source == LayerSource.Custom && IsBound(below.Kind) && below.Kind != LayerKind.Asphalt);
                    // Outside ODN, the catalog values depend on whether this is the lowest asphalt
                    // layer and whether it rests on a bound layer.
                    a = AsphaltCatalog.Get(pl.Mix, pl.Binder, lowestAsphalt, zone, boundBelow,
                        nmr16: pl.Nmr16, wideRange: pl.WideRange);
                    foreach (var n in a.Notes) notes.Add(l.Name + ": " + n);
                    l.Kind = LayerKind.Asphalt;
                    l.E = a.E;
                    l.EShear = a.EShear;
                    l.EBend = a.EBend;
                    l.EStatic = a.EStatic;
                    l.R0 = a.R0;
                    l.M = a.M;
                    l.Alpha = a.Alpha;
                    l.Gamma = a.Gamma;
                    l.Course = pl.Course ?? (lowestAsphalt ? AsphaltCourse.Lower : index == 0 ? AsphaltCourse.Top : AsphaltCourse.Intermediate);
                    break;
                case LayerSource.Material:
                    // Material layers take their kind, E and γ from the catalog. The catalog
                    // remark is added to the notes with the layer name as a prefix.
                    var m = MaterialCatalog.Find(pl.CatalogId);
                    if (m.Remark != null) notes.Add(l.Name + ": " + m.Remark);
                    l.Kind = m.Kind;
                    l.E = m.E;
                    l.Gamma = m.Gamma;
                    break;
                case LayerSource.Granular:
                    var g = SoilCatalog.FindGranular(pl.CatalogId);
                    // Granular strength depends on sumNp, so the same sand can get different E, C
                    // and φ under heavier traffic.
                    var gp = SoilCatalog.Strength(g, sumNp, notes);
                    // Unlike the other notes, this note is added without the layer name prefix.
                    var typo = OdnCatalog.TypoNote(g, sumNp);
                    if (typo != null) notes.Add(typo);
                    l.Kind = LayerKind.Granular;
                    l.E = gp.E;
                    l.Gamma = gp.Gamma;
                    l.C = gp.C;
                    l.Phi = gp.Phi;
                    l.CStatic = gp.CStatic;
                    l.PhiStatic = gp.PhiStatic;
                    break;
                default: // Custom
                    // A custom layer takes its kind and course from the project. A missing course
                    // becomes the enum's default value.
                    l.Kind = pl.Kind;
                    l.Course = pl.Course.GetValueOrDefault();
                    // A custom layer has no catalog behind it, so E must be entered by hand.
                    if (pl.E == null)
                        throw new ArgumentException($"Слой «{l.Name}»: задайте модуль упругости.");
                    break;
            }
            // Переопределение заданием
            if (pl.E != null) l.E = pl.E.Value;
            // Overrides are applied after the switch, so hand-entered values win for every source.
            // For a custom layer they are the only source of R0, m, α, C, φ, Kd and the other
            // values.
            if (pl.EShear != null) l.EShear = pl.EShear;
            if (pl.EBend != null) l.EBend = pl.EBend;
            if (pl.EStatic != null) l.EStatic = pl.EStatic;
            if (pl.Gamma != null) l.Gamma = pl.Gamma.Value;
            if (pl.R0 != null) l.R0 = pl.R0.Value;
            if (pl.M != null) l.M = pl.M.Value;
            if (pl.Alpha != null) l.Alpha = pl.Alpha.Value;
            if (pl.C != null) l.C = pl.C.Value;
            if (pl.Phi != null) l.Phi = pl.Phi.Value;
            if (pl.CStatic != null) l.CStatic = pl.CStatic.Value;
            if (pl.PhiStatic != null) l.PhiStatic = pl.PhiStatic.Value;
            if (pl.Kd != null) l.Kd = pl.Kd.Value;
            if (pl.K2 != null) l.K2 = pl.K2;
            // Объёмный вес обязателен для каждого слоя.
            if (l.Gamma <= 0) throw new ArgumentException($"Слой «{l.Name}»: задайте объёмный вес (таблица Г.7).");
            // This check also covers custom layers of asphalt kind, which can get Rизг, m and α
            // only from the overrides above.
            if (l.Kind == LayerKind.Asphalt && (l.R0 <= 0 || l.M <= 0 || l.Alpha <= 0))
                throw new ArgumentException($"Слой «{l.Name}»: задайте Rизг, m и α асфальтобетона (таблица Г.5).");
            return l;
        }

        private static Subgrade BuildSubgrade(PavementProject p, DesignInput input, double sumNp,
            ProjectResult r, List<string> notes)
        {
            var sg = p.Subgrade;
            // This is the catalog name of the soil. For a sand subgrade it is replaced by the
            // sand's name further below.
            var s = new Subgrade { Name = SoilCatalog.Name(sg.Soil) };
            // Cohesive soils get strength from a computed moisture. Sands get it from the sand
            // type and sumNp.
            bool cohesive = SoilCatalog.IsCohesive(sg.Soil);

            if (cohesive)
            {
                // Расчётная влажность грунта: заданная вручную или по справочнику.
                double wp;
                // A hand-entered moisture skips the moisture calculation, so r.Moisture stays
                // unset.
                if (sg.Moisture.HasValue)
                {
                    wp = sg.Moisture.Value;
                    notes.Add($"Расчётная влажность грунта задана вручную: {wp:0.###} Wт.");
                }
                else
                {
                    bool odn = p.Standard == Standard.Odn218046;
                    // Kn is taken in order from the project, then the first ODN reliability level,
                    // then the Kn of the norms. An empty ODN list or a missing norms entry ends in
                    // the error.
                    double kn = p.Kn ?? (odn
                        ? OdnNorms.ReliabilityLevels(p.Type, p.Category).Cast<double?>().FirstOrDefault()
                        : Norms.Strength(p.Type, p.Category)?.Kn) ??
                        throw new ArgumentException("Для этого сочетания типа одежды и категории дороги задайте коэффициент надёжности Кн.");
                    // NonHeavingThickness is the total layer thickness converted from cm to m, for
                    // example 10 + 20 + 30 cm gives 0.6 m.
                    var mi = new MoistureInput
                    {
                        Zone = p.Zone,
                        Subzone = p.Subzone,
                        MoistureScheme = p.MoistureScheme,
                        Soil = sg.Soil,
                        CutOrLowFill = p.CutOrLowFill,
                        Relief = p.Relief,
                        Measures = p.MoistureMeasures.ToList(),
                        Kn = kn,
                        NonHeavingThickness = input.Layers.Sum(l => l.H) / 100.0,
                        Actual = sg.MoistureActual,
                    };
                    // The ODN variant and the other variants use different moisture tables.
                    MoistureResult m = odn ? OdnCatalog.Moisture(mi) : SoilCatalog.Moisture(mi);
                    if (r != null) r.Moisture = m;                              // отчёт пути вывода Wp
                    wp = m.Wp;
                }
                // Wp is stored for the frost check, which runs later in Calculate.
                if (r != null) r.Wp = wp;
                // Cohesive strength depends on both the moisture Wp and the traffic count sumNp.
                var c = p.Standard == Standard.Odn218046
                    ? OdnCatalog.Cohesive(sg.Soil, wp, sumNp, notes)
                    : SoilCatalog.Cohesive(sg.Soil, wp, sumNp, notes);
                s.E = c.E; s.C = c.C; s.Phi = c.Phi; s.CStatic = c.CStatic; s.PhiStatic = c.PhiStatic;
            }
            else
            {
                // A non-cohesive subgrade has no strength values without a chosen sand type.
                if (string.IsNullOrEmpty(sg.GranularId))
                    throw new ArgumentException("Для несвязного грунта рабочего слоя выберите вид песка (таблицы В.6, В.7).");
                var g = SoilCatalog.FindGranular(sg.GranularId);
                var gp = SoilCatalog.Strength(g, sumNp, notes);
                var typo = OdnCatalog.TypoNote(g, sumNp);
                if (typo != null) notes.Add(typo);
                s.Name = g.Name;
                s.E = gp.E; s.C = gp.C; s.Phi = gp.Phi; s.CStatic = gp.CStatic; s.PhiStatic = gp.PhiStatic;
            }
            // BuildInput has already rejected an empty construction, so the bottom layer always
            // exists.
            var bottom = input.Layers[input.Layers.Count - 1];
            // Есть ли в конструкции песчаный слой.
            bool sandLayerAbove = input.Layers.Any(l =>
                l.Kind == LayerKind.Granular);
            // The sand is looked up only for a non-cohesive subgrade. For cohesive soil the size
            // Fine is only a placeholder passed to the Kd rules.
            var gSoilUp = cohesive ? null : SoilCatalog.FindGranular(sg.GranularId);
            var sizeUp = cohesive ? SandSize.Fine : (gSoilUp!.IsPgs ? SandSize.Coarse : gSoilUp.Size);
            // Under ODN, Kd is 1 for cohesive soil, for any granular layer anywhere in the
            // construction, or when the bottom layer is not bound. Otherwise it follows the sand
            // size: for example, medium sand directly under a bound bottom layer with no sand
            // layers gives 4.
            s.Kd = p.Standard == Standard.Odn218046
                ? (cohesive || sandLayerAbove || !IsBound(bottom.Kind) ? 1
                    : sizeUp switch { SandSize.Coarse => 4.5, SandSize.Medium => 4, _ => 3 })
                : SoilCatalog.Kd(true, cohesive, sandLayerAbove, IsBound(bottom.Kind), sizeUp);
            // Значения, заданные вручную.
            if (sg.E != null) s.E = sg.E.Value;
            // Manual values are applied last and override the catalog values and the computed Kd.
            if (sg.C != null) s.C = sg.C.Value;
            if (sg.Phi != null) s.Phi = sg.Phi.Value;
            if (sg.CStatic != null) s.CStatic = sg.CStatic.Value;
            if (sg.PhiStatic != null) s.PhiStatic = sg.PhiStatic.Value;
            if (sg.Kd != null) s.Kd = sg.Kd.Value;
            return s;
        }
    }
}
