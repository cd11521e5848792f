/*
 * Builds the starting input for the flexible-pavement module and forwards report writing to the
 * Core DOCX writer. The default input is a category IV road with two asphalt layers over macadam
 * and medium sand, on light sandy loam. The class also holds the product license and remembers the
 * last folder used for a file during the session.
 */
using System;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Project;
using Pavement.Core.Report;

namespace Pavement.Acad.Services;

/// <summary>
///  Фасад модуля нежёсткой одежды: модель по умолчанию (одежда дороги IV категории) и делегаты Core.
/// </summary>
internal static class PavementService
{
    public const string Product = "pavement";
    /// <summary>
    /// The license version is the assembly version cut to three parts by ToString(3), and the
    /// null-forgiving operator assumes the assembly has a version.
    /// </summary>
    public static readonly PrilaRel.Shared.Licensing.ProductLicense License =
        new(Product, typeof(PavementService).Assembly.GetName().Version!.ToString(3),
            "в окне «Нежёсткая дорожная одежда» (команда DO)");

    /// <summary>
    /// Each call builds a new project, so edits to one never change the default. The vehicle mix is
    /// built for the same standard and load group (A115) as the project.
    /// </summary>
    public static PavementProject DefaultProject() => new()
    {
        Category = RoadCategory.IV,                                   // дорога IV категории
        Type = PavementType.Capital,
        Zone = 2, Subzone = 2, MoistureScheme = 1,
        ZFreezeAverage = 1.0, HeavingGroup = HeavingGroup.II, LAllowed = 6.0, Drying = true,
        DrainSand = DrainSand.Medium, Kf = 3.0,
        Width = 6.0, PathLength = 4.0,
        LoadGroup = Core.Project.LoadGroup.A115,
        Vehicles = Core.Catalog.VehicleCatalog.DefaultMix(Standard.Gost, Core.Project.LoadGroup.A115),
        LastYear = false, Lanes = 2, Q = 1.04, Tsl = 12, Trdg = 125,
        Layers =
        {
            new ProjectLayer { Name = "Асфальтобетон", H = 5, Source = LayerSource.Asphalt,
                               Mix = AsphaltMix.Dense, Binder = Binder.Bnd70_100 },
            new ProjectLayer { Name = "Асфальтобетон основания", H = 8, Source = LayerSource.Asphalt,
                               Mix = AsphaltMix.Dense, Binder = Binder.Bnd70_100 },
            new ProjectLayer { Name = "Щебень фракции 31,5–63 мм по способу заклинки", H = 40,
                               Source = LayerSource.Material, CatalogId = "macadam-stone" },
            new ProjectLayer { Name = "Песок средний", H = 40,
                               Source = LayerSource.Granular, CatalogId = "s33063-medium" },
        },
        Subgrade = new ProjectSubgrade { Soil = SoilKind.LightSandyLoam, Compaction = 0.98 },
    };

    public static void WriteReport(ProjectResult result, string path) => DocxReport.Write(result, path);

    /// <summary>
    /// Stays null until a folder is remembered, and until then LastFolder falls back to My
    /// Documents.
    /// </summary>
    static string? _lastFolder;
    public static string LastFolder => _lastFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    /// <summary>
    /// An invalid path makes GetDirectoryName throw ArgumentException, which keeps the previous
    /// folder. A root path gives null, which sends LastFolder back to My Documents.
    /// </summary>
    public static void RememberFolder(string file) { try { _lastFolder = System.IO.Path.GetDirectoryName(file); } catch (ArgumentException) { } }
}
