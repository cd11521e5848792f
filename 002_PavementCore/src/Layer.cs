namespace Pavement.Core;

public sealed class Layer
{
    public string Name;
    public double H;
    public double? CalcH;
    public LayerKind Kind;

    /// <summary>E, Н/мм² — основной модуль слоя.</summary>
    public double E;
    /// <summary>Модуль для расчёта на сдвиг; если не задан — E.</summary>
    public double? EShear;
    /// <summary>Модуль для расчёта на изгиб; если не задан — E.</summary>
    public double? EBend;
    /// <summary>Статический модуль упругости; если не задан — модуль для расчёта на сдвиг.</summary>
    public double? EStatic;

    /// <summary>γ — удельный вес.</summary>
    public double Gamma;
    public double R0;
    public double M;
    /// <summary>α, 1/°C — температурный коэффициент линейного расширения.</summary>
    public double Alpha;

    /// <summary>Вид асфальтобетонного слоя.</summary>
    public AsphaltCourse Course;
    public double? K2;

    /// <summary>C, МПа — сцепление.</summary>
    public double C;
    /// <summary>φ, ° — угол внутреннего трения.</summary>
    public double Phi;
    public double CStatic;
    public double PhiStatic;

    /// <summary>
    /// Falls back to H when no calculation thickness is given.
    /// </summary>
    public double HCalc => CalcH ?? H;
    public double EShearV => EShear ?? E;
    public double EBendV => EBend ?? E;
    /// <summary>
    /// Chain of fallbacks: EStatic, then EShear, then E.
    /// </summary>
    public double EStaticV => EStatic ?? EShearV;

    /// <summary>
    /// A default of 1.0 leaves values unchanged wherever Kd is used as a factor.
    /// </summary>
    public double Kd = 1.0;
}
