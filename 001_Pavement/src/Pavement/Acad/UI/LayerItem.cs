/*
 * Presents one pavement layer as an editable row and keeps its dependent choices consistent. Field
 * edits go through the FieldProxy P, whose Edited event calls OnEdited; OnEdited repairs the
 * catalogue id, kind or binder, raises change notifications and then calls the owner's callback.
 * The owner hands back the built and catalogue layers through SetComputed, which CatalogValue
 * reads to feed the defaults in V and the hint texts. The standard is read live through a
 * delegate, and OnStandardChanged swaps selections left over from the other standard.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Project;
using Obbeto.Civil.Infrastructure;

namespace Pavement.Acad.UI
{
    /// <summary>
    /// One road-pavement layer, presented as a data-entry row.
    /// </summary>
    internal sealed class LayerItem : ObservableObject
    {
        /// <summary>
        /// Callback run at the very end of OnEdited, after the row has repaired its own selections
        /// and raised its notifications.
        /// </summary>
        private readonly Action _changed;
        /// <summary>
        /// Both stay null until SetComputed runs; until then Summary shows only the thickness and
        /// CatalogValue gives nothing for catalogue-backed keys.
        /// </summary>
        private Layer _built, _catalog;
        private int _index;
        /// <summary>
        /// Called on every read instead of being cached, so options and flags follow the project's
        /// current standard.
        /// </summary>
        private readonly Func<Standard> _std;

        /// <summary>
        /// P must exist before V, because DefaultValues is built from P and from the CatalogValue
        /// delegate.
        /// </summary>
        public LayerItem(ProjectLayer layer, Action changed, Func<Standard> std)
        {
            Layer = layer;
            _changed = changed;
            _std = std;
            P = new FieldProxy(layer);
            P.Edited += (s, name) => OnEdited(name);
            V = new DefaultValues(P, CatalogValue);
        }

        /// <summary>
        /// Returns the Russian names of the inputs still missing. Material and Granular sources
        /// need a catalogue id, and Custom layers need E and γ plus fields that depend on their
        /// kind. The static cohesion and friction angle are checked only when the caller asks for
        /// them. As a side effect, StaticTag is updated.
        /// </summary>
        public List<string> MissingFields(bool needPhiStatic, bool needCStatic, bool needLambda)
        {
            var miss = new List<string>();
            bool custom = Layer.Source == LayerSource.Custom;
            if (IsMaterial || IsGranular)
                if (string.IsNullOrEmpty(Layer.CatalogId))
                    miss.Add(IsMaterial ? "материал из справочника" : "вид песка, ПГС");
            if (custom)
            {
                if (!Layer.E.HasValue) miss.Add("модуль упругости E");
                if (!Layer.Gamma.HasValue) miss.Add("удельный вес γ");
                if (Layer.Kind == LayerKind.Asphalt)
                {
                    if (!Layer.R0.HasValue) miss.Add("Rизг (R0)");
                    if (!Layer.M.HasValue) miss.Add("показатель m");
                    if (!Layer.Alpha.HasValue) miss.Add("коэффициент α");
                }
                if (Layer.Kind == LayerKind.Granular)
                {
                    if (!Layer.C.HasValue) miss.Add("сцепление cN");
                    if (!Layer.Phi.HasValue) miss.Add("угол трения φN");
                    if (needCStatic && !Layer.CStatic.HasValue) miss.Add("сцепление cст");
                    if (needPhiStatic && !Layer.PhiStatic.HasValue) miss.Add("угол трения φст");
                }
            }
            // λ is read through V here, not through Layer as the fields above are.
            if (needLambda && !V["Lambda"].HasValue)
                miss.Add("коэффициент теплопроводности λ (в табл. П.5.1 нет)");
            // The tag is null when φst is required and "opt" otherwise; the notification is raised
            // only when the tag actually changes.
            var tag = needPhiStatic ? null : "opt";
            if (tag != StaticTag) { StaticTag = tag; OnPropertyChanged("StaticTag"); }
            return miss;
        }

        public DefaultValues V { get; }

        /// <summary>
        /// Gives the reference value for one field key. λ comes from the ODN table and CalcH is the
        /// current thickness. Custom layers derive the moduli from their own E and still take Kd
        /// and K2 from the catalogue layer. Every other key reads the catalogue layer set by
        /// SetComputed.
        /// </summary>
        private double? CatalogValue(string key)
        {
            if (key == "Lambda")
            {
                if (!IsOdn) return null;
                // A clone is used so that clearing λ for the lookup leaves the edited layer
                // untouched.
                var probe = Layer.Clone();
                probe.Lambda = null; // the table's own value, not our previous default
                try
                {
                    // The name and the message list are throwaway arguments; a result of zero or
                    // below counts as no value.
                    double l = ProjectCalculator.LayerLambda(probe, "", new List<string>());
                    return l > 0 ? l : null;
                }
                catch (ArgumentException) { return null; }   // material has no λ on the table
            }
            if (key == "CalcH") return Layer.H;   // calculates with the current H, not the catalogue
            if (Layer.Source == LayerSource.Custom)
            {
                if (key == "EShear" || key == "EBend") return Layer.E;
                // For example, a Custom layer with E = 200 and no EShear gives 200 for EStatic;
                // with EShear = 150 it gives 150.
                if (key == "EStatic") return Layer.EShear ?? Layer.E;
                if (key != "Kd" && key != "K2") return null;   // only Kd and K2 come from the catalogue
            }
            // Before the first SetComputed there is no catalogue layer, so every remaining key
            // yields null.
            if (_catalog == null) return null;
            switch (key)
            {
                case "E": return _catalog.E;
                case "Gamma": return _catalog.Gamma;
                case "EShear": return _catalog.EShearV;
                case "EBend": return _catalog.EBendV;
                case "EStatic": return _catalog.EStaticV;
                case "R0": return _catalog.R0;
                case "M": return _catalog.M;
                case "Alpha": return _catalog.Alpha;
                case "C": return _catalog.C;
                case "Phi": return _catalog.Phi;
                case "CStatic": return _catalog.CStatic;
                case "PhiStatic": return _catalog.PhiStatic;
                case "Kd": return _catalog.Kd;
                case "K2": return _catalog.K2;
                default: return null;
            }
        }

        public ProjectLayer Layer { get; }
        public FieldProxy P { get; }

        /// <summary>
        /// Title embeds the index, so it is re-raised only when Set reports a change. For example,
        /// index 2 with a blank name gives "2. Слой".
        /// </summary>
        public int Index { get => _index; set { if (Set(ref _index, value)) OnPropertyChanged("Title"); } }
        public string Title => $"{Index}. {(string.IsNullOrWhiteSpace(Layer.Name) ? "Слой" : Layer.Name)}";
        /// <summary>
        /// For example, H = 4.5 with a built asphalt layer of E = 3200 reads "4,5 см · E 3200 МПа ·
        /// асфальтобетон", because Fmt uses the ru-RU decimal comma.
        /// </summary>
        public string Summary
        {
            get
            {
                string s = Fmt(Layer.H) + " см";
                if (_built is not null) s += " · E " + Fmt(_built.E) + " МПа · " + KindName(_built.Kind);
                return s;
            }
        }

        public bool IsOdn => _std() == Standard.Odn218046;
        public bool IsAsphalt => Layer.Source == LayerSource.Asphalt;
        public bool IsAsphaltGost => IsAsphalt && !IsOdn;
        public bool IsAsphaltOdn => IsAsphalt && IsOdn;
        public bool ShowOdnMark => IsAsphaltOdn && OdnCatalog.HasMark(Layer.OdnMix);
        public bool ShowOdnBinder => IsAsphaltOdn && !OdnCatalog.IsCold(Layer.OdnMix);
        public bool ShowK2 => IsOdn && ShowAsphaltProps;
        public IEnumerable<Option> OdnBinderOptions =>
            OdnCatalog.Binders(Layer.OdnMix).Select(b => new Option(b, OdnCatalog.Name(b)));
        /// <summary>
        /// Soil granular materials and ODN sands are merged, then filtered to the current standard.
        /// </summary>
        public IEnumerable<Option> GranularOptions =>
            SoilCatalog.Granular.Concat(OdnCatalog.Sands)
                .Where(g => g.Standard == _std()).Select(g => new Option(g.Id, g.Name));
        public bool IsMaterial => Layer.Source == LayerSource.Material;
        public bool IsGranular => Layer.Source == LayerSource.Granular;
        public bool IsCustom => Layer.Source == LayerSource.Custom;
        public bool ShowAsphaltProps => IsAsphalt || (IsCustom && Layer.Kind == LayerKind.Asphalt);
        public bool ShowSandProps => IsGranular || (IsCustom && Layer.Kind == LayerKind.Granular);

        public IEnumerable<Option> BinderOptions =>
            AsphaltCatalog.Binders(Layer.Mix).Select(b => new Option(b, AsphaltCatalog.Name(b)));

        public IEnumerable<Option> MaterialGroups =>
            MaterialCatalog.For(_std()).Select(m => m.Group).Distinct().Select(g => new Option(g, g));

        private string _group;
        public string MaterialGroup
        {
            // Returns, in order of preference: the group chosen explicitly, if the current
            // standard still has it; then the group of the selected material; then the first group
            // of the standard.
            get
            {
                var groups = MaterialCatalog.For(_std()).Select(m => m.Group).Distinct().ToList();
                if (_group is not null && groups.Contains(_group)) return _group;
                var cur = Layer.CatalogId is not null && IsMaterial ? TryMaterial(Layer.CatalogId)?.Group : null;
                return cur is not null && groups.Contains(cur) ? cur : groups[0];
            }
            set
            {
                if (_group == value) return;
                _group = value;
                // MaterialOptions is filtered by the group, so it must be re-raised together with
                // it.
                OnPropertyChanged("MaterialGroup");
                OnPropertyChanged("MaterialOptions");
            }
        }

        public string MaterialId
        {
            get => IsMaterial ? Layer.CatalogId : null;
            // The id is written through the proxy's property descriptor, not on Layer directly.
            // Null is ignored, as is a write when the source is not Material or the id is
            // unchanged.
            set { if (value is not null && IsMaterial && value != Layer.CatalogId) P.GetProperties()["CatalogId"].SetValue(P, value); }
        }

        public string GranularId
        {
            get => IsGranular ? Layer.CatalogId : null;
            set { if (value is not null && IsGranular && value != Layer.CatalogId) P.GetProperties()["CatalogId"].SetValue(P, value); }
        }

        /// <summary>The standard changed elsewhere — reload the drop-downs and stale selections.</summary>
        public void RefreshSelections()
        {
            // Raises the option lists and the selected ids so that drop-downs rebind after the
            // standard changes.
            P.RefreshAll();
            foreach (var p in new[] { "MaterialGroup", "MaterialOptions", "MaterialId",
                "GranularOptions", "GranularId", "BinderOptions", "OdnBinderOptions" })
                OnPropertyChanged(p);
        }

        public IEnumerable<Option> MaterialOptions =>
            MaterialCatalog.For(_std()).Where(m => m.Group == MaterialGroup)
                .Select(m => new Option(m.Id, m.Name, m.Remark));

        /// <summary>
        /// The project changed between the two standards: don't leave a material of
        /// the old standard selected (its formulas would no longer apply).
        /// </summary>
        public void OnStandardChanged()
        {
            // A material from another standard, or an unknown id, is replaced by a material of the
            // same Kind from the new standard. A macadam id prefers a wedge counterpart and a
            // wedge id prefers a macadam one. Otherwise the first material of that kind is used,
            // and failing that the first material of the standard.
            var std = _std();
            var old = TryMaterial(Layer.CatalogId);   // a stale id is treated as unset
            if (Layer.Source == LayerSource.Material && old?.Standard != std)
            {
                var list = MaterialCatalog.For(std).Where(m => old is null || m.Kind == old.Kind).ToList();
                Layer.CatalogId = (list.FirstOrDefault(m => old is not null && old.Id.Contains("macadam") && m.Id.Contains("wedge"))  // same kind of base, same classification
                    ?? list.FirstOrDefault(m => old is not null && old.Id.Contains("wedge") && m.Id.Contains("macadam"))
                    ?? list.FirstOrDefault()
                    ?? MaterialCatalog.For(std).First()).Id;
            }
            // A granular id that does not belong to the current standard is replaced by that
            // standard's first granular entry.
            if (Layer.Source == LayerSource.Granular
                && SoilCatalog.Granular.Concat(OdnCatalog.Sands).FirstOrDefault(g => g.Id == Layer.CatalogId)?.Standard != std)
                Layer.CatalogId = SoilCatalog.Granular.Concat(OdnCatalog.Sands).First(g => g.Standard == std).Id;
            // Clearing the explicit group lets the MaterialGroup getter derive it again for the
            // new standard.
            _group = null;
            P.RefreshAll();
            foreach (var p in new[] { "IsOdn", "IsAsphaltGost", "IsAsphaltOdn", "ShowOdnMark",
                "ShowOdnBinder", "ShowK2", "MaterialGroups", "MaterialGroup",
                "MaterialOptions", "GranularOptions", "MaterialId", "GranularId" })
                OnPropertyChanged(p);
        }

        /// <summary>What the catalogue (or formula) gives, per property.</summary>
        public HintMap Hints { get; private set; } = new(new Dictionary<string, string>());
        public string StaticTag { get; private set; } = "opt";

        /// <summary>
        /// The built and catalogue layers are stored before the loop, because CatalogValue reads
        /// _catalog. Each key gets one hint. An overridden field with a reference value shows
        /// "замена · справ. X", and an overridden field without one shows "задано вручную". A field
        /// that is not overridden shows its source label, or an empty string when there is no
        /// reference value.
        /// </summary>
        public void SetComputed(Layer built, Layer catalog)
        {
            _built = built;
            _catalog = catalog;
            var h = new Dictionary<string, string>();
            var ru = CultureInfo.GetCultureInfo("ru-RU");
            foreach (var key in new[] { "E", "Gamma", "EShear", "EBend", "EStatic",
                "R0", "M", "Alpha", "C", "Phi", "CStatic", "PhiStatic", "Kd", "K2", "Lambda" })
            {
                double? cat = CatalogValue(key);
                bool ov = V.IsOverridden(key);
                // Cohesion values are small, so they keep five decimals. For example, an
                // overridden C with catalogue 0.004 shows "замена · справ. 0,004".
                string f = key == "C" || key == "CStatic" ? "0.#####" : "0.###";
                h[key] = ov ? (cat is null ? "задано вручную" : "замена · справ. " + cat.Value.ToString(f, ru))
                    : cat is null ? ""
                    : key == "Kd" ? "по 9.4.3 / п. 3.35"
                    : key == "Lambda" ? "по табл. П.5.1" : "по справочнику";
            }
            // Under ODN, a λ with no table value and no manual entry gets an explicit prompt
            // instead of an empty hint.
            if (IsOdn && CatalogValue("Lambda") is null && !V.IsOverridden("Lambda"))
                h["Lambda"] = "нет в табл. П.5.1 — задайте";
            Hints = new HintMap(h);
            // V is refreshed after _catalog changes so that its defaults follow the new catalogue
            // values.
            V.Refresh();
            OnPropertyChanged("Summary");
            OnPropertyChanged("Hints");
        }

        /// <summary>
        /// Repairs the fields that depend on the edited one, then raises the derived flags, then
        /// notifies the owner. The owner is called last, so it only sees the item once it is
        /// consistent.
        /// </summary>
        private void OnEdited(string name)
        {
            switch (name)
            {
                case "Source":
                    if (Layer.Source == LayerSource.Material &&
                        TryMaterial(Layer.CatalogId)?.Standard != _std())
                        Layer.CatalogId = (MaterialOptions.First().Value as string)!;
                    if (Layer.Source == LayerSource.Granular &&
                        !GranularOptions.Any(g => (string)g.Value == Layer.CatalogId))
                        Layer.CatalogId = (string)GranularOptions.First().Value;
                    if (Layer.Source == LayerSource.Custom)
                        Layer.Kind = _built?.Kind ?? LayerKind.Unbound;
                    P.Raise("CatalogId"); P.Raise("Kind");
                    break;
                case "Mix":
                    // A mix change can leave a binder the new mix does not allow; in that case the
                    // first allowed binder is chosen.
                    if (!AsphaltCatalog.Binders(Layer.Mix).Contains(Layer.Binder))
                    {
                        Layer.Binder = AsphaltCatalog.Binders(Layer.Mix).First();
                        P.Raise("Binder");
                    }
                    OnPropertyChanged("BinderOptions");
                    break;
                case "OdnMix":
                    // The new type may not allow the chosen binder, so fix the choice here.
                    if (!OdnCatalog.IsCold(Layer.OdnMix) && !OdnCatalog.Binders(Layer.OdnMix).Contains(Layer.OdnBinder))
                    {
                        Layer.OdnBinder = OdnCatalog.Binders(Layer.OdnMix).First();
                        P.Raise("OdnBinder");
                    }
                    OnPropertyChanged("OdnBinderOptions");
                    break;
            }
            foreach (var p in new[] { "Title", "Summary", "IsAsphalt", "IsMaterial", "IsGranular",
                "IsCustom", "MaterialId", "GranularId", "ShowAsphaltProps", "ShowSandProps",
                "IsAsphaltGost", "IsAsphaltOdn", "ShowOdnMark", "ShowOdnBinder", "ShowK2" })
                OnPropertyChanged(p);
            _changed();
        }

        /// <summary>
        /// The search covers the materials of every standard; a null or unknown id gives null.
        /// </summary>
        private static Material TryMaterial(string id) => id is null ? null : MaterialCatalog.All.FirstOrDefault(m => m.Id == id);

        internal static string Fmt(double v) => v.ToString("0.###", CultureInfo.GetCultureInfo("ru-RU"));
        /// <summary>
        /// Any kind not listed here falls through to the granular name.
        /// </summary>
        internal static string KindName(LayerKind k) => k switch
        {
            LayerKind.Asphalt => "асфальтобетон",
            LayerKind.OrganicBound => "монолитный на органическом вяжущем",
            LayerKind.InorganicBound => "монолитный на неорганическом вяжущем",
            LayerKind.Unbound => "неукреплённый каменный",
            _ => "малосвязный (песок, ПГС)",
        };
    }
}
