/*
 * Turns a ProjectResult into an ordered list of titled sections for display. Input errors come
 * first, then load and traffic, elastic deflection, shear, bending, frost resistance, drainage and
 * material notes. Each section appears only when its part of the result is present. Subtitles cite
 * GOST 33133 clauses unless the project standard is Odn218046, which switches them to the ODN
 * references. Section and row Ok flags carry the pass or fail verdicts, and all numbers are
 * formatted in Russian culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pavement.Core;
using Pavement.Core.Project;

namespace Pavement.Acad.UI;

/// <summary>Сборка разделов итога расчёта и проверок (ГОСТ 33133 разделы 7–11 / ОДН 218.1.016-2011 разделы 3–5).</summary>
internal static class ResultFormatter
{
    /// <summary>
    /// The ru-RU culture writes a decimal comma, so 1.5 becomes "1,5".
    /// </summary>
    static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// The default "0.###" keeps up to three decimals and drops trailing zeros, so 2.10 gives
    /// "2,1".
    /// </summary>
    static string F(double v, string fmt = "0.###") => v.ToString(fmt, Ru);

    internal static string IsolineName(double n)
    {
        string[] roman = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
        // The 1e-9 tolerance treats values within rounding noise of a whole number as that number.
        // For n = 2.5, lo = 2 and hi = 3, giving "2,5 (между II и III)", while n = 3 gives "III".
        // The roman lookup needs n between 1 and 10.
        int lo = (int)System.Math.Floor(n + 1e-9), hi = (int)System.Math.Ceiling(n - 1e-9);
        return lo == hi ? roman[lo - 1] : $"{F(n, "0.##")} (между {roman[lo - 1]} и {roman[hi - 1]})";
    }

    public static List<ResultSection> Build(ProjectResult r)
    {
        var list = new List<ResultSection>();
        // The odn flag decides which reference text R returns for every subtitle and label below.
        bool odn = r.Project.Standard == Standard.Odn218046;
        string R(string gost, string odnRef) => odn ? odnRef : gost;

        // Input errors form a failed section, with each message as a row that has an empty label.
        if (r.Errors.Count > 0)
        {
            var bad = new ResultSection { Title = "Исходные данные", Ok = false };
            foreach (var e in r.Errors) bad.Row("", e);
            list.Add(bad);
        }

        if (r.Design is { } d)
        {
            // The load and traffic section is always added when a design exists, so the list is
            // never empty by the time warnings are appended further down.
            var t = d.Traffic;
            // разд. 7 ГОСТ 33133 (п. 3.20–3.23 ОДН 218.1.016-2011)
            list.Add(new ResultSection { Title = "Нагрузка и интенсивность движения", Subtitle = R("Раздел 7, формулы 3–7", "п. 3.20–3.23, формулы 3.5–3.8") }
                .Row("Расчётная нагрузка", $"{F(r.Input.Load.Axle, "0.###")} кН, p = {F(r.Input.Load.P, "0.###")} МПа, D = {F(r.Input.Load.D, "0.###")} см")
                .Row("Приведённая интенсивность Np", F(t.Np, "0.##") + " ед./сут")
                .Row("Суммарное число приложений ΣNp", F(t.SumNp, "N0"), bold: true)
                .Row("Коэффициент надёжности Кн", F(d.Kn, "0.###")));

            if (d.Elastic is { } el)
            {
                var se = new ResultSection { Title = "Упругий прогиб", Subtitle = R("Подраздел 9.3", "п. 3.24–3.29"), Ok = el.Ok }
                    .Row(R("Требуемый модуль по формуле 9", "Требуемый модуль по формуле 3.10"), F(el.EminFormula, "0.#") + " МПа")
                    .Row(R("Минимальный по таблице 7", "Минимальный по таблице 3.4"), el.EminTable is { } et ? F(et, "0.###") + " МПа" : "не нормируется")
                    .Row("Принятый требуемый модуль Eтр", F(el.Emin, "0.#") + " МПа")
                    .Row("Общий модуль на поверхности Eобщ", F(el.EGeneral, "0.#") + " МПа", bold: true)
                    .Row("Кпр = Eобщ / Eтр", F(el.K, "0.00") + " (требуется " + F(el.KRequired, "0.00") + ")", el.Ok, bold: true);
                // The note is added only when the design used Кпр = 1 for a low-traffic road.
                if (el.Kpr1Applied) se.Notes.Add("Применён Кпр = 1 по 9.3.2 (дорога с низкой интенсивностью, по согласованию с заказчиком).");
                list.Add(se);
            }

            if (d.Shear.Count > 0)
            {
                // The shear section passes only if every layer check passes. Subgrade rows are
                // labelled as working-layer soil instead of a layer name.
                var ss = new ResultSection { Title = "Сдвигоустойчивость", Subtitle = R("Подраздел 9.4", "п. 3.30–3.37"), Ok = d.Shear.All(x => x.Ok) };
                foreach (var s in d.Shear)
                    ss.Row((s.IsSubgrade ? "Грунт рабочего слоя" : s.Layer) + (s.Static ? " (статическая нагрузка)" : ""),
                        $"T = {F(s.T, "0.#####")} МПа · Tпр = {F(s.TLimit, "0.#####")} МПа · Кпр = {F(s.K, "0.00")} (требуется {F(s.KRequired, "0.00")})", s.Ok);
                list.Add(ss);
            }

            if (d.Bending is { } b)
                list.Add(new ResultSection { Title = "Растяжение при изгибе", Subtitle = R("Подраздел 9.5 — ", "п. 3.38–3.43 — ") + b.Layer, Ok = b.Ok }
                    .Row("Наибольшее растягивающее напряжение σr", F(b.Sigma, "0.###") + " МПа")
                    .Row("Прочность с учётом усталости RN", F(b.RN, "0.###") + " МПа")
                    .Row("Кпр = RN / σr", F(b.K, "0.00") + " (требуется " + F(b.KRequired, "0.00") + ")", b.Ok, bold: true));

            // Design warnings go to whichever section was added last, which may be the traffic,
            // deflection, shear or bending section.
            foreach (var w in d.Warnings) list.Last().Notes.Add(w);
        }

        // разд. 10 ГОСТ 33133 (раздел 4 ОДН 218.1.016-2011)
        if (r.Frost is { } f)
        {
            var sf = new ResultSection { Title = "Морозоустойчивость", Subtitle = R("Раздел 10", "Раздел 4"), Ok = f.Ok };
            if (f.NotRequired)
                sf.Row("Проверка не требуется", f.NotRequiredReason);
            else
            {
                // The frost thickness row carries the verdict and bold type only without a refined
                // calculation. When a refined calculation exists, the verdict moves to the
                // frost-protection layer row.
                sf.Row("Глубина промерзания zпр", F(f.Z, "0.##") + " м")
                  .Row("Допускаемое пучение", F(f.LAllowedEffective, "0.##") + " см")
                  .Row("Пучение для стандартной конструкции lпуч.ср", F(f.LMean, "0.##") + " см")
                  .Row("Требуемая толщина одежды", F(f.HRequired, "0") + " см")
                  .Row("Толщина одежды", F(f.HActual, "0.#") + " см", f.Refined == null ? f.Ok : null, bold: f.Refined == null);
                if (f.Refined is { } ft)
                {
                    // Only the first isoline and its last bracket are shown.
                    var iso = ft.Isolines[0]; var bracket = iso.Last;
                    sf.Row("Уточнённый расчёт (п. 4.8–4.13)",
                           $"по термическому сопротивлению, изолиния {IsolineName(ft.Isoline)}")
                      .Row("Rод(о) без морозозащитного слоя", F(ft.R0, "0.000") + " м²·К/Вт")
                      .Row("Спуч · Kод · Kувл · δ", $"{F(iso.Spuch, "0.00")} · {F(iso.Kod, "0.00")} · {F(iso.Kuvl, "0.00")} · {F(ft.Delta, "0.00")}")
                      .Row("Ср, lдоп/(Спуч·Ср)", $"{F(bracket.Cp, "0.000")} (hпр(доп) {bracket.Interval} см), {F(bracket.X, "0.00")} см")
                      .Row("hпр(доп) по номограмме рис. 4.6", F(bracket.Hpr, "0") + " см" +
                           (bracket.Hy is { } hy ? " при Hy = " + F(hy, "0.00") + " м" : " (кривая I)"))
                      .Row("Rпр → Rод(тр)", F(bracket.Rpr, "0.000") + " → " + F(bracket.Rtr, "0.000") + " м²·К/Вт")
                      .Row("λмз", F(ft.LambdaFrostLayer, "0.###") + " Вт/(м·К)")
                      .Row("Толщина морозозащитного слоя hмз", F(ft.Hmz * 100, "0") + " см", f.Ok, bold: true);
                    sf.Notes.AddRange(ft.Notes);
                }
                else if (!f.Ok)
                    sf.Row("Не хватает (морозозащитный слой)", F(f.Deficit, "0") + " см", false, bold: true);
            }
            // General frost notes follow any refined-calculation notes.
            sf.Notes.AddRange(f.Notes);
            list.Add(sf);
        }

        // разд. 11 ГОСТ 33133 (раздел 5 ОДН 218.1.016-2011)
        if (r.Drainage is { } dr)
        {
            // The verdict comes from r.DrainageOk, which is checked against the actual sand and
            // gravel layer thickness rather than the drainage result alone.
            var sd = new ResultSection { Title = "Осушение", Subtitle = R("Раздел 11", "Раздел 5"), Ok = r.DrainageOk };
            if (dr.NotRequired)
                sd.Row("Дренирующий слой не требуется", dr.NotRequiredReason);
            else
                sd.Row("Расчётный приток воды qр", F(dr.Qp, "0.0000") + " м³/м²")
                  .Row("Требуемая толщина дренирующего слоя", F(dr.HRequired * 100, "0") + " см")
                  .Row("Толщина слоёв из песка и ПГС", F(r.DrainLayerThickness, "0.#") + " см", r.DrainageOk, bold: true);
            sd.Notes.AddRange(dr.Notes);
            list.Add(sd);
        }

        if (r.Notes.Count > 0)
        {
            var sn = new ResultSection { Title = "Характеристики материалов", Subtitle = R("Пояснения к подбору по приложениям В и Г", "Пояснения к подбору по приложениям 2 и 3 ОДН") };
            // Distinct drops repeated notes, so material explanations shared by several layers
            // appear once.
            sn.Notes.AddRange(r.Notes.Distinct());
            list.Add(sn);
        }

        return list;
    }
}
