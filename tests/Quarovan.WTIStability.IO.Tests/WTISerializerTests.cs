/*
 * Tests the XML that WTISerializer writes by parsing it with LINQ to XML and checking elements,
 * attributes and keys. Shared objects are written once with a Key attribute and referred to
 * elsewhere by that key, and several tests check the key numbering and the references. Other tests
 * cover the default phreatic line written for a location with no waternet and how slip plane
 * calculation points reach the written points. They also cover how a surface loop missing from the
 * loop list gets written, the result, validation and waternet documents, and which models
 * CanSerialize accepts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Quarovan.WaternetCreator;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Data.Standard;
using Xunit;

namespace Quarovan.WTIStability.IO.Tests
{
    /// <summary>
    /// The writing jobs of <see cref="WTISerializer"/>.
    /// </summary>
    public class WTISerializerTests
    {
        [Fact]
        public void Serialize_WritesEachPartKeyedOnceAndReferencedByKey()
        {
            var root = XElement.Parse(WTISerializer.Serialize(TestModels.FullModel()));

            // Every Key attribute in the document must be unique, because references resolve by
            // key alone.
            var keys = root.Descendants().Attributes("Key").Select(a => a.Value).ToList();
            Assert.Equal(keys.Count, keys.Distinct().Count());
            var soils = root.Element("SoilModel").Element("Soils").Elements("Soil").ToList();
            Assert.Equal(new[] { "Clay", "Sand" }, soils.Select(s => (string)s.Attribute("Name")));
            // Keys count up across the document: the two soils take 1 and 2, so the four geometry
            // points follow with 3 to 6.
            Assert.Equal(new[] { "1", "2" }, soils.Select(s => (string)s.Attribute("Key")));

            var geometry = root.Element("SoilProfile").Element("Geometry");
            var pointKeys = geometry.Element("Points").Elements("Point").Select(p => (string)p.Attribute("Key")).ToList();
            Assert.Equal(new[] { "3", "4", "5", "6" }, pointKeys);
            var curves = geometry.Element("Curves").Elements("Curve").ToList();
            // Curve 2 runs from the third corner to the fourth, keys 5 and 6, so curves hold point
            // keys, not coordinates.
            Assert.Equal(new[] { "5", "6" }, new[] { (string)curves[2].Attribute("HeadPoint"), (string)curves[2].Attribute("EndPoint") });
            var loop = geometry.Element("Loops").Elements("Loop").Single();
            // The loop lists its curves by key, in the same order as the curve list.
            Assert.Equal(curves.Select(c => (string)c.Attribute("Key")), loop.Element("Curves").Elements("Curve").Select(c => (string)c.Attribute("Curve")));
            var surface = geometry.Element("Surfaces").Elements("Surface").Single();
            Assert.Equal((string)loop.Attribute("Key"), (string)surface.Attribute("OuterLoop"));
            var layer = root.Element("SoilProfile").Element("Surfaces").Elements("Surface").Single();
            // The layer refers to the clay soil by its key, 1.
            Assert.Equal("1", (string)layer.Attribute("Soil"));
            Assert.Equal((string)surface.Attribute("Key"), (string)layer.Attribute("Surface"));

            var characteristicPoints = root.Element("SurfaceLine").Element("CharacteristicPoints").Elements("CharacteristicPoint").ToList();
            Assert.Equal(new[] { "DikeToeAtRiver", "DikeTopAtPolder" }, characteristicPoints.Select(c => (string)c.Attribute("CharacteristicPointType")));
            Assert.Equal("10", (string)characteristicPoints[1].Element("GeometryPoint").Attribute("X"));
            Assert.Equal("SandDikeOnClay", (string)root.Element("Location").Attribute("DikeSoilScenario"));

            var waternet = root.Element("Waternets").Elements("Waternet").First();
            Assert.Equal("PL 1", (string)waternet.Element("PhreaticLine").Attribute("Name"));
            var headLine = waternet.Element("HeadLines").Element("HeadLine");
            // The waternet line's AssociatedHeadLine attribute holds the head line's key.
            Assert.Equal((string)headLine.Attribute("Key"), (string)waternet.Element("WaternetLines").Element("WaternetLine").Attribute("AssociatedHeadLine"));
        }

        [Fact]
        public void Serialize_WaternetWithoutPhreaticLine_WritesDefaultPhreaticLine()
        {
            // A location but no waternet set anywhere.
            var model = new StabilityModel { Location = new StabilityLocation() };

            var phreaticLine = XElement.Parse(WTISerializer.Serialize(model)).Element("Waternets").Element("Waternet").Element("PhreaticLine");

            // The writer puts out a phreatic line named "Phreatic line" with one point at (0, 0).
            Assert.Equal("Phreatic line", (string)phreaticLine.Attribute("Name"));
            var point = phreaticLine.Element("Points").Elements("Point").Single();
            Assert.Equal(new[] { "0", "0" }, new[] { (string)point.Attribute("X"), (string)point.Attribute("Z") });
        }

        [Fact]
        public void Serialize_SlipPlane_CopiesItsCalculationPointsIntoItsOwnPoints()
        {
            var model = TestModels.FullModel();
            var slipPlane = model.SlipPlanes[0];
            var first = slipPlane.Points[0];
            // SyncCalcPoints fills CalcPoints, and then the first calculation point alone is
            // changed.
            slipPlane.SyncCalcPoints();
            slipPlane.CalcPoints[0].Z = -0.5;

            // The first slip plane, the one starting at Z 0, is written as UpperSlipPlane.
            var upper = XElement.Parse(WTISerializer.Serialize(model)).Element("SpencerSlipPlanes").Element("UpperSlipPlane");

            Assert.Equal("-0.5", (string)upper.Elements("Point").First().Attribute("Z"));
            // The plane's own first point is still the same object but now holds -0.5, so writing
            // copies calculation point values into the existing points.
            Assert.Same(first, slipPlane.Points[0]);
            Assert.Equal(-0.5, first.Z);
        }

        [Fact]
        public void Serialize_Geometry_WritesEachLoopOfItsSurfacesOnceAfterTheLoopsItHad()
        {
            var model = new StabilityModel();
            var outer = new GeometryLoop();
            var inner = new GeometryLoop();
            // Only the inner loop is in the loop list; the outer loop is reachable only through
            // the surface.
            model.SoilProfile.Geometry.Loops.Add(inner);
            var surface = new GeometrySurface { OuterLoop = outer };
            surface.InnerLoops.Add(inner);
            model.SoilProfile.Geometry.Surfaces.Add(surface);

            var geometry = XElement.Parse(WTISerializer.Serialize(model)).Element("SoilProfile").Element("Geometry");

            // The listed inner loop keeps key 1 and the outer loop is added after it with key 2,
            // so each loop is written once.
            Assert.Equal(new[] { "1", "2" }, geometry.Element("Loops").Elements("Loop").Select(l => (string)l.Attribute("Key")));
            var surfaceElement = geometry.Element("Surfaces").Element("Surface");
            Assert.Equal("2", (string)surfaceElement.Attribute("OuterLoop"));
            Assert.Equal("1", (string)surfaceElement.Element("InnerLoops").Element("InnerLoop").Attribute("Loop"));
        }

        [Fact]
        public void SerializeResult_WritesCurveGridLoadsAndMessages()
        {
            var root = XElement.Parse(WTISerializer.SerializeResult(TestModels.FullResult()));

            // The factor of safety is written as the SafetyFactor attribute.
            Assert.Equal("1.23", (string)root.Attribute("SafetyFactor"));
            var curve = root.Element("MinimumSafetyCurve");
            Assert.Equal("DualCircle", (string)curve.Attribute("CurveType"));
            // Centres set as X and Z are written as CenterX and CenterZ.
            Assert.Equal("8", (string)curve.Attribute("ActiveCircleCenterZ"));
            Assert.Equal("9", (string)curve.Attribute("PassiveCircleCenterX"));
            Assert.Equal("70", (string)curve.Element("Slices").Element("Slice").Attribute("Weight"));
            Assert.Equal(new[] { "3", "-0.5" }, root.Element("UpliftVanCalculationGrid").Element("TangentLines").Elements("TangentLine").Select(t => (string)t.Attribute("Level")));
            // The result's consolidation load is written with key 1.
            Assert.Equal("1", (string)root.Element("ConsolidationValues").Element("ConsolidationLoad").Attribute("Key"));
            // The normal waternet is written first and the daily one second.
            Assert.Equal(new[] { "false", "true" }, root.Element("Waternets").Elements("Waternet").Select(w => (string)w.Attribute("IsDaily")));
            Assert.Equal("Grid at boundary", (string)root.Element("Messages").Element("Message").Attribute("Message"));
        }

        [Fact]
        public void SerializeValidation_WritesSeverityAndMessage()
        {
            var root = XElement.Parse(WTISerializer.SerializeValidation(TestModels.ValidationResults()));

            var validations = root.Element("Validations").Elements("Validation").ToList();
            Assert.Equal(new[] { "Error", "Info" }, validations.Select(v => (string)v.Attribute("Severity")));
            Assert.Equal("Soil has no name", (string)validations[0].Attribute("Message"));
        }

        [Fact]
        public void SerializeWaternet_WritesWaternetsWithTheirLocationsAndValidations()
        {
            var automatic = new Location { WaternetCreationMode = WaternetCreationMode.Automatic };
            // A null second location alongside two waternets. The test expects only the first
            // waternet to be written, marked generated because its location is Automatic, and not
            // daily.
            var locations = new List<Location> { automatic, null };
            var waternets = new List<Waternet> { TestModels.NewWaternet("Waternet", 4), TestModels.NewWaternet("WaternetDaily", 2) };

            var root = XElement.Parse(WTISerializer.SerializeWaternet(locations, waternets, TestModels.ValidationResults()));

            Assert.Equal("WTIWaternetUsedDuringCalculation", root.Name.LocalName);
            var waternet = root.Element("Waternets").Elements("Waternet").Single();
            Assert.Equal("true", (string)waternet.Attribute("IsGenerated"));
            Assert.Equal("false", (string)waternet.Attribute("IsDaily"));
            // Both validation messages are still written.
            Assert.Equal(2, root.Element("Validations").Elements("Validation").Count());
        }

        [Fact]
        public void CanSerialize_AcceptsThreeModelOptionsWithSupportedShearStrengthModels()
        {
            var model = TestModels.FullModel();
            // BishopBruteForce, SpencerGeneticPlane and UpliftVan are each accepted with the clay
            // (SHANSEP) and sand (CPhi) soils.
            foreach (var option in new[] { ModelOptions.BishopBruteForce, ModelOptions.SpencerGeneticPlane, ModelOptions.UpliftVan })
            {
                model.ModelOption = option;
                Assert.True(WTISerializer.CanSerialize(model));
            }

            // SpencerGenetic is refused with the same soils.
            model.ModelOption = ModelOptions.SpencerGenetic;
            Assert.False(WTISerializer.CanSerialize(model));
            model.ModelOption = ModelOptions.UpliftVan;
            // One soil changed to CuMeasured is enough to make an otherwise accepted UpliftVan
            // model refused.
            model.SoilModel.Soils[1].ShearStrengthModel = ShearStrengthModel.CuMeasured;
            Assert.False(WTISerializer.CanSerialize(model));
        }
    }
}
