using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Pavement.Core.Catalog;

namespace Pavement.Core.Project
{
    /// <summary>Расчётная нагрузка: группы ГОСТ (А-10, А-11,5), ОДН (А1–А3) или заданная вручную.</summary>
    public enum LoadGroup { A10, A115, A1, A2, A3, CustomVehicle }

    /// <summary>Откуда берутся характеристики слоя.</summary>
    public enum LayerSource { Asphalt, Material, Granular, Custom }

    /// <summary>
    /// Исходные данные расчёта (файл *.ckdo). Public fields, because the window edits them through
    /// FieldProxy; a null double? means «по нормам».
    /// </summary>
    public sealed class PavementProject
    {
        public string ObjectName, Section, Author;
        public Standard Standard;
        public RoadCategory Category = RoadCategory.IV;
        public PavementType Type;
        public int Zone = 2, Subzone = 1, MoistureScheme = 1;

        public double? Kn, KprElastic, KprShear;
        public bool StaticCheck, Kpr1ForLowTraffic;

        // Нагрузка и движение
        public LoadGroup LoadGroup = LoadGroup.A115;
        public double CustomAxle = 100, CustomPressure = 0.6;
        public double Kv = 0.85;
        public List<Vehicle> Vehicles = new List<Vehicle>();
        public bool LastYear = true, OneWay;
        public double? Np, FPol, KnTraffic;
        public int Lanes = 2, Tsl = 24;
        public double Q = 1.0, Trdg = 125;

        // Конструкция
        public List<ProjectLayer> Layers = new List<ProjectLayer>();
        public ProjectSubgrade Subgrade = new ProjectSubgrade();
        public bool CutOrLowFill;
        public Relief Relief;
        public List<MoistureMeasure> MoistureMeasures = new List<MoistureMeasure>();

        // Морозоустойчивость
        public bool CheckFrost = true, OdnRefinedFrost;
        public HeavingGroup HeavingGroup;
        public double LAllowed = 4.0, StabilizedThickness;
        public double? ZFreeze, ZFreezeAverage, GroundwaterDepth;
        public double OdnIsoline = 5;
        public double? FrostLayerLambda;
        public ThermalSand FrostLayerSand = ThermalSand.Medium;

        // Осушение
        public bool CheckDrainage = true, Drying = true, TwoSlope = true, HighEmbankmentNonSilty, MedianStrip;
        public DrainSand DrainSand = DrainSand.Medium;
        public double Kf = 2.0, Porosity = 0.32, Slope = 0.02, Width = 7.0, PathLength = 5.0, Kvog = 1.0;
        public List<InflowMeasure> InflowMeasures = new List<InflowMeasure>();

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>Сохранение в файл *.ckdo (JSON).</summary>
        public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this, Json));

        /// <summary>Чтение файла *.ckdo; файл, не являющийся исходными данными, — InvalidDataException.</summary>
        public static PavementProject Load(string path) => Parse(File.ReadAllText(path));

        static PavementProject Parse(string text)
        {
            PavementProject p;
            try { p = JsonSerializer.Deserialize<PavementProject>(text, Json); }
            catch (JsonException ex) { throw new InvalidDataException("Файл не является исходными данными дорожной одежды.", ex); }
            if (p?.Layers == null || p.Subgrade == null || p.Vehicles == null || p.MoistureMeasures == null || p.InflowMeasures == null)
                throw new InvalidDataException("Файл не является исходными данными дорожной одежды.");
            return p;
        }

        /// <summary>Глубокая копия.</summary>
        public PavementProject Clone() => Parse(JsonSerializer.Serialize(this, Json));
    }

    /// <summary>Слой конструкции в исходных данных.</summary>
    public sealed class ProjectLayer
    {
        public string Name;
        public double H;
        public double? CalcH;
        public LayerSource Source;
        public LayerKind Kind;
        /// <summary>null — по положению слоя в конструкции.</summary>
        public AsphaltCourse? Course;
        public string CatalogId;
        public AsphaltMix Mix;
        public Binder Binder = Binder.Bnd70_100;
        public bool Nmr16 = true, WideRange;
        public OdnMix OdnMix;
        public OdnBinder OdnBinder;
        public int OdnMark = 1;
        public double? E, EShear, EBend, EStatic, Gamma, R0, M, Alpha, C, Phi, CStatic, PhiStatic, Kd, K2, Lambda;

        /// <summary>All fields are values or strings, so a memberwise copy is a deep copy.</summary>
        public ProjectLayer Clone() => (ProjectLayer)MemberwiseClone();
    }

    /// <summary>Грунт рабочего слоя земляного полотна.</summary>
    public sealed class ProjectSubgrade
    {
        public SoilKind Soil = SoilKind.LightLoam;
        /// <summary>Коэффициент уплотнения.</summary>
        public double Compaction = 0.98;
        /// <summary>Расчётная влажность, доли Wт; null — по формуле.</summary>
        public double? Moisture, MoistureActual;
        /// <summary>Вид песка несвязного грунта.</summary>
        public string GranularId;
        public double? E, C, Phi, CStatic, PhiStatic, Kd;
    }

    /// <summary>Результат расчёта проекта.</summary>
    public sealed class ProjectResult
    {
        public PavementProject Project;
        public DesignInput Input;
        public List<string> Errors = new List<string>();
        public DesignResult Design;
        public FrostResult Frost;
        public double? Wp;
        public List<string> Notes = new List<string>();
        public DrainageResult Drainage;
        /// <summary>Толщина песчаных слоёв, см.</summary>
        public double DrainLayerThickness;
        public MoistureResult Moisture;

        /// <summary>Общая толщина одежды, см.</summary>
        public double TotalThickness => Project.Layers.Sum(l => l.H);
        /// <summary>Песчаные слои не тоньше требуемого дренирующего (HRequired в м).</summary>
        public bool DrainageOk => Drainage == null || Drainage.NotRequired || DrainLayerThickness >= Drainage.HRequired * 100 - 1e-9;
        public bool Ok => Errors.Count == 0 && Design != null && Design.Ok && (Frost == null || Frost.Ok) && DrainageOk;
    }
}
