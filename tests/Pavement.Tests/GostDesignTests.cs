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
            Assert.Contains(s.Rows, row => row.Value.Contains("Кпр") || row.Label.Contains("Кпр"));
        }
        Assert.NotNull(r.Frost);
        Assert.NotNull(r.Drainage);
        Assert.Contains(sections, s => s.Title == "Морозоустойчивость");
        Assert.Contains(sections, s => s.Title == "Осушение");

        var e = r.Design.Elastic.EGeneral;
        Assert.InRange(e, r.Input.Subgrade.E, r.Input.Layers[0].E);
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
        Assert.StartsWith("Не задана конструкция", Assert.Single(r.Errors));
        Assert.Null(r.Design);
    }
}
