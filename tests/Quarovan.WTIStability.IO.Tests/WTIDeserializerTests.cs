/*
 * Tests reading of the stability XML by writing TestModels objects with WTISerializer, reading
 * them with WTIDeserializer and checking the values and object links. Most tests then write what
 * was read again and compare the result with the first text, which shows that reading loses
 * nothing the writer puts out. Other tests alter the written text to check schema rejection and
 * the fallback for an unknown interpolation name. One test checks how tangent line levels follow
 * from a model's settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using Quarovan.WaternetCreator;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Data.Standard;
using Xunit;

namespace Quarovan.WTIStability.IO.Tests
{
    /// <summary>
    /// The reading jobs of <see cref="WTIDeserializer"/>, each on what <see cref="WTISerializer"/>
    /// wrote, and the writing again of what was read.
    /// </summary>
    public class WTIDeserializerTests
    {
        [Fact]
        public void Deserialize_ReadsEverySectionAndWritesTheSameXmlAgain()
        {
            var xml = WTISerializer.Serialize(TestModels.FullModel());

            var model = WTIDeserializer.Deserialize(xml);

            // The reader reports the file version it read, and the writer puts out 1.
            Assert.Equal(1, model.FileVersionAsRead);
            Assert.Equal(ModelOptions.UpliftVan, model.ModelOption);
            Assert.Equal(new[] { "Clay", "Sand" }, model.Soils.Select(s => s.Name));
            Assert.Equal(ShearStrengthModel.SHANSEP, model.Soils[0].ShearStrengthModel);
            var geometry = model.SoilProfile.Geometry;
            Assert.Equal(4, geometry.Points.Count);
            // Same, not Equal: curve ends must resolve to the point objects in the list rather
            // than copies. Curve 1 ends at the third corner, (10,5).
            Assert.Same(geometry.Points[2], geometry.Curves[1].EndPoint);
            Assert.Equal(geometry.Curves, geometry.Loops.Single().CurveList);
            Assert.Same(geometry.Loops[0], geometry.Surfaces.Single().OuterLoop);
            var layer = model.SoilProfile.Surfaces.Single();
            Assert.Same(model.Soils[0], layer.Soil);
            Assert.Same(geometry.Surfaces[0], layer.GeometrySurface);
            Assert.Equal(WaterpressureInterpolationModel.Hydrostatic, layer.WaterpressureInterpolationModel);
            Assert.Equal(CharacteristicPointType.DikeTopAtPolder, model.SurfaceLine2.CharacteristicPoints[1].CharacteristicPointType);
            Assert.Equal(5, model.SurfaceLine2.CharacteristicPoints[1].GeometryPoint.Z);
            Assert.Equal(4.5, model.Location.WaterLevelRiver);
            Assert.Equal(2.5, model.LocationDaily.WaterLevelRiver);
            Assert.Equal(WaternetCreationMode.Manual, model.LocationDaily.WaternetCreationMode);
            // Both consolidation values must point to the one layer object that was read, and the
            // second one's consolidator to the one uniform load.
            Assert.Equal(new object[] { layer, layer }, model.XmlConsolidationValues.Select(v => v.Consolidated));
            Assert.Same(model.UniformLoads.Single(), model.XmlConsolidationValues[1].Consolidator);
            var waternet = model.GeotechnicsData.CurrentWaternet;
            Assert.Equal(4.5, waternet.PhreaticLine.Points[0].Z);
            Assert.Same(waternet.HeadLineList.Single(), waternet.WaternetLineList.Single().HeadLine);
            Assert.Equal("WaternetDaily", model.GeotechnicsData.CurrentWaternetDaily.Name);
            Assert.Equal(2.5, model.GeotechnicsData.CurrentWaternetDaily.PhreaticLine.Points[0].Z);
            // Slip plane heights come back in CalcPoints as 0 and -1, as written.
            Assert.Equal(new[] { 0.0, -1.0 }, model.SlipPlanes.Select(p => p.CalcPoints[0].Z));
            Assert.Equal(6, model.SlipPlaneUpliftVan.SlipPlaneRightGrid.GridXLeft);
            // The model was built with top 3, bottom -1 and three lines, and reading gives evenly
            // spaced heights 3, 1 and -1.
            Assert.Equal(new[] { 3.0, 1.0, -1.0 }, model.SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Select(t => t.Height));
            Assert.Equal(7, model.GeneticAlgorithmOptions.Seed);
            Assert.Equal(3, model.LevenbergMarquardtOptions.VariableCount);
            // Writing what was read must give identical text, so any field lost or changed in
            // reading fails here.
            Assert.Equal(xml, WTISerializer.Serialize(model));
        }

        [Fact]
        public void DeserializeResult_ReadsEverySectionAndWritesTheSameXmlAgain()
        {
            var xml = WTISerializer.SerializeResult(TestModels.FullResult());

            var result = WTIDeserializer.DeserializeResult(xml);

            Assert.Equal(1.23, result.FactorOfSafety);
            var curve = Assert.IsType<SlidingDualCircle>(result.Curve);
            // The circle centres were set as X and Z, and they come back through CenterX and
            // CenterY.
            Assert.Equal(new[] { 2.0, 8.0, 9.0, 7.0 }, new[] { curve.ActiveCircleCenterX, curve.ActiveCircleCenterY, curve.PassiveCircleCenterX, curve.PassiveCircleCenterY });
            Assert.Equal(101, curve.HorizontalForce);
            Assert.Equal(70, curve.Slices.Single().Weight);
            Assert.Equal(new[] { 3.0, -0.5 }, result.SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Select(t => t.Height));
            Assert.Equal(13, result.TrafficLoad.Single().Magnitude);
            Assert.Equal(4, result.XMaxEntry);
            Assert.Equal("Grid at boundary", result.Messages.Single().Message);
            Assert.Equal(xml, WTISerializer.SerializeResult(result));
        }

        [Fact]
        public void DeserializeValidation_ReadsEveryMessageAndWritesTheSameXmlAgain()
        {
            var xml = WTISerializer.SerializeValidation(TestModels.ValidationResults());

            var results = WTIDeserializer.DeserializeValidation(xml);

            Assert.Equal(ValidationResultType.Error, results[0].MessageType);
            Assert.Equal("Grid moved", results[1].Text);
            Assert.Equal(xml, WTISerializer.SerializeValidation(results));
        }

        [Fact]
        public void DeserializeWaternetUsedDuringCalculation_ReadsTheNormalOrDailyWaternetAndWritesTheSameXmlAgain()
        {
            // Two locations and two waternets at levels 4 and 2. The bool argument below picks the
            // normal waternet (false) or the daily one (true) from the same XML.
            var locations = new List<Location> { TestModels.NewLocation(4), TestModels.NewLocation(2) };
            var xml = WTISerializer.SerializeWaternet(locations, new List<Waternet> { TestModels.NewWaternet("Waternet", 4), TestModels.NewWaternet("WaternetDaily", 2) }, TestModels.ValidationResults());

            var waternet = WTIDeserializer.DeserializeWaternetUsedDuringCalculation(xml, false);
            var daily = WTIDeserializer.DeserializeWaternetUsedDuringCalculation(xml, true);
            var messages = WTIDeserializer.DeserializeValidationMessagesForWaternet(xml);

            Assert.Equal(4, waternet.PhreaticLine.Points[0].Z);
            Assert.Equal("WaternetDaily", daily.Name);
            Assert.Equal(2, daily.PhreaticLine.Points[0].Z);
            Assert.Same(daily.HeadLineList.Single(), daily.WaternetLineList.Single().HeadLine);
            Assert.Equal("Soil has no name", messages[0].Text);
            // Messages come back as a list and go into the writer again as an array.
            Assert.Equal(xml, WTISerializer.SerializeWaternet(locations, new List<Waternet> { waternet, daily }, messages.ToArray()));
        }

        [Fact]
        public void Deserialize_TangentLevels_AtDistinctProfileHeightsBetweenBottomAndTopOrOneAtTheTop()
        {
            var model = TestModels.FullModel();
            var tangentLine = model.SlipPlaneUpliftVan.SlipCircleTangentLine;
            // With automatic boundaries and a range of -2 to 4, the expected levels are the
            // distinct corner heights inside that range, 3 and -2, from the top down. The corner
            // at 5 lies above the top.
            tangentLine.AutomaticAtBoundaries = true;
            tangentLine.TangentLineZTop = 4;
            tangentLine.TangentLineZBottom = -2;

            Assert.Equal(new[] { 3.0, -2.0 }, ReadTangentLevels(model));

            // Without automatic boundaries and with a count of 1, the only level expected is the
            // top, 4.
            tangentLine.AutomaticAtBoundaries = false;
            tangentLine.TangentLineNumber = 1;
            Assert.Equal(new[] { 4.0 }, ReadTangentLevels(model));
        }

        [Fact]
        public void Deserialize_UnknownWaterpressureInterpolationModel_FallsBackToLinear()
        {
            // Swaps the written name for one the enum lacks; reading must fall back to Linear
            // rather than fail.
            var xml = WTISerializer.Serialize(TestModels.FullModel()).Replace("WaterpressureInterpolationModel=\"Hydrostatic\"", "WaterpressureInterpolationModel=\"Steady\"");

            Assert.Equal(WaterpressureInterpolationModel.Linear, WTIDeserializer.Deserialize(xml).SoilProfile.Surfaces[0].WaterpressureInterpolationModel);
        }

        [Fact]
        public void Deserialize_ElementOrAttributeTheSchemaLacks_Throws()
        {
            var xml = WTISerializer.Serialize(TestModels.FullModel());

            // An extra child element and an extra attribute on SoilModel are each rejected by
            // schema validation during reading.
            Assert.Throws<XmlSchemaValidationException>(() => WTIDeserializer.Deserialize(xml.Replace("<SoilModel>", "<SoilModel><Unknown />")));
            Assert.Throws<XmlSchemaValidationException>(() => WTIDeserializer.Deserialize(xml.Replace("<SoilModel>", "<SoilModel Unknown=\"1\">")));
        }

        /// <summary>
        /// Writes the model, reads it back and returns the tangent heights the reader produced.
        /// </summary>
        private static IEnumerable<double> ReadTangentLevels(StabilityModel model)
        {
            return WTIDeserializer.Deserialize(WTISerializer.Serialize(model)).SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Select(t => t.Height);
        }
    }
}
