/*
 * Runs the default project after switching it to the ОДН 218.046 method, in the same way as the
 * window. The tests check the verdicts, moisture measures, the refined frost calculation,
 * catalogue moduli, layer lambdas and which shear nomogram is read. OdnProject is the shared
 * starting point; each test changes only the fields it studies. The nomogram tests call
 * OdnNomograms.Shear directly, to pin down where figure 2 hands over to figure 3 and when a
 * reading is marked extrapolated or approximate.
 */
using Pavement.Acad.Services;
using Pavement.Acad.UI;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Mechanics;
using Pavement.Core.Project;
using Xunit;

namespace Pavement.Tests;

public class OdnDesignTests
{
    /// <summary>The default project switched to ОДН as the window does: load А1, ОДН asphalt, materials, sands and vehicles.</summary>
    internal static PavementProject OdnProject()
    {
        // The ОДН choices below replace the default project's values layer by layer, by index: 0
        // and 1 get ОДН asphalt mixes, 2 an unbound material and 3 a sand.
        var p = PavementService.DefaultProject();
        p.Standard = Standard.Odn218046;
        p.LoadGroup = LoadGroup.A1;
        p.Vehicles = VehicleCatalog.DefaultMix(Standard.Odn218046, LoadGroup.A1);
        p.Layers[0].OdnMix = OdnMix.DenseB;
        p.Layers[0].OdnBinder = OdnBinder.B60_90;
        p.Layers[1].OdnMix = OdnMix.PorousCoarse;
        p.Layers[1].OdnBinder = OdnBinder.B60_90;
        // First throws if the ОДН catalogue has no unbound material, which keeps the project from
        // silently holding a material from the other standard.
        p.Layers[2].CatalogId = MaterialCatalog.For(Standard.Odn218046).First(m => m.Kind == LayerKind.Unbound).Id;
        p.Layers[3].CatalogId = OdnCatalog.Sands.First(s => s.Standard == Standard.Odn218046).Id;
        return p;
    }

    [Fact]
    public void OdnProjectIsDesignedWithVerdicts()
    {
        var r = ProjectCalculator.Calculate(OdnProject());
        var sections = ResultFormatter.Build(r);

        Assert.Empty(r.Errors);
        // Load group A1 must give a design axle of 100.
        Assert.Equal(100, r.Input.Load.Axle);
        foreach (var title in new[] { "Упругий прогиб", "Сдвигоустойчивость", "Растяжение при изгибе" })
            Assert.NotNull(Assert.Single(sections, x => x.Title == title).Ok);
        // Every shear result must come from figure 2 or figure 3.
        Assert.All(r.Design.Shear, s => Assert.Contains(s.Figure, new[] { 2, 3 }));
    }

    [Fact]
    public void MonolithicBaseMeasuresCountTheLargestAndOnlyUnderScheme1()
    {
        var p = OdnProject();
        p.MoistureMeasures = new() { MoistureMeasure.MonolithicGranular, MoistureMeasure.MonolithicLoam };
        // Two monolithic measures give 0.08, which the test name treats as the larger of the two
        // rather than their sum.
        Assert.Equal(0.08, ProjectCalculator.Calculate(p).Moisture.Delta2, 9);

        p.MoistureScheme = 2;
        // Under moisture scheme 2 the same measures must count for nothing.
        Assert.Equal(0, ProjectCalculator.Calculate(p).Moisture.Delta2, 9);
    }

    [Fact]
    public void ShortFrostProtectionGetsTheRefinedLayerThickness()
    {
        var p = OdnProject();
        // Strong heaving (group V), shallow groundwater and an average freezing depth of 1.6 are
        // set so that frost protection is required and falls short.
        p.HeavingGroup = HeavingGroup.V;
        p.LAllowed = 4;
        p.GroundwaterDepth = 1.5;
        p.MoistureScheme = 2;
        p.ZFreezeAverage = 1.6;
        p.OdnRefinedFrost = true;
        var r = ProjectCalculator.Calculate(p);

        Assert.Empty(r.Errors);
        Assert.False(r.Frost.NotRequired);
        Assert.NotNull(r.Frost.Refined);
        // The deficit must equal the refined layer thickness hмз scaled by 100.
        Assert.Equal(r.Frost.Refined.Hmz * 100, r.Frost.Deficit, 9);
        var frost = Assert.Single(ResultFormatter.Build(r), s => s.Title == "Морозоустойчивость");
        Assert.Contains(frost.Rows, row => row.Label == "Толщина морозозащитного слоя hмз");

        p.OdnRefinedFrost = false;
        // With the refined option off, no refined result is produced.
        Assert.Null(ProjectCalculator.Calculate(p).Frost.Refined);
    }

    [Fact]
    public void TableModuliStepSteadilyFromRowToRow()
    {
        // Table П.2.5: silty sand loses 6 MPa with each 0.05 of moisture.
        Assert.Equal(66, OdnCatalog.SoilModulus(SoilKind.SiltySand, 0.75), 9);
        // Table П.3.2 at +30 °C (zone III): a softer binder never gives a stiffer shear modulus.
        var e = Enum.GetValues<OdnBinder>().Select(b => OdnCatalog.Asphalt(OdnMix.DenseB, b, 2, 3).EShear).ToList();
        // Equality with its own descending sort means EShear never rises along the enum's
        // declaration order; the distinct-count check then makes the fall strict.
        Assert.Equal(e.OrderByDescending(x => x), e);
        Assert.Equal(e.Count, e.Distinct().Count());
    }

    [Fact]
    public void LightGravelOnBitumenKeepsItsOwnLambda()
    {
        // Builds a bare material layer with only a catalogue id and passes an empty string and a
        // new empty argument, so the lambda must come from the catalogue entry alone.
        double Lambda(string id) => ProjectCalculator.LayerLambda(new ProjectLayer { Source = LayerSource.Material, CatalogId = id }, "", new());
        Assert.Equal(0.52, Lambda("odn-light-gravel-bit"));
        Assert.Equal(1.86, Lambda("odn-gravel-c1"));
    }

    [Fact]
    public void Figure3IsReadFromRatio5AndFigure2BelowIt()
    {
        // A ratio of exactly 5 must read figure 3, and 4.5 figure 2 without extrapolation, so 5 is
        // the boundary.
        Assert.Equal(3, OdnNomograms.Shear(1.5, 5, 20).Figure);
        var below = OdnNomograms.Shear(1.5, 4.5, 20);
        Assert.Equal(2, below.Figure);
        Assert.False(below.Extrapolated);
        // A first argument of 0.5 must fall back to figure 2 even at ratio 10, and it must give a
        // larger τ than 1.5 does.
        Assert.Equal(2, OdnNomograms.Shear(0.5, 10, 20).Figure);     // left of figure 3's curves
        Assert.True(OdnNomograms.Shear(0.5, 10, 20).Tau > OdnNomograms.Shear(1.5, 10, 20).Tau);
    }

    [Fact]
    public void ReadingsOffTheGridAreMarked()
    {
        // Going past the grid in either argument (60 in the ratio, 4.5 in the first) must set
        // Extrapolated.
        Assert.True(OdnNomograms.Shear(1.5, 60, 20).Extrapolated);
        Assert.True(OdnNomograms.Shear(4.5, 10, 20).Extrapolated);
        // The point (1, 3) must be marked both approximate and extrapolated.
        var weak = OdnNomograms.Shear(1, 3, 20);
        Assert.True(weak.Approximate && weak.Extrapolated);
    }
}
