/*
 * Runs whole projects the way the window does: PavementService.DefaultProject, then
 * ProjectCalculator.Calculate, then ResultFormatter.Build. The tests check the sections and
 * verdicts that come out. The default project must design without errors and with verdicts on all
 * three strength checks, frost and drainage. An empty layer list must stop with a single error,
 * and a thin fourth layer must fail drainage. Vehicles must take S from the catalogue when they
 * name a catalogue type.
 */
using Pavement.Acad.Services;
using Pavement.Acad.UI;
using Pavement.Core;
using Pavement.Core.Project;
using Xunit;

namespace Pavement.Tests;

public class GostDesignTests
{
    /// <summary>The window's path: default project → ProjectCalculator → ResultFormatter.</summary>
    [Fact]
    public void DefaultProjectIsDesignedWithVerdicts()
    {
        var p = PavementService.DefaultProject();
        var r = ProjectCalculator.Calculate(p);
        var sections = ResultFormatter.Build(r);

        Assert.Empty(r.Errors);
        Assert.Contains(sections, s => s.Title == "Нагрузка и интенсивность движения");
        foreach (var title in new[] { "Упругий прогиб", "Сдвигоустойчивость", "Растяжение при изгибе" })
        {
            var s = Assert.Single(sections, x => x.Title == title);
            Assert.NotNull(s.Ok);
            // Each strength section must carry a row that shows the Кпр coefficient, either in its
            // label or in its value.
            Assert.Contains(s.Rows, row => row.Value.Contains("Кпр") || row.Label.Contains("Кпр"));
        }
        Assert.NotNull(r.Frost);
        Assert.NotNull(r.Drainage);
        Assert.Contains(sections, s => s.Title == "Морозоустойчивость");
        Assert.Contains(sections, s => s.Title == "Осушение");

        var e = r.Design.Elastic.EGeneral;
        // The general modulus must lie between the subgrade's modulus and the top layer's modulus.
        Assert.InRange(e, r.Input.Subgrade.E, r.Input.Layers[0].E);
        // Thinning the top two layers to 3 and 4 must lower the general modulus, which shows that
        // it depends on layer thickness.
        p.Layers[0].H = 3;
        p.Layers[1].H = 4;
        Assert.True(ProjectCalculator.Calculate(p).Design.Elastic.EGeneral < e);
    }

    [Fact]
    public void ProjectWithoutLayersEndsInError()
    {
        var p = PavementService.DefaultProject();
        p.Layers.Clear();
        var r = ProjectCalculator.Calculate(p);
        // Exactly one error is expected and Design stays null, so callers must read Errors before
        // using Design.
        Assert.StartsWith("Не задана конструкция", Assert.Single(r.Errors));
        Assert.Null(r.Design);
    }

    [Fact]
    public void ThinSandLayersFailTheDrainageCheckAndTheDesign()
    {
        var p = PavementService.DefaultProject();
        // Only the fourth layer's thickness changes, to 10, yet both the drainage verdict and the
        // overall verdict must turn false.
        p.Layers[3].H = 10;
        var r = ProjectCalculator.Calculate(p);
        Assert.False(r.DrainageOk);
        Assert.False(r.Ok);
        Assert.False(Assert.Single(ResultFormatter.Build(r), s => s.Title == "Осушение").Ok);
    }

    /// <summary>A catalogue type takes the catalogue's S for the load group; a custom vehicle keeps its own.</summary>
    [Fact]
    public void TrafficUsesCatalogueSOrTheCustomVehiclesOwn()
    {
        var p = PavementService.DefaultProject();
        // The first vehicle names a catalogue type and carries its own S of 5, which must be
        // replaced. The second has no type, so it must keep 0.7.
        p.Vehicles = new() { new Vehicle { TypeId = "gost-D", Name = "Автобус", N = 100, S = 5 }, new Vehicle { Name = "Особый", N = 10, S = 0.7 } };
        p.LoadGroup = LoadGroup.A10;
        var v = ProjectCalculator.BuildInput(p).Traffic.Vehicles;
        Assert.Equal(Pavement.Core.Catalog.VehicleCatalog.Find("gost-D").S10, v[0].S);
        Assert.Equal(0.7, v[1].S);
        // The catalogue gives null for gost-D under ОДН with group A1, so that lookup has no value
        // for this pairing.
        Assert.Null(Pavement.Core.Catalog.VehicleCatalog.S("gost-D", Standard.Odn218046, LoadGroup.A1));
    }
}
