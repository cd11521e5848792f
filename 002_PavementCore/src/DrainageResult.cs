/*
 * Carries the outputs of a drainage-layer calculation as plain public fields, including the figure
 * number used, a flag and reason when the layer is not required, and a Notes list that starts
 * empty so callers can append without a null check.
 */
using System.Collections.Generic;

namespace Pavement.Core
{
    /// <summary>Результат расчёта дренирующего слоя.</summary>
    public sealed class DrainageResult
    {
        public double Q;
        public double QDay;
        public double Kpik;
        public double Kg;
        public double Kvog;
        public double Kr;
        public double Qp;
        public double QLinear;
        public double Ratio;
        public double A;
        public double HSat;
        public double HCap;
        public double HCalc;
        public double HRequired;
        public double PhiWinter;
        public int Figure;        // номер рисунка
        public bool NotRequired;  // устройство не требуется
        public string NotRequiredReason;
        public List<string> Notes = new List<string>();
    }
}
