/*
 * Builds a fixed list of pavement layer materials once, when the type is first used, and exposes
 * it for lookup. Each material has an elastic modulus E, a unit weight Gamma, a layer kind, a
 * group label and an optional remark. Build fills the list with the SP 34.13330.2021 entries
 * through local helpers, then passes the same list to BuildOdn, which appends the ODN 218.046-01
 * entries. Callers read everything through All, filter by standard with For, or fetch one entry by
 * id with Find. SoilGamma and CrushedStoneGamma return fixed unit weights without touching the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pavement.Core.Catalog
{
    /// <summary>
    /// Справочник модулей упругости и удельного веса материалов слоёв дорожной одежды.
    ///
    /// Записи по СП 34.13330.2021:
    ///   • Таблица Г.1 — обработанные и укреплённые материалы (ГОСТ Р 70455, 70452, 70454, 70453, 70197.1).
    ///   • Таблица Г.2 — щебень по способу заклинки, мостовые.
    ///   • Таблица Г.3 — ЩПС, ЩПГС, ГПС (ГОСТ Р 70458) и шлаковые ЩПС (ГОСТ Р 58770).
    ///
    /// Записи по ОДН 218.046-01 (п. 3.4–3.10) имеют префикс «odn-».
    ///
    /// Для марки 70 в таблице Г.1 добавляется примечание о риске трещинообразования.
    /// </summary>
    public static class MaterialCatalog
    {
        /// <summary>
        /// Attached as the Remark only by SpByMarks, and only to entries whose mark is 70. The ODN
        /// mark list has no 70, so ODN entries never carry it.
        /// </summary>
        private const string Mark70 =
            "Марка 70 — с учётом риска трещинообразования, в отдельных случаях при согласовании с заказчиком " +
            "(сноска к таблице Г.1).";

        /// <summary>
        /// Filled once during type initialization and never changed afterwards. If any array handed
        /// to Cem or SpByMarks were malformed, the failure would surface as a type-initialization
        /// error on first use of the class, not at a later lookup.
        /// </summary>
        private static readonly List<Material> List = Build();

        /// <summary>Все записи справочника.</summary>
        public static IReadOnlyList<Material> All => List;

        /// <summary>
        /// Lazy filter over the shared list that keeps catalog order. Sp does not set Standard, so
        /// the SP entries match whatever value Material gives that property by default. Odn sets
        /// Odn218046 explicitly.
        /// </summary>
        public static IEnumerable<Material> For(Standard s)
            => List.Where(m => m.Standard == s);

        /// <summary>
        /// Appends to the list that Build passes in, after all SP entries, so in All and For the
        /// ODN entries always come last.
        /// </summary>
        private static void BuildOdn(List<Material> l)
        {
            // ─── ОДН 218.046-01 ────────────────────────────────
            // Плотность задаётся в кг/м³; удельный вес считает OdnCatalog.Gamma.
            void Odn(string id, string group, string name, LayerKind kind,
                double e, double rho, string? remark = null)
                => l.Add(new Material
                {
                    Id = "odn-" + id, Group = group, Name = name, Kind = kind,
                    E = e, Gamma = OdnCatalog.Gamma(rho), Remark = remark,
                    Standard = Standard.Odn218046,
                });

            // 1. Органические и комплексные вяжущие
            Odn("om-shgps-opt",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "ЩГПС, крупнообломочный грунт оптимального состава, обработанные жидкими или вязкими (в т. ч. эмульгированными) вяжущими",
                LayerKind.OrganicBound, 450, 2200);
            // A "То же" name repeats the material of the previous entry and changes only the mix
            // quality; its modulus is lower (350 against 450).
            Odn("om-shgps-nopt",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "То же, неоптимального состава",
                LayerKind.OrganicBound, 350, 2200);
            Odn("om-shgps-min-opt",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "ЩГПС, крупнообломочный грунт оптимального состава, обработанные органическими вяжущими совместно с минеральными",
                LayerKind.OrganicBound, 950, 2200);
            Odn("om-shgps-min-nopt",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "То же, неоптимального состава",
                LayerKind.OrganicBound, 700, 2200);
            Odn("om-sand-coarse",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "Пески гравелистые, крупные, средние, обработанные жидкими или вязкими вяжущими",
                LayerKind.OrganicBound, 430, 2100);
            Odn("om-sand-fine",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "Пески мелкие, супесь лёгкая и пылеватая, суглинки лёгкие, обработанные жидкими или вязкими вяжущими",
                LayerKind.OrganicBound, 280, 2000);
            Odn("om-sand-min-coarse",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "Пески гравелистые, крупные, средние, обработанные органическими вяжущими совместно с минеральными",
                LayerKind.OrganicBound, 700, 2100);
            Odn("om-sand-min-fine",
                "П.3.4 Обработанные органическими и комплексными вяжущими",
                "Пески мелкие, супеси, суглинки лёгкие, обработанные органическими вяжущими совместно с минеральными",
                LayerKind.OrganicBound, 600, 2000);

            // 2. Чёрный щебень
            Odn("black-wedge-top",
                "П.3.5 Чёрный щебень", "Чёрный щебень по способу заклинки — в покрытии",
                LayerKind.OrganicBound, 900, 2000, "Диапазон 600–900 МПа: большее значение — для покрытий.");
            // Paired with the entry just above: the same ODN range of 600–900 MPa is split by
            // position. The top-layer entry takes the upper bound and this base entry takes the
            // lower bound.
            Odn("black-wedge-base",
                "П.3.5 Чёрный щебень", "Чёрный щебень по способу заклинки — в основании",
                LayerKind.OrganicBound, 600, 2000, "Диапазон 600–900 МПа: меньшее значение — для оснований.");
            Odn("pen-top",
                "П.3.5 Чёрный щебень", "Щебень, устроенный по способу пропитки вязким битумом и эмульсией — в покрытии",
                LayerKind.OrganicBound, 600, 2000);
            Odn("pen-base",
                "П.3.5 Чёрный щебень", "То же — в основании",
                LayerKind.OrganicBound, 400, 2000);

            // 3. Обработанные неорганическими вяжущими (п.3.6).
            int[] marks = { 20, 40, 60, 75, 100 };

            // Expands one ODN row into ten entries: for each of the five marks, one with the
            // "optimal/coarse" modulus from opt and one with the "non-optimal/fine" modulus from
            // nopt. Both arrays must hold at least five values, indexed in the same order as
            // marks.
            void Cem(string id, string name, double[] opt, double[] nopt, double rho,
                string o, string n)
            {
                // Uses this method's own marks {20, 40, 60, 75, 100}, not the {10, 20, 40, 60, 70}
                // local in Build.
                for (int i = 0; i < marks.Length; i++)
                {
                    // The label chosen depends on the o string. Only "opt" gives the "оптимальные"
                    // wording; any other value, such as "coarse", gives the "крупные, средние"
                    // wording.
                    Odn($"{id}-{o}-m{marks[i]}",
                        "П.3.6 Обработанные неорганическими вяжущими",
                        $"{name} ({(o == "opt" ? "оптимальные" : "крупные, средние")}), марка {marks[i]}",
                        LayerKind.InorganicBound, opt[i], rho);
                    // Same rule for the second variant: only "nopt" gives "неоптимальные", and
                    // anything else, such as "fine", gives the fine-soil wording. With cem-sand at
                    // i = 0 the two calls produce odn-cem-sand-coarse-m20 with E 400 and
                    // odn-cem-sand-fine-m20 with E 250.
                    Odn($"{id}-{n}-m{marks[i]}",
                        "П.3.6 Обработанные неорганическими вяжущими",
                        $"{name} ({(n == "nopt" ? "неоптимальные" : "мелкие, пылеватые, супеси, суглинки")}), марка {marks[i]}",
                        LayerKind.InorganicBound, nopt[i], rho);
                }
            }

            // With "opt"/"nopt" this adds ids from odn-cem-shgps-opt-m20 to
            // odn-cem-shgps-nopt-m100. At mark 100 the moduli are 1000 and 950.
            Cem("cem-shgps", "ЩГПС, крупнообломочные грунты, обработанные цементом",
                new double[] { 500, 600, 800, 870, 1000 },
                new double[] { 400, 550, 700, 830, 950 }, 2000, "opt", "nopt");
            Cem("ash-shgps", "ЩГПС, крупнообломочные грунты, обработанные зольным или шлаковым вяжущим",
                new double[] { 450, 550, 750, 870, 950 },
                new double[] { 350, 500, 650, 780, 910 }, 2000, "opt", "nopt");
            // Sand rows pass "coarse"/"fine" instead of "opt"/"nopt". This changes both the id
            // segment and the wording in the name, and uses density 2100 instead of 2000.
            Cem("cem-sand", "Пески, супеси, суглинки лёгкие, обработанные цементом",
                new double[] { 400, 550, 700, 870, 950 },
                new double[] { 250, 400, 550, 750, 870 }, 2100, "coarse", "fine");
            Cem("ash-sand", "Пески, супеси, суглинки лёгкие, обработанные зольным или шлаковым вяжущим",
                new double[] { 300, 450, 600, 730, 870 },
                new double[] { 200, 300, 450, 600, 750 }, 2100, "coarse", "fine");

            // 4. Активные материалы (п.3.7). ОДН задаёт диапазон; берём его нижнюю границу.
            Odn("act-hi-opt", "П.3.7 Активные материалы (шлаки, шламы, фосфогипс)",
                "Оптимальные смеси из высокоактивных материалов, крупность до 40 мм",
                LayerKind.InorganicBound, 650, 2000, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (650–870 МПа)");
            // Each range entry stores the lower bound as E and keeps the full range only as text
            // in Remark, so nothing in the code reads the upper bound.
            Odn("act-opt", "П.3.7 Активные материалы (шлаки, шламы, фосфогипс)",
                "То же, из активных материалов",
                LayerKind.InorganicBound, 480, 2000, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (480–700 МПа)");
            Odn("act-hi-nopt", "П.3.7 Активные материалы (шлаки, шламы, фосфогипс)",
                "Рядовые неоптимальные смеси из высокоактивных материалов, крупность 70 мм",
                LayerKind.InorganicBound, 450, 2000, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (450–650 МПа)");
            Odn("act-nopt", "П.3.7 Активные материалы (шлаки, шламы, фосфогипс)",
                "То же, из активных материалов",
                LayerKind.InorganicBound, 370, 2000, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (370–480 МПа)");

            // 5. ЩПС и другие каменные материалы (п.3.8)
            (string id, string name, double crushed, double gravel)[] Aggs =
                {
                    ("c1", "С1 — 40 мм, для покрытий", 300, 280),
                    ("c2", "С2 — 20 мм, для покрытий", 290, 265),
                    ("c3", "С3 — 80 мм, для оснований", 280, 240),
                    ("c4", "С4 — 80 мм, для оснований", 275, 230),
                    ("c5", "С5 — 40 мм, для оснований", 260, 220),
                    ("c6", "С6 — 20 мм, для оснований", 240, 200),
                    ("c7", "С7 — 20 мм, для оснований", 260, 180),
                };
            // Each tuple yields two Unbound entries with the same group and density: crushed-<id>
            // gets the crushed-stone modulus, and gravel-<id> gets the gravel modulus. For
            // example, c3 gives E 280 and 240.
            foreach (var (id, name, cs, gs) in Aggs)
            {
                // The "odn-" prefix added by Odn keeps these ids apart from SP ids; c1 becomes
                // odn-crushed-c1.
                Odn("crushed-" + id, "П.3.8 Щебёночные и гравийные смеси (ГОСТ 25607), шлаковые (ГОСТ 3344)",
                    $"Щебёночная смесь {name}",
                    LayerKind.Unbound, cs, 2000);
                Odn("gravel-" + id, "П.3.8 Щебёночные и гравийные смеси (ГОСТ 25607), шлаковые (ГОСТ 3344)",
                    $"Гравийная смесь {name}",
                    LayerKind.Unbound, gs, 2000);
            }

            (string id, string name, double ws)[] Slags =
                {
                    ("c1", "С1 — 70 мм", 275), ("c2", "С2 — 70 мм", 260),
                    ("c4", "С4 — 40 мм", 250), ("c6", "С6 — 20 мм", 210),
                };
            // Only four of the seven sizes have a slag variant, so ids such as odn-slag-c3 do not
            // exist and Find would throw for them.
            foreach (var (id, name, ws) in Slags)
                Odn("slag-" + id, "П.3.8 Щебёночные и гравийные смеси (ГОСТ 25607), шлаковые (ГОСТ 3344)",
                    $"Шлаковая щебёночно-песчаная смесь из неактивных и слабоактивных шлаков {name}",
                    LayerKind.Unbound, ws, 2000);

            // 6. Щебень по способу заклинки (п.3.9)
            (string id, string with, double easy, double hard)[] Wedge =
                {
                    ("fine", "фракционированным мелким щебнем", 450, 350),
                    ("lime", "известняковой мелкой смесью или активным мелким шлаком", 400, 300),
                    ("slag", "мелким высокоактивным шлаком", 450, 400),
                    ("asph", "асфальтобетонной смесью", 500, 450),
                };
            // Every filler in Wedge produces an easy-to-compact and a hard-to-compact entry at
            // density 1800. The easy modulus is never below the hard one in these rows.
            foreach (var (id, with, easy, hard) in Wedge)
            {
                // The id is built from the tuple's id field, not from the with text. For example,
                // asph gives odn-wedge-easy-asph with E 500.
                Odn("wedge-easy-" + id, "П.3.9 Щебень фракционированный 40–80 (80–120) мм по способу заклинки",
                    $"Щебень легкоуплотняемый с заклинкой {with}",
                    LayerKind.Unbound, easy, 1800);
                Odn("wedge-hard-" + id, "П.3.9 Щебень фракционированный 40–80 (80–120) мм по способу заклинки",
                    $"Щебень трудноуплотняемый с заклинкой {with}",
                    LayerKind.Unbound, hard, 1800);
            }
            // Cement-sand filler is added separately, because its ODN value is a range. The lower
            // bound goes into E, as in the other range entries.
            Odn("wedge-easy-cem",
                "П.3.9 Щебень фракционированный 40–80 (80–120) мм по способу заклинки",
                "Щебень легкоуплотняемый с заклинкой цементопесчаной смесью М75 (пропитка 0,25–0,75 h)",
                LayerKind.Unbound,
                450, 1800, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (450–700 МПа)");
            Odn("wedge-hard-cem", "П.3.9 Щебень фракционированный 40–80 (80–120) мм по способу заклинки",
                "Щебень трудноуплотняемый с заклинкой цементопесчаной смесью М75 (пропитка 0,25–0,75 h)",
                LayerKind.Unbound,
                350, 1800, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (350–600 МПа)");

            // 7. Теплоизоляция (п.3.10)
            Odn("foam", "П.3.10 Теплоизоляционные слои",
                "Пенопласт", LayerKind.InorganicBound, 13, 50, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (13,0–33,5 МПа)");
            // Density and modulus here lie far from the aggregate rows (foam has density 50 and E
            // 13), so Gamma for these entries comes out much smaller.
            Odn("styro-concrete", "П.3.10 Теплоизоляционные слои",
                "Стиропорбетон", LayerKind.InorganicBound, 500, 1050, "В ОДН задан диапазон — принято меньшее значение; при обосновании задайте модуль вручную. (500–800 МПа)");
            Odn("agloporite-bit", "П.3.10 Теплоизоляционные слои",
                "Аглопоритовый щебень, обработанный вязким битумом", LayerKind.OrganicBound, 400, 800);
            Odn("keramzit-bit", "П.3.10 Теплоизоляционные слои",
                "Керамзитовый гравий, обработанный вязким битумом", LayerKind.OrganicBound, 500, 1100);
            Odn("light-gravel-bit", "П.3.10 Теплоизоляционные слои",
                "Гравий (щебень) с лёгкими заполнителями, обработанный вязким битумом",
                LayerKind.OrganicBound, 500, 2000);
            Odn("cemsoil-perlite", "П.3.10 Теплоизоляционные слои",
                "Цементогрунт с перлитом", LayerKind.InorganicBound, 130, 1500);
            Odn("cemsoil-polystyrene", "П.3.10 Теплоизоляционные слои",
                "Цементогрунт с полистиролом", LayerKind.InorganicBound, 300, 1400);
            Odn("cemsoil-keramzit", "П.3.10 Теплоизоляционные слои",
                "Цементогрунт с керамзитом", LayerKind.InorganicBound, 300, 1550);
            Odn("ashslag-cem", "П.3.10 Теплоизоляционные слои",
                "Золошлаковые смеси, укреплённые цементом", LayerKind.InorganicBound, 150, 1600);
            Odn("soil-flyash", "П.3.10 Теплоизоляционные слои",
                "Грунт, укреплённый золой-уносом", LayerKind.InorganicBound, 200, 1800);
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive string equality that returns the first match.
        /// Every stored Id is non-null, so a null or unknown id finds nothing and raises
        /// ArgumentException. For example, "shgps-inorg-m70" returns the entry with E 870 and the
        /// Mark70 remark.
        /// </summary>
        public static Material Find(string id)
            => List.FirstOrDefault(m => m.Id == id)
               ?? throw new ArgumentException($"Нет материала «{id}» в справочнике.");

        /// <summary>
        /// The order of additions fixes the order of All: table Г.1 by marks, then Г.1 organic
        /// binders, Г.2, Г.3, and finally the ODN block.
        /// </summary>
        private static List<Material> Build()
        {
            // Captured by the local functions Sp and SpByMarks and then handed to BuildOdn, so
            // every entry ends up in this single list.
            var l = new List<Material>();
            // Mark order matters: e[i] in SpByMarks is the modulus for marks[i], and only index 4
            // (М70) gets the Mark70 remark.
            int[] marks = { 10, 20, 40, 60, 70 };

            // These labels are stored as the Group of every SP entry, and g1 is shared by the mark
            // series and the single organic-binder entries.
            const string g1 = "Г.1 Обработанные и укреплённые материалы";
            const string g2 = "Г.2 Щебень по способу заклинки, мостовые";
            const string g3 = "Г.3 ЩПС, ЩПГС, ГПС (ГОСТ Р 70458), шлаковые ЩПС (ГОСТ Р 58770)";

            // ── Запись СП 34.13330.2021 ─────────────────────────
            void Sp(string id, string group, string name,
                LayerKind kind, double e, double gamma,
                string? remark = null)
                => l.Add(new Material
                {
                    Id = id, Group = group, Name = name, Kind = kind,
                    E = e, Gamma = gamma, Remark = remark,
                });

            // ── Таблица Г.1 СП 34.13330.2021, по маркам ─────────────────────────
            void SpByMarks(string id, string group, string name,
                double[] e, double gamma,
                LayerKind kind = LayerKind.InorganicBound)
            {
                // Stops at the shorter of marks and e, so a shorter modulus array silently drops
                // the highest marks and extra values are ignored. For shgps-inorg, i = 2 gives id
                // shgps-inorg-m40, name suffix М40 and E 600.
                for (int i = 0; i < marks.Length && i < e.Length; i++)
                    Sp(id + "-m" + marks[i], group,
                        $"{name}, М{marks[i]}",
                        kind, e[i], gamma,
                        marks[i] == 70 ? Mark70 : null);
            }

            // ── Таблица Г.1: неорганические вяжущие ──
            SpByMarks("shgps-inorg", g1,
                "ЩГПС, обработанная неорганическими вяжущими (ГОСТ Р 70455); крупнообломочный грунт, укреплённый неорганическими вяжущими (ГОСТ Р 70452)",
                new double[] { 400, 500, 600, 800, 870 }, 21);
            // Same five marks as the series above, but each mark has its own modulus: М10 is 200
            // against 400 for ЩГПС.
            SpByMarks("sand-inorg", g1,
                "Песчаный грунт, укреплённый неорганическими вяжущими (ГОСТ Р 70452)",
                new double[] { 200, 400, 550, 700, 870 }, 21);
            SpByMarks("sand-inorg-org", g1,
                "Песчаный грунт, укреплённый неорганическими совместно с органическими вяжущими (ГОСТ Р 70452)",
                new double[] { 180, 300, 450, 600, 730 }, 21);
            // Loam series use Gamma 19 instead of 21; the marks and the remark rule are unchanged.
            SpByMarks("loam-inorg", g1,
                "Супесь, суглинок, укреплённые неорганическими вяжущими (ГОСТ Р 70452)",
                new double[] { 160, 250, 400, 550, 750 }, 19);
            SpByMarks("loam-inorg-org", g1,
                "Супесь, суглинок, укреплённые неорганическими совместно с органическими вяжущими (ГОСТ Р 70452)",
                new double[] { 150, 200, 300, 450, 600 }, 19);

            // ── Таблица Г.1: органические вяжущие ──
            Sp("shgps-org-viscous", g1,
                "ЩГПС, обработанная вязкими или жидкими органическими вяжущими, в т. ч. эмульгированными (ГОСТ Р 70454)",
                LayerKind.OrganicBound, 450, 21);
            Sp("shgps-org-mineral", g1,
                "ЩГПС, обработанная жидкими или эмульгированными органическими вяжущими совместно с минеральными (ГОСТ Р 70454)",
                LayerKind.OrganicBound, 700, 21);
            Sp("soil-org", g1,
                "Крупнообломочные, песчаные грунты, супеси, суглинки, укреплённые органическими вяжущими (ГОСТ Р 70453)",
                LayerKind.OrganicBound, 350, 21);
            Sp("oms-m", g1,
                "Смесь органоминеральная холодная с вторичным асфальтобетоном ОМС М (ГОСТ Р 70197.1)",
                LayerKind.OrganicBound, 900, 21);
            Sp("oms-k", g1,
                "Смесь органоминеральная холодная с вторичным асфальтобетоном ОМС К (ГОСТ Р 70197.1)",
                LayerKind.OrganicBound, 700, 21);

            // ── Таблица Г.2: щебень по способу заклинки, мостовые ─────────────────────────
            Sp("macadam-stone", g2,
                "Щебень фракции 31,5–63 мм, расклинцованный фракционным мелким щебнем",
                LayerKind.Unbound, 350, 18);
            // Г.2 entries all use Gamma 18, the non-sedimentary value of CrushedStoneGamma.
            Sp("macadam-slag", g2,
                "Щебень фракции 31,5–63 мм, расклинцованный мелким активным и высокоактивным шлаком",
                LayerKind.Unbound, 400, 18);
            Sp("macadam-rap", g2,
                "Щебень фракции 31,5–63 мм, расклинцованный вторичным асфальтобетоном",
                LayerKind.Unbound, 450, 18);
            Sp("slag-macadam-weak", g2,
                "Шлаковый щебень М400 слабоактивный, по способу заклинки",
                LayerKind.Unbound, 200, 18);
            Sp("slag-macadam-inactive", g2,
                "Шлаковый щебень М400 неактивный, по способу заклинки",
                LayerKind.Unbound, 150, 18);
            Sp("pavement-split", g2,
                "Каменная мостовая из колотого камня",
                LayerKind.Unbound, 500, 18);
            Sp("pavement-cobble", g2,
                "Каменная мостовая из булыжного камня",
                LayerKind.Unbound, 400, 18);

            // ── Таблица Г.3: ЩПС, ЩПГС, ГПС и шлаковые ЩПС ───────────────
            (string size, double e)[] shpsTop = { ("0–31,5", 260), ("0–22,4", 255) };
            // Sizes go through Ascii before they join the id, while the name keeps the original
            // text. For example, "0–31,5" gives id shps-top-0-31.5 and a name with "0–31,5 мм".
            foreach (var (size, e) in shpsTop)
                Sp("shps-top-" + Ascii(size), g3,
                    $"ЩПС, ЩПГС для покрытий С {size} мм", LayerKind.Unbound, e, 20);

            (string size, double e)[] shpsBase =
                {
                    ("0–90", 280), ("0–63", 275), ("0–45", 265), ("0–31,5", 260),
                    ("0–22,4", 255), ("0–16", 250), ("0–11,2", 240), ("0–8", 235),
                };
            // Top and base series both contain sizes 0–31,5 and 0–22,4. The shps-top/shps-base
            // prefixes keep their ids distinct even though the moduli match (260 and 255).
            foreach (var (size, e) in shpsBase)
                Sp("shps-base-" + Ascii(size), g3,
                    $"ЩПС, ЩПГС для оснований {size} мм", LayerKind.Unbound, e, 20);

            (string size, double e)[] gpsTop = { ("0–31,5", 220), ("0–22,4", 210) };
            foreach (var (size, e) in gpsTop)
                Sp("gps-top-" + Ascii(size), g3,
                    $"ГПС для покрытий {size} мм", LayerKind.Unbound, e, 20);

            (string size, double e)[] gpsBase =
                {
                    ("0–90", 240), ("0–63", 230), ("0–45", 225), ("0–31,5", 220),
                    ("0–22,4", 210), ("0–16", 200), ("0–11,2", 180), ("0–8", 175),
                };
            // GPS base rows mirror the ЩПС sizes, with lower moduli: 0–8 is 175 against 235.
            foreach (var (size, e) in gpsBase)
                Sp("gps-base-" + Ascii(size), g3,
                    $"ГПС для оснований {size} мм", LayerKind.Unbound, e, 20);

            (string size, double e)[] slagInactive =
                {
                    ("0/90", 280), ("0/63-1", 275), ("0/63-2", 275), ("0/31,5-1", 250),
                    ("0/31,5-2", 250), ("0/16-1", 210), ("0/16-2", 210), ("0/8", 175),
                };
            // Repeated sizes carry suffixes such as -1 and -2 inside the size string, so after
            // Ascii they stay distinct: "0/63-1" becomes slag-inactive-0-63-1.
            foreach (var (size, e) in slagInactive)
                Sp("slag-inactive-" + Ascii(size), g3,
                    $"Шлаковая ЩПС из неактивных и слабоактивных шлаков {size}", LayerKind.Unbound, e, 20);

            // Active and high-activity slag entries are split by largest particle size at 31,5 mm.
            // The smaller size gets the higher modulus, for example 480 against 400.
            Sp("slag-active-large", g3,
                "Шлаковая ЩПС из активных шлаков, наибольшая крупность свыше 31,5 мм",
                LayerKind.Unbound, 400, 20);
            Sp("slag-active-small", g3,
                "Шлаковая ЩПС из активных шлаков, наибольшая крупность до 31,5 мм включительно",
                LayerKind.Unbound, 480, 20);
            Sp("slag-hactive-large", g3,
                "Шлаковая ЩПС из высокоактивных шлаков, наибольшая крупность свыше 31,5 мм",
                LayerKind.Unbound, 570, 20);
            Sp("slag-hactive-small", g3,
                "Шлаковая ЩПС из высокоактивных шлаков, наибольшая крупность до 31,5 мм включительно",
                LayerKind.Unbound, 650, 20);

            // Must run after the SP entries so that the ODN block comes last. It mutates l, so the
            // returned list already holds both standards.
            BuildOdn(l);
            return l;
        }

        /// <summary>
        /// Turns a size label into an id fragment by replacing the en dash and the slash with a
        /// hyphen and the decimal comma with a dot. For example, "0/31,5-2" becomes "0-31.5-2".
        /// </summary>
        private static string Ascii(string s)
            => s.Replace("–", "-").Replace("/", "-").Replace(",", ".");

        /// <summary>
        /// Unit weight of a subgrade soil, on the same scale as the Gamma values passed to Sp (18
        /// to 21).
        /// </summary>
        public static double SoilGamma(SoilKind s)
        {
            switch (s)
            {
                // Sand is the only kind given 17.5; silty sand gets 16.5.
                case SoilKind.Sand:
                    return 17.5;
                case SoilKind.SiltySand:
                    return 16.5;
                // These four sandy-loam kinds share 18.5.
                case SoilKind.LightCoarseSandyLoam:
                case SoilKind.LightSandyLoam:
                case SoilKind.SiltySandyLoam:
                case SoilKind.HeavySiltySandyLoam:
                    return 18.5;
                // Every SoilKind not listed above, including any loam or clay kind, falls back to
                // 19.5, so an unrecognized value never throws.
                default:
                    return 19.5;
            }
        }

        /// <summary>
        /// Crushed-stone unit weight: 16 when the stone is sedimentary, 18 otherwise.
        /// </summary>
        public static double CrushedStoneGamma(bool sedimentary)
            => sedimentary ? 16 : 18;
    }
}
