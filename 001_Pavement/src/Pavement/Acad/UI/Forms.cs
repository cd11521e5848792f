/*
 * Adapts plain data objects for WPF grid binding. FieldProxy exposes an object's public instance
 * fields as properties through a cached custom type descriptor, and it raises PropertyChanged and
 * Edited when the grid writes a field. VehicleItem and DefaultValues build on it: one adds
 * catalog-derived pressure and type selection, the other adds cells where an empty value means the
 * normative default. Option, CheckItem, HintMap, ResultRow and ResultSection are small helpers for
 * combo boxes, check lists, tooltips and result tables.
 */
using System; using System.Collections; using System.Collections.Concurrent; using System.Collections.Generic;
using System.ComponentModel; using System.Linq; using System.Reflection; using System.Windows.Threading;
using Obbeto.Civil.Infrastructure;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Project;

namespace Pavement.Acad.UI
{
    /// <summary>
    /// Прокси-объект: DataGrid читает свойства грунта/умолчаний/слоя без копирования.
    /// </summary>
    internal sealed class FieldProxy : CustomTypeDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// One descriptor collection per target type, shared by all proxies of that type; it is
        /// built once by reflection and marked read-only by the true argument.
        /// </summary>
        static readonly ConcurrentDictionary<Type, PropertyDescriptorCollection> Cache = new();
        public FieldProxy(object target) { Target = target ?? throw new ArgumentNullException(nameof(target)); }
        public object Target { get; }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>Поле записано через дескриптор (правка из сетки).</summary>
        public event Action<FieldProxy, string>? Edited;
        /// <summary>
        /// An empty property name tells WPF that every property changed, so all bound cells
        /// re-read.
        /// </summary>
        public void RefreshAll() => PropertyChanged?.Invoke(this, new(string.Empty));
        public void Raise(string name) => PropertyChanged?.Invoke(this, new(name));
        /// <summary>
        /// Only public instance fields are exposed; properties of the target do not appear as
        /// columns.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties() => Cache.GetOrAdd(Target.GetType(),
            t => new PropertyDescriptorCollection(t.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => (PropertyDescriptor)new FieldDescriptor(f)).ToArray(), true));
        public override PropertyDescriptorCollection GetProperties(Attribute[]? attributes) => GetProperties();
        /// <summary>
        /// Returning the proxy means descriptors always receive the proxy as component, and
        /// GetValue and SetValue unwrap Target themselves.
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor? pd) => this;
        private sealed class FieldDescriptor : PropertyDescriptor
        {
            private readonly FieldInfo _f;
            public FieldDescriptor(FieldInfo f) : base(f.Name, null) { _f = f; }
            public override Type ComponentType => typeof(FieldProxy);
            /// <summary>
            /// readonly fields show up as read-only cells.
            /// </summary>
            public override bool IsReadOnly => _f.IsInitOnly;
            public override Type PropertyType => _f.FieldType;
            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) => false;
            public override bool SupportsChangeEvents => false;
            public override object? GetValue(object? component) => _f.GetValue(((FieldProxy)component!).Target);
            public override void SetValue(object? component, object? value)
            {
                var p = (FieldProxy)component!;
                // пустое поле числового столбца: значение не пишем, ячейка перечитывается
                if (value == null && _f.FieldType.IsValueType && Nullable.GetUnderlyingType(_f.FieldType) == null)
                { Dispatcher.CurrentDispatcher
                    .BeginInvoke(new Action(() => p.Raise(Name)), DispatcherPriority.Background); return; }
                // Writing an equal value does nothing, so no change notification and no Edited
                // event fire; Equals compares boxed values, so 2.0 equals 2.0.
                if (Equals(_f.GetValue(p.Target), value)) return;
                _f.SetValue(p.Target, value);
                // Raise comes before Edited, so bound cells show the new value before subscribers
                // such as VehicleItem react with further changes.
                p.Raise(Name);
                p.Edited?.Invoke(p, Name);
            }
        }
    }

    /// <summary>Пара «значение — подпись» для ComboBox. ToString — подпись, чтобы фильтрация по тексту
    /// находила пункт.</summary>
    internal sealed class Option
    {
        public Option(object value, string name, string? hint = null) { Value = value; Name = name; Hint = hint; }
        public object Value { get; }
        public string Name { get; }
        public string? Hint { get; }
        public override string ToString() => Name;
    }

    /// <summary>Пункт чек-листа с галкой.</summary>
    internal sealed class CheckItem : ObservableObject
    {
        private readonly Action<bool> _changed;
        public CheckItem(string name, bool isChecked, Action<bool> changed) { Name = name; _checked = isChecked; _changed = changed; }
        public string Name { get; }
        private bool _checked;
        public bool IsChecked
        {
            get => _checked;
            // The callback runs only when Set reports a real change, so assigning the current
            // value does not call it.
            set { if (Set(ref _checked, value)) _changed(value); }
        }
    }

    /// <summary>Транспортное средство в проекте: характеристики берутся из типа автомобиля, а остальное редактируется.</summary>
    internal sealed class VehicleItem : ObservableObject
    {
        private readonly Func<PavementProject> _project;
        /// <summary>Значение TypeSel для ТС, заданного вручную.</summary>
        public const string CustomType = "custom";

        /// <summary>
        /// Every grid edit reaches P.Edited. When TypeId changes, the catalog name is copied into
        /// the vehicle, and so is the catalog S when one exists for the project's current standard
        /// and load group. After any edit, all computed properties are re-raised.
        /// </summary>
        public VehicleItem(Vehicle v, Func<PavementProject> project)
        {
            Vehicle = v; _project = project;
            P = new FieldProxy(v);
            P.Edited += (_, name) =>
            {
                if (name == nameof(Vehicle.TypeId))
                {
                    var t = VehicleCatalog.Find(v.TypeId);
                    if (t != null) { v.Name = t.Name; P.Raise(nameof(Vehicle.Name)); }
                    if (CatalogS is { } s) v.S = s;
                }
                Refresh();
            };
        }
        public Vehicle Vehicle { get; }
        public FieldProxy P { get; }

        /// <summary>Выбранный тип; для ТС, заданного вручную, — CustomType.</summary>
        public string? TypeSel
        {
            // A null TypeId is shown as the CustomType entry, so the combo always has a selection.
            get => Vehicle.TypeId ?? CustomType;
            set
            {
                // A null from the combo, e.g. typed text that matches no item, is not stored; the
                // current selection is re-announced after binding finishes so the shown item is
                // restored.
                if (value == null) { Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => OnPropertyChanged(nameof(TypeSel))), DispatcherPriority.Background); return; }
                // Written through the descriptor rather than the field so the Edited handler above
                // runs; choosing CustomType stores null.
                P.GetProperties()[nameof(Vehicle.TypeId)]!.SetValue(P, value == CustomType ? null : value);
            }
        }

        /// <summary>Каталоговое давление для текущих Стандарта и Группы нагрузки; для иных пар типа нет.</summary>
        private double? CatalogS => VehicleCatalog.S(Vehicle.TypeId, _project().Standard, _project().LoadGroup);
        /// <summary>
        /// A row is editable when it has no type, or when its type has no catalog pressure for this
        /// project and is not flagged foreign.
        /// </summary>
        public bool IsCustom => Vehicle.TypeId == null || (CatalogS is null && !IsForeign);

        /// <summary>TypeId задан, но такого типа нет или его норма не совпадает с текущим проектом.</summary>
        public bool IsForeign => Vehicle.TypeId is not null && VehicleCatalog.Find(Vehicle.TypeId)?.Standard != _project().Standard;

        public double? S
        {
            // A catalog pressure takes precedence over the stored S; the stored value is shown
            // only when the catalog has none.
            get => CatalogS ?? Vehicle.S;
            // Writes are ignored for rows that are not editable and for a cleared cell.
            set { if (IsCustom && value is { } v) P.GetProperties()[nameof(Vehicle.S)]!.SetValue(P, v); }
        }
        /// <summary>Подсказка к ячейке S: источник давления.</summary>
        public string? SHint => CatalogS is null ? "задан вручную" : VehicleCatalog.Source(_project().Standard, _project().LoadGroup);

        /// <summary>Перечитать вычисляемые свойства строки.</summary>
        public void Refresh() { OnPropertyChanged(nameof(S)); OnPropertyChanged(nameof(IsCustom)); OnPropertyChanged(nameof(SHint)); OnPropertyChanged(nameof(TypeSel)); OnPropertyChanged(nameof(IsForeign)); }
    }

    /// <summary>Доступ к умолчаниям проекта для ячеек, где пустое значение означает «взять нормативный».</summary>
    internal sealed class DefaultValues : INotifyPropertyChanged
    {
        private readonly FieldProxy _p;
        private readonly Func<string, double?> _default;
        /// <summary>
        /// Any field change on the proxy re-raises the indexer, so these cells also refresh when
        /// the object is edited through another column.
        /// </summary>
        public DefaultValues(FieldProxy p, Func<string, double?> def) { _p = p; _default = def; _p.PropertyChanged += (_, _) => Refresh(); }

        public event PropertyChangedEventHandler? PropertyChanged;
        public double? this[string key]
        {
            // A null stored value falls back to the normative default; the result is null only
            // when both are missing.
            get => (double?)Prop(key).GetValue(_p) ?? _default(key);
            set
            {
                // Совпадение с нормативом считается отсутствием переопределения, иначе таблица и Word получили бы разные значения.
                var d = _default(key);
                // The tolerance is relative but never below 1e-9 absolute: with a default of 200,
                // entering 200.0000001 counts as equal and clears the override.
                if (value.HasValue && d is { } x && Math.Abs(value.Value - x) <= 1e-9 * Math.Max(1, Math.Abs(x))) value = null;
                // пустая ячейка уже пуста, писать нечего
                if (value == null && d == null && Prop(key).GetValue(_p) == null) return;
                // Written through the descriptor, so the proxy raises PropertyChanged, which in
                // turn refreshes this indexer through the constructor's subscription.
                Prop(key).SetValue(_p, value);
            }
        }
        public bool IsOverridden(string key) => Prop(key).GetValue(_p) != null;
        public void Refresh() => PropertyChanged?.Invoke(this, new("Item[]"));   // «Item[]» — вычисляемые ячейки
        /// <summary>
        /// The key must name a public field of the target; for an unknown key the collection
        /// returns null and the call that follows throws.
        /// </summary>
        private PropertyDescriptor Prop(string key) => _p.GetProperties()[key]!;
    }

    /// <summary>Подсказки по ключу; для неизвестного ключа — пустая строка.</summary>
    internal sealed class HintMap
    {
        private readonly Dictionary<string, string> _d;
        public HintMap(Dictionary<string, string> d) => _d = d;
        public string this[string key] => _d.TryGetValue(key, out var t) ? t : "";
    }

    /// <summary>Строка таблицы результатов: подпись, значение и признак «выполняется».</summary>
    internal sealed class ResultRow
    {
        public string? Label { get; set; }
        public string? Value { get; set; }
        public bool? Ok { get; set; }
        public bool Strong { get; set; }
    }

    /// <summary>Блок результатов: заголовок, строки, вердикт.</summary>
    internal sealed class ResultSection
    {
        public string? Title { get; set; }
        public string? Subtitle { get; set; }
        public bool? Ok { get; set; }
        /// <summary>
        /// A null Ok gives an empty verdict, used for sections without a pass/fail check.
        /// </summary>
        public string Verdict => Ok == null ? "" : Ok == true ? "Выполнено" : "Не выполнено";
        public List<ResultRow> Rows { get; } = new();
        public List<string> Notes { get; } = new();
        /// <summary>
        /// Returns the section itself so several rows can be added in one chained expression.
        /// </summary>
        public ResultSection Row(string label, string value, bool? ok = null, bool bold = false)
        { Rows.Add(new ResultRow { Label = label, Value = value, Ok = ok, Strong = bold }); return this; }
        public bool HasNotes => Notes.Count > 0;
    }
}
