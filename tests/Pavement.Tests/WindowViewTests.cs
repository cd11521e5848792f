/*
 * Checks the WPF window's XAML as plain text, without loading WPF. Binding paths and resource keys
 * are pulled out with regular expressions. Each path is checked against the public fields of the
 * model types that the XAML names. The two theme dictionaries must define the same keys, and those
 * keys must include every brush the window uses.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Pavement.Core.Project;
using Xunit;

namespace Pavement.Tests;

/// <summary>The window's XAML read as text: WPF itself does not run here.</summary>
public class WindowViewTests
{
    /// <summary>
    /// The path climbs five levels from the test output folder to reach the UI sources.
    /// </summary>
    static readonly string Ui = Path.Combine(AppContext.BaseDirectory, "../../../../../001_Pavement/src/Pavement/Acad/UI");
    static readonly string Xaml = File.ReadAllText(Path.Combine(Ui, "PavementWindow.xaml"));

    /// <summary>
    /// Only public instance fields are listed, so a property with the same name would not satisfy a
    /// binding.
    /// </summary>
    static HashSet<string> Fields<T>() =>
        typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name).ToHashSet();

    /// <summary>
    /// Yields capture group 1 of each match once; a pattern with no matches gives an empty
    /// sequence, and Assert.All then passes.
    /// </summary>
    static IEnumerable<string> Paths(string pattern) => Regex.Matches(Xaml, pattern).Select(m => m.Groups[1].Value).Distinct();

    /// <summary>FieldProxy and DefaultValues reach public fields by name: each name the view uses must exist.</summary>
    [Fact]
    public void FieldBindingsNameFieldsOfTheModel()
    {
        var project = Fields<PavementProject>();
        var layer = Fields<ProjectLayer>();
        var subgrade = Fields<ProjectSubgrade>();
        var vehicle = Fields<Pavement.Core.Vehicle>();
        Assert.All(Paths(@"\{Binding D\[(\w+)\]"), k => Assert.Contains(k, project));
        Assert.All(Paths(@"\{Binding V\[(\w+)\]"), k => Assert.Contains(k, layer));
        Assert.All(Paths(@"\{Binding SD\[(\w+)\]"), k => Assert.Contains(k, subgrade));
        Assert.All(Paths(@"\{Binding Sub\.(\w+)"), k => Assert.Contains(k, subgrade));
        // A P. path may name a field of the project, a layer or a vehicle; the name is the failure
        // message.
        Assert.All(Paths(@"\{Binding P\.(\w+)"), k => Assert.True(project.Contains(k) || layer.Contains(k) || vehicle.Contains(k), k));
    }

    [Fact]
    public void BothThemesHoldEveryBrushTheWindowUses()
    {
        // Collects the x:Key of every top-level element in a theme file.
        HashSet<string> Keys(string theme) => XDocument.Load(Path.Combine(Ui, "Themes", theme + ".xaml")).Root!.Elements()
            .Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))!).ToHashSet();
        var light = Keys("Light");
        // Equal sets mean switching theme can never leave a key undefined.
        Assert.Equal(light, Keys("Dark"));
        Assert.All(Paths(@"\{DynamicResource (\w+)\}"), k => Assert.Contains(k, light));
    }
}
