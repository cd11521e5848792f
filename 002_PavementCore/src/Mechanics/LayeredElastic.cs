using System;
using System.Collections.Generic;

namespace Pavement.Core.Mechanics;

/// <summary>
/// Послойно-упругая система (ПУП) под статической круговой нагрузкой.
/// Интегральное преобразование Ханкеля: базисные функции каждого слоя затухают
/// экспоненциально, поэтому при больших kH переполнения нет.
/// На каждом шаге k решается линейная система условий на поверхности и на контактах слоёв.
/// </summary>
public static class LayeredElastic
{
    // 8-точечная квадратура Гаусса–Лежандра на [-1, 1].
    private static readonly double[] Gx = { -0.9602898564975363, -0.7966664774136267, -0.525532409916329,
        -0.1834346424956498, 0.1834346424956498, 0.525532409916329, 0.7966664774136267, 0.9602898564975363 };
    private static readonly double[] Gw = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873,
        0.362683783378362, 0.362683783378362, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

    /// <summary>
    /// Holds one structure's layer data, normalized by the load radius, and builds the boundary
    /// system for a single value of k.
    /// </summary>
    private sealed class LayerSystem
    {
        public readonly double[] H;        // нормированные толщины (0 у полупространства)
        private readonly double[] _g, _nu;
        private readonly bool[] _smooth;
        private readonly int _n;

        public LayerSystem(IReadOnlyList<ElasticLayer> layers, double a)
        {
            _n = layers.Count;
            H = new double[_n];
            _g = new double[_n];
            _nu = new double[_n];
            _smooth = new bool[_n];
            for (var i = 0; i < _n; i++)
            {
                // Thicknesses are divided by the load radius a. The last layer is the half-space
                // and gets 0. Example: h = 0.30 with a = 0.15 gives H = 2.
                H[i] = i < _n - 1 ? layers[i].H / a : 0;
                // Shear modulus G = E/(2(1 + ν)). E = 3000 with ν = 0.25 gives G = 1200.
                _g[i] = layers[i].E / (2 * (1 + layers[i].Nu));
                _nu[i] = layers[i].Nu;
                _smooth[i] = layers[i].SmoothBelow;
            }
        }

        // ── четыре базисные функции слоя i и их производные ───────────────────

        private void Basis(int i, double k, bool bottom, double[,] phi)
        {
            var hk = k * H[i];
            var z = bottom ? hk : 0.0;
            // Both exponents are never positive inside the layer, so neither term exceeds 1
            // however large kH grows.
            var dn = Math.Exp(z - hk); // exp(-k(h - z))
            var up = Math.Exp(-z);     // exp(-k z)
            // With dn zeroed, only basis functions 2 and 3 carry weight in the half-space, which
            // is why it gets two unknowns.
            if (i == _n - 1) dn = 0;   // в полупространстве растущих решений нет
            // значения
            phi[0, 0] = dn; phi[0, 1] = z * dn; phi[0, 2] = up; phi[0, 3] = z * up;
            // ∂/∂z
            phi[1, 0] = dn; phi[1, 1] = (1 + z) * dn; phi[1, 2] = -up; phi[1, 3] = (1 - z) * up;
            // ∂²/∂z²
            phi[2, 0] = dn; phi[2, 1] = (2 + z) * dn; phi[2, 2] = up; phi[2, 3] = (z - 2) * up;
            // ∂³/∂z³
            phi[3, 0] = dn; phi[3, 1] = (3 + z) * dn; phi[3, 2] = -up; phi[3, 3] = (3 - z) * up;
        }

        /// <summary>
        /// Четыре величины слоя (w0, S, Sz2, Szz), выраженные через базисные функции;
        /// через них записываются условия на поверхности и на контактах.
        /// </summary>
        private void Quantities(int i, double[,] phi, double[,] q)
        {
            var nu = _nu[i];
            var twoG = 2 * _g[i];
            for (var t = 0; t < 4; t++)
            {
                q[0, t] = phi[1, t] / twoG;                                          // w0
                q[1, t] = ((1 - 2 * nu) * phi[2, t] - 2 * (1 - nu) * phi[0, t]) / twoG; // S
                q[2, t] = (1 - nu) * phi[3, t] - (2 - nu) * phi[1, t];                // Sz2
                q[3, t] = nu * phi[2, t] + (1 - nu) * phi[0, t];                      // Szz
            }
        }

        private int Offset(int i) => 4 * i;

        /// <summary>
        /// Unknowns are two for the half-space plus four per finite layer. Rows are two surface
        /// conditions plus four per contact, so the matrix stays square. Three layers give 10.
        /// </summary>
        private int Size => _n == 1 ? 2 : 4 * (_n - 1) + 2;

        /// <summary>Решает систему на шаге k и возвращает неизвестные.</summary>
        public double[] Solve(double k)
        {
            var n = Size;
            var m = new double[n, n];
            var rhs = new double[n];
            var q = new double[4, 4];
            var qp = new double[4, 4];
            var qn = new double[4, 4];
            var phi = new double[4, 4];

            // ── поверхность: сверху нагрузка q = 1 ───────────────────────────
            Basis(0, k, false, phi);
            Quantities(0, phi, q);
            Put(m, 0, 0, q, 2, 1);
            Put(m, 1, 0, q, 3, 1);
            // The unit load enters only the first surface row, scaled by 1/k, and the second
            // surface row has a zero right side. k is never 0 because the quadrature nodes never
            // touch a panel end.
            rhs[0] = -1.0 / k;

            // Rows 0 and 1 are taken by the surface conditions.
            var r = 2;
            for (var i = 0; i < _n - 1; i++)
            {
                Basis(i, k, true, phi);
                Quantities(i, phi, qp);
                Basis(i + 1, k, false, phi);
                Quantities(i + 1, phi, qn);

                // Both branches add exactly four rows per contact. Any other count would leave the
                // system non-square.
                if (_smooth[i])
                {
                    // гладкий контакт: две величины непрерывны,
                    // третья обращается в ноль с каждой стороны
                    foreach (var index in new[] { 1, 2 })
                    {
                        Put(m, r, i, qp, index, 1);
                        Put(m, r, i + 1, qn, index, -1);
                        r++;
                    }
                    Put(m, r, i, qp, 3, 1);
                    r++;
                    Put(m, r, i + 1, qn, 3, 1);
                    r++;
                }
                else
                {
                    for (var t = 0; t < 4; t++)
                    {
                        Put(m, r, i, qp, t, 1);
                        Put(m, r, i + 1, qn, t, -1);
                        r++;
                    }
                }
            }

            return Linear.Solve(m, rhs);
        }

        /// <summary>
        /// The half-space occupies only two columns, filled from basis functions 2 and 3. Sign −1
        /// moves the lower layer to the same side, so a row states continuity across the contact.
        /// </summary>
        private void Put(double[,] m, int row, int layer, double[,] q, int qi, double sign)
        {
            var halfSpace = layer == _n - 1;
            var o = Offset(layer);
            if (halfSpace)
            {
                m[row, o] += sign * q[qi, 2];     // Q3
                m[row, o + 1] += sign * q[qi, 3]; // Q4
            }
            else
            {
                for (var t = 0; t < 4; t++)
                    m[row, o + t] += sign * q[qi, t];
            }
        }

        /// <summary>Подынтегральный множитель радиального напряжения на подошве слоя i.</summary>
        public double RadialSum(double k, int i)
        {
            // The whole system is solved again for every k.
            var sol = Solve(k);
            var phi = new double[4, 4];
            Basis(i, k, true, phi);
            var nu = _nu[i];
            double s = 0;
            var o = 4 * i;
            for (var t = 0; t < 4; t++)
                s += (2 * nu * phi[3, t] + (1 - 2 * nu) * phi[1, t]) * sol[o + t];
            return k * s;
        }

        /// <summary>Подынтегральный множитель вертикального перемещения поверхности.</summary>
        public double SurfaceW(double k)
        {
            var sol = Solve(k);
            var phi = new double[4, 4];
            var q = new double[4, 4];
            Basis(0, k, false, phi);
            Quantities(0, phi, q);
            double w = 0;
            // A lone half-space has only two unknowns, matched to basis functions 2 and 3.
            if (_n == 1)
                w = q[1, 2] * sol[0] + q[1, 3] * sol[1];
            else
                for (var t = 0; t < 4; t++)
                    w += q[1, t] * sol[t];
            return w;
        }
    }

    // ── прогиб ────────────────────────────────────────────────────────────────

    /// <summary>
    /// Прогиб в центре кругового пятна радиуса a при давлении p. Из подынтегрального
    /// выражения вычитается решение для однородного полупространства верхнего слоя,
    /// а его вклад добавляется отдельно.
    /// </summary>
    public static double CenterDeflection(IReadOnlyList<ElasticLayer> layers, double p, double a)
    {
        var top = layers[0];
        var g1 = top.E / (2 * (1 + top.Nu));
        // Closed form for one half-space: p·a·(1 − ν)/G, which equals 2·p·a·(1 − ν²)/E.
        if (layers.Count == 1)
            return p * a * (1 - top.Nu) / g1;

        var sys = new LayerSystem(layers, a);
        // The range shrinks as the top layer thickens, and the 1e-6 floor keeps a zero thickness
        // from dividing by zero. H0 = 2 gives kMax = 20, or 80 panels.
        var kMax = 40.0 / Math.Max(sys.H[0], 1e-6);
        // The subtracted term is the half-space part of the integrand. Because J1 integrates to 1
        // over [0, ∞), it is added back as the separate (1 − ν)/G, and only the layered difference
        // is integrated numerically.
        double w = Integrate(k => (sys.SurfaceW(k) - (1 - top.Nu) / (g1 * k)) * Bessel.J1(k), kMax);
        var compliance = (1 - top.Nu) / g1;
        return p * a * (compliance + w);
    }

    /// <summary>Радиальное напряжение в центре на подошве слоя при давлении p.</summary>
    public static double RadialStressAtBottom(IReadOnlyList<ElasticLayer> layers, int layer, double p, double a)
    {
        var sys = new LayerSystem(layers, a);
        double hSum = 0;
        for (var i = 0; i <= layer; i++) hSum += sys.H[i];
        // The range is set by the depth to the bottom of the chosen layer.
        var kMax = 50.0 / Math.Max(hSum, 1e-6);
        double sigma = Integrate(k => sys.RadialSum(k, layer) / 2 * Bessel.J1(k), kMax);
        return p * sigma;
    }

    /// <summary>
    /// Прогиб, усреднённый по пятну нагрузки радиуса a, при давлении p.
    /// Вклад однородного полупространства верхнего слоя учитывается отдельно.
    /// </summary>
    public static double MeanDeflection(IReadOnlyList<ElasticLayer> layers, double p, double a)
    {
        var top = layers[0];
        var g1 = top.E / (2 * (1 + top.Nu));
        // The same constant appears in EquivalentModulus. Both must stay equal so the mean-based
        // modulus inverts this deflection.
        var baseline = 1.6976527263135504 * (1 - top.Nu * top.Nu) / top.E;

        if (layers.Count == 1)
            return p * a * baseline;

        var sys = new LayerSystem(layers, a);
        var kMax = 40.0 / Math.Max(sys.H[0], 1e-6);
        var integral = Integrate(k =>
        {
            var s = sys.SurfaceW(k) - (1 - top.Nu) / (g1 * k);
            return s * 2 * Bessel.J1(k) * Bessel.J1(k) / k;
        }, kMax);
        return p * a * (baseline + integral);
    }

    /// <summary>
    /// Эквивалентный модуль: модуль однородного полупространства с тем же прогибом.
    /// </summary>
    public static double EquivalentModulus(IReadOnlyList<ElasticLayer> layers, double a, bool mean = false)
    {
        // With p = 1 both formulas invert the single-layer deflection, so a one-layer structure
        // returns its own E.
        var nu = layers[0].Nu;
        if (mean)
            return 1.6976527263135504 * (1 - nu * nu) * a / MeanDeflection(layers, 1, a);
        var w = CenterDeflection(layers, 1, a);
        return 2 * (1 - nu * nu) * a / w;
    }

    /// <summary>Интегрирование по Гауссовой квадратуре на [0, kMax] с разбиением по шагу 0.25.</summary>
    private static double Integrate(Func<double, double> f, double kMax)
    {
        // kMax is rounded up to whole panels of 0.25, so integration can run up to 0.25 past it.
        // kMax = 20.1 gives 81 panels and 648 evaluations, each solving a linear system.
        var panels = (int)Math.Ceiling(kMax / 0.25);
        double sum = 0;
        for (var p = 0; p < panels; p++)
        {
            var a = p * 0.25 + 0.125;
            const double h = 0.125;
            for (var i = 0; i < 8; i++)
                sum += Gw[i] * f(a + h * Gx[i]);
        }
        // sum·0.25/2 is the sum times the half-width 0.125.
        return sum * 0.25 / 2;
    }
}
