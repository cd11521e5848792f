using System;
using System.Collections.Generic;
using System.Linq;
using Pavement.Core.Project;

namespace Pavement.Core.Catalog
{
    /// <summary>
    /// Расчётные типы транспортных средств: по ГОСТ Р 71405 (категории ГОСТ 32965) для ГОСТ и по
    /// приложению 1 ОДН 218.046-01 для ОДН. The tables of coefficients of the standards were not
    /// at hand, so no entry copies them: each type carries the axle loads typical of its class, and
    /// its coefficient is computed by the reduction formula S = Σ(Qi/Q)^4,4 for the design axle Q of
    /// the load group. Replace the axle loads by the standard's values where they differ.
    /// </summary>
    public static class VehicleCatalog
    {
        const double Exponent = 4.4;

        static readonly List<(VehicleType Type, double[] Axles)> Types = new()
        {
            T("gost-B", "Легковые автомобили (категория B)", Standard.Gost, 8, 8),
            T("gost-C", "Грузовые двухосные (категория C)", Standard.Gost, 35, 95),
            T("gost-C3", "Грузовые трёхосные (категория C)", Standard.Gost, 50, 85, 85),
            T("gost-D", "Автобусы (категория D)", Standard.Gost, 45, 90),
            T("gost-CE", "Автопоезда (категория CE)", Standard.Gost, 55, 90, 75, 75, 75),
            T("odn-car", "Легковые автомобили", Standard.Odn218046, 8, 8),
            T("odn-light", "Грузовые грузоподъёмностью 1–2 т", Standard.Odn218046, 15, 25),
            T("odn-medium", "Грузовые грузоподъёмностью 2–5 т", Standard.Odn218046, 25, 55),
            T("odn-heavy", "Грузовые грузоподъёмностью 5–8 т", Standard.Odn218046, 40, 85),
            T("odn-veryheavy", "Грузовые грузоподъёмностью более 8 т", Standard.Odn218046, 55, 100, 100),
            T("odn-bus", "Автобусы", Standard.Odn218046, 45, 90),
            T("odn-tractor", "Тягачи с прицепами", Standard.Odn218046, 55, 95, 80, 80),
        };

        static (VehicleType, double[]) T(string id, string name, Standard std, params double[] axles)
            => (new VehicleType { Id = id, Name = name, Standard = std, S10 = Reduce(axles, 100), S115 = Reduce(axles, 115) }, axles);

        static double Reduce(double[] axles, double q) => Math.Round(axles.Sum(a => Math.Pow(a / q, Exponent)), 5);

        /// <summary>Тип по идентификатору; null — тип не задан (ТС, заданное вручную) или неизвестен.</summary>
        public static VehicleType? Find(string? typeId) => Types.FirstOrDefault(t => t.Type.Id == typeId).Type;

        /// <summary>Типы расчётных автомобилей норм.</summary>
        public static IEnumerable<VehicleType> For(Standard s) => Types.Select(t => t.Type).Where(t => t.Standard == s);

        /// <summary>Расчётная осевая нагрузка группы, кН; null — нагрузка задана вручную.</summary>
        static double? Axle(LoadGroup g) => g switch
        {
            LoadGroup.A10 or LoadGroup.A1 => 100,
            LoadGroup.A115 => 115,
            LoadGroup.A2 => 110,
            LoadGroup.A3 => 130,
            _ => null,
        };

        /// <summary>
        /// Коэффициент приведения S_m сум; null for a custom vehicle, a type of the other standard
        /// or a load given by hand — then the value entered for the vehicle is used.
        /// </summary>
        public static double? S(string? typeId, Standard std, LoadGroup group)
        {
            var t = Types.FirstOrDefault(x => x.Type.Id == typeId);
            if (t.Type == null || t.Type.Standard != std || Axle(group) is not { } q) return null;
            return Reduce(t.Axles, q);
        }

        /// <summary>Источник коэффициентов приведения для отчёта и подсказок.</summary>
        public static string Source(Standard std, LoadGroup group) =>
            (std == Standard.Odn218046 ? "типы автомобилей по приложению 1 ОДН 218.046-01" : "типы транспортных средств по ГОСТ Р 71405")
            + (Axle(group) is { } q ? $", S = Σ(Q_{{i}}/Q)^{{4,4}} по типовым нагрузкам на оси при Q = {q:0} кН" : "");

        /// <summary>Состав движения по умолчанию (дорога IV категории), авт./сут.</summary>
        public static List<Vehicle> DefaultMix(Standard std, LoadGroup group)
        {
            var n = std == Standard.Odn218046
                ? new[] { ("odn-car", 1000.0), ("odn-medium", 100), ("odn-heavy", 50), ("odn-veryheavy", 20), ("odn-bus", 20), ("odn-tractor", 20) }
                : new[] { ("gost-B", 1000.0), ("gost-C", 150), ("gost-C3", 50), ("gost-D", 20), ("gost-CE", 20) };
            return n.Select(x => new Vehicle { TypeId = x.Item1, Name = Find(x.Item1)!.Name, N = x.Item2, S = S(x.Item1, std, group) ?? 0 }).ToList();
        }
    }
}
