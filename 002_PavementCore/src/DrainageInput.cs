/*
 * Holds the inputs for a drainage-layer calculation as public mutable fields with ready defaults,
 * such as filtration coefficient 2.0 m/day, porosity 0.32, cross slope 0.02 and width 7.0, so a
 * caller only sets what differs; Measures starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Pavement.Core
{
    /// <summary>Исходные данные расчёта дренирующего слоя.</summary>
    public sealed class DrainageInput
    {
        public SoilKind Soil;
        public int Zone = 2;
        public int MoistureScheme = 1;
        public bool HighEmbankmentNonSilty;
        public bool MedianStrip;
        public Standard Standard;
        public RoadCategory Category = RoadCategory.IV;
        public bool Drying = true;
        public DrainSand Sand = DrainSand.Medium;
        public double Kf = 2.0;               // коэффициент фильтрации дренирующего слоя, м/сут
        public double Porosity = 0.32;        // n
        public double Slope = 0.02;           // поперечный уклон
        public double Width = 7.0;
        public double PathLength = 5.0;
        public bool TwoSlope = true;
        public double Kvog = 1.0;
        public List<InflowMeasure> Measures = new List<InflowMeasure>();
    }

}
