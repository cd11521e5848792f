/*
 * Turns a finished pavement design result into a Russian-language report document, built paragraph
 * by paragraph and table by table through a DocxWriter. Build lays out numbered chapters in a
 * fixed order: input data, load and traffic, then subgrade and layer structure with a materials
 * subsection. The elastic deflection, shear and bending checks follow, then optional frost and
 * drainage chapters and a closing summary. One flag taken from the project's standard switches
 * every reference, formula number and some wording between the two supported design norms. Helpers
 * format numbers in the Russian culture, describe layer sources, build the final per-layer table
 * and render the refined frost calculation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pavement.Core.Catalog;
using Pavement.Core.Project;

namespace Pavement.Core.Report
{
    /// <summary>Отчёт о расчёте в формате *.docx.</summary>
    public static class DocxReport
    {
        /// <summary>
        /// Russian culture used by every number and date format in the report, so decimals come out
        /// with a comma whatever the machine's culture.
        /// </summary>
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>
        /// The default "0.##" keeps up to two decimals and drops trailing zeros, so 1.234 prints as
        /// "1,23" and 2.0 as "2". Callers pass "N0" for load application counts to get a rounded
        /// integer with ru-RU digit grouping.
        /// </summary>
        private static string F(double v, string fmt = "0.##") => v.ToString(fmt, Ru);

        /// <summary>
        /// The whole document is built first and Save is called with the path only afterwards, so
        /// an exception while building stops before Save is reached.
        /// </summary>
        public static void Write(ProjectResult r, string path) => Build(r).Save(path);

        /// <summary>Сборка документа отчёта о расчёте.</summary>
        public static DocxWriter Build(ProjectResult r)
        {
            // A null result and a result without Design both stop here with ArgumentException; the
            // rest of Build reads Project, Input and Design without further null checks.
            if (r?.Design == null) throw new ArgumentException("Нет результатов расчёта для отчёта.");
            var p = r.Project;
            var d = r.Design;
            var input = r.Input;
            var doc = new DocxWriter();
            // Every later choice between ODN wording and GOST wording hangs on this flag; any
            // standard other than Odn218046 gets the GOST text.
            bool odn = p.Standard == Standard.Odn218046;

            doc.Heading("Расчёт нежёсткой дорожной одежды", 0);
            doc.Paragraph(odn
                ? "по ОДН 218.046-01 «Проектирование нежёстких дорожных одежд»"
                : "по ГОСТ Р 71404-2024 «Дороги автомобильные общего пользования. Нежёсткие дорожные одежды. Правила проектирования»", align: DocxWriter.Align.Center, firstLineCm: 0, spaceAfterPt: 12);
            // Object, section and author rows appear only when non-blank, while the calculation
            // date is always added, so the title table never has fewer than one row.
            var title = new List<string[]>();
            if (!string.IsNullOrWhiteSpace(p.ObjectName)) title.Add(new[] { "Объект", p.ObjectName });
            if (!string.IsNullOrWhiteSpace(p.Section)) title.Add(new[] { "Участок, вариант", p.Section });
            if (!string.IsNullOrWhiteSpace(p.Author)) title.Add(new[] { "Исполнитель", p.Author });
            // The date is taken when the report is built, formatted as day.month.year.
            title.Add(new[] { "Дата расчёта", DateTime.Now.ToString("dd.MM.yyyy", Ru) });
            doc.Table(title, new[] { 0.35, 0.65 });

            // 1. Исходные данные
            doc.Heading("1 Исходные данные", 1);
            // This list variable is reassigned for several later tables. For each strength
            // coefficient the note says whether the designer set it (the project field has a
            // value) or which table of the standard supplies it; the subzone is shown as a
            // subscript only for zones 1 to 3.
            var rows = new List<string[]>
            {
                new[] { "Категория дороги", Norms.Name(p.Category) },
                new[] { "Тип дорожной одежды", Cap(Norms.Name(p.Type)) },
                new[] { "Межремонтный срок службы T_{сл}, лет", p.Tsl.ToString(Ru) },
                new[] { "Коэффициент надёжности К_{н}",
                        F(d.Kn) + (p.Kn.HasValue ? " (задан)" : odn ? " (наибольший по таблице 3.1)" : " (таблица 5)") },
                new[] { "Требуемый коэффициент прочности по упругому прогибу",
                        F(d.KprElastic) + (p.KprElastic.HasValue ? " (задан)" : odn ? " (таблица 3.1)" : " (таблица 5)") },
                new[] { "Требуемый коэффициент прочности по сдвигу и изгибу",
                        F(d.KprShear) + (p.KprShear.HasValue ? " (задан)" : odn ? " (таблица 3.1)" : " (таблица 5)") },
                new[] { "Дорожно-климатическая зона (подзона)",
                        SoilCatalog.ZoneName(p.Zone) + (p.Zone <= 3 ? "_{" + p.Subzone + "}" : "") },
                new[] { "Схема увлажнения рабочего слоя", p.MoistureScheme.ToString(Ru) },
                new[] { "Рельеф местности", p.Relief == Relief.Plain ? "равнинный" : p.Relief == Relief.Foothill ? "предгорный" : "горный" },
                new[] { "Расчётное число дней в году T_{рдг}", F(p.Trdg) },
            };
            doc.Table(rows, new[] { 0.6, 0.4 }, caption: "Таблица 1 — Общие данные");

            doc.Heading("2 Расчётная нагрузка и интенсивность движения", 1);
            var ld = input.Load;
            // Load parameters come from the computed input, not the project; the two wheel print
            // diameters use one fixed decimal ("0.0") while the other values use the default
            // format.
            doc.Paragraph($"Расчётная нагрузка — {GroupName(p.LoadGroup)} (" + (odn ? "таблица П.1.1" : "таблица 1") + "): нормативная статическая нагрузка на ось Q = "
                + F(ld.Axle) + " кН, давление на покрытие p = " + F(ld.P) + " МПа, диаметр отпечатка движущегося колеса D = "
                + F(ld.D, "0.0") + " см, неподвижного D_{ст} = " + F(ld.DStatic, "0.0") + " см, k_{в} = " + F(ld.Kv) + ".", firstLineCm: 1.25);

            var tr = d.Traffic;
            // The traffic composition table appears only when the reduced intensity was not
            // entered directly and at least one vehicle exists; the layer table caption below
            // repeats this condition to number itself 3 instead of 2, so both must change
            // together.
            if (!p.Np.HasValue && p.Vehicles.Count > 0)
            {
                rows = new List<string[]> { new[] { "Транспортное средство", "Интенсивность N_{m}, авт./сут", "Коэффициент приведения S_{m сум}", "N_{m}·S_{m сум}" } };
                // Each row shows N, S and their product; the total row below takes SumNS from the
                // traffic result instead of adding up the printed products, so rounded row values
                // need not add up exactly to it.
                rows.AddRange(input.Traffic.Vehicles.Select(v => new[] { v.Name, F(v.N), F(v.S, "0.####"), F(v.N * v.S, "0.###") }));
                rows.Add(new[] { "Итого", "", "", F(tr.SumNS, "0.###") });
                doc.Table(rows, new[] { 0.46, 0.18, 0.18, 0.18 }, 1, caption: "Таблица 2 — Состав движения " + (p.LastYear ? "на конец срока службы" : "на первый год службы"));
                // A vehicle counts as known when the catalog has a reduction coefficient for its
                // type under this standard and load group, otherwise as designer-defined. With
                // both kinds present, one sentence cites the catalog source and says the rest were
                // set by the designer.
                bool anyKnown = p.Vehicles.Any(v => VehicleCatalog.S(v.TypeId, p.Standard, p.LoadGroup).HasValue);
                bool anyCustom = p.Vehicles.Any(v => !VehicleCatalog.S(v.TypeId, p.Standard, p.LoadGroup).HasValue);
                if (anyKnown)
                    doc.Paragraph($"Коэффициенты приведения типов транспортных средств" +
                        (odn ? "" : " (категории по ГОСТ 32965)") + " — "
                        + VehicleCatalog.Source(p.Standard, p.LoadGroup)
                        + (anyCustom ? "; для остальных — заданы проектировщиком." : "."), fontSizePt: 10, firstLineCm: 1.25);
                else if (anyCustom)
                    doc.Paragraph("Коэффициенты приведения заданы проектировщиком.", fontSizePt: 10, firstLineCm: 1.25);
                // Catalog remarks are gathered per vehicle type, types missing from the catalog
                // drop out through the null-conditional, and identical remarks are printed once.
                foreach (var note in p.Vehicles.Select(v => VehicleCatalog.Find(v.TypeId)?.Remark).Where(x => x != null).Distinct())
                    doc.Paragraph("Примечание — " + note, fontSizePt: 10, firstLineCm: 1.25);
            }
            // The lane coefficient note says whether it was entered or which table supplies it,
            // then appends the lane count and the one-way flag.
            doc.Paragraph($"Коэффициент полосности f_{{пол}} = {F(tr.FPol)} ({(p.FPol.HasValue ? "задан" : odn ? "таблица 3.2, первая полоса" : "таблица 2")}, полос — {p.Lanes}"
                + (p.OneWay ? ", одностороннее движение" : "") + "); "
                + "показатель изменения интенсивности q = " + F(tr.Q, "0.###") + "; k_{n} = " + F(tr.Kn) + " (" + (odn ? "таблица 3.3" : "таблица 4") + "); "
                + "K_{с} = (q^{Tсл} − 1)/(q − 1) = " + F(tr.Kc) + ".", firstLineCm: 1.25);
            // Formula value 6 selects the path where the end-of-life intensity N_p is known first
            // and the total application count is derived from it; otherwise the total comes
            // straight from the traffic composition and N_p is only stated afterwards.
            if (tr.Formula == 6)
            {
                if (!p.Np.HasValue)
                    doc.Paragraph("Приведённая интенсивность на конец срока службы (формула " + (odn ? "3.5" : "3") + "): N_{p} = f_{пол}·ΣN_{m}S_{m сум} = "
                        + F(tr.FPol) + "·" + F(tr.SumNS, "0.###") + " = " + F(tr.Np) + " ед./сут.", firstLineCm: 1.25);
                else
                    doc.Paragraph("Приведённая интенсивность на конец срока службы задана: N_{p} = " + F(tr.Np) + " ед./сут.", firstLineCm: 1.25);
                // Doubled braces in these interpolated strings print literal braces for the _{...}
                // subscript and ^{...} exponent notation, while the triple braces around tr.Tsl -
                // 1 print the computed exponent inside literal braces: with Tsl = 15 the text
                // contains "^{14}".
                doc.Paragraph("Суммарное расчётное число приложений нагрузки (формула " + (odn ? "3.7" : "6") + "): "
                    + $"ΣN_{{p}} = 0,7·N_{{p}}·K_{{с}}/q^{{(Tсл−1)}}·T_{{рдг}}·k_{{n}} = 0,7·{F(tr.Np)}·{F(tr.Kc)}/{F(tr.Q, "0.###")}^{{{tr.Tsl - 1}}}·{F(tr.Trdg)}·{F(tr.Kn)} = {F(tr.SumNp, "N0")}.", firstLineCm: 1.25);
            }
            else
            {
                doc.Paragraph("Суммарное расчётное число приложений нагрузки (формула " + (odn ? "3.6" : "4") + "): "
                    + $"ΣN_{{p}} = 0,7·f_{{пол}}·K_{{с}}·T_{{рдг}}·k_{{n}}·ΣN_{{m}}S_{{m сум}} = 0,7·{F(tr.FPol)}·{F(tr.Kc)}·{F(tr.Trdg)}·{F(tr.Kn)}·{F(tr.SumNS, "0.###")} = {F(tr.SumNp, "N0")}.", firstLineCm: 1.25);
                doc.Paragraph("Приведённая интенсивность на конец срока службы: N_{p} = " + F(tr.Np) + " ед./сут.", firstLineCm: 1.25);
            }

            doc.Heading("3 Грунт рабочего слоя и конструкция дорожной одежды", 1);
            var sg = input.Subgrade;
            // Subgrade moisture is reported in one of three ways: the full formula when a moisture
            // calculation exists, a stated value when only Wp is known, or a note that the soil
            // properties do not depend on moisture.
            if (r.Moisture != null)
            {
                var m = r.Moisture;
                doc.Paragraph($"Грунт рабочего слоя — {sg.Name.ToLower(Ru)}. Расчётная относительная влажность по формуле "
                    + (odn ? "П.2.1" : "В.1") + $": W_{{p}} = (W̄_{{табл}} + Δ + Δ_{{1}}W − Δ_{{2}}W)·(1 + {(odn ? "0,1" : "V_{r}")}·t) − Δ_{{3}} = "
                    + $"({F(m.WTable, "0.00")} + {F(m.Delta, "0.00")} + {F(m.Delta1, "0.00")} − {F(m.Delta2, "0.00")})·(1 + 0,1·{F(m.T)}) − {F(m.Delta3, "0.000")} = {F(m.Wp, "0.###")}"
                    + (m.ActualUsed ? " (принята фактическая влажность по обследованию)." : "."), firstLineCm: 1.25);
                // Notes produced by the moisture calculation follow the formula as ordinary
                // paragraphs.
                foreach (var n in m.Notes) doc.Paragraph(n, firstLineCm: 1.25);
            }
            else if (r.Wp.HasValue)
                doc.Paragraph($"Грунт рабочего слоя — {sg.Name.ToLower(Ru)}. Расчётная относительная влажность задана: W_{{p}} = " + F(r.Wp.Value, "0.###") + ".", firstLineCm: 1.25);
            else
                doc.Paragraph($"Грунт рабочего слоя — {sg.Name.ToLower(Ru)}; характеристики не зависят от влажности (таблицы " + (odn ? "П.2.5, П.2.6" : "В.6, В.7") + ").", firstLineCm: 1.25);
            // Static-load cohesion and friction angle appear only when the static check is
            // enabled; k_д is annotated with the total application count because its tables are
            // read at that count.
            doc.Paragraph("Характеристики грунта: E = " + F(sg.E, "0.#") + " МПа; c_{N} = " + F(sg.C, "0.####") + " МПа; φ_{N} = " + F(sg.Phi, "0.#") + "°" +
                (p.StaticCheck ? "; c_{ст} = " + F(sg.CStatic, "0.####") + " МПа; φ_{ст} = " + F(sg.PhiStatic, "0.#") + "°" : "") +
                "; k_{д} = " + F(sg.Kd) + $" (таблицы {(odn ? "П.2.5, П.2.4" : "В.4, В.5")} при ΣN_{{p}} = {F(tr.SumNp, "N0")}).", firstLineCm: 1.25);

            // The header has 12 columns; for ODN a k_{2} column is appended here and each data row
            // gets a matching cell right after it is added, so header and rows keep the same
            // width.
            rows = new List<string[]> { new[] { "№", "Материал слоя", "h, см", "E, МПа\n(прогиб)", "E, МПа\n(сдвиг)",
                "E, МПа\n(изгиб)", "R_{0}, МПа", "m", "α", "c_{N}, МПа", "φ_{N}, °", "γ, кН/м³" } };
            if (odn) rows[0] = rows[0].Concat(new[] { "k_{2}" }).ToArray();
            for (int i = 0; i < input.Layers.Count; i++)
            {
                var l = input.Layers[i];
                // Asphalt layers fill the three moduli and the fatigue parameters R_0, m and α;
                // granular layers fill cohesion and friction; cells that do not apply to a layer's
                // kind show a dash. A separate calculation thickness, when present, is shown on a
                // second line under the nominal one.
                bool asphalt = l.Kind == LayerKind.Asphalt;
                bool gran = l.Kind == LayerKind.Granular;
                rows.Add(new[] { (i + 1).ToString(Ru), l.Name, F(l.H, "0.#") + (l.CalcH.HasValue ? "\n(в расчёте " + F(l.CalcH.Value, "0.#") + ")" : ""),
                               F(l.E, "0"), asphalt ? F(l.EShearV, "0") : "–", asphalt ? F(l.EBendV, "0") : "–",
                               asphalt ? F(l.R0, "0.##") : "–", asphalt ? F(l.M, "0.0") : "–", asphalt ? F(l.Alpha, "0.0") : "–",
                               gran ? F(l.C, "0.####") : "–", gran ? F(l.Phi, "0.#") : "–", F(l.Gamma, "0.#") });
                if (odn) rows[rows.Count - 1] = rows[rows.Count - 1].Concat(new[] { asphalt && l.K2.HasValue ? F(l.K2.Value, "0.##") : "–" }).ToArray();
            }
            // The subgrade closes the table as the row after the last layer, with only modulus,
            // cohesion and friction filled.
            rows.Add(new[] { (input.Layers.Count + 1).ToString(Ru), sg.Name + " (рабочий слой)", "–", F(sg.E, "0.#"), "–", "–", "–", "–", "–",
                             F(sg.C, "0.####"), F(sg.Phi, "0.#"), "–" });
            if (odn) rows[rows.Count - 1] = rows[rows.Count - 1].Concat(new[] { "–" }).ToArray();
            // One width per column: 13 entries when the ODN k_{2} column is present, 12 otherwise.
            // The caption also gives the temperature at which the shear modulus is taken, looked
            // up by zone under the standard in use.
            doc.Table(rows, odn
                ? new[] { 0.04, 0.27, 0.07, 0.07, 0.07, 0.07, 0.06, 0.05, 0.05, 0.07, 0.06, 0.06, 0.05 }
                : new[] { 0.04, 0.30, 0.07, 0.07, 0.07, 0.07, 0.06, 0.05, 0.05, 0.07, 0.06, 0.07 }, headerRows: 1, fontSizePt: 9, aligns: new[] { DocxWriter.Align.Center, DocxWriter.Align.Left },
                caption: $"Таблица {(p.Vehicles.Count > 0 && !p.Np.HasValue ? 3 : 2)} — Конструкция дорожной одежды (сверху вниз); модуль для сдвига — при "
                    + F(odn ? OdnNorms.ShearTemperature(p.Zone) : AsphaltCatalog.ShearTemperature(p.Zone)) + " °C (" + (odn ? "таблица 3.5" : "9.4.5") + ")");
            // The result's calculation notes follow the layer table, each distinct text printed
            // once.
            if (r.Notes.Count > 0)
                foreach (var n in r.Notes.Distinct())
                    doc.Paragraph("Примечание — " + n, fontSizePt: 10, firstLineCm: 1.25);
            // The materials subsection 3.1 goes here, after the layer table and before chapter 4.
            Materials(doc, r, odn);

            // 4. Упругий прогиб
            var el = d.Elastic;
            doc.Heading("4 Расчёт по допускаемому упругому прогибу", 1);
            // Without an elastic result the chapter shows the first warning mentioning the elastic
            // deflection check, or a plain statement that no calculation was done; the warnings
            // printed after chapter 6 skip the same substring, so this message is not repeated.
            if (el == null)
            {
                doc.Paragraph(d.Warnings.FirstOrDefault(x => x.Contains("упругому прогибу")) ?? "Расчёт не выполнялся.", firstLineCm: 1.25);
            }
            else
            {
                // For ODN in zones 5 and above the printed formula gets a 0,85 factor and a note
                // on the 15 % reduction; EminFormula itself is printed as computed, the factor
                // only explains it.
                if (odn)
                    doc.Paragraph("Минимальный требуемый общий модуль упругости (формула 3.10): E_{min} = 98,65·[lg ΣN_{p} − c] = 98,65·(lg " + F(tr.SumNp, "N0")
                        + " − " + F(el.C) + ")" + (p.Zone >= 5 ? "·0,85" : "") + " = " + F(el.EminFormula) + " МПа"
                        + (p.Zone >= 5 ? " (V ДКЗ — уменьшение на 15 %, примечание 2 к п. 3.25)." : "."), firstLineCm: 1.25);
                else
                    doc.Paragraph("Минимальный требуемый общий модуль упругости (формула 9): E_{min} = √(p/0,6)·98,65·(lg ΣN_{p} − C) = "
                        + $"√({F(ld.P)}/0,6)·98,65·(lg {F(tr.SumNp, "N0")} − {F(el.C)}) = {F(el.EminFormula)}" + " МПа.", firstLineCm: 1.25);
                // When the table sets a minimum it is quoted next to the adopted required modulus
                // Emin; otherwise the text states that the table sets none.
                doc.Paragraph(el.EminTable.HasValue
                    ? "Минимальное значение по таблице " + (odn ? "3.4" : "7") + " — " + F(el.EminTable.Value) + $" МПа. В расчёт принимается E_{{тр}} = {F(el.Emin)} МПа."
                    : "Таблица " + (odn ? "3.4" : "7") + $" минимального значения не устанавливает. E_{{тр}} = {F(el.Emin)} МПа.", firstLineCm: 1.25);
                doc.Paragraph(odn
                        ? "Общий модуль упругости определяется послойно, начиная с подстилающего грунта, по номограмме рис. 3.1 (п. 3.27):"
                        : "Общий модуль упругости определяется последовательно снизу вверх по номограммам рисунков Е.1, Е.2 (9.3.4):", firstLineCm: 1.25);
                rows = new List<string[]> { new[] { "Слой", "h, см", "E_{i}, МПа", "h/D", "E_{н}/E_{i}", "E_{общ}/E_{i}", "E_{общ}, МПа" } };
                // Steps are listed in reverse of their stored order; FinalTable reads the same
                // list by layer index, treating Steps[i] as belonging to Layers[i].
                foreach (var st in el.Steps.AsEnumerable().Reverse())
                    rows.Add(new[] { st.Layer, F(st.H, "0.#"), F(st.E, "0"), F(st.HD, "0.###"), F(st.LowerRatio, "0.###"), F(st.Ratio, "0.###"), F(st.EGeneral) });
                doc.Table(rows, new[] { 0.37, 0.08, 0.10, 0.10, 0.11, 0.11, 0.13 }, 1, fontSizePt: 10);
                // The comparison sign and the wording follow el.Ok rather than a comparison made
                // here, and a note is added when the result says K = 1 was applied.
                doc.Paragraph("Коэффициент прочности" + (odn ? " (условие 3.9)" : "") + ": K_{пр} = E_{общ}/E_{тр} = " + F(el.EGeneral) + "/" + F(el.Emin) + " = " + F(el.K, "0.00") +
                    " " + (el.Ok ? "≥" : "<") + " K_{пр}^{тр} = " + F(el.KRequired, "0.00") + " — условие " + (el.Ok ? "выполнено" : "не выполнено") +
                    (el.Kpr1Applied ? " (К_{пр} = 1 принят по 9.3.2)." : "."), bold: true, firstLineCm: 1.25);
            }

            // 5. Сдвиг
            doc.Heading("5 Расчёт по условию сдвигоустойчивости", 1);
            doc.Paragraph(odn
                ? "Проверка выполняется для грунта земляного полотна и песчаных слоёв по двухслойной модели (п. 3.31, 3.32); модуль верхнего слоя — средневзвешенный (формула 3.12), удельное активное напряжение сдвига — по номограммам рис. 3.2, 3.3 при φ для динамической нагрузки (примечание к п. 3.34)."
                : "Проверка выполняется для грунта рабочего слоя и слоёв из малосвязных материалов по двухслойной расчётной модели (9.4.6); модуль верхнего слоя — средневзвешенный (формула 16), активное напряжение сдвига — по номограммам рисунков Е.3–Е.50.", firstLineCm: 1.25);
            // Counter for the 5.1, 5.2, … subsections, one per shear result in the order the
            // design produced them.
            int k = 1;
            foreach (var s in d.Shear)
            {
                // Subgrade checks get a fixed title instead of a layer name, and static-load
                // checks are marked in the heading.
                doc.Heading($"5.{k++} {(s.IsSubgrade ? "Грунт рабочего слоя" : s.Layer)}" + (s.Static ? " — статическая нагрузка" : ""), 2);
                doc.Paragraph("h_{в} = " + F(s.HUpper, "0.#") + " см; E_{в} = " + F(s.EUpper, "0.##") + " МПа; E_{н} = " + F(s.ELower, "0.##") +
                    " МПа; h_{в}/D = " + F(s.HD, "0.###") + "; E_{в}/E_{н} = " + F(s.Ratio, "0.##") + "; φ = " + F(s.Phi, "0.#") + "°" +
                    (odn ? $" (номограмма рис. 3.{s.Figure})." : "."), firstLineCm: 1.25);
                // The active stress T is the unit stress times the load pressure, each printed
                // with up to five decimals.
                doc.Paragraph($"Удельное активное напряжение сдвига τ̄_{{н}} = " + F(s.TauUnit, "0.#####") + $" МПа; T = τ̄_{{н}}·p = {F(s.TauUnit, "0.#####")}·{F(s.P)} = " + F(s.T, "0.#####") + " МПа (формула " + (odn ? "3.13" : "14") + ").", firstLineCm: 1.25);
                // In the ODN limit formula only the printed substitution converts units: GammaAvg
                // is divided by 9810 and Z multiplied by 100 (Z = 0.45 prints as 45) to match the
                // unit note at the end, while TLimit is printed as computed. The GOST branch
                // prints GammaAvg, Z and tan φ without conversion.
                if (odn)
                    doc.Paragraph($"Предельное активное напряжение сдвига (формула 3.14): T_{{пр}} = c_{{N}}·k_{{д}} + 0,1·γ_{{ср}}·z_{{оп}}·tg φ_{{ст}} = " + F(s.C, "0.####") + "·" + F(s.Kd) + " + 0,1·" + F(s.GammaAvg / 9810, "0.00000") + "·" + F(s.Z * 100, "0.#") + "·tg " + F(s.PhiLimit, "0.#") + "° = " + F(s.TLimit, "0.#####") + " МПа (γср в кг/см³, zоп в см).", firstLineCm: 1.25);
                else
                    doc.Paragraph($"Предельное напряжение сдвига (формула 12): T_{{пр}} = k_{{д}}(c_{{N}} + 0,001·γ_{{ср}}·z·tg φ_{{N}}) = " + F(s.Kd) + "·(" + F(s.C, "0.####") + " + 0,001·" + F(s.GammaAvg) + "·" + F(s.Z) + "·" + F(s.PhiTg, "0.####") + ") = " + F(s.TLimit, "0.#####") + " МПа.", firstLineCm: 1.25);
                doc.Paragraph("K_{пр} = T_{пр}/T = " + F(s.K, "0.00") + " " + (s.Ok ? "≥" : "<") + " " + F(s.KRequired, "0.00") + " — условие " + (s.Ok ? "выполнено" : "не выполнено") + ".", bold: true, firstLineCm: 1.25);
            }

            // 6. Изгиб
            var bd = d.Bending;
            doc.Heading("6 Расчёт на сопротивление монолитных слоёв усталостному разрушению от растяжения при изгибе", 1);
            // Without a bending result the text separates transitional pavements, citing a clause
            // that depends on the standard, from every other case, which is reported as having no
            // asphalt layers.
            if (bd == null)
            {
                doc.Paragraph(p.Type == PavementType.Transitional
                    ? (odn ? "Одежды переходного типа рассчитывают по упругому прогибу и сдвигу (п. 3.14)." : "Для переходных одежд расчёт не выполняется (9.1.4).")
                    : "В конструкции нет слоёв асфальтобетона — расчёт не выполняется.", firstLineCm: 1.25);
            }
            else
            {
                // The checked layer, the two-layer model moduli, h/D and whether the contact with
                // the base is smooth or bonded all come from the bending result.
                doc.Paragraph("Проверяется нижний слой пакета асфальтобетонных слоёв «" + bd.Layer + "». h = " + F(bd.H, "0.#") + " см; средневзвешенный модуль пакета E_{в} = " + F(bd.EUpper, "0.##") +
                    " МПа; общий модуль на поверхности основания E_{н} = " + F(bd.ELower, "0.##") + " МПа; h/D = " + F(bd.HD, "0.###") +
                    "; E_{в}/E_{н} = " + F(bd.Ratio, "0.##") + "; контакт с основанием — " + (bd.Smooth ? "гладкий" : "спаянный") + ".", firstLineCm: 1.25);
                // Stress and fatigue strength follow in separate paragraphs: unit stress scaled by
                // pressure and k_в, then k_1 from α, ΣN_p and m, then R_N with the variation
                // coefficient written as 0,1 in the substitution.
                doc.Paragraph($"Растягивающее напряжение от единичной нагрузки σ̄_{{r}} = " + F(bd.SigmaUnit, "0.###") + $" МПа (" + (odn ? "номограмма рис. 3.4" : "рисунки Е.51, Е.52") + $"); σ_{{r}} = σ̄_{{r}}·p·k_{{в}} = {F(bd.SigmaUnit, "0.###")}·{F(bd.P)}·{F(bd.Kv)} = " + F(bd.Sigma, "0.###") + " МПа (формула " + (odn ? "3.16" : "20") + ").", firstLineCm: 1.25);
                doc.Paragraph($"k_{{1}} = α/ΣN_{{p}}^{{1/m}} = " + F(bd.Alpha) + "/" + F(bd.SumNp, "N0") + "^{1/" + F(bd.M) + "} = " + F(bd.K1, "0.####") + " (формула " + (odn ? "3.18" : "19") + $"); k_{{2}} = " + F(bd.K2) + " (таблица " + (odn ? "3.6" : "8") + $"); t = " + F(bd.T) + ".", firstLineCm: 1.25);
                doc.Paragraph($"R_{{N}} = R_{{0}}·k_{{1}}·k_{{2}}·(1 − V_{{R}}·t) = " + F(bd.R0) + "·" + F(bd.K1, "0.####") + "·" + F(bd.K2) + "·(1 − 0,1·" + F(bd.T) + ") = " + F(bd.RN, "0.###") + " МПа (формула " + (odn ? "3.17" : "18") + ").", firstLineCm: 1.25);
                doc.Paragraph("K_{пр} = R_{N}/σ_{r} = " + F(bd.K, "0.00") + " " + (bd.Ok ? "≥" : "<") + " " + F(bd.KRequired, "0.00") + " — условие " + (bd.Ok ? "выполнено" : "не выполнено") + ".", bold: true, firstLineCm: 1.25);
            }
            // The remaining design warnings become notes, excluding those on the elastic
            // deflection already shown in chapter 4.
            foreach (var w in d.Warnings.Where(x => !x.Contains("упругому прогибу")).ToList())
                doc.Paragraph("Примечание — " + w, fontSizePt: 10, firstLineCm: 1.25);

            // Frost and drainage chapters are optional, so numbering continues from 7 by
            // increment: with both present they are 7 and 8 and the results chapter is 9; with
            // neither the results chapter is 7.
            int chapter = 7;
            var fr = r.Frost;
            if (fr != null)
            {
                doc.Heading(chapter++ + " Проверка на морозоустойчивость", 1);
                if (fr.NotRequired)
                    doc.Paragraph("Проверка не требуется: " + fr.NotRequiredReason + ".", firstLineCm: 1.25);
                else
                {
                    // The effective allowed heave is mentioned only when it differs from the
                    // nominal one by more than 1e-9; the text then presents the difference as the
                    // 20 % reduction for service life over 10 years.
                    doc.Paragraph($"Группа грунта по степени пучинистости — {p.HeavingGroup}; глубина промерзания z_{{пр}} = {F(fr.Z)} м; " +
                        "допускаемое морозное пучение l_{доп} = " + F(fr.LAllowed) + " см" +
                        (Math.Abs(fr.LAllowedEffective - fr.LAllowed) > 1e-9 ? ", при сроке службы более 10 лет снижено на 20 %: " + F(fr.LAllowedEffective) + " см (" + (odn ? "п. 4.7" : "10.2") + ")." : "."), firstLineCm: 1.25);
                    doc.Paragraph("Коэффициенты: K_{УГВ} = " + F(fr.Kugv, "0.###") + "; K_{пл} = " + F(fr.Kpl) + "; K_{гр} = " + F(fr.Kgr) +
                        "; K_{нагр} = " + F(fr.Knagr, "0.###") + "; K_{вл} = " + F(fr.Kvl) + "; K_{z пр} = " + F(fr.Kz, "0.###") + ".", firstLineCm: 1.25);
                    doc.Paragraph($"Пучение для стандартной конструкции (формула " + (odn ? "4.5" : "22") + $"): l_{{пуч.ср}} = l_{{доп}}/(K_{{УГВ}}·K_{{пл}}·K_{{гр}}·K_{{нагр}}·K_{{вл}}·K_{{z пр}}) = " + F(fr.LMean) + " см.", firstLineCm: 1.25);
                    doc.Paragraph($"Требуемая толщина дорожной одежды по номограмме рисунка " + (odn ? "4.3" : "6") + " — " + F(fr.HRequired, "0") + " см; фактическая — " + F(fr.HActual, "0.#") + " см.", firstLineCm: 1.25);
                    foreach (var note in fr.Notes) doc.Paragraph(note, firstLineCm: 1.25);
                    // When the frost result carries a refined calculation, it is rendered in full
                    // before the conclusion.
                    if (fr.Refined != null) Refined(doc, fr.Refined);
                    // Three outcomes: frost resistance assured; a protection layer thickness from
                    // the refined calculation (Hmz in metres, printed in centimetres); or the
                    // thickness deficit from the simple check.
                    doc.Paragraph(fr.Ok ? "Морозоустойчивость обеспечена." : fr.Refined != null
                        ? "Требуется морозозащитный слой толщиной h_{мз} = " + F(fr.Refined.Hmz * 100, "0") + " см (уточнённый расчёт по п. 4.8–4.13)."
                        : "Морозоустойчивость не обеспечена: требуется увеличить толщину конструкции (морозозащитный слой) на " + F(fr.Deficit, "0") + $" см.", bold: true, firstLineCm: 1.25);
                }
            }

            var dr = r.Drainage;
            if (dr != null)
            {
                doc.Heading(chapter++ + " Расчёт дренирующего слоя", 1);
                if (dr.NotRequired)
                    doc.Paragraph("Дренирующий слой не требуется: " + dr.NotRequiredReason + ".", firstLineCm: 1.25);
                else
                {
                    // The drainage principle text follows p.Drying; any sand value other than
                    // Coarse or Medium is printed as fine.
                    doc.Paragraph("Дренирующий слой работает по принципу " + (p.Drying ? "осушения" : "поглощения") +
                        "; песок " + (p.DrainSand == DrainSand.Coarse ? "крупный" : p.DrainSand == DrainSand.Medium ? "средний" : "мелкий") + ", K_{ф} = " + F(p.Kf) + " м/сут; пористость n = " + F(p.Porosity) + ".", firstLineCm: 1.25);
                    doc.Paragraph($"Расчётный приток воды (формула " + (odn ? "5.2" : "26") + $"): q_{{р}} = q·K_{{пик}}·K_{{г}}·K_{{вог}}·K_{{р}}/1000 = " + F(dr.QDay) + "·" + F(dr.Kpik) + "·" + F(dr.Kg) + "·" + F(dr.Kvog) + "·" + F(dr.Kr) + "/1000 = " + F(dr.Qp, "0.0000") + " м³/м².", firstLineCm: 1.25);
                    // In drying mode for ODN a figure value of 13 prints as 5.1 and any other
                    // value as 5.2, while GOST prints the figure number as is. Depths are stored
                    // in metres and multiplied by 100 for centimetres, so 0.35 prints as 35.
                    if (p.Drying)
                        doc.Paragraph("По номограмме рисунка " + (odn ? (dr.Figure == 13 ? "5.1" : "5.2") : dr.Figure.ToString(Ru)) + ": q'/K_{ф} = " + F(dr.Ratio, "0.0000") + "; h_{нас} = " + F(dr.HSat * 100, "0.#") +
                            " см; h_{зап} = " + F(dr.HCap * 100, "0.#") + " см; требуемая толщина h_{др} = " + F(dr.HRequired * 100, "0") + " см.", firstLineCm: 1.25);
                    else
                        doc.Paragraph("По формуле " + (odn ? "5.3" : "32") + ": h = " + F(dr.HCalc * 100, "0.#") + " см; φ_{зим} = " + F(dr.PhiWinter) + "; требуемая толщина h_{др} = " + F(dr.HRequired * 100, "0") + " см.", firstLineCm: 1.25);
                    foreach (var note in dr.Notes) doc.Paragraph(note, firstLineCm: 1.25);
                    // The verdict compares the thickness of sand and gravel layers with the
                    // requirement through the result's DrainageOk flag.
                    doc.Paragraph("Толщина слоёв из песка и ПГС в конструкции — " + F(r.DrainLayerThickness, "0.#") + " см: " + (r.DrainageOk ? "требование выполнено." : "недостаточна."), bold: true, firstLineCm: 1.25);
                }
            }

            // Итоговый результат
            doc.Heading(chapter + " Результаты расчёта", 1);
            // The per-layer summary table comes first, then a compact table with one row for each
            // check that ran.
            FinalTable(doc, r, odn);
            rows = new List<string[]> { new[] { "Критерий", "Расчётное K_{пр}", "Требуемое K_{пр}", "Результат" } };
            // Rows are added only for checks performed: elastic when present, each shear result,
            // bending when present, and frost and drainage only when required; the frost row shows
            // either the refined thermal resistance or the plain thickness comparison.
            if (el != null) rows.Add(new[] { "Упругий прогиб", F(el.K, "0.00"), F(el.KRequired, "0.00"), Verdict(el.Ok) });
            foreach (var s in d.Shear)
                rows.Add(new[] { "Сдвиг: " + (s.IsSubgrade ? "грунт рабочего слоя" : s.Layer) + (s.Static ? " (статическая)" : ""), F(s.K, "0.00"), F(s.KRequired, "0.00"), Verdict(s.Ok) });
            if (bd != null) rows.Add(new[] { "Растяжение при изгибе: " + bd.Layer, F(bd.K, "0.00"), F(bd.KRequired, "0.00"), Verdict(bd.Ok) });
            if (fr != null && !fr.NotRequired)
                rows.Add(fr.Refined != null
                    ? new[] { "Морозоустойчивость (уточнённый расчёт)", "R_{од(о)} = " + F(fr.Refined.R0, "0.000"), "h_{мз} ≥ " + F(fr.Refined.Hmz * 100, "0") + " см", Verdict(fr.Ok) }
                    : new[] { "Морозоустойчивость", "h = " + F(fr.HActual, "0.#") + " см", "h ≥ " + F(fr.HRequired, "0") + " см", Verdict(fr.Ok) });
            if (dr != null && !dr.NotRequired)
                rows.Add(new[] { "Дренирующий слой", F(r.DrainLayerThickness, "0.#") + " см", "≥ " + F(dr.HRequired * 100, "0") + " см", Verdict(r.DrainageOk) });
            doc.Table(rows, new[] { 0.46, 0.18, 0.18, 0.18 }, 1);
            // The closing verdict follows r.Ok as computed by the result, not the rows of the
            // table above.
            doc.Paragraph(r.Ok
                ? "Конструкция дорожной одежды удовлетворяет всем проверкам по " + (odn ? "ОДН 218.046-01." : "ГОСТ Р 71404-2024.")
                : "Конструкция дорожной одежды не удовлетворяет условиям, отмеченным в таблице; требуется её изменение.", bold: true, firstLineCm: 1.25);
            return doc;
        }

        /// <summary>
        /// Any kind not listed falls to the default text for granular material without binder.
        /// </summary>
        private static string KindName(LayerKind k) => k switch
        {
            LayerKind.Asphalt => "асфальтобетон (монолитный слой, работает на изгиб)",
            LayerKind.OrganicBound => "материал, обработанный органическим вяжущим",
            LayerKind.InorganicBound => "материал, укреплённый неорганическим вяжущим (монолитный слой)",
            LayerKind.Granular => "песок, ПГС (малосвязный материал, проверяется на сдвиг)",
            _ => "зернистый материал без вяжущего",
        };

        /// <summary>
        /// Any course other than Lower and Top is described as a base layer.
        /// </summary>
        private static string CourseName(AsphaltCourse c) => c switch
        {
            AsphaltCourse.Lower => "нижний слой покрытия",
            AsphaltCourse.Top => "верхний слой покрытия",
            _ => "слой основания",
        };

        /// <summary>Справочная привязка слоя: наименование, нормативный источник и таблица с модулем.</summary>
        private static (string name, string source, string table) Describe(ProjectLayer pl, bool odn) => pl.Source switch
        {
            LayerSource.Asphalt => odn
                ? (Cap(OdnCatalog.Name(pl.OdnMix))
                    + (OdnCatalog.IsCold(pl.OdnMix) ? "" : " на " + OdnCatalog.Name(pl.OdnBinder))
                    + (OdnCatalog.HasMark(pl.OdnMix) ? ", марка " + (new[] { "I", "II", "III" })[Math.Max(1, Math.Min(3, pl.OdnMark)) - 1] : ""),
                   "ОДН 218.046-01, таблицы П.3.1–П.3.3", "таблица П.3.1")
                : (Cap(AsphaltCatalog.Name(pl.Mix)) + " на вяжущем " + AsphaltCatalog.Name(pl.Binder)
                    + (pl.Nmr16 ? ", НМР 16 мм и более" : ", НМР менее 16 мм") + (pl.WideRange ? ", диапазон эксплуатации PG более 95" : ""),
                   "ГОСТ Р 71404-2024, таблицы Г.4–Г.6", "таблица Г.7"),
            LayerSource.Material => MaterialCatalog.Find(pl.CatalogId!) switch
            {
                var m => (m.Name, (odn ? "ОДН 218.046-01, таблица " : "ГОСТ Р 71404-2024, таблица ") + m.Group.Split(' ')[0] + " («" + m.Group.Substring(m.Group.Split(' ')[0].Length).Trim() + "»)",
                   odn ? "таблица П.5.1" : "таблица Г.7"),
            },
            LayerSource.Granular => (SoilCatalog.FindGranular(pl.CatalogId!).Name, odn ? "ОДН 218.046-01, таблица П.2.6" : "ГОСТ Р 71404-2024, таблицы В.6, В.7",
                odn ? "таблица П.5.1" : "таблица Г.7"),
            _ => ("Материал задан проектировщиком", "задано проектировщиком", "задано проектировщиком"),
        };

        /// <summary>Глава «Строительные материалы» отчёта: подробная расшифровка слоёв.</summary>
        private static void Materials(DocxWriter w, ProjectResult r, bool odn)
        {
            // Returns the ODN reference when odn is set and the GOST reference otherwise; note
            // that the GOST text is the first parameter.
            string R(string gost, string odnRef) => odn ? odnRef : gost;
            var p = r.Project;
            var input = r.Input;
            w.Heading("3.1 Строительные материалы конструктивных слоёв", 2);
            w.Paragraph("Для каждого слоя приведены материал, его назначение в конструкции и расчётные характеристики с указанием источника. Значения, заданные проектировщиком вместо справочных, отмечены.",
                firstLineCm: 1.25);

            // The shear temperature depends only on zone and standard, so it is looked up once for
            // all layers.
            double shTemp = odn ? OdnNorms.ShearTemperature(p.Zone) : AsphaltCatalog.ShearTemperature(p.Zone);
            // Project layers and computed layers are paired by index, and the loop stops at the
            // shorter list, so extra entries in either one get no description here.
            for (int i = 0; i < input.Layers.Count && i < p.Layers.Count; i++)
            {
                var pl = p.Layers[i];
                var l = input.Layers[i];
                // Describe supplies the material name, the normative source and the table for unit
                // weight; each source cell uses them unless the matching project field holds a
                // designer value.
                var (name, source, table) = Describe(pl, odn);
                w.Paragraph($"Слой {i + 1}. {l.Name}, толщина {F(l.H, "0.#")} см" + (l.CalcH.HasValue ? " (в расчёте " + F(l.CalcH.Value, "0.#") + " см)" : ""), bold: true, firstLineCm: 1.25);
                var rows = new List<string[]> { new[] { "Показатель", "Значение", "Источник" } };
                rows.Add(new[] { "Материал", name, pl.Source == LayerSource.Custom ? "задано проектировщиком" : source });
                rows.Add(new[] { "Вид материала", Cap(KindName(l.Kind)), "" });
                bool asphalt = l.Kind == LayerKind.Asphalt;
                bool gran = l.Kind == LayerKind.Granular;
                // The course row is shown only for asphalt, marked as designer-set when the
                // project specifies one, otherwise as derived from position.
                if (asphalt) rows.Add(new[] { "Назначение слоя", Cap(CourseName(l.Course)), pl.Course.HasValue ? "задано проектировщиком" : "по положению в конструкции" });
                rows.Add(new[] { "Модуль упругости для расчёта по прогибу E, МПа", F(l.E, "0"), pl.E.HasValue ? "задано проектировщиком" : source });
                if (asphalt)
                {
                    rows.Add(new[] { $"Модуль упругости для расчёта на сдвиг (при {F(shTemp)} °C), МПа", F(l.EShearV, "0"), pl.EShear.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Модуль упругости для расчёта на изгиб, МПа", F(l.EBendV, "0"), pl.EBend.HasValue ? "задано проектировщиком" : source });
                    // The static modulus row appears only when the static check is enabled.
                    if (p.StaticCheck)
                        rows.Add(new[] { "Модуль упругости при статической нагрузке, МПа", F(l.EStaticV, "0"), pl.EStatic.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Нормативное сопротивление растяжению при изгибе R_{0}, МПа", F(l.R0, "0.##"), pl.R0.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Показатель степени m", F(l.M, "0.0"), pl.M.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Коэффициент α", F(l.Alpha, "0.0"), pl.Alpha.HasValue ? "задано проектировщиком" : source });
                    // k_2 belongs to the ODN calculation and is shown only when the computed layer
                    // carries a value.
                    if (odn && l.K2.HasValue)
                        rows.Add(new[] { "Коэффициент k_{2}", F(l.K2.Value, "0.##"), pl.K2.HasValue ? "задано проектировщиком" : "ОДН 218.046-01, таблица 3.6" });
                }
                if (gran)
                {
                    // Cohesion is labelled with the total application count from the design, or 0
                    // when Design is absent.
                    rows.Add(new[] { $"Удельное сцепление c_{{N}} (ΣN_{{p}} = {F(r.Design?.Traffic.SumNp ?? 0, "N0")}), МПа", F(l.C, "0.####"), pl.C.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Угол внутреннего трения φ_{N}, °", F(l.Phi, "0.#"), pl.Phi.HasValue ? "задано проектировщиком" : source });
                    // The static friction angle is shown always under ODN and under GOST only with
                    // the static check enabled.
                    if (p.StaticCheck | odn) rows.Add(new[] { "Угол внутреннего трения при статической нагрузке φ_{ст}, °", F(l.PhiStatic, "0.#"), pl.PhiStatic.HasValue ? "задано проектировщиком" : source });
                    rows.Add(new[] { "Коэффициент k_{д}", F(l.Kd, "0.##"), pl.Kd.HasValue ? "задано проектировщиком" : R("ГОСТ Р 71404-2024, 9.4.3", "ОДН 218.046-01, п. 3.35") });
                }
                rows.Add(new[] { "Удельный вес γ, кН/м³", F(l.Gamma, "0.#"), pl.Gamma.HasValue ? "задано проектировщиком" : (odn ? "ОДН 218.046-01, " : "ГОСТ Р 71404-2024, ") + table });
                // Thermal conductivity rows need an ODN refined frost result and are read by layer
                // position, stopping once i reaches the refined layer count.
                if (odn && r.Frost?.Refined != null && i < r.Frost.Refined.Layers.Count)
                    rows.Add(new[] { "Коэффициент теплопроводности λ (мёрзлое состояние), Вт/(м·К)", F(r.Frost.Refined.Layers[i].Lambda, "0.##"), pl.Lambda.HasValue ? "задано проектировщиком" : "ОДН 218.046-01, таблица П.5.1" });
                var m = pl.Source == LayerSource.Material ? MaterialCatalog.Find(pl.CatalogId!) : null;
                // Three widths for three columns; the aligns array has three elements left at the
                // enum's default value.
                w.Table(rows, new[] { 0.42, 0.26, 0.32 }, 1, fontSizePt: 10, aligns: new DocxWriter.Align[3]);
                // A catalog remark is printed only for layers taken from the material catalog.
                if (m?.Remark != null) w.Paragraph("Примечание — " + m.Remark, fontSizePt: 10, firstLineCm: 1.25);
            }
            var sg = input.Subgrade;
            w.Paragraph("Грунт рабочего слоя земляного полотна — " + sg.Name.ToLower(Ru), bold: true, firstLineCm: 1.25);
            var rows2 = new List<string[]> { new[] { "Показатель", "Значение", "Источник" } };
            rows2.Add(new[] { "Модуль упругости E, МПа", F(sg.E, "0.#"), p.Subgrade.E.HasValue ? "задано проектировщиком" : R("ГОСТ Р 71404-2024, таблица В.4", "ОДН 218.046-01, таблица П.2.5") });
            rows2.Add(new[] { "Удельное сцепление c_{N}, МПа", F(sg.C, "0.####"), p.Subgrade.C.HasValue ? "задано проектировщиком" : R("ГОСТ Р 71404-2024, таблица В.5", "ОДН 218.046-01, таблица П.2.4") });
            rows2.Add(new[] { "Угол внутреннего трения φ_{N}, °", F(sg.Phi, "0.#"), p.Subgrade.Phi.HasValue ? "задано проектировщиком" : R("ГОСТ Р 71404-2024, таблица В.5", "ОДН 218.046-01, таблица П.2.4") });
            rows2.Add(new[] { "Коэффициент k_{д}", F(sg.Kd, "0.##"), p.Subgrade.Kd.HasValue ? "задано проектировщиком" : R("ГОСТ Р 71404-2024, 9.4.3", "ОДН 218.046-01, п. 3.35") });
            // The moisture row, when present, is inserted at index 1, right under the header, so
            // it precedes the modulus row.
            if (r.Wp.HasValue) rows2.Insert(1, new[] { "Расчётная влажность W_{p}, доли W_{т}", F(r.Wp.Value, "0.###"), p.Subgrade.Moisture.HasValue ? "задано проектировщиком" : R("формула В.1", "формула П.2.1") });
            w.Table(rows2, new[] { 0.42, 0.26, 0.32 }, 1, fontSizePt: 10, aligns: new DocxWriter.Align[3]);
        }

        /// <summary>Итоговая таблица: конструкция + коэффициенты прочности по слоям.</summary>
        private static void FinalTable(DocxWriter w, ProjectResult r, bool odn)
        {
            var input = r.Input;
            var d = r.Design;
            var el = d.Elastic;
            // Tracks shear results already placed, so that when several layers share a name each
            // result appears only under the first of them.
            var used = new HashSet<ShearResult>();
            var rows = new List<string[]> { new[] { "№", "Слой", "h, см", "E, МПа", "E_{общ} на поверхности слоя, МПа",
                "K_{пр} прогиб", "K_{пр} сдвиг", "K_{пр} изгиб" } };
            // Bending K goes to the last layer whose name matches the bending layer; -1, meaning
            // no row, when there is no bending result or no name matches.
            int bendIndex = d.Bending == null ? -1 : input.Layers.FindLastIndex(x => x.Name == d.Bending.Layer);
            for (int i = 0; i < input.Layers.Count; i++)
            {
                var l = input.Layers[i];
                // E_общ comes from the elastic step with the same index; a layer without a step
                // shows a dash.
                var st = el != null && i < el.Steps.Count ? el.Steps[i] : null;
                var shears = d.Shear.Where(s => !s.IsSubgrade && s.Layer == l.Name && !used.Contains(s)).ToList();
                foreach (var s in shears) used.Add(s);
                // The elastic K appears only in the first row, the top layer, and several shear
                // results for one layer are stacked on separate lines.
                rows.Add(new[] { (i + 1).ToString(Ru), l.Name, F(l.H, "0.#"), F(l.E, "0"),
                    st != null ? F(st.EGeneral, "0.#") : "–",
                    i == 0 && el != null ? Kpr(el.K, el.KRequired) : "–",
                    shears.Count > 0 ? string.Join("\n", shears.Select(s => Kpr(s.K, s.KRequired) + (s.Static ? " (стат.)" : ""))) : "–",
                    i == bendIndex ? Kpr(d.Bending!.K, d.Bending.KRequired) : "–" });
            }
            var sg = input.Subgrade;
            var sgShears = d.Shear.Where(s => s.IsSubgrade).ToList();
            // The subgrade row repeats its own modulus as the general modulus and gathers all
            // subgrade shear results.
            rows.Add(new[] { (input.Layers.Count + 1).ToString(Ru), sg.Name + " (рабочий слой)", "–", F(sg.E, "0.#"), F(sg.E, "0.#"), "–",
                sgShears.Count > 0 ? string.Join("\n", sgShears.Select(s => Kpr(s.K, s.KRequired) + (s.Static ? " (стат.)" : ""))) : "–", "–" });
            // The total thickness sums the nominal H of each layer, not the calculation thickness
            // CalcH.
            rows.Add(new[] { "", "Общая толщина дорожной одежды", F(input.Layers.Sum(x => x.H), "0.#"), "", "", "", "", "" });
            w.Table(rows, new[] { 0.04, 0.34, 0.07, 0.08, 0.13, 0.11, 0.12, 0.11 }, headerRows: 1, fontSizePt: 9,
                aligns: new[] { DocxWriter.Align.Center, DocxWriter.Align.Left },
                caption: "Итоговая конструкция дорожной одежды и коэффициенты прочности (в графах K_{пр}: расчётный / требуемый)");
        }

        /// <summary>
        /// The result is printed as calculated over required. For example, Kpr(1.234, 1.1) gives
        /// "1,23 / 1,10".
        /// </summary>
        internal static string Kpr(double k, double req) => F(k, "0.00") + " / " + F(req, "0.00");

        /// <summary>Уточнённый расчёт морозоустойчивости (ОДН 218.046-01, п. 4.8–4.13).</summary>
        private static void Refined(DocxWriter w, OdnThermalResult rf)
        {
            // Isoline number n maps to roman[n - 1], so only numbers 1 to 10 have a numeral here.
            string[] roman = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
            w.Paragraph("Уточнённый расчёт толщины морозозащитного слоя по термическому сопротивлению (п. 4.8–4.13).", bold: true, firstLineCm: 1.25);
            var rows = new List<string[]> { new[] { "Слой", "h, м", "λ, Вт/(м·К)", "h/λ, м²·К/Вт" } };
            // The last column shows each layer's h divided by λ, the terms of the sum quoted in
            // the next paragraph.
            foreach (var l in rf.Layers) rows.Add(new[] { l.Name, F(l.H, "0.00"), F(l.Lambda, "0.00"), F(l.H / l.Lambda, "0.000") });
            w.Table(rows, new[] { 0.52, 0.14, 0.17, 0.17 }, 1);
            w.Paragraph("Термическое сопротивление одежды без морозозащитного слоя (формула 4.7): R_{од(о)} = Σh_{i}/λ_{i} = " + F(rf.R0, "0.000") + " м²·К/Вт.", firstLineCm: 1.25);
            w.Paragraph("Коэффициент теплопроводности морозозащитного слоя (среднее для талого и мёрзлого состояний, таблица П.5.1) λ_{мз} = " + F(rf.LambdaFrostLayer, "0.###") + " Вт/(м·К); понижающий коэффициент δ = " + F(rf.Delta) + " (п. 4.11).", firstLineCm: 1.25);
            foreach (var iso in rf.Isolines)
            {
                w.Paragraph("Изолиния " + roman[iso.Number - 1] + " карты рисунка 4.5: C_{пуч} = " + F(iso.Spuch) + " (таблица 4.9); K_{од} = " + F(iso.Kod) +
                    " (таблица 4.7); K_{увл} = " + F(iso.Kuvl) + " (п. 4.11, таблица 4.8). Подбор h_{пр(доп)} и C_{р} — по п. 4.12 (таблица 4.10, номограмма рисунка 4.6):", firstLineCm: 1.25);
                var rs = new List<string[]> { new[] { "h_{мз} принято, м", "h_{од}, м", "H_{y}, м", "C_{р}", "l_{доп}/(C_{пуч}·C_{р}), см", "h_{пр(доп)}, см", "R_{пр}", "R_{од(тр)}", "h_{мз}, м" } };
                // One row per selection step; a step without Hy is printed as "кривая I".
                foreach (var s in iso.Steps)
                    rs.Add(new[] { F(s.HmzAssumed, "0.00"), F(s.Hod, "0.00"), s.Hy.HasValue ? F(s.Hy.Value, "0.00") : "кривая I", F(s.Cp, "0.000"), F(s.X, "0.00"),
                                   F(s.Hpr, "0"), F(s.Rpr, "0.000"), F(s.Rtr, "0.000"), F(s.Hmz, "0.00") });
                w.Table(rs, new[] { 0.12, 0.09, 0.11, 0.09, 0.14, 0.11, 0.1, 0.12, 0.12 }, 1);
                w.Paragraph("R_{од(тр)} = R_{пр}·K_{од}·K_{увл}·δ (формула 4.8); h_{мз} = (R_{од(тр)} − R_{од(о)})·λ_{мз} (формула 4.6). "
                    + "Разница между принятым и полученным значениями не превышает 5 см (п. 4.13): h_{мз} = " + F(iso.Hmz, "0.00") + " м.", firstLineCm: 1.25);
            }
            // With more than one isoline, the interpolated thickness from the result is stated as
            // the adopted one.
            if (rf.Isolines.Count > 1)
                w.Paragraph("Участок расположен между изолиниями — толщина по интерполяции (п. 4.9): h_{мз} = " + F(rf.Hmz, "0.00") + " м.", firstLineCm: 1.25);
            foreach (var note in rf.Notes) w.Paragraph(note, firstLineCm: 1.25);
        }

        /// <summary>
        /// Any load group not listed is called special.
        /// </summary>
        private static string GroupName(LoadGroup g) => g switch
        {
            LoadGroup.A10 => "группа А-10",
            LoadGroup.A115 => "группа А-11,5",
            LoadGroup.A1 => "группа А1",
            LoadGroup.A2 => "группа А2",
            LoadGroup.A3 => "группа А3",
            _ => "особая",
        };

        private static string Verdict(bool ok) => ok ? "выполнено" : "не выполнено";

        /// <summary>
        /// Only the first character is uppercased, using the current culture's rules; null and
        /// empty strings come back unchanged.
        /// </summary>
        private static string Cap(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
    }
}
