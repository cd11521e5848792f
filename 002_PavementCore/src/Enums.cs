namespace Pavement.Core
{
    /// <summary>
    /// Нормы расчёта. Gost is value 0, the default that catalogue entries made without a standard
    /// keep.
    /// </summary>
    public enum Standard { Gost, Odn218046 }

    /// <summary>Категория дороги. OdnNorms indexes by (int)cat and Drainage compares categories, so
    /// the order IA…V is fixed.</summary>
    public enum RoadCategory { IA, IB, IC, II, III, IV, V }

    /// <summary>Тип дорожной одежды.</summary>
    public enum PavementType { Capital, Lightweight, Transitional }

    /// <summary>Вид материала слоя.</summary>
    public enum LayerKind { Asphalt, OrganicBound, InorganicBound, Unbound, Granular }

    /// <summary>Назначение асфальтобетонного слоя.</summary>
    public enum AsphaltCourse { Top, Intermediate, Lower }

    /// <summary>Грунт рабочего слоя. SoilCatalog and Frost compare by value: loams and clay from
    /// LightLoam (6) on.</summary>
    public enum SoilKind
    {
        Sand, SiltySand, LightCoarseSandyLoam, LightSandyLoam, SiltySandyLoam, HeavySiltySandyLoam,
        LightLoam, HeavyLoam, LightSiltyLoam, HeavySiltyLoam, Clay,
    }

    /// <summary>Песок дренирующего слоя.</summary>
    public enum DrainSand { Coarse, Medium, Fine }

    /// <summary>Мероприятия, снижающие приток воды в дренирующий слой.</summary>
    public enum InflowMeasure { ShoulderStrengthening, MonolithicUpTo5, MonolithicBaseHighAir }

    /// <summary>Группа грунта по пучинистости: None — I (непучинистый), II…V — 1…4 (OdnThermal
    /// reads the table column as (int)g − 1). The names are frost.csv curve keys.</summary>
    public enum HeavingGroup { None, II, III, IV, V }

    /// <summary>Песок морозозащитного слоя (λмз).</summary>
    public enum ThermalSand { Coarse, Medium, Fine, Silty }

    /// <summary>Мероприятия по снижению расчётной влажности (Δ2).</summary>
    public enum MoistureMeasure
    {
        MonolithicGranular, MonolithicSandyLoam, MonolithicLoam, ShouldersBound, ShouldersStone,
        PipeDrainage, Waterproofing, HighCompaction,
    }
}

namespace Pavement.Core.Catalog
{
    /// <summary>Асфальтобетон по ОДН 218.046-01; OdnCatalog relies on this order.</summary>
    public enum OdnMix
    {
        HighDense, DenseA, DenseB, DenseV, DenseG, DenseD,
        PorousCoarse, PorousFine, PorousSand, HighPorousCoarse, HighPorousFine, HighPorousSand,
        ColdB, ColdV, ColdG, ColdD,
    }

    /// <summary>Марка битума БНД, 0…4 in this order (OdnCatalog indexes by value).</summary>
    public enum OdnBinder { B40_60, B60_90, B90_130, B130_200, B200_300 }

    /// <summary>Крупность песка.</summary>
    public enum SandSize { Coarse, Medium, Fine }

    /// <summary>Рельеф местности.</summary>
    public enum Relief { Plain, Foothill, Mountain }

    /// <summary>Асфальтобетонная смесь по ГОСТ Р.</summary>
    public enum AsphaltMix { Dense, Sma }

    /// <summary>Вяжущее асфальтобетона.</summary>
    public enum Binder
    {
        Pg34_46, Pg46_58, Pg58_70, Pg70_82, Bnd130_200, Bnd100_130, Bnd70_100, Bnd50_70,
        Pbv130, Pbv90, Pbv60, Pbv40,
    }
}
