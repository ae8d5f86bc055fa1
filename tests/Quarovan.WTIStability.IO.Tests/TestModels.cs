/*
 * Builds fully filled stability models, calculation results, locations, waternets and validation
 * messages for the serializer and deserializer tests to write, read back and compare. FullModel
 * and FullResult both call NewLocation and NewWaternet with levels 4.5 and 2.5. The normal and
 * daily copies therefore differ in river level and in the first phreatic point, so a test can tell
 * which one it got. Objects are linked by reference: curves share corner points, the layer uses
 * the clay soil and the surface, and consolidation values point at loads and the layer. This lets
 * tests check that written keys restore the same links on reading. Each call builds new objects,
 * so a test may change what it gets without touching other tests.
 */
using System.Collections.Generic;
using Quarovan.WaternetCreator;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Data.Standard;

namespace Quarovan.WTIStability.IO.Tests
{
    /// <summary>
    /// Builds the models and results that the tests write and read.
    /// </summary>
    public static class TestModels
    {
        /// <summary>
        /// Fills each section the serializer writes, with values that mostly differ from each other
        /// so a mismatch after a round trip shows. The clay soil is SHANSEP with POP and the sand
        /// is CPhi, a pair that CanSerialize accepts in the writer tests.
        /// </summary>
        public static StabilityModel FullModel()
        {
            var model = new StabilityModel { MoveGrid = true, MaximumSliceWidth = 1.5, SearchAlgorithm = SearchAlgorithm.Genetic, ModelOption = ModelOptions.UpliftVan, GridOrientation = GridOrientation.Outwards };
            var clay = new Soil { Name = "Clay", AbovePhreaticLevel = 17, BelowPhreaticLevel = 18, DilatancyType = DilatancyType.Phi, Cohesion = 5, FrictionAngle = 25, UsePop = true, PoP = 10, RatioCuPc = 0.25, StrengthIncreaseExponent = 0.8, Ocr = 1.2, ShearStrengthModel = ShearStrengthModel.SHANSEP };
            var sand = new Soil { Name = "Sand", AbovePhreaticLevel = 19, BelowPhreaticLevel = 20, FrictionAngle = 32, ShearStrengthModel = ShearStrengthModel.CPhi };
            model.SoilModel.Soils.AddRange(new[] { clay, sand });

            var geometry = model.SoilProfile.Geometry;
            geometry.Left = 0;
            geometry.Right = 10;
            geometry.Bottom = -2;
            // Four corners of a profile 10 wide, with the bottom at -2 and the surface rising from
            // 3 on the left to 5 on the right. Their heights also give the tangent levels that the
            // automatic-boundaries test expects.
            var corners = new[] { new Point2D { X = 0, Z = -2 }, new Point2D { X = 10, Z = -2 }, new Point2D { X = 10, Z = 5 }, new Point2D { X = 0, Z = 3 } };
            geometry.Points.AddRange(corners);
            var loop = new GeometryLoop();
            // Each curve joins a corner to the next, and the modulo closes the loop: i = 3 runs
            // from (0,3) back to (0,-2). Curve 1 ends at corners[2] and curve 2 runs from
            // corners[2] to corners[3]. After reading, the tests check this by object identity;
            // after writing, they check it by point keys 5 and 6.
            for (int i = 0; i < corners.Length; i++)
            {
                var curve = new GeometryCurve { HeadPoint = corners[i], EndPoint = corners[(i + 1) % corners.Length] };
                geometry.Curves.Add(curve);
                // The same curve objects go into both the geometry and the loop, so the written
                // loop can refer to its curves by key.
                loop.CurveList.Add(curve);
            }
            geometry.Loops.Add(loop);
            var surface = new GeometrySurface { OuterLoop = loop };
            geometry.Surfaces.Add(surface);
            // The only layer links the clay soil and the surface by reference. The writer test
            // expects these as Soil key 1 and the surface's key. Hydrostatic is the value the
            // fallback test swaps for an unknown name.
            var layer = new SoilLayer2D { Soil = clay, GeometrySurface = surface, IsAquifer = true, WaterpressureInterpolationModel = WaterpressureInterpolationModel.Hydrostatic };
            model.SoilProfile.Surfaces.Add(layer);

            model.SurfaceLine2.CharacteristicPoints.Add(new CharacteristicPoint { CharacteristicPointType = CharacteristicPointType.DikeToeAtRiver, GeometryPoint = new GeometryPoint(0, 3) });
            model.SurfaceLine2.CharacteristicPoints.Add(new CharacteristicPoint { CharacteristicPointType = CharacteristicPointType.DikeTopAtPolder, GeometryPoint = new GeometryPoint(10, 5) });
            // Normal and daily locations differ only in river level, 4.5 against 2.5, matching the
            // waternets built below.
            model.Location = NewLocation(4.5);
            model.LocationDaily = NewLocation(2.5);

            model.SoilProfile.PreconsolidationStresses.Add(new PreConsolidationStress { X = 5, Z = 1, StressValue = 40 });
            model.UniformLoads.Add(new UniformLoad { Magnitude = 13, DistributionAngle = 30, LoadType = UniformLoad.LoadTypeEnum.Temporary, XStart = 6, XEnd = 8 });
            // Two consolidation values on the same layer, one from the model's own consolidation
            // load and one from the uniform load, so reading must restore both kinds of
            // consolidator by reference.
            model.XmlConsolidationValues.Add(new ConsolidationValue { Consolidator = model.ConsolidationLoad, Consolidated = layer, Value = 0.7 });
            model.XmlConsolidationValues.Add(new ConsolidationValue { Consolidator = model.UniformLoads[0], Consolidated = layer, Value = 0.5 });
            model.MultiplicationFactorsCPhiForUpliftList.Add(new MultiplicationFactorOnCPhiForUplift { UpliftFactor = 1.2, MultiplicationFactor = 0.9 });

            model.GeotechnicsData.CurrentWaternet = NewWaternet("Waternet", 4.5);
            model.GeotechnicsData.CurrentWaternetDaily = NewWaternet("WaternetDaily", 2.5);

            // Two slip planes, each rising 0.5 from x = 1 to x = 9 and starting at Z 0 and -1. The
            // deserializer test reads these starting heights back from CalcPoints.
            foreach (var z in new[] { 0.0, -1.0 })
            {
                var slipPlane = new SlipPlane();
                slipPlane.Points.Add(new GeometryPoint(1, z));
                slipPlane.Points.Add(new GeometryPoint(9, z + 0.5));
                model.SlipPlanes.Add(slipPlane);
            }
            model.AutoGenerateGeneticSpencer = true;
            model.SlipPlanePosition = SlipPlanePosition.Low;

            var upliftVan = model.SlipPlaneUpliftVan;
            // The left grid spans x 1 to 4 and the right grid x 6 to 9, both from z 9 down to 6.
            FillGrid(upliftVan.SlipPlaneLeftGrid, 1);
            FillGrid(upliftVan.SlipPlaneRightGrid, 6);
            // With top 3, bottom -1 and three lines, the deserializer test expects tangent heights
            // 3, 1 and -1 after reading, a step of (3 - (-1)) / 2 = 2.
            upliftVan.SlipCircleTangentLine.TangentLineZTop = 3;
            upliftVan.SlipCircleTangentLine.TangentLineZBottom = -1;
            upliftVan.SlipCircleTangentLine.TangentLineNumber = 3;
            model.SlipCircle.Auto = true;

            var constraints = model.SlipPlaneConstraints;
            constraints.SlipPlaneMinDepth = 0.5;
            constraints.SlipPlaneMinLength = 2;
            constraints.CreateZones = true;
            constraints.XEntryMin = 1;
            constraints.XEntryMax = 4;
            model.MaxAllowedAngleBetweenSlices = 10;
            model.RequiredForcePointsInSlices = 0.8;

            // The crossover fractions 0.1 + 0.2 + 0.7 add up to 1, and so do the mutation
            // fractions 0.4 + 0.5 + 0.1.
            var genetic = model.GeneticAlgorithmOptions;
            genetic.EliteCount = 2;
            genetic.PopulationCount = 60;
            genetic.GenerationCount = 50;
            genetic.MutationRate = 0.3;
            genetic.CrossOverScatterFraction = 0.1;
            genetic.CrossOverSinglePointFraction = 0.2;
            genetic.CrossOverDoublePointFraction = 0.7;
            genetic.MutationJumpFraction = 0.4;
            genetic.MutationCreepFraction = 0.5;
            genetic.MutationInverseFraction = 0.1;
            genetic.MutationCreepReduction = 0.05;
            genetic.Seed = 7;
            var levenberg = model.LevenbergMarquardtOptions;
            levenberg.IterationCount = 40;
            levenberg.Shift = 0.1;
            levenberg.DriftGrant = 0.01;
            levenberg.ParameterCount = 4;
            levenberg.VariableCount = 3;
            return model;
        }

        /// <summary>
        /// Builds an UpliftVan result with a dual-circle curve, one slice, both grids, two explicit
        /// tangent heights, a traffic load and a warning, so each result section of the writer has
        /// content.
        /// </summary>
        public static StabilityAssessmentCalculationResult FullResult()
        {
            var result = new StabilityAssessmentCalculationResult { ModelOption = ModelOptions.UpliftVan, Calculated = true, FactorOfSafety = 1.23, ZValue = 0.4, IsGridAuto = true, AreForbiddenZonesAuto = true, XMinEntry = 1, XMaxEntry = 4 };
            result.Location = NewLocation(4.5);
            result.LocationDaily = NewLocation(2.5);
            result.Waternet = NewWaternet("Waternet", 4.5);
            result.WaternetDaily = NewWaternet("WaternetDaily", 2.5);

            // Every force and moment value differs from the others, so a swapped attribute would
            // show in the round trip.
            var curve = new SlidingDualCircle { ActiveRadius = 6, PassiveRadius = 5, HorizontalForce0 = 100, ActiveForce0 = 110, PassiveForce0 = 90, HorizontalForce = 101, ActiveForce = 111, PassiveForce = 91, DrivingMomentActive = 500, DrivingMomentPassive = 400, ResistingMomentActive = 600, ResistingMomentPassive = 450, LeftCircleIsActive = true };
            // Centres are set as X and Z. The reader test expects them back through
            // ActiveCircleCenterX/Y and PassiveCircleCenterX/Y as 2, 8, 9, 7.
            curve.ActiveCircle.X = 2;
            curve.ActiveCircle.Z = 8;
            curve.PassiveCircle.X = 9;
            curve.PassiveCircle.Z = 7;
            curve.Slices.Add(new Slice { TopLeftX = 2, TopLeftZ = 3, TopRightX = 3, TopRightZ = 3.5, BottomLeftX = 2, BottomLeftZ = 0, BottomRightX = 3, BottomRightZ = -0.5, Cohesion = 5, Phi = 25, PGrens = 12, OCR = 1.2, POP = 10, DegreeofConsolidationPorePressure = 0.5, PorePressureDueToDegreeOfConsolidationLoad = 2, Dilatancy = 25, ExternalLoad = 13, HydrostaticPorePressure = 20, LeftForce = 30, LeftForceAngle = 10, LeftForceY = 1, RightForce = 31, RightForceAngle = 11, RightForceY = 1.1, LoadStress = 13, NormalStress = 50, PoreOnSurface = 21, HPoreOnSurface = 22, VPoreOnSurface = 23, PiezometricPorePressure = 24, EffectiveStress = 29, EffectiveStressDaily = 28, ExcessPorePressure = 3, ShearStress = 14, SoilStress = 60, TotalPorePressure = 25, TotalStress = 55, Weight = 70 });
            result.Curve = curve;

            FillGrid(result.SlipPlaneUpliftVan.SlipPlaneLeftGrid, 1);
            FillGrid(result.SlipPlaneUpliftVan.SlipPlaneRightGrid, 6);
            // Here the heights are given directly, unlike FullModel where they follow from top,
            // bottom and count. The writer puts them out as TangentLine Level values 3 and -0.5.
            result.SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Add(new TangentLine { Height = 3 });
            result.SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Add(new TangentLine { Height = -0.5 });
            result.TrafficLoad.Add(new UniformLoad { Magnitude = 13, DistributionAngle = 30, XStart = 6, XEnd = 8 });
            result.Messages.Add(new LogMessage { MessageType = LogMessageType.Warning, Message = "Grid at boundary" });
            return result;
        }

        /// <summary>
        /// Only the river level varies. Every other field is set to a fixed value so it shows up in
        /// the written Location element, and Manual is the creation mode the daily-location check
        /// reads back.
        /// </summary>
        public static StabilityLocation NewLocation(double waterLevel)
        {
            return new StabilityLocation { WaternetCreationMode = WaternetCreationMode.Manual, DikeSoilScenario = DikeSoilScenario.SandDikeOnClay, WaterLevelRiver = waterLevel, WaterLevelRiverAverage = 3, WaterLevelRiverLow = 1, WaterLevelPolder = -0.5, DrainageConstructionPresent = true, XCoordMiddleDrainageConstruction = 9, ZCoordMiddleDrainageConstruction = -1, MinimumLevelPhreaticLineAtDikeTopRiver = 2, MinimumLevelPhreaticLineAtDikeTopPolder = 1.5, UseDefaultOffsets = true, PlLineOffsetBelowPointBRingtoetsWti2017 = 0.1, PlLineOffsetBelowDikeTopAtPolder = 0.2, PlLineOffsetBelowShoulderBaseInside = 0.3, PlLineOffsetBelowDikeToeAtPolder = 0.4, HeadInPlLine2Outwards = 1.1, HeadInPlLine2Inwards = 1.2, HeadInPlLine3 = 1.3, HeadInPlLine4 = 1.4, AdjustPl3And4ForUplift = true, PenetrationLength = 0.5, LeakageLengthOutwardsPl3 = 100, LeakageLengthInwardsPl3 = 110, LeakageLengthOutwardsPl4 = 120, LeakageLengthInwardsPl4 = 130 };
        }

        /// <summary>
        /// A waternet with a phreatic line at the given level, a head line and a waternet line on
        /// that head line.
        /// </summary>
        public static Waternet NewWaternet(string name, double level)
        {
            // The phreatic line runs from the given level at x = 0 down to -0.5 at x = 10, so the
            // Z of its first point identifies which waternet a reader returned.
            var waternet = new Waternet { Name = name, UnitWeight = 9.81, PhreaticLine = new PhreaticLine { Name = "PL 1" } };
            waternet.PhreaticLine.Points.AddRange(new[] { new GeometryPoint(0, level), new GeometryPoint(10, -0.5) });
            var headLine = new HeadLine { Name = "PL 2" };
            headLine.Points.AddRange(new[] { new GeometryPoint(0, 1), new GeometryPoint(10, 0.5) });
            waternet.HeadLineList.Add(headLine);
            // The waternet line refers to the head line object itself. The writer turns that
            // reference into an AssociatedHeadLine key, and the reader turns it back into the same
            // object.
            var waternetLine = new WaternetLine { Name = "Aquifer top", HeadLine = headLine };
            waternetLine.Points.AddRange(new[] { new GeometryPoint(0, -1), new GeometryPoint(10, -1) });
            waternet.WaternetLineList.Add(waternetLine);
            return waternet;
        }

        /// <summary>
        /// One Error message and one Info message, in that order; tests index them as [0] and [1].
        /// </summary>
        public static IValidationResult[] ValidationResults()
        {
            return new IValidationResult[]
            {
                new ValidationResult { MessageType = ValidationResultType.Error, Text = "Soil has no name" },
                new ValidationResult { MessageType = ValidationResultType.Info, Text = "Grid moved" }
            };
        }

        /// <summary>
        /// Sets a grid 3 wide and 3 high whose left edge is the given x. For example, left 1 gives
        /// x 1 to 4 and z 9 down to 6, with 4 by 5 points.
        /// </summary>
        private static void FillGrid(SlipCircleGrid grid, double left)
        {
            grid.GridXLeft = left;
            grid.GridXRight = left + 3;
            grid.GridZTop = 9;
            grid.GridZBottom = 6;
            grid.GridXNumber = 4;
            grid.GridZNumber = 5;
        }
    }
}
