namespace Pavement.Core.Catalog
{
    /// <summary>Строка каталога — материал, который выбирают в таблице слоёв.</summary>
    public sealed class Material
    {
        public string Id;
        public string Group;
        public string Name;
        public LayerKind Kind;
        public double E;                     // МПа
        public double Gamma;                 // кН/м3
        public string Remark;
        public Standard Standard;

        /// <summary>
        /// Returns Name, so anything that formats the entry as a string shows the material name.
        /// </summary>
        public override string ToString() => Name;
    }
}
