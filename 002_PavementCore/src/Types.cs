/*
 * Plain mutable data holders for a pavement design: the subgrade, the traffic with its vehicle
 * list, the design wheel load, and the input record that groups them with category, type, standard
 * and zone. Defaults come from field initializers. Because Load builds its presets as new objects,
 * each DesignInput starts with its own A115 instance.
 */
using System.Collections.Generic;

namespace Pavement.Core
{
    /// <summary>Грунт земляного полотна.</summary>
    public sealed class Subgrade
    {
        public string Name;
        public double E;
        public double C;
        public double Phi;
        public double CStatic;
        public double PhiStatic;
        public double Kd = 1.0;
    }

    /// <summary>Автомобиль из состава движения.</summary>
    public sealed class Vehicle
    {
        public string TypeId;
        public string Name;
        public double N;
        public double S;
    }

    public sealed class Traffic
    {
        public bool LastYear = true;
        public double? Np;
        /// <summary>Одностороннее движение.</summary>
        public bool OneWay;
        /// <summary>Число полос движения.</summary>
        public int Lanes = 2;
        /// <summary>f_pol, задаваемый вручную.</summary>
        public double? FPol;
        public double Q = 1.0;
        /// <summary>k_n, задаваемый вручную.</summary>
        public double? Kn;
        public List<Vehicle> Vehicles = new List<Vehicle>();
        public int Tsl = 24;
        public double Trdg = 125;
    }

    /// <summary>Расчётная нагрузка.</summary>
    public sealed class Load
    {
        public double Axle;     // A, кН
        public double P;        // p, МПа
        public double D;        // D, см
        public double DStatic;  // D₀, см

        /// <summary>
        /// Expression-bodied, so each read returns a fresh object that callers may modify.
        /// </summary>
        public static Load A10 => new Load { Axle = 100.0, P = 0.6, D = 37.1, DStatic = 32.6 };
        public static Load A115 => new Load { Axle = 115.0, P = 0.8, D = 34.5, DStatic = 30.3 };

        /// <summary>Нагрузка по осевой нагрузке и давлению: D₀ по площади отпечатка колеса, D = √1.3·D₀.</summary>
        public static Load Custom(double axleKn, double p)
        {
            // Half the axle load goes to one wheel, and D₀ is rounded to 0.1 before D is derived
            // from it. For 100 kN at 0.6, a = 50, D₀ = √(2000/(π·0.6)) ≈ 32.57 → 32.6, and D =
            // √1.3·32.6 ≈ 37.17 → 37.2.
            double a = axleKn / 2.0, d0 = System.Math.Round(System.Math.Sqrt(40.0 * a / (System.Math.PI * p)), 1);
            return new Load { Axle = axleKn, P = p, DStatic = d0, D = System.Math.Round(System.Math.Sqrt(1.3) * d0, 1) };
        }

        public double Kv = 0.85;
    }

    /// <summary>Исходные данные расчёта дорожной одежды.</summary>
    public sealed class DesignInput
    {
        public RoadCategory Category = RoadCategory.IV;
        public PavementType Type;
        public Standard Standard;
        public int Zone = 2;

        public List<Layer> Layers = new List<Layer>();
        public Subgrade Subgrade = new Subgrade();
        public Traffic Traffic = new Traffic();
        public Load Load = Load.A115;

        public double? Kn;
        public double? KprElastic;
        public double? KprShear;

        public bool StaticCheck;
        public bool Kpr1ForLowTraffic;
    }
}
