namespace Pavement.Core.Mechanics
{
    /// <summary>Слой упругой многослойной системы.</summary>
    /// <param name="e">Модуль упругости слоя, МПа.</param>
    /// <param name="nu">Коэффициент Пуассона.</param>
    /// <param name="h">Толщина слоя; по умолчанию 0.</param>
    /// <param name="smoothBelow">Вид контакта с подстилающим слоем: true — гладкий, false — жёсткий.</param>
    public sealed class ElasticLayer
    {
        public double E;
        public double Nu;
        public double H;
        public bool SmoothBelow;

        /// <summary>
        /// Values are stored as given with no range check. Zero or negative E or Nu pass through
        /// unchanged. The default contact is rigid.
        /// </summary>
        public ElasticLayer(double e, double nu, double h = 0, bool smoothBelow = false)
        {
            E = e; Nu = nu; H = h; SmoothBelow = smoothBelow;
        }
    }
}
