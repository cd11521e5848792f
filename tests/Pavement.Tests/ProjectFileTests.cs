/*
 * Tests PavementProject persistence and copying. A project with every field assigned must come
 * back field for field after Save then Load. Text that is not a project, or JSON of the wrong
 * shape, must raise InvalidDataException. Clone must give a copy whose layers and subgrade are
 * separate objects. AssertFieldsEqual compares scalar fields by reflection, so fields added later
 * are covered without changing the test, while lists are compared one by one.
 */
using System.IO;
using System.Reflection;
using Pavement.Core;
using Pavement.Core.Catalog;
using Pavement.Core.Project;
using Xunit;

namespace Pavement.Tests;

public class ProjectFileTests
{
    /// <summary>Every public field of a project, its layers, subgrade and vehicles survives Save → Load.</summary>
    [Fact]
    public void SaveThenLoadKeepsEveryField()
    {
        // Every field is assigned explicitly, so the reflective comparison below checks each one
        // after the round trip.
        var p = new PavementProject
        {
            ObjectName = "Обход", Section = "ПК0–ПК10", Author = "Инженер", Standard = Standard.Odn218046,
            Category = RoadCategory.III, Type = PavementType.Lightweight, Zone = 3, Subzone = 2, MoistureScheme = 3,
            Kn = 0.95, KprElastic = 1.1, KprShear = 0.94, StaticCheck = true, Kpr1ForLowTraffic = true,
            LoadGroup = LoadGroup.CustomVehicle, CustomAxle = 120, CustomPressure = 0.7, Kv = 0.9,
            LastYear = false, OneWay = true, Np = 300, FPol = 0.6, KnTraffic = 1.2, Lanes = 4, Tsl = 15, Q = 1.03, Trdg = 130,
            CutOrLowFill = true, Relief = Relief.Mountain, CheckFrost = false, OdnRefinedFrost = true,
            HeavingGroup = HeavingGroup.IV, LAllowed = 6, StabilizedThickness = 10, ZFreeze = 1.7, ZFreezeAverage = 1.2,
            GroundwaterDepth = 2.5, OdnIsoline = 3.5, FrostLayerLambda = 2.1, FrostLayerSand = ThermalSand.Silty,
            CheckDrainage = false, Drying = false, TwoSlope = false, HighEmbankmentNonSilty = true, MedianStrip = true,
            DrainSand = DrainSand.Fine, Kf = 5, Porosity = 0.3, Slope = 0.04, Width = 8, PathLength = 6, Kvog = 1.2,
            Subgrade = new ProjectSubgrade { Soil = SoilKind.Clay, Compaction = 0.95, Moisture = 0.7, MoistureActual = 0.72,
                GranularId = "s33063-fine1", E = 40, C = 0.01, Phi = 12, CStatic = 0.02, PhiStatic = 14, Kd = 1.5 },
        };
        p.Vehicles.Add(new Vehicle { TypeId = "odn-bus", Name = "Автобус", N = 12, S = 0.4 });
        p.MoistureMeasures.Add(MoistureMeasure.PipeDrainage);
        p.InflowMeasures.Add(InflowMeasure.MonolithicBaseHighAir);
        // The layer's numeric fields hold the distinct values 1 to 15, so a save that swapped two
        // of them would fail the comparison.
        p.Layers.Add(new ProjectLayer { Name = "Слой", H = 6, CalcH = 5, Source = LayerSource.Custom, Kind = LayerKind.Asphalt,
            Course = AsphaltCourse.Lower, CatalogId = "x", Mix = AsphaltMix.Sma, Binder = Pavement.Core.Catalog.Binder.Pbv60, Nmr16 = false, WideRange = true,
            OdnMix = OdnMix.ColdG, OdnBinder = OdnBinder.B200_300, OdnMark = 3, E = 1, EShear = 2, EBend = 3, EStatic = 4, Gamma = 5,
            R0 = 6, M = 7, Alpha = 8, C = 9, Phi = 10, CStatic = 11, PhiStatic = 12, Kd = 13, K2 = 14, Lambda = 15 });

        // GetTempFileName creates an empty file; the finally block deletes it even when an
        // assertion fails.
        var path = Path.GetTempFileName();
        try
        {
            p.Save(path);
            var q = PavementProject.Load(path);
            AssertFieldsEqual(p, q);
            AssertFieldsEqual(p.Subgrade, q.Subgrade);
            AssertFieldsEqual(p.Layers[0], q.Layers[0]);
            AssertFieldsEqual(p.Vehicles[0], q.Vehicles[0]);
            Assert.Equal(p.MoistureMeasures, q.MoistureMeasures);
            Assert.Equal(p.InflowMeasures, q.InflowMeasures);
        }
        finally { File.Delete(path); }
    }

    /// <summary>
    /// Compares only public instance fields, not properties, that are value types or strings.
    /// Generic types are skipped unless they are Nullable&lt;T&gt;, so lists and nested objects are
    /// checked separately by the caller. Static object.Equals treats two nulls as equal.
    /// </summary>
    static void AssertFieldsEqual(object a, object b)
    {
        foreach (var f in a.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (!f.FieldType.IsGenericType || Nullable.GetUnderlyingType(f.FieldType) != null)
                if (f.FieldType.IsValueType || f.FieldType == typeof(string))
                    Assert.True(Equals(f.GetValue(a), f.GetValue(b)), f.Name);
    }

    [Fact]
    public void FileThatIsNotAProjectRaisesInvalidData()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "это не файл исходных данных");
            Assert.Throws<InvalidDataException>(() => PavementProject.Load(path));
            // "[1, 2]" is valid JSON but an array rather than a project, and it must raise the
            // same exception as plain text.
            File.WriteAllText(path, "[1, 2]");
            Assert.Throws<InvalidDataException>(() => PavementProject.Load(path));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void CloneIsDeep()
    {
        var p = new PavementProject();
        p.Layers.Add(new ProjectLayer { H = 10 });
        // Changing the clone's layer and subgrade must leave the original untouched; its subgrade
        // moisture must still be null.
        var c = p.Clone();
        c.Layers[0].H = 20;
        c.Subgrade.Moisture = 0.5;
        Assert.Equal(10, p.Layers[0].H);
        Assert.Null(p.Subgrade.Moisture);
    }
}
