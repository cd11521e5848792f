using System.Collections.Generic;

namespace Pavement.Core
{
    /// <summary>Слой конструкции для теплотехнического расчёта: толщина в см и теплопроводность λ Вт/(м·К).</summary>
    public sealed class ThermalLayer
    {
        public string Name;
        /// <summary>
        /// H is in centimetres but Lambda is per metre, so the h/λ term needs H in metres: 10 cm at
        /// λ = 2.0 gives 0.05.
        /// </summary>
        public double H;
        public double Lambda;
    }

    /// <summary>Исходные данные теплотехнического расчёта по ОДН 218.046-01.</summary>
    public sealed class OdnThermalInput
    {
        /// <summary>Вид грунта земляного полотна.</summary>
        public SoilKind Soil;
        /// <summary>Глубина залегания грунтовых вод, м.</summary>
        public double? GroundwaterDepth;
        /// <summary>Начальная толщина, см.</summary>
        public double InitialThickness;
        /// <summary>Изолиния.</summary>
        public double Isoline = 5;
        /// <summary>Группа грунта по пучинистости.</summary>
        public HeavingGroup Group = HeavingGroup.III;
        /// <summary>Схема увлажнения.</summary>
        public int MoistureScheme = 3;
        /// <summary>Дорожно-климатическая зона.</summary>
        public int Zone = 2;
        /// <summary>Подзона дорожно-климатической зоны.</summary>
        public int Subzone = 1;
        /// <summary>Срок службы дорожной одежды, лет.</summary>
        public int ServiceYears = 20;
        /// <summary>Допускаемое морозное пучение, см.</summary>
        public double LAllowed = 4.0;
        /// <summary>Слои конструкции дорожной одежды, сверху вниз.</summary>
        public List<ThermalLayer> Layers = new List<ThermalLayer>();
        /// <summary>Теплопроводность промерзающего грунта, Вт/(м·К).</summary>
        public double LambdaFrostLayer = 2.175;
    }

    /// <summary>Один шаг итерационного расчёта для одной изолинии.</summary>
    public sealed class OdnThermalStep
    {
        /// <summary>Принятая толщина защитного слоя до шага, см.</summary>
        public double HmzAssumed;
        /// <summary>Толщина дорожной одежды, см.</summary>
        public double Hod;
        /// <summary>h_у, см; может отсутствовать (<c>null</c>).</summary>
        public double? Hy;
        /// <summary>Коэффициент C_p.</summary>
        public double Cp;
        /// <summary>Интервал, по которому берутся X и <see cref="Hpr"/>.</summary>
        public string Interval;
        /// <summary>Коэффициент X.</summary>
        public double X;
        /// <summary>Глубина промерзания h_пр, см.</summary>
        public double Hpr;
        /// <summary>Термическое сопротивление слоёв, м·°C/Вт.</summary>
        public double Rpr;
        /// <summary>Требуемое термическое сопротивление, м·°C/Вт.</summary>
        public double Rtr;
        /// <summary>Толщина защитного слоя по результату шага, см.</summary>
        public double Hmz;
    }

    /// <summary>Итерации расчёта на одну изолинию.</summary>
    public sealed class OdnThermalIsoline
    {
        /// <summary>Номер изолинии.</summary>
        public int Number;
        public double Spuch;
        public double Kod;
        public double Kuvl;
        /// <summary>Все шаги итерационного расчёта для данной изолинии.</summary>
        public List<OdnThermalStep> Steps = new List<OdnThermalStep>();

        /// <summary>Последний шаг итерации.</summary>
        public OdnThermalStep Last => Steps[Steps.Count - 1];
        /// <summary>Толщина защитного слоя по последнему шагу, см.</summary>
        public double Hmz => Last.Hmz;
    }

    /// <summary>Результат теплотехнического расчёта по ОДН 218.046-01.</summary>
    public sealed class OdnThermalResult
    {
        public double R0;
        public double Delta;
        public double LambdaFrostLayer;
        public double Isoline;
        public List<ThermalLayer> Layers;
        /// <summary>
        /// The list starts empty. Last and Hmz throw on an isoline whose Steps list is empty, so
        /// each isoline added here needs at least one step.
        /// </summary>
        public List<OdnThermalIsoline> Isolines = new List<OdnThermalIsoline>();
        /// <summary>Итоговая толщина защитного слоя, см.</summary>
        public double Hmz;
        /// <summary>
        /// Starts as an empty list, so it is never null unless it is reassigned.
        /// </summary>
        public List<string> Notes = new List<string>();
    }
}
