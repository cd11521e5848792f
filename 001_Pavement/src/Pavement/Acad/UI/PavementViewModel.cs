/*
 * Runs the state of the flexible-pavement design window. It holds the loaded PavementProject and
 * wraps the project and its subgrade in field proxies, each paired with a provider of table
 * defaults. It mirrors the project's layers and vehicles as item collections and keeps the
 * results, summaries and hints up to date. Field proxies, layer and vehicle items, measure check
 * lists and the layer and vehicle commands all report edits through Changed. Changed marks the
 * project dirty and restarts a 350 ms timer, and the timer's tick calls Recalculate, so a burst of
 * typing leads to one calculation. Load must run before anything reads P, D, Sub or SD, so the
 * constructor calls it last.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Obbeto.Civil.Infrastructure;
using Obbeto.Civil.Services;
using PrilaRel.Shared.Licensing;
using Microsoft.Win32;
using Pavement.Acad.Services;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Project;

namespace Pavement.Acad.UI;

/// <summary>
/// Состояние окна «Дорожные одежды».
/// </summary>
internal sealed class PavementViewModel : ObservableObject
{
    /// <summary>
    /// Debounce timer: Changed stops and restarts it on every edit, so the tick fires only after
    /// 350 ms without further edits.
    /// </summary>
    private readonly DispatcherTimer _recalc;
    /// <summary>
    /// Assigned by Load, which the constructor calls, so it is set before any binding reads it.
    /// </summary>
    private PavementProject _project = null!;
    private string? _filePath;
    private string _status = null!;
    /// <summary>
    /// Set by Changed and cleared by Load and by a successful Save. WindowTitle, IsDirty and
    /// ConfirmDiscard read it.
    /// </summary>
    private bool _dirty;
    private LayerItem? _selectedLayer;
    /// <summary>
    /// Null while inputs are missing, after the calculator throws, or before the first run.
    /// Overall, OverallText and the export command's enabled state depend on it.
    /// </summary>
    private ProjectResult? _result;
    /// <summary>
    /// Index of the selected tab. Selecting index 4 forces an immediate recalculation.
    /// </summary>
    private int _tab;
    /// <summary>
    /// Moisture value from the trial build in ComputeLayerHints. SD offers it as the default for
    /// the subgrade Moisture field, and it becomes null when that build throws ArgumentException.
    /// </summary>
    private double? _wpCalc;
    /// <summary>
    /// Number of missing inputs found by the last Recalculate. Any non-zero count makes Overall
    /// false, whatever the old result says.
    /// </summary>
    private int _missing;

    public ObservableCollection<LayerItem> Layers { get; } = new();
    public ObservableCollection<VehicleItem> Vehicles { get; } = new();
    /// <summary>
    /// Replaced as a whole list on every recalculation rather than edited in place, so Recalculate
    /// raises the change by name.
    /// </summary>
    public List<ResultSection> Sections { get; private set; } = new();
    public PavementViewModel()
    {
        // The status callback sends the license panel's messages to the window's Status line.
        License = new LicensePanel(PavementService.License, "Дорожные одежды",
            s => Status = s,
            "Расчёт остаётся доступным. Выгрузка отчёта в Word и сохранение или загрузка файла исходных данных — с ключом лицензии.");
        // CanExport reads LicenseOk, so its binding is refreshed whenever the panel reports a
        // license change.
        License.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(LicensePanel.LicenseOk)) OnPropertyChanged(nameof(CanExport)); };
        _recalc = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        // The timer is stopped before recalculating, so one pause in editing produces exactly one
        // tick.
        _recalc.Tick += (_, _) => { _recalc.Stop(); Recalculate(); };
        NewCommand = new RelayCommand(NewProject);
        OpenCommand = new RelayCommand(Open);
        SaveCommand = new RelayCommand(() => Save(false));
        SaveAsCommand = new RelayCommand(() => Save(true));
        CalculateCommand = new RelayCommand(Recalculate);
        // Enabled only while the last result has a Design.
        // CommandManager.InvalidateRequerySuggested at the end of Recalculate makes WPF
        // re-evaluate this.
        ExportCommand = new RelayCommand(ExportWord, () => _result?.Design != null);
        AddLayerCommand = new RelayCommand(AddLayer);
        DeleteLayerCommand = new RelayCommand(DeleteLayer, () => SelectedLayer != null);
        // The index bounds here (above 0 for up, below Count − 1 for down) keep the target index
        // in Move inside the list.
        MoveUpCommand = new RelayCommand(() => Move(-1), () => SelectedLayer != null && Layers.IndexOf(SelectedLayer) > 0);
        MoveDownCommand = new RelayCommand(() => Move(1), () => SelectedLayer != null && Layers.IndexOf(SelectedLayer) < Layers.Count - 1);
        AddVehicleCommand = new RelayCommand(AddVehicle);
        // A command parameter that is not a VehicleItem becomes null, and RemoveVehicle ignores
        // null.
        RemoveVehicleCommand = new RelayCommand(o => RemoveVehicle(o as VehicleItem));
        // Runs last so that P, D, Sub, SD and both collections exist before the window binds to
        // them.
        Load(PavementService.DefaultProject(), null);
    }
    /// <summary>Ключ лицензии и подписка.</summary>
    internal LicensePanel License { get; }
    /// <summary>Панель лицензии для показа в окне.</summary>
    public object LicenseView => License;
    public string Version => "v" + typeof(PavementViewModel).Assembly.GetName().Version!.ToString(3);
    /// <summary>Исходные данные текущей одежды.</summary>
    public PavementProject Project => _project;
    /// <summary>Поля исходных данных.</summary>
    public FieldProxy P { get; private set; } = null!;

    /// <summary>Расчётные значения, если вы сами это не задали.</summary>
    public DefaultValues D { get; private set; } = null!;

    /// <summary>Табличное значение по умолчанию для поля исходных данных.</summary>
    private double? ProjectDefault(string key)
    {
        // Default provider handed to D. It returns the norm-table value for a field key, or null
        // when the tables have no entry, and Missing then reports that field. Under ODN, when the
        // project's Kn is unset, the first reliability level is used for the strength lookup. For
        // example, with levels [0.95, 0.90] and Kn null, the strength coefficients come from the
        // row for 0.95.
        var p = _project;
        bool odn = p.Standard == Standard.Odn218046;
        double[] levels = OdnNorms.ReliabilityLevels(p.Type, p.Category);
        // With an empty level list, kn stays null, so odnS is null and both Kpr defaults are null
        // under ODN.
        double? kn = p.Kn ?? (levels.Length == 0 ? null : levels[0]);
        var gost = Norms.Strength(p.Type, p.Category);
        var odnS = kn is { } kv ? OdnNorms.Strength(p.Type, p.Category, kv) : null;
        return key switch
        {
            "Kn" => odn ? (levels.Length == 0 ? null : levels[0]) : gost?.Kn,
            "KprElastic" => odn ? odnS?.Elastic : gost?.Elastic,
            "KprShear" => odn ? odnS?.Shear : gost?.Shear,
            "FPol" => odn ? OdnNorms.FPol(p.Lanes) : Norms.FPol(p.Lanes, p.OneWay),
            "KnTraffic" => odn ? OdnNorms.Kn(p.Type, p.Category) : Norms.Kn(p.Type, p.Category),
            "ZFreeze" => p.ZFreezeAverage is { } a ? Math.Round(1.38 * a, 3) : null,
            "ZFreezeAverage" => p.ZFreeze is { } z ? Math.Round(z / 1.38, 3) : null,
            "FrostLayerLambda" => OdnThermal.FrostLayerLambda(p.FrostLayerSand),
            _ => null,
        };
    }

    /// <summary>Поля грунта рабочего слоя.</summary>
    public FieldProxy Sub { get; private set; } = null!;

    /// <summary>Значения по умолчанию для грунта рабочего слоя.</summary>
    public DefaultValues SD { get; private set; } = null!;

    private bool _hasGroundwater;
    /// <summary>Наличие грунтовых вод; при снятии отметки расстояние до УГВ очищается.</summary>
    public bool HasGroundwater
    {
        get => _hasGroundwater;
        set
        {
            // Only a real change goes further, so re-asserting the same value does not mark the
            // project dirty.
            if (!Set(ref _hasGroundwater, value)) return;
            // Unchecking while a depth is set clears the depth through the proxy's property
            // descriptor. The proxy's Edited event then leads to OnProjectEdited and Changed, so
            // Changed is called directly only in the other cases. Because the depth is now null,
            // OnProjectEdited does not re-check the box.
            if (!value && _project.GroundwaterDepth != null)
                P.GetProperties()[nameof(PavementProject.GroundwaterDepth)]!.SetValue(P, null);
            else Changed();
        }
    }

    /// <summary>Мероприятия по защите от переувлажнения.</summary>
    public List<CheckItem> MoistureMeasures { get; private set; } = new();
    /// <summary>Мероприятия против поступления поверхностных вод.</summary>
    public List<CheckItem> InflowMeasures { get; private set; } = new();
    public string FileName => _filePath == null ? "Новый расчёт" : Path.GetFileNameWithoutExtension(_filePath);
    /// <summary>
    /// Changed raises this only on the first edit after a load or save, which is when the asterisk
    /// appears.
    /// </summary>
    public string WindowTitle => FileName + (_dirty ? " *" : "") + " — Нежёсткая дорожная одежда";
    public string Status
    { get => _status; set => Set(ref _status, value); }
    public int SelectedTab
    {
        get => _tab;
        // A recalculation runs only when the value actually changed to 4; re-selecting the same
        // tab does nothing.
        set { if (Set(ref _tab, value) && value == 4) Recalculate(); }
    }
    public LayerItem? SelectedLayer
    {
        get => _selectedLayer;
        set
        {
            if (!Set(ref _selectedLayer, value)) return;
            // HasSelectedLayer derives from the selection, so it is refreshed with it.
            OnPropertyChanged(nameof(HasSelectedLayer));
            // Списки выбора слоя обновляются после того, как привязки применятся.
            if (value != null)
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(value.RefreshSelections), DispatcherPriority.Background);
        }
    }
    public bool HasSelectedLayer => _selectedLayer != null;
    /// <summary>
    /// Makes p the current project and rebuilds every wrapper around it. New proxies and default
    /// providers replace the old ones, the layer and vehicle collections are refilled, the measure
    /// check lists are rebuilt, a blank-name notification refreshes all bindings, and a
    /// recalculation runs. New, Open, Reset and the constructor all go through here.
    /// </summary>
    private void Load(PavementProject p, string? path)
    {
        _project = p;
        _filePath = path;
        P = new FieldProxy(p);
        P.Edited += (_, name) => OnProjectEdited(name);
        D = new DefaultValues(P, ProjectDefault);
        Sub = new FieldProxy(p.Subgrade);
        Sub.Edited += (_, name) =>
        {
            // When the soil turns non-cohesive and no sand kind is set, the first sand option of
            // the current standard is filled in and announced. Without this, Missing would report
            // the sand kind as missing.
            if (name == nameof(PavementProject.Subgrade.Soil) && !SoilCatalog.IsCohesive(_project.Subgrade.Soil) && string.IsNullOrEmpty(_project.Subgrade.GranularId))
            {
                _project.Subgrade.GranularId = (string)GranularOptions.First().Value!;
                Sub.Raise(nameof(PavementProject.Subgrade.GranularId));
            }
            // Raised on every subgrade edit, because the cohesive flag depends on the soil.
            OnPropertyChanged(nameof(SubgradeCohesive));
            Changed();
        };
        // Грунтовые воды считаются заданными, если указано расстояние до УГВ.
        _hasGroundwater = p.GroundwaterDepth != null;
        // Only the Moisture key has a default. The lambda reads _wpCalc at call time, so later
        // values from ComputeLayerHints appear after SD.Refresh.
        SD = new DefaultValues(Sub, k => k == nameof(ProjectSubgrade.Moisture) ? _wpCalc : null);
        Layers.Clear();
        // Each item gets Changed for its edits and a getter for the standard. The getter is read
        // when needed, so a later switch of standard is seen without rebuilding the items.
        foreach (var l in p.Layers) Layers.Add(new LayerItem(l, Changed, () => _project.Standard));
        // Renumber gives 1-based indexes, which the "Слой N" messages in Missing use.
        Renumber();
        SelectedLayer = Layers.FirstOrDefault();
        Vehicles.Clear();
        // Track wires each vehicle's field proxy into Changed, and the item reads the project
        // through a getter rather than a copy.
        foreach (var v in p.Vehicles) Vehicles.Add(Track(new VehicleItem(v, () => _project)));
        // One check item for each MoistureMeasure value. Its initial state comes from the
        // project's list, and Toggle writes changes back to that same list.
        MoistureMeasures = Enum.GetValues(typeof(MoistureMeasure)).Cast<MoistureMeasure>()
            .Select(m => new CheckItem(Capital(SoilCatalog.Name(m)), p.MoistureMeasures.Contains(m), on => Toggle(p.MoistureMeasures, m, on))).ToList();
        // Only these three inflow measures are offered, each with a fixed label.
        InflowMeasures = new[] { (InflowMeasure.ShoulderStrengthening, "Укрепление обочин"), (InflowMeasure.MonolithicUpTo5, "Монолитные слои основания или укрепление верха рабочего слоя, воздушные пустоты до 5 %"),
            (InflowMeasure.MonolithicBaseHighAir, "То же, воздушные пустоты от 5 до 10 %") }
            .Select(t => new CheckItem(t.Item2, p.InflowMeasures.Contains(t.Item1), on => Toggle(p.InflowMeasures, t.Item1, on))).ToList();
        // Cleared before the blanket notification so the refreshed title has no asterisk. No step
        // in the rest of Load calls Changed.
        _dirty = false;
        // An empty property name tells WPF bindings that every property of the view model may have
        // changed.
        OnPropertyChanged(string.Empty);
        Recalculate();
    }
    /// <summary>
    /// Removing first and then adding keeps at most one entry for a value. Turning on a value that
    /// is already present leaves a single copy, moved to the end of the list.
    /// </summary>
    private void Toggle<T>(List<T> list, T value, bool on) { list.Remove(value); if (on) list.Add(value); Changed(); }
    /// <summary>
    /// Returns the same item so it can be added inline.
    /// </summary>
    private VehicleItem Track(VehicleItem v) { v.P.Edited += (_, _) => Changed(); return v; }
    /// <summary>Реакция на изменение поля исходных данных.</summary>
    private void OnProjectEdited(string name)
    {
        // A change of standard first adjusts the project values through OnStandardChanged. The
        // vehicle refresh and notifications below then see the adjusted values.
        if (name == nameof(PavementProject.Standard)) OnStandardChanged();
        // Коэффициенты приведения ТС зависят от норм и расчётной нагрузки.
        if (name == nameof(PavementProject.Standard) || name == nameof(PavementProject.LoadGroup))
            foreach (var v in Vehicles) v.Refresh();
        if (name == nameof(PavementProject.Standard)) OnPropertyChanged(nameof(VehicleTypeOptions));
        // LambdaTag depends on three fields, so it is raised after any edit.
        OnPropertyChanged(nameof(LambdaTag));
        // Списки выбора перестраиваются — выбранные значения обновляются после этого.
        if (name == nameof(PavementProject.Standard) || name == nameof(PavementProject.Zone) || name == nameof(PavementProject.Type)
            || name == nameof(PavementProject.Category))
        {
            // Runs at Background priority, after the rebuilt option lists have been applied.
            // Re-raising Zone, Subzone, LoadGroup and Kn then lets the selectors match the new
            // lists, and the vehicles refresh a second time.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var f in new[] { nameof(PavementProject.Zone), nameof(PavementProject.Subzone), nameof(PavementProject.LoadGroup), nameof(PavementProject.Kn) })
                    P.Raise(f);
                foreach (var v in Vehicles) v.Refresh();
            }), DispatcherPriority.Background);
        }
        // Задано расстояние до УГВ — отмечается наличие грунтовых вод.
        if (name == nameof(PavementProject.GroundwaterDepth) && _project.GroundwaterDepth != null && !_hasGroundwater)
        { _hasGroundwater = true; OnPropertyChanged(nameof(HasGroundwater)); }
        bool stdChanged = name == nameof(PavementProject.Standard);
        if (stdChanged || name == nameof(PavementProject.Zone))
            foreach (var f in new[] { nameof(ShowSubzone), nameof(SubzoneOptions) }) OnPropertyChanged(f);
        if (stdChanged || name == nameof(PavementProject.Type) || name == nameof(PavementProject.Category))
            OnPropertyChanged(nameof(ReliabilityOptions));
        if (stdChanged || name == nameof(PavementProject.LoadGroup))
            OnPropertyChanged(nameof(IsCustomLoad));
        foreach (var f in new[] { nameof(TableHint), nameof(TableHintIsError), nameof(KnFromList) })
            OnPropertyChanged(f);
        // Keeps the subzone inside the new range. For example, under GOST, moving from zone 2 with
        // subzone 4 to zone 3 (two subzones) resets the subzone to 1. A zone without subzones (max
        // 0) leaves the value untouched.
        if (name == nameof(PavementProject.Zone) || name == nameof(PavementProject.Standard))
        {
            int max = MaxSubzone;
            if (max > 0 && (_project.Subzone < 1 || _project.Subzone > max))
            { _project.Subzone = 1; P.Raise(nameof(PavementProject.Subzone)); }
        }
        // Every edit, whatever its field, ends here.
        Changed();
    }
    /// <summary>
    /// Adjusts project values that the newly chosen standard does not offer, then rebuilds the
    /// dependent lists and proxies.
    /// </summary>
    private void OnStandardChanged()
    {
        bool odn = IsOdn;
        // ODN offers A1–A3 and GOST offers A10 and A115, both with CustomVehicle. So a load group
        // from the other standard becomes A1 under ODN or A115 under GOST, and CustomVehicle is
        // kept.
        if (odn && (_project.LoadGroup == LoadGroup.A10 || _project.LoadGroup == LoadGroup.A115))
            _project.LoadGroup = LoadGroup.A1;
        if (!odn && (_project.LoadGroup == LoadGroup.A1 || _project.LoadGroup == LoadGroup.A2 || _project.LoadGroup == LoadGroup.A3))
            _project.LoadGroup = LoadGroup.A115;
        // GOST zones start at 2, matching ZoneOptions.
        if (!odn && _project.Zone < 2) _project.Zone = 2;
        // On a switch to ODN, a Kn that is not among the table levels is cleared, so the table
        // default is used.
        if (odn && _project.Kn is { } kn && !OdnNorms.ReliabilityLevels(_project.Type, _project.Category).Contains(kn)) _project.Kn = null;
        // Вид песка из других норм заменяется первым видом текущих норм.
        var sg = _project.Subgrade;
        // A sand id belonging to the other standard is replaced with the first sand of the current
        // one. An id not found in either catalogue is also replaced, because the lookup then
        // yields null, which differs from the standard.
        if (!string.IsNullOrEmpty(sg.GranularId)
            && SoilCatalog.Granular.Concat(OdnCatalog.Sands).FirstOrDefault(g => g.Id == sg.GranularId)?.Standard != _project.Standard)
            sg.GranularId = SoilCatalog.Granular.Concat(OdnCatalog.Sands).First(g => g.Standard == _project.Standard).Id;
        foreach (var l in Layers) l.OnStandardChanged();
        OnPropertyChanged(nameof(VehicleTypeOptions));
        foreach (var v in Vehicles)
        {
            string? t = v.Vehicle.TypeId;
            // Vehicles with no type, or with a type already in the current standard, are left as
            // they are.
            if (t == null || VehicleCatalog.Find(t)?.Standard == _project.Standard) continue;
            // Only two type pairs have counterparts in the other standard. Other foreign types are
            // just refreshed, and Missing later asks for them to be chosen again.
            string? match = odn ? t switch { "gost-B" => "odn-car", "gost-D" => "odn-bus", _ => null } : t switch { "odn-car" => "gost-B", "odn-bus" => "gost-D", _ => null };
            if (match == null) v.Refresh();
            else
            {
                // The mapped type takes the catalogue name and its S for the current standard and
                // load group. If the catalogue gives no S, the vehicle's old S is kept.
                v.Vehicle.TypeId = match; v.Vehicle.Name = VehicleCatalog.Find(match)!.Name; v.Vehicle.S = VehicleCatalog.S(match, _project.Standard, _project.LoadGroup) ?? v.Vehicle.S;
                v.P.RefreshAll(); v.Refresh();
            }
        }
        // The project was changed directly, bypassing the proxies, so both proxies refresh all
        // their fields.
        P.RefreshAll();
        Sub.RefreshAll();
        foreach (var f in new[] { nameof(IsOdn), nameof(StandardName), nameof(ZoneOptions), nameof(LoadOptions), nameof(GranularOptions), nameof(ReliabilityOptions), nameof(LAllowedHint) })
            OnPropertyChanged(f);
    }
    /// <summary>
    /// WindowTitle is raised only when the project goes from clean to dirty. Stop followed by Start
    /// restarts the full 350 ms wait.
    /// </summary>
    private void Changed()
    { if (!_dirty) { _dirty = true; OnPropertyChanged(nameof(WindowTitle)); } _recalc.Stop(); _recalc.Start(); }
    /// <summary>
    /// Upper-cases only the first character; for example, "мелкий" becomes "Мелкий". Null and empty
    /// strings are returned unchanged.
    /// </summary>
    private static string Capital(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s[1..];
    public IEnumerable<Option> CategoryOptions => Enum.GetValues(typeof(RoadCategory)).Cast<RoadCategory>().Select(c => new Option(c, Norms.Name(c)));
    public IEnumerable<Option> TypeOptions => Enum.GetValues(typeof(PavementType)).Cast<PavementType>().Select(t => new Option(t, Capital(Norms.Name(t))));
    /// <summary>Расчёт ведётся по ОДН 218.046-01.</summary>
    public bool IsOdn => _project.Standard == Standard.Odn218046;
    /// <summary>Обозначение нормативного документа расчёта.</summary>
    public string StandardName => IsOdn ? "ОДН 218.046-01" : "ГОСТ Р 71404-2024";
    public IEnumerable<Option> StandardOptions => new[]
    {
        new Option(Standard.Gost, "ГОСТ Р 71404-2024 «Нежёсткие дорожные одежды. Правила проектирования»"),
        new Option(Standard.Odn218046, "ОДН 218.046-01 «Проектирование нежёстких дорожных одежд»") };
    /// <summary>Дорожно-климатические зоны: по ГОСТ — со II, по ОДН — с I.</summary>
    public IEnumerable<Option> ZoneOptions => (IsOdn ? new[] { 1, 2, 3, 4, 5 } : new[] { 2, 3, 4, 5 }).Select(z => new Option(z, SoilCatalog.ZoneName(z)));
    /// <summary>Число подзон выбранной зоны; 0 — подзон нет.</summary>
    private int MaxSubzone => IsOdn
        ? OdnCatalog.Subzones(_project.Zone)
        : _project.Zone == 2 ? 4 : _project.Zone == 3 ? 2 : 0;
    /// <summary>У выбранной зоны есть подзоны.</summary>
    public bool ShowSubzone => MaxSubzone > 0;
    /// <summary>
    /// At least one option is produced even when the zone has no subzones. For example, GOST zone 2
    /// gives four options carrying the subscripts ₁ to ₄.
    /// </summary>
    public IEnumerable<Option> SubzoneOptions => Enumerable.Range(1, Math.Max(1, MaxSubzone)).Select(i => new Option(i, SoilCatalog.ZoneName(_project.Zone) + Subscript(i)));
    /// <summary>
    /// Index 0 maps to an empty suffix, and indices 1 to 6 map to subscript digits.
    /// </summary>
    private static string Subscript(int i) => new[] { "", "₁", "₂", "₃", "₄", "₅", "₆" }[i];
    /// <summary>Уровни надёжности Кн по таблице 3.1 ОДН; первый пункт — табличное значение по умолчанию.</summary>
    public IEnumerable<Option> ReliabilityOptions
    {
        get
        {
            var levels = OdnNorms.ReliabilityLevels(_project.Type, _project.Category);
            // The first option has the value null, meaning "take the table value", and is labelled
            // with the first level, the same default ProjectDefault uses. With no levels, the
            // label is a generic one.
            yield return new Option(null, levels.Select(k => k.ToString("0.00", Ru) + " — по табл. 3.1").FirstOrDefault() ?? "По табл. 3.1");
            foreach (double k in levels) yield return new Option(k, k.ToString("0.00", Ru));
        }
    }
    public IEnumerable<Option> OdnMixOptions => Enum.GetValues(typeof(OdnMix)).Cast<OdnMix>().Select(m => new Option(m, Capital(OdnCatalog.Name(m))));
    public IEnumerable<Option> OdnMarkOptions => new[] { new Option(1, "I марки (k2 = 0,95)"), new Option(2, "II марки (k2 = 0,90)"), new Option(3, "III марки (k2 = 0,80)") };
    public IEnumerable<Option> SchemeOptions => new[]
    {
        new Option(1, "1 — сухие места", "Поверхностный сток обеспечен, грунтовые воды не влияют"),
        new Option(2, "2 — сырые места", "Сток не обеспечен, кратковременный застой поверхностных вод"),
        new Option(3, "3 — мокрые места", "Грунтовые воды или длительный застой поверхностных вод") };
    public IEnumerable<Option> ReliefOptions => new[] { new Option(Relief.Plain, "Равнинный"), new Option(Relief.Foothill, "Предгорный"), new Option(Relief.Mountain, "Горный") };
    public IEnumerable<Option> HeavingOptions => new[] { new Option(HeavingGroup.None, "I — непучинистый"), new Option(HeavingGroup.II, "II — слабопучинистый"), new Option(HeavingGroup.III, "III — пучинистый"), new Option(HeavingGroup.IV, "IV — сильнопучинистый"), new Option(HeavingGroup.V, "V — чрезмернопучинистый") };
    /// <summary>Типы ТС выбранных норм и пункт для задания вручную.</summary>
    public IEnumerable<Option> VehicleTypeOptions => VehicleCatalog.For(_project.Standard).Select(v => new Option(v.Id, v.Name, v.Remark))
        .Concat(new[] { new Option(VehicleItem.CustomType, "Другое ТС — задать Sm сум вручную") });
    public IEnumerable<Option> ThermalSandOptions => new[] { new Option(ThermalSand.Coarse, "Крупный (λмз 2,03)"), new Option(ThermalSand.Medium, "Средний (λмз 2,175)"), new Option(ThermalSand.Fine, "Мелкий (λмз 2,115)"), new Option(ThermalSand.Silty, "Пылеватый (λмз 2,0)") };
    public string LAllowedHint => IsOdn ? "По таблице 4.3 ОДН: капитальные — 4 см, облегчённые — 6 см, переходные — 10 см"
        : "По ГОСТ Р 59120; при Тсл более 10 лет снижается на 20 % автоматически";
    public IEnumerable<Option> DrainSandOptions => new[] { new Option(DrainSand.Coarse, "Крупный"), new Option(DrainSand.Medium, "Средний"), new Option(DrainSand.Fine, "Мелкий") };
    /// <summary>
    /// Missing flags a load group that is not in this list, and OnStandardChanged maps load groups
    /// between the two lists.
    /// </summary>
    public IEnumerable<Option> LoadOptions => IsOdn
        ? new[] { new Option(LoadGroup.A1, "А1 (100 кН, 0,6 МПа, D 37 см)"), new Option(LoadGroup.A2, "А2 (110 кН, 0,6 МПа, D 39 см)"),
            new Option(LoadGroup.A3, "А3 (130 кН, 0,6 МПа, D 42 см)"), new Option(LoadGroup.CustomVehicle, "Другая нагрузка") }
        : new[] { new Option(LoadGroup.A10, "А-10 (100 кН, 0,6 МПа)"), new Option(LoadGroup.A115, "А-11,5 (115 кН, 0,8 МПа)"), new Option(LoadGroup.CustomVehicle, "Другая нагрузка") };
    public bool IsCustomLoad => _project.LoadGroup == LoadGroup.CustomVehicle;
    public IEnumerable<Option> SoilOptions => Enum.GetValues<SoilKind>().Select(s => new Option(s, SoilCatalog.Name(s)));
    /// <summary>Грунт рабочего слоя связный.</summary>
    public bool SubgradeCohesive => SoilCatalog.IsCohesive(_project.Subgrade.Soil);
    /// <summary>
    /// Filtered to the current standard. The subgrade edit handler fills in the first entry of this
    /// list.
    /// </summary>
    public IEnumerable<Option> GranularOptions =>
        SoilCatalog.Granular.Concat(OdnCatalog.Sands).Where(g => g.Standard == _project.Standard)
            .Select(g => new Option(g.Id, g.Name));
    public IEnumerable<Option> SourceOptions => new[]
    {
        new Option(LayerSource.Asphalt, "Асфальтобетон"),
        new Option(LayerSource.Material, "Основание"),
        new Option(LayerSource.Granular, "Песок, ПГС"),
        new Option(LayerSource.Custom, "Вручную") };
    public IEnumerable<Option> MixOptions => new[]
    {
        new Option(AsphaltMix.Dense, "Асфальтобетон (ГОСТ Р 58401.1, 58406.2)"),
        new Option(AsphaltMix.Sma, "ЩМА, SMA (ГОСТ Р 58406.1, 58401.2)") };
    public IEnumerable<Option> KindOptions => Enum.GetValues(typeof(LayerKind)).Cast<LayerKind>().Select(k => new Option(k, Capital(LayerItem.KindName(k))));
    /// <summary>
    /// The null value leaves the course to be set by the layer's position.
    /// </summary>
    public IEnumerable<Option> CourseOptions => new[]
    {
        new Option(null, "По положению слоя"),
        new Option(AsphaltCourse.Top, "Верхний слой покрытия"),
        new Option(AsphaltCourse.Lower, "Нижний слой покрытия"),
        new Option(AsphaltCourse.Intermediate, "Слой основания") };
    /// <summary>Сообщение, если нормы не дают табличных Кн и Кпр для выбранных категории и типа одежды.</summary>
    public string? NoTableMessage
    {
        get
        {
            // Returns null when a table entry exists. Under ODN the test is only whether any
            // reliability levels exist. Under GOST the message has three variants: category V with
            // lightweight type, other category V cases, and other combinations.
            var p = _project;
            string name = Norms.Name(p.Type), cat = Norms.Name(p.Category);
            if (IsOdn)
                return OdnNorms.ReliabilityLevels(p.Type, p.Category).Length == 0
                    ? $"Таблица 3.1 ОДН 218.046-01 не предусматривает {name} тип дорожной одежды для категории {cat}. Выберите другой тип одежды или задайте Кн и Кпр вручную."
                    : null;
            if (Norms.Strength(p.Type, p.Category) != null) return null;
            return p.Category == RoadCategory.V && p.Type == PavementType.Lightweight
                ? "Таблица 5 ГОСТ Р 71404-2024 не устанавливает Кн и Кпр для V категории. По 9.2 для дорог с низкой интенсивностью их принимают по ГОСТ Р 58818-2020 (таблица 26, облегчённый тип, категория VA): Кн 0,77–0,82; Кпр по упругому прогибу 0,98–1,02; по сдвигу и растяжению при изгибе 0,80–0,87. Задайте значения по заданию на проектирование."
                : p.Category == RoadCategory.V
                    ? "Для V категории таблица 5 ГОСТ Р 71404-2024 значений не содержит, а таблица 26 ГОСТ Р 58818-2020 предусматривает только облегчённый тип (переходные одежды дорог с низкой интенсивностью рассчитываются по модулю деформации — в программе не реализовано). Выберите облегчённый тип или задайте Кн и Кпр вручную."
                    : $"Таблица 5 ГОСТ Р 71404-2024 не предусматривает {name} тип дорожной одежды для категории {cat} "  +
                      "(капитальный — I–IV категории, облегчённый — III–IV, переходный — IV). Выберите другой тип одежды или задайте Кн и Кпр вручную.";
        }
    }
    /// <summary>Для выбранного сочетания категории и типа одежды табличных значений нет.</summary>
    public bool TableHintIsError => NoTableMessage != null;
    /// <summary>Кн выбирается из уровней таблицы 3.1 ОДН.</summary>
    public bool KnFromList => IsOdn && OdnNorms.ReliabilityLevels(_project.Type, _project.Category).Length != 0;
    /// <summary>Подсказка о табличных значениях Кн и Кпр.</summary>
    public string TableHint
    {
        get
        {
            // The no-table message takes precedence over the table hints below.
            if (NoTableMessage is { } noTable) return noTable;
            if (IsOdn)
            {
                var levels = OdnNorms.ReliabilityLevels(_project.Type, _project.Category);
                if (levels.Length == 0) return "Таблица 3.1 ОДН не предусматривает такое сочетание категории и типа одежды — задайте Кн и Кпр.";
                // Falls back to the first level, like ProjectDefault, so the hint shows the values
                // actually applied.
                double kn = _project.Kn ?? levels[0];
                var sOdn = OdnNorms.Strength(_project.Type, _project.Category, kn);
                // so is null when the chosen Kn has no strength row, and the hint then asks for
                // Kpr to be entered by hand.
                return sOdn is { } so
                    ? $"По таблице 3.1 ОДН при Кн = {F(kn, "0.###")}: Кпр по упругому прогибу = {F(so.Elastic, "0.###")}, по сдвигу и изгибу = {F(so.Shear, "0.###")}. Кн выбирается по заданию на проектирование."
                    : $"Кн = {F(kn, "0.###")} нет в таблице 3.1 для этой категории — задайте Кпр вручную.";
            }
            var s = Norms.Strength(_project.Type, _project.Category);
            if (s == null) return "Для этого сочетания категории и типа одежды таблица 5 значений не содержит — задайте Кн и Кпр.";
            var v = s.Value;
            return $"По таблице 5: Кн = {F(v.Kn, "0.###")}, Кпр по упругому прогибу = {F(v.Elastic, "0.###")}, по сдвигу и изгибу = {F(v.Shear, "0.###")}. " +
                "Табличные значения подставлены в поля; введите своё число, чтобы заменить, или очистите поле, чтобы вернуть табличное.";
        }
    }
    public ICommand AddLayerCommand { get; }
    public ICommand DeleteLayerCommand { get; }
    public ICommand MoveUpCommand { get; }
    public ICommand MoveDownCommand { get; }
    /// <summary>
    /// Inserts a preset layer after the selected one, or at the end when nothing is selected. For
    /// example, with three layers and the second selected, at is 2. The project list and the items
    /// are inserted at the same index, keeping them aligned, which DeleteLayer, Move and
    /// ComputeLayerHints rely on.
    /// </summary>
    private void AddLayer()
    {
        var dto = new ProjectLayer { Name = "ЩПС 0–31,5 мм", H = 20, Source = LayerSource.Material, CatalogId = "shps-base-0-31.5" };
        int at = SelectedLayer == null ? Layers.Count : Layers.IndexOf(SelectedLayer) + 1;
        _project.Layers.Insert(at, dto);
        var item = new LayerItem(dto, Changed, () => _project.Standard);
        Layers.Insert(at, item);
        Renumber();
        SelectedLayer = item;
        Changed();
    }
    private void DeleteLayer()
    {
        // The command's enabled check ensures a selection exists. The project list and the items
        // are removed at the same index.
        int i = Layers.IndexOf(SelectedLayer!);
        _project.Layers.RemoveAt(i);
        Layers.RemoveAt(i);
        Renumber();
        // The layer that took the deleted one's place is selected, or the new last layer. For
        // example, deleting index 2 of three layers selects index 1.
        SelectedLayer = Layers.Count == 0 ? null : Layers[Math.Min(i, Layers.Count - 1)];
        Changed();
    }
    private void Move(int d)
    {
        // The move commands' enabled checks keep j inside the list, and the project list and the
        // items are moved in step.
        int i = Layers.IndexOf(SelectedLayer!), j = i + d;
        var current = SelectedLayer!;
        _project.Layers.RemoveAt(i);
        _project.Layers.Insert(j, current.Layer);
        Layers.Move(i, j);
        Renumber();
        SelectedLayer = current;
        Changed();
    }
    /// <summary>
    /// Indexes are 1-based. TotalThickness is raised here because adding or removing a layer
    /// changes it.
    /// </summary>
    private void Renumber() { for (int i = 0; i < Layers.Count; i++) Layers[i].Index = i + 1; OnPropertyChanged(nameof(TotalThickness)); }
    /// <summary>
    /// Summed from the project's layer records, not from the items.
    /// </summary>
    public string TotalThickness => "Общая толщина: " + F(_project.Layers.Sum(l => l.H)) + " см";
    public ICommand AddVehicleCommand { get; }
    public ICommand RemoveVehicleCommand { get; }
    private void AddVehicle()
    {
        // The preset is the second catalogue entry for the current standard. S comes from the
        // catalogue for the current load group, or 1.0 when it gives none.
        var preset = VehicleCatalog.For(_project.Standard).Skip(1).First();
        var dto = new Vehicle { TypeId = preset.Id, Name = preset.Name, N = 50, S = VehicleCatalog.S(preset.Id, _project.Standard, _project.LoadGroup) ?? 1.0 };
        _project.Vehicles.Add(dto);
        Vehicles.Add(Track(new VehicleItem(dto, () => _project)));
        Changed();
    }
    private void RemoveVehicle(VehicleItem? v)
    {
        // Null arrives when the command parameter was not a vehicle item.
        if (v == null) return;
        _project.Vehicles.Remove(v.Vehicle);
        Vehicles.Remove(v);
        Changed();
    }
    public ICommand CalculateCommand { get; }
    public ProjectResult? Result => _result;
    /// <summary>Сводка по интенсивности движения.</summary>
    public string? TrafficSummary { get; private set; }
    /// <summary>Сводка расчётных характеристик грунта рабочего слоя.</summary>
    public string? SubgradeSummary { get; private set; }
    /// <summary>Итог: true — конструкция удовлетворяет проверкам, false — не удовлетворяет или не заполнены данные, null — расчёт не выполнен.</summary>
    public bool? Overall => _missing > 0 ? false : _result is { Errors.Count: 0 } ? _result.Ok : null;
    /// <summary>Метка столбца λ: обязателен только для уточнённого расчёта промерзания по ОДН.</summary>
    public string? LambdaTag => IsOdn && _project.CheckFrost && _project.OdnRefinedFrost ? null : "opt";

    /// <summary>
    /// Uses the same order as Overall: missing inputs first, then an error-free result, then an
    /// empty text when there is no result.
    /// </summary>
    public string OverallText => _missing > 0 ? $"Не заполнено полей исходных данных: {_missing} — список на вкладке «Расчёт»"
        : _result is { Errors.Count: 0 } ? _result.Ok ? "Конструкция удовлетворяет всем проверкам" : "Конструкция не удовлетворяет условиям — см. вкладку «Расчёт»"
        : _result == null ? "" : "Расчёт не выполнен — проверьте исходные данные";

    private void Recalculate()
    {
        // Stops a pending tick, so a direct call (command, tab, export) is not followed by a
        // second run.
        _recalc.Stop();
        var missing = Missing();
        // When inputs are missing, the calculator is skipped. The layer hints and the traffic
        // summary are still computed, and each missing item becomes a failed row in one section.
        if (missing.Count > 0)
        {
            _result = null;
            _missing = missing.Count;
            ComputeLayerHints();
            var s = new ResultSection { Title = "Не заполнены исходные данные", Subtitle = "Расчёт не выполнен — заполните поля (они подсвечены красным)", Ok = false };
            foreach (var (tab, what) in missing) s.Row(tab, what, false, false);
            Sections = new List<ResultSection> { s };
            TrafficSummary = TrafficOnly();
            SubgradeSummary = "";
            foreach (var f in new[] { nameof(Result), nameof(Sections), nameof(TrafficSummary), nameof(SubgradeSummary), nameof(Overall), nameof(OverallText), nameof(TotalThickness) })
                OnPropertyChanged(f);
            // Makes WPF re-evaluate the commands' enabled state, mainly export, which depends on
            // _result.
            CommandManager.InvalidateRequerySuggested();
            return;
        }
        _missing = 0;
        try
        {
            // Reached only with no missing inputs. Layer hints are computed after the result is
            // stored, because they read _result.
            _result = ProjectCalculator.Calculate(_project);
            ComputeLayerHints();
            Sections = ResultFormatter.Build(_result);
            TrafficSummary = _result.Design != null
                ? $"ΣNp = {F(_result.Design.Traffic.SumNp, "N0")} · Np = {F(_result.Design.Traffic.Np, "0.##")} ед./сут"
                : TrafficOnly();
            // The Wp part is included only when the result has a moisture value. The whole summary
            // is empty when the result has no input.
            SubgradeSummary = _result.Input == null ? "" :
                (_result.Wp is { } w ? "Wp = " + F(w) + " Wт · " : "") +
                $"E = {F(_result.Input.Subgrade.E, "0.#")} МПа · cN = {F(_result.Input.Subgrade.C, "0.####")} МПа · φN = {F(_result.Input.Subgrade.Phi, "0.#")}° · kд = {F(_result.Input.Subgrade.Kd)}";
        }
        catch (Exception ex)
        {
            // Any exception ends in a single error section showing its message, with no result
            // kept.
            _result = null;
            Sections = new List<ResultSection> { new ResultSection { Title = "Ошибка расчёта", Ok = false }.Row("", ex.Message, null, false) };
            TrafficSummary = TrafficOnly();
            SubgradeSummary = "";
        }
        foreach (var f in new[] { nameof(Result), nameof(Sections), nameof(TrafficSummary), nameof(SubgradeSummary), nameof(Overall), nameof(OverallText), nameof(TotalThickness) })
            OnPropertyChanged(f);
        CommandManager.InvalidateRequerySuggested();
    }
    /// <summary>Незаполненные исходные данные: вкладка и описание.</summary>
    private List<(string Tab, string What)> Missing()
    {
        // Collects pairs of tab and description, and Recalculate calculates only when the list is
        // empty. Checks run against the same option lists and defaults the window shows, so a
        // value left over from the other standard counts as missing.
        var list = new List<(string, string)>();
        var p = _project;
        bool odn = IsOdn;
        if (p.Tsl <= 0) list.Add(("Общие данные", "Межремонтный срок службы Tсл"));
        if (!ZoneOptions.Any(o => Equals(o.Value, p.Zone))) list.Add(("Климат", "Дорожно-климатическая зона"));
        if (MaxSubzone > 0 && (p.Subzone < 1 || p.Subzone > MaxSubzone)) list.Add(("Климат", "Подзона"));
        if (!LoadOptions.Any(o => Equals(o.Value, p.LoadGroup))) list.Add(("Нагрузки и интенсивности", "Расчётная нагрузка"));
        // Checked only when ODN offers a Kn list, and Kn is set but is not one of the levels.
        if (odn && p.Kn is { } kn && KnFromList && !OdnNorms.ReliabilityLevels(p.Type, p.Category).Contains(kn))
            list.Add(("Общие данные", "Кн (нет в таблице 3.1 для этой категории)"));
        // Тип ТС из других норм нужно выбрать заново.
        foreach (var v in _project.Vehicles.Where(v => v.TypeId != null && VehicleCatalog.Find(v.TypeId)?.Standard != _project.Standard))
            list.Add(("Нагрузки и интенсивности", "Тип транспортного средства «" + v.Name + "» (выберите из списка " + (odn ? "ОДН" : "ГОСТ Р 71405") + ")"));
        string? noTable = NoTableMessage;
        var missingK = new List<string>();
        // D is asked for each coefficient. Those it yields null for are joined into one entry,
        // prefixed by NoTableMessage when the table lacks the combination.
        if (D[nameof(PavementProject.Kn)] == null) missingK.Add("Кн");
        if (D[nameof(PavementProject.KprElastic)] == null) missingK.Add("Кпр по упругому прогибу");
        if (D[nameof(PavementProject.KprShear)] == null) missingK.Add("Кпр по сдвигу и изгибу");
        if (missingK.Count > 0)
            list.Add(("Общие данные", (noTable != null ? noTable + " Не заданы: " : "Не заданы: ") + string.Join(", ", missingK) + "."));
        // The frost-depth and groundwater inputs are required only when the frost check is on.
        if (p.CheckFrost)
        {
            if (p.ZFreeze == null && p.ZFreezeAverage == null) list.Add(("Климат", "Глубина промерзания zпр или средняя zпр.ср"));
            if (HasGroundwater && p.GroundwaterDepth == null) list.Add(("Климат", "Расстояние от верха одежды до расчётного УГВ"));
            if (odn && p.OdnRefinedFrost && p.MoistureScheme == 3 && p.GroundwaterDepth == null)
                list.Add(("Климат", "Расстояние до УГВ (нужно для уточнённого расчёта при 3-й схеме увлажнения)"));
        }
        if (D[nameof(PavementProject.FPol)] == null) list.Add(("Нагрузки и интенсивности", "Коэффициент полосности fпол"));
        if (D[nameof(PavementProject.KnTraffic)] == null) list.Add(("Нагрузки и интенсивности", "Коэффициент kn (в таблице нет значения для этой категории и типа одежды)"));
        // Either an explicit Np or at least one vehicle is required; custom vehicles must then
        // also have names.
        if (p.Np == null && p.Vehicles.Count == 0)
            list.Add(("Нагрузки и интенсивности", "Состав движения (добавьте транспортные средства) или приведённая интенсивность Np"));
        // У «Другого ТС» должно быть наименование.
        if (p.Np == null)
            foreach (var v in Vehicles.Where(v => v.IsCustom && string.IsNullOrWhiteSpace(v.Vehicle.Name)))
                list.Add(("Нагрузки и интенсивности", "Наименование транспортного средства «Другое ТС»"));
        if (p.Layers.Count == 0) list.Add(("Конструкция", "Слои дорожной одежды"));
        foreach (var l in Layers)
        {
            string head = $"Слой {l.Index}: ";
            if (l.Layer.H <= 0) list.Add(("Конструкция", head + "толщина"));
            // Which fields a layer must have depends on the checks: the first flag is set by the
            // static check or ODN, and the third only by ODN's refined frost calculation.
            foreach (var f in l.MissingFields(p.StaticCheck || odn, p.StaticCheck, odn && p.CheckFrost && p.OdnRefinedFrost)) list.Add(("Конструкция", head + f));
        }
        // The same condition that the subgrade edit handler fills in automatically.
        if (!SoilCatalog.IsCohesive(p.Subgrade.Soil) && string.IsNullOrEmpty(p.Subgrade.GranularId))
            list.Add(("Конструкция", "Грунт рабочего слоя: вид песка"));
        return list;
    }
    /// <summary>Сводка по интенсивности без полного расчёта.</summary>
    private string? TrafficOnly()
    {
        // Builds an input holding only category, type and traffic to get the traffic sums. An
        // ArgumentException's message is returned as the summary text; other exceptions are not
        // caught here.
        try
        {
            var t = Designer.TrafficLoad(new DesignInput
            {
                Category = _project.Category, Type = _project.Type,
                Traffic = new Traffic { Vehicles = _project.Vehicles.ToList(), LastYear = _project.LastYear, Np = _project.Np, Lanes = _project.Lanes, OneWay = _project.OneWay, FPol = _project.FPol, Q = _project.Q, Tsl = _project.Tsl, Trdg = _project.Trdg, Kn = _project.KnTraffic }
            });
            return $"ΣNp = {F(t.SumNp, "N0")} · Np = {F(t.Np, "0.##")} ед./сут";
        }
        catch (ArgumentException ex) { return ex.Message; }
    }
    /// <summary>Расчётные характеристики слоёв для подсказок: из текущего результата и из входных данных без заданных вручную значений.</summary>
    private void ComputeLayerHints()
    {
        // Layer hints come from two sources: the input layers of the current result (null without
        // a result), and a trial build of the clone with catalogue-derived fields cleared.
        var layers = _result?.Input?.Layers;
        List<Layer>? outLayers = null;
        try
        {
            // Fields are cleared on the object returned by Clone, so BuildInput yields the values
            // the tables and catalogues give instead of the typed ones.
            var p = _project.Clone();
            foreach (var l in p.Layers)
            {
                // Custom layers keep their values, since they have no catalogue source. Lambda, K2
                // and Kd are cleared for every layer.
                if (l.Source != LayerSource.Custom)
                    l.E = l.EShear = l.EBend = l.EStatic = l.Gamma = l.R0 = l.M = l.Alpha = l.C = l.Phi = l.CStatic = l.PhiStatic = null;
                l.Lambda = null; l.K2 = null; l.Kd = null;
            }
            // Clearing moisture makes the build produce the computed Wp, which is kept in _wpCalc
            // for the SD default.
            p.Subgrade.Moisture = null;
            var res = new ProjectResult { Project = p };
            outLayers = ProjectCalculator.BuildInput(p, res).Layers;
            _wpCalc = res.Moisture?.Wp;
        }
        catch (ArgumentException) { _wpCalc = null; }
        // Refreshes SD so the Moisture default shows the new _wpCalc.
        SD?.Refresh();
        // Results are paired with items by index. An index past either list gives null for that
        // side.
        for (int i = 0; i < Layers.Count; i++)
            Layers[i].SetComputed(layers != null && i < layers.Count ? layers[i] : null, outLayers != null && i < outLayers.Count ? outLayers[i] : null);
    }
    public ICommand NewCommand { get; }
    public ICommand OpenCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand SaveAsCommand { get; }
    public ICommand ExportCommand { get; }
    /// <summary>Выгрузка отчёта доступна с лицензией.</summary>
    public bool CanExport => License.LicenseOk;
    /// <summary>
    /// Checks the service's CanUse, not the panel's LicenseOk. When it is false, an explanation is
    /// shown and the caller stops.
    /// </summary>
    private bool EnsureLicensed(string what)
    {
        if (PavementService.License.CanUse) return true;
        MessageBox.Show(what + " доступно в пробный период и с ключом лицензии.\n\n" +
            "Расчёт выполняется без ограничений. Начните пробный период или введите ключ в верхней части окна.",
            "Нежёсткая дорожная одежда", MessageBoxButton.OK, MessageBoxImage.Information);
        return false;
    }
    /// <summary>Подтверждение отказа от несохранённых изменений.</summary>
    private bool ConfirmDiscard() => !_dirty ||
        MessageBox.Show("Текущие исходные данные изменены. Продолжить без сохранения?", "Нежёсткая дорожная одежда",
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    /// <summary>Сброс к исходным данным по умолчанию.</summary>
    public void Reset()
    {
        // Unlike NewProject, it asks no confirmation, and it also returns to the first tab and
        // clears the status.
        Load(PavementService.DefaultProject(), null);
        SelectedTab = 0;
        Status = "";
    }
    private void NewProject()
    {
        if (!ConfirmDiscard()) return;
        Load(PavementService.DefaultProject(), null);
        Status = "Новый расчёт";
    }
    private void Open()
    {
        // License first, then the discard prompt, so an unlicensed user is not asked about unsaved
        // changes.
        if (!EnsureLicensed("Загрузка файла исходных данных") || !ConfirmDiscard()) return;
        var dlg = new OpenFileDialog { Title = "Загрузить исходные данные", Filter = "Исходные данные дорожной одежды (*.ckdo)|*.ckdo" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            // Only I/O, format and access errors are caught and shown; other exceptions propagate.
            // The folder is remembered only after a successful load.
            Load(PavementProject.Load(dlg.FileName), dlg.FileName);
            PavementService.RememberFolder(dlg.FileName);
            Status = "Загружено: " + dlg.FileName;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        { MessageBox.Show("Не удалось загрузить файл: " + ex.Message, "Нежёсткая дорожная одежда", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }
    private void Save(bool ask)
    {
        if (!EnsureLicensed("Сохранение файла исходных данных")) return;
        string? path = _filePath;
        // Save As always asks. Save asks only when the project has no file yet.
        if (ask || path == null)
        {
            var dlg = new SaveFileDialog { Title = "Сохранить исходные данные", Filter = "Исходные данные дорожной одежды (*.ckdo)|*.ckdo", DefaultExt = ".ckdo",
                FileName = SafeName(string.IsNullOrWhiteSpace(_project.ObjectName) ? "Дорожная одежда" : _project.ObjectName), InitialDirectory = PavementService.LastFolder };
            if (dlg.ShowDialog() != true) return;
            path = dlg.FileName;
        }
        try
        {
            _project.Save(path);
            _filePath = path;
            // The dirty flag and the file path change only after the write succeeds; on failure
            // the old state is kept.
            _dirty = false;
            PavementService.RememberFolder(path);
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(WindowTitle));
            Status = "Сохранено: " + path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { MessageBox.Show("Не удалось сохранить файл: " + ex.Message, "Нежёсткая дорожная одежда", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }
    private void ExportWord()
    {
        if (!EnsureLicensed("Выгрузка отчёта в Word")) return;
        // Recalculates first, so the report reflects the current inputs even if the timer has not
        // fired, and stops if there is no design.
        Recalculate();
        if (_result?.Design == null) return;
        var dlg = new SaveFileDialog
        {
            Title = "Отчёт о расчёте дорожной одежды", Filter = "Документ Word (*.docx)|*.docx", DefaultExt = ".docx",
            FileName = SafeName("Расчёт дорожной одежды" + (string.IsNullOrWhiteSpace(_project.ObjectName) ? "" : " — " + _project.ObjectName)), InitialDirectory = PavementService.LastFolder
        };
        if (dlg.ShowDialog() != true) return;
        try
        {
            PavementService.WriteReport(_result, dlg.FileName);
            PavementService.RememberFolder(dlg.FileName);
            Status = "Отчёт сохранён: " + dlg.FileName;
            // The saved report is opened with its associated application. A failure to open is
            // ignored, since the file is already written.
            try { Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch (Exception) { /* without Word — file only saved */ }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { MessageBox.Show("Не удалось сохранить отчёт: " + ex.Message, "Нежёсткая дорожная одежда", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }
    /// <summary>
    /// Replaces each invalid file-name character with '_'; for example, "A/B" becomes "A_B".
    /// </summary>
    private static string SafeName(string s) => string.Concat(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

    public bool IsDirty => _dirty;

    /// <summary>
    /// All numbers are formatted with the Russian culture, which uses a decimal comma.
    /// </summary>
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// With the default format up to three decimals are shown and trailing zeros dropped; for
    /// example, 1.5 gives "1,5" and 2.0 gives "2".
    /// </summary>
    private static string F(double v, string fmt = "0.###") => v.ToString(fmt, Ru);
}
