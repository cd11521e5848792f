/*
 * Holds one design vehicle type, with an id, display name, standard, two numeric parameters and an
 * optional remark.
 */
namespace Pavement.Core.Catalog
{
    /// <summary>Расчётный тип автомобиля.</summary>
    public sealed class VehicleType
    {
        public string Id;
        public string Name;
        public Standard Standard;
        public double S10;
        public double S115;
        public string? Remark;
        public override string ToString() => Name;
    }
}
