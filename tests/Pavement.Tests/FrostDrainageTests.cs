/*
 * Tests the frost and drainage checks of Pavement.Core only through their results. The frost tests
 * cover when the check is waived and how the required protective thickness moves with freezing
 * depth and allowed heave. The drainage tests cover when drainage is waived, which figure the
 * reading comes from, and how slope and the split of the calculated height affect it.
 */
using Pavement.Core;
using Xunit;

namespace Pavement.Tests;

public class FrostDrainageTests
{
    /// <summary>
    /// Builds a heaving light-loam subgrade (group III, allowed heave 4, moisture 0.7) where only
    /// the freezing depth varies; tests change the returned object to vary other fields.
    /// </summary>
    static FrostInput Heaving(double z) => new()
    {
        Soil = SoilKind.LightLoam, Group = HeavingGroup.III, ZFreeze = z, LAllowed = 4, Moisture = 0.7,
    };

    [Fact]
    public void FrostCheckIsNotRequiredInTheThreeCasesOf10_3()
    {
        // A freezing depth of 0.5 must give the waiver whose reason mentions 0.6 m.
        Assert.Contains("0,6 м", Frost.Check(Heaving(0.5), 40, 12).NotRequiredReason);
        var none = Heaving(1.5);
        none.Group = HeavingGroup.None;
        Assert.Contains("непучинистый", Frost.Check(none, 40, 12).NotRequiredReason);
        // With z = 1.5, a second argument of 101 waives the check and passes it, while 99 does
        // not, so the thickness threshold lies between the two.
        var thick = Frost.Check(Heaving(1.5), 101, 12);
        Assert.True(thick.NotRequired && thick.Ok);
        Assert.False(Frost.Check(Heaving(1.5), 99, 12).NotRequired);
    }

    [Fact]
    public void RequiredThicknessGrowsWithFreezingAndShrinksWithAllowedHeave()
    {
        var r = Frost.Check(Heaving(1.5), 20, 12);
        Assert.True(r.HRequired > r.HActual);
        Assert.False(r.Ok);
        // Deficit must be exactly the gap between required and actual thickness.
        Assert.Equal(r.HRequired - r.HActual, r.Deficit, 6);
        Assert.Equal(3.2, r.LAllowedEffective, 6);          // 10.4: 0,8·lдоп after 10 years
        Assert.True(Frost.Check(Heaving(1.9), 20, 12).HRequired > r.HRequired);
        var loose = Heaving(1.5);
        loose.LAllowed = 8;
        // Doubling the allowed heave from 4 to 8 must lower the required thickness.
        Assert.True(Frost.Check(loose, 20, 12).HRequired < r.HRequired);
    }

    [Fact]
    public void DrainageIsNotRequiredOnSandOrInDryZones()
    {
        Assert.True(Drainage.Calculate(new DrainageInput { Soil = SoilKind.Sand }).NotRequired);
        Assert.True(Drainage.Calculate(new DrainageInput { Soil = SoilKind.LightLoam, Zone = 4, MoistureScheme = 1 }).NotRequired);
    }

    [Fact]
    public void DrainageReadsFigure13UpToKf10AndFigure14Above()
    {
        // Kf 3 and 15 lie on either side of the limit of 10 named by the test, so each case is
        // read from a different figure.
        var slow = Drainage.Calculate(new DrainageInput { Soil = SoilKind.LightLoam, Kf = 3, MoistureScheme = 3 });
        var fast = Drainage.Calculate(new DrainageInput { Soil = SoilKind.LightLoam, Kf = 15, MoistureScheme = 3 });
        Assert.Equal(13, slow.Figure);
        Assert.Equal(14, fast.Figure);
        Assert.True(slow.A > 0 && fast.A > 0);
        // The calculated height must be the sum of its saturated and capillary parts.
        Assert.Equal(slow.HSat + slow.HCap, slow.HCalc, 9);
        // The only change from the slow case is a slope of 0.04, which must give a smaller A.
        var steep = Drainage.Calculate(new DrainageInput { Soil = SoilKind.LightLoam, Kf = 3, MoistureScheme = 3, Slope = 0.04 });
        Assert.True(steep.A < slow.A);
        Assert.True(slow.HRequired >= 0.2);
    }
}
