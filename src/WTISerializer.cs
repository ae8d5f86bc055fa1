/*
 * Turns a stability model, a calculation result, a set of validation results or a set of waternets
 * into one XML string. It builds an XmlDocument in memory and returns its InnerXml. Each public
 * entry point creates a document with a UTF-8 declaration and hands it to one private writer,
 * which appends a single root element. That root writer calls smaller writers, each of which
 * builds one child element under a given parent. Objects that other elements refer to get integer
 * keys from a Dictionary<object, int> passed down one call tree, so writers that look up keys must
 * run after the writers that assign them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Quarovan.WaternetCreator;

namespace Quarovan.WTIStability.IO
{
    /// <summary>
    /// WTISerializer is a helper class that helps you serialize
    /// to XML for the new WTI UI.
    /// </summary>
    public class WTISerializer
    {
        /// <summary>
        /// Used only by WriteVersionInfo, which writes it as the FileVersion attribute of the
        /// VersionInfo element.
        /// </summary>
        private const int fileVersion = 1;

        /// <summary>
        /// Serializes the given <see cref="StabilityModel"/> to XML
        /// </summary>
        /// <param name="model">The stabilitymodel <see cref="StabilityModel"/> to serialize</param>
        /// <returns>An XML string</returns>
        public static string Serialize(StabilityModel model)
        {
            // Every public method repeats the same four steps: a new document, a declaration of
            // version 1.0 and encoding utf-8 with an empty standalone value so no standalone
            // attribute appears, one root element appended by a writer, and InnerXml returned as a
            // single string. The encoding value only declares an encoding; the returned .NET
            // string itself is not encoded.
            var doc = new XmlDocument();
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(decl);
            string rootName = "WTIStabilityModel";
            // One key dictionary serves the whole model, so every keyed object gets a number
            // unique within this document, starting at 1. WriteStabilityModel writes soils before
            // any other keyed object, so the first soil in SoilModel.Soils receives key 1.
            WriteStabilityModel(doc, model, rootName, new Dictionary<object, int>());
            // InnerXml holds the declaration followed by the single root element appended by the
            // writer.
            return doc.InnerXml;
        }

        /// <summary>
        /// Serializes the given <see cref="StabilityAssessmentCalculationResult"/> to XML
        /// </summary>
        /// <param name="result">The <see cref="StabilityAssessmentCalculationResult"/> to serialize</param>
        /// <returns>An XML string</returns>
        public static string SerializeResult(StabilityAssessmentCalculationResult result)
        {
            var doc = new XmlDocument();
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(decl);
            string rootName = "WTIStabilityModelResult";
            // No key dictionary is passed here, because WriteStabilityResult creates its own fresh
            // dictionary for each keyed section.
            WriteStabilityResult(doc, result, rootName);
            return doc.InnerXml;
        }

        /// <summary>
        /// Serialized the validation results.
        /// </summary>
        /// <param name="validationResults">The <see cref="Data.Standard.IValidationResult"/> to serialize.</param>
        /// <returns>An XML string</returns>
        public static string SerializeValidation(Data.Standard.IValidationResult[] validationResults)
        {
            var doc = new XmlDocument();
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(decl);
            string rootName = "WTIStabilityModelValidation";
            // Validation messages carry no references to other elements, so this path needs no key
            // dictionary.
            WriteValidation(doc, validationResults, rootName);
            return doc.InnerXml;
        }

        /// <summary>
        /// Writes the given waternets and their validation messages under a root named
        /// WTIWaternetUsedDuringCalculation. Waternets and locations are paired by list index, so
        /// locations needs an entry at every index used for waternets.
        /// </summary>
        public static string SerializeWaternet(List<Location> locations,
            List<Data.Geo.Waternet> waternets, Data.Standard.IValidationResult[] validationResults)
        {
            var doc = new XmlDocument();
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(decl);
            // The fresh dictionary means the keys of lines and points in this output start at 1,
            // independent of any model serialization.
            WriteWaternet(doc, waternets, locations, validationResults, new Dictionary<object, int>());
            return doc.InnerXml;
        }

        /// <summary>
        /// Builds the root, fills a Waternets child through the element-level overload, then adds a
        /// Validations child with one Validation element per result, in array order. The Waternets
        /// child is left out when either list is null. The validationResults array is enumerated
        /// directly, so it must not be null.
        /// </summary>
        private static void WriteWaternet(XmlDocument doc, List<Data.Geo.Waternet> waternets, List<Location> locations,
            Data.Standard.IValidationResult[] validationResults, Dictionary<object, int> keys)
        {
            XmlElement usedWaternetElement = doc.CreateElement("WTIWaternetUsedDuringCalculation");
            WriteWaternet(doc, usedWaternetElement, waternets, locations, keys);
            XmlElement validationsElement = doc.CreateElement("Validations");
            foreach (var result in validationResults)
            {
                var validationMessageElement = doc.CreateElement("Validation");
                // Severity takes MessageType.ToString() as is, without the lowercasing applied to
                // the boolean attributes elsewhere.
                validationMessageElement.SetAttribute("Severity", result.MessageType.ToString());
                validationMessageElement.SetAttribute("Message", result.Text);
                validationsElement.AppendChild(validationMessageElement);
            }
            usedWaternetElement.AppendChild(validationsElement);
            // The root is appended only after its children are complete. XmlDocument accepts a
            // single document element, so this root is the only one in the document.
            doc.AppendChild(usedWaternetElement);
        }

        /// <summary>
        /// Writes the whole model under a root element called name, with one child per part of the
        /// model. The order of the child writers matters for keys. Soils are keyed in
        /// WriteSoilModel before WriteSoilProfile looks them up for its layers.
        /// WriteConsolidationValues can only refer to objects that were keyed by writers called
        /// before it.
        /// </summary>
        private static void WriteStabilityModel(XmlDocument doc, StabilityModel model, string name, Dictionary<object, int> keys)
        {
            var modelElement = doc.CreateElement(name);
            // Uses plain ToString() and then ToLower to produce "true" or "false". Boolean
            // formatting does not depend on culture, so the result matches the invariant-culture
            // form used for other booleans.
            modelElement.SetAttribute("MoveGrid", model.MoveGrid.ToString().ToLower());
            // InvariantCulture keeps the decimal point as '.'. For example, 0.25 is written as
            // "0.25" even on a machine whose culture uses a decimal comma.
            modelElement.SetAttribute("MaximumSliceWidth", model.MaximumSliceWidth.ToString(CultureInfo.InvariantCulture));
            // Enum values are written by their member names through ToString, not as numbers.
            modelElement.SetAttribute("SearchAlgorithm", model.SearchAlgorithm.ToString());
            modelElement.SetAttribute("ModelOption", model.ModelOption.ToString());
            modelElement.SetAttribute("Orientation", model.GridOrientation.ToString());
            // VersionInfo is the first child of the model element.
            WriteVersionInfo(doc, modelElement, "VersionInfo");
            // Must run before WriteSoilProfile, because WriteSoilLayer looks up keys[surface.Soil]
            // and throws KeyNotFoundException for a soil that is not yet keyed.
            WriteSoilModel(doc, modelElement, model.SoilModel, "SoilModel", keys);
            WriteSoilProfile(doc, modelElement, model.SoilProfile, "SoilProfile", keys);
            WriteSurfaceLine(doc, modelElement, model.SurfaceLine2, "SurfaceLine", keys);
            // WriteLocation writes nothing for a null location, so Location and LocationDaily may
            // each be absent from the output.
            WriteLocation(doc, modelElement, model.Location, "Location");
            WriteLocation(doc, modelElement, model.LocationDaily, "LocationDaily");
            // The stresses are read from model.SoilProfile, so the soil profile is dereferenced
            // here a second time after WriteSoilProfile.
            WritePreconsolidationStresses(doc, modelElement, model, "PreconsolidationStresses", keys);
            WriteUniformLoads(doc, modelElement, model.UniformLoads, "UniformLoads", keys);
            // Runs after soils, profile geometry, layers, characteristic points, preconsolidation
            // points and uniform loads have been keyed, and before waternets and slip planes. A
            // consolidation link is written only when both of its ends are already in keys, so
            // moving this call changes which links appear in the output.
            WriteConsolidationValues(doc, modelElement, model, "ConsolidationValues", keys);
            WriteMultiplicationFactorsCPhiForUplift(doc, modelElement, model.MultiplicationFactorsCPhiForUpliftList, "MultiplicationFactorsCPhiForUplift");
            // The current waternet and model.Location always take index 0. The daily pair is added
            // only when both the daily waternet and LocationDaily are non-null, which keeps the
            // two lists the same length. If only the daily waternet is set, the output contains a
            // single waternet.
            var waternets = new List<Data.Geo.Waternet>();
            var locations = new List<Location>();
            waternets.Add(model.GeotechnicsData.CurrentWaternet);
            locations.Add(model.Location);
            if (model.GeotechnicsData.CurrentWaternetDaily != null && model.LocationDaily != null)
            {
                waternets.Add(model.GeotechnicsData.CurrentWaternetDaily);
                locations.Add(model.LocationDaily);
            }
            // Waternet lines and their points continue numbering from the shared dictionary, so
            // their keys follow those of every keyed element written above.
            WriteWaternet(doc, modelElement, waternets, locations, keys);
            WriteSpencerSlipPlanes(doc, modelElement, model, "SpencerSlipPlanes", keys);
            // The grid, constraint and optimizer option writers assign and read no keys.
            WriteUpliftVanCalculationGrid(doc, modelElement, model, "UpliftVanCalculationGrid");
            WriteSlipPlaneConstraints(doc, modelElement, model, "SlipPlaneConstraints");
            WriteGeneticAlgorithmOptions(doc, modelElement, model.GeneticAlgorithmOptions, "GeneticAlgorithmOptions");
            WriteLevenbergMarquardtOptions(doc, modelElement, model.LevenbergMarquardtOptions, "LevenbergMarquardtOptions");
            doc.AppendChild(modelElement);
        }

        /// <summary>
        /// Writes the five Levenberg-Marquardt settings as invariant-culture attributes of one
        /// element. The options object must be non-null because it is read directly.
        /// </summary>
        private static void WriteLevenbergMarquardtOptions(XmlDocument doc, XmlElement parent, Levenberg.LevenbergMarquardtOptions options, string name)
        {
            var optionsElement = doc.CreateElement(name);
            optionsElement.SetAttribute("IterationCount", options.IterationCount.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("Shift", options.Shift.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("DriftGrant", options.DriftGrant.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("ParameterCount", options.ParameterCount.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("VariableCount", options.VariableCount.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(optionsElement);
        }

        /// <summary>
        /// Writes the genetic algorithm settings, including the Seed, as invariant-culture
        /// attributes of a single element appended to the parent.
        /// </summary>
        private static void WriteGeneticAlgorithmOptions(XmlDocument doc, XmlElement parent, Levenberg.GeneticAlgorithmOptions options, string name)
        {
            var optionsElement = doc.CreateElement(name);
            optionsElement.SetAttribute("EliteCount", options.EliteCount.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("PopulationCount", options.PopulationCount.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("GenerationCount", options.GenerationCount.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("MutationRate", options.MutationRate.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("CrossOverScatterFraction", options.CrossOverScatterFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("CrossOverSinglePointFraction", options.CrossOverSinglePointFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("CrossOverDoublePointFraction", options.CrossOverDoublePointFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("MutationJumpFraction", options.MutationJumpFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("MutationCreepFraction", options.MutationCreepFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("MutationInverseFraction", options.MutationInverseFraction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("MutationCreepReduction", options.MutationCreepReduction.ToString(CultureInfo.InvariantCulture));
            optionsElement.SetAttribute("Seed", options.Seed.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(optionsElement);
        }

        /// <summary>
        /// Merges values from model.SlipPlaneConstraints with MaxAllowedAngleBetweenSlices and
        /// RequiredForcePointsInSlices, which are read directly from the model, into one element.
        /// </summary>
        private static void WriteSlipPlaneConstraints(XmlDocument doc, XmlElement parent, StabilityModel model, string name)
        {
            var constraints = model.SlipPlaneConstraints;
            var constraintsElement = doc.CreateElement(name);
            constraintsElement.SetAttribute("SlipPlaneMinDepth", constraints.SlipPlaneMinDepth.ToString(CultureInfo.InvariantCulture));
            constraintsElement.SetAttribute("SlipPlaneMinLength", constraints.SlipPlaneMinLength.ToString(CultureInfo.InvariantCulture));
            // Booleans are formatted and then lowercased, giving "true" or "false".
            constraintsElement.SetAttribute("CreateZones", constraints.CreateZones.ToString(CultureInfo.InvariantCulture).ToLower());
            constraintsElement.SetAttribute("AutomaticForbiddenZones", constraints.AutomaticForbiddenZones.ToString(CultureInfo.InvariantCulture).ToLower());
            constraintsElement.SetAttribute("XEntryMin", constraints.XEntryMin.ToString(CultureInfo.InvariantCulture));
            constraintsElement.SetAttribute("XEntryMax", constraints.XEntryMax.ToString(CultureInfo.InvariantCulture));
            constraintsElement.SetAttribute("MaxAllowedAngleBetweenSlices", model.MaxAllowedAngleBetweenSlices.ToString(CultureInfo.InvariantCulture));
            constraintsElement.SetAttribute("RequiredForcePointsInSlices", model.RequiredForcePointsInSlices.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(constraintsElement);
        }

        /// <summary>
        /// The result counterpart of the entry range written by WriteSlipPlaneConstraints. It
        /// records the entry range actually used and whether the forbidden zones were set
        /// automatically.
        /// </summary>
        private static void WriteUsedForbiddenZones(XmlDocument doc, XmlElement parent, StabilityAssessmentCalculationResult result, string name)
        {
            var forbiddenZonesElement = doc.CreateElement(name);
            forbiddenZonesElement.SetAttribute("AutomaticallyCalculated", result.AreForbiddenZonesAuto.ToString(CultureInfo.InvariantCulture).ToLower());
            forbiddenZonesElement.SetAttribute("XEntryMin", result.XMinEntry.ToString(CultureInfo.InvariantCulture));
            forbiddenZonesElement.SetAttribute("XEntryMax", result.XMaxEntry.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(forbiddenZonesElement);
        }

        /// <summary>
        /// Writes the left and right grids of the model's SlipPlaneUpliftVan and its tangent-line
        /// settings (top, bottom, number and automatic flag) as attributes of one TangentLines
        /// element.
        /// </summary>
        private static void WriteUpliftVanCalculationGrid(XmlDocument doc, XmlElement parent, StabilityModel model, string name)
        {
            SlipPlaneUpliftVan upliftVan = model.SlipPlaneUpliftVan;
            var upliftVanElement = doc.CreateElement(name);
            WriteCalculationGrid(doc, upliftVanElement, upliftVan.SlipPlaneLeftGrid, "LeftGrid");
            WriteCalculationGrid(doc, upliftVanElement, upliftVan.SlipPlaneRightGrid, "RightGrid");
            var tangentLinesElement = doc.CreateElement("TangentLines");
            tangentLinesElement.SetAttribute("TangentLineZTop", upliftVan.SlipCircleTangentLine.TangentLineZTop.ToString(CultureInfo.InvariantCulture));
            tangentLinesElement.SetAttribute("TangentLineZBottom", upliftVan.SlipCircleTangentLine.TangentLineZBottom.ToString(CultureInfo.InvariantCulture));
            tangentLinesElement.SetAttribute("TangentLineNumber", upliftVan.SlipCircleTangentLine.TangentLineNumber.ToString(CultureInfo.InvariantCulture));
            tangentLinesElement.SetAttribute("AutomaticAtBoundaries", upliftVan.SlipCircleTangentLine.AutomaticAtBoundaries.ToString(CultureInfo.InvariantCulture).ToLower());
            upliftVanElement.AppendChild(tangentLinesElement);

            // The Auto flag comes from model.SlipCircle, not from upliftVan. It is set after the
            // children are appended, but an attribute always appears on the start tag, so this
            // order does not change the output.
            upliftVanElement.SetAttribute("Auto", model.SlipCircle.Auto.ToString(CultureInfo.InvariantCulture).ToLower());
            parent.AppendChild(upliftVanElement);
        }

        /// <summary>
        /// The result counterpart of WriteUpliftVanCalculationGrid. Instead of a tangent-line
        /// range, it writes one TangentLine element with a Level for each boundary height actually
        /// used. It also writes AutomaticallyCalculated from result.IsGridAuto.
        /// </summary>
        private static void WriteUsedUpliftVanCalculationGrid(XmlDocument doc, XmlElement parent, StabilityAssessmentCalculationResult result, string name)
        {
            var upliftVanElement = doc.CreateElement(name);
            SlipPlaneUpliftVan upliftVan = result.SlipPlaneUpliftVan;
            upliftVanElement.SetAttribute("AutomaticallyCalculated", result.IsGridAuto.ToString(CultureInfo.InvariantCulture).ToLower());
            WriteCalculationGrid(doc, upliftVanElement, upliftVan.SlipPlaneLeftGrid, "LeftGrid");
            WriteCalculationGrid(doc, upliftVanElement, upliftVan.SlipPlaneRightGrid, "RightGrid");
            var tangentLinesElement = doc.CreateElement("TangentLines");
            // The Count check only skips an empty loop. With no boundary heights, an empty
            // TangentLines element is still appended.
            if (upliftVan.SlipCircleTangentLine.BoundaryHeights.Count > 0)
            {
                foreach (var tangentLine in upliftVan.SlipCircleTangentLine.BoundaryHeights)
                {
                    var tangentLineElement = doc.CreateElement("TangentLine");
                    tangentLineElement.SetAttribute("Level", tangentLine.Height.ToString(CultureInfo.InvariantCulture));
                    tangentLinesElement.AppendChild(tangentLineElement);
                }
            }
            upliftVanElement.AppendChild(tangentLinesElement);
            parent.AppendChild(upliftVanElement);
        }

        /// <summary>
        /// Writes the grid bounds in X and Z and the two counts as invariant-culture attributes.
        /// The same writer serves both left and right grids, for the model and for the result.
        /// </summary>
        private static void WriteCalculationGrid(XmlDocument doc, XmlElement parent, SlipCircleGrid grid, string name)
        {
            var gridElement = doc.CreateElement(name);
            gridElement.SetAttribute("GridXLeft", grid.GridXLeft.ToString(CultureInfo.InvariantCulture));
            gridElement.SetAttribute("GridXRight", grid.GridXRight.ToString(CultureInfo.InvariantCulture));
            gridElement.SetAttribute("GridZTop", grid.GridZTop.ToString(CultureInfo.InvariantCulture));
            gridElement.SetAttribute("GridZBottom", grid.GridZBottom.ToString(CultureInfo.InvariantCulture));
            gridElement.SetAttribute("GridXNumber", grid.GridXNumber.ToString(CultureInfo.InvariantCulture));
            gridElement.SetAttribute("GridZNumber", grid.GridZNumber.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(gridElement);
        }

        /// <summary>
        /// Writes at most two slip planes: index 0 as UpperSlipPlane and index 1 as LowerSlipPlane.
        /// Further entries are not written. Missing planes produce empty elements, so both elements
        /// are always present.
        /// </summary>
        private static void WriteSpencerSlipPlanes(XmlDocument doc, XmlElement parent, StabilityModel model, string name, Dictionary<object, int> keys)
        {
            var spencerSlipPlanesElement = doc.CreateElement(name);
            var upperSlipPlane = doc.CreateElement("UpperSlipPlane");
            if (model.SlipPlanes.Count > 0)
            {
                // SyncPoints is called on the plane before its Points are read, the same pattern
                // used for waternet lines and the surface line geometry.
                model.SlipPlanes[0].SyncPoints();
                foreach (var point in model.SlipPlanes[0].Points)
                {
                    // Points go through the shared key dictionary, so a point object that is
                    // already keyed reuses its earlier number.
                    WritePoint(doc, upperSlipPlane, point, "Point", keys);
                }
            }
            spencerSlipPlanesElement.AppendChild(upperSlipPlane);
            var lowerSlipPlane = doc.CreateElement("LowerSlipPlane");
            if (model.SlipPlanes.Count > 1)
            {
                model.SlipPlanes[1].SyncPoints();
                foreach (var point in model.SlipPlanes[1].Points)
                {
                    WritePoint(doc, lowerSlipPlane, point, "Point", keys);
                }
            }
            spencerSlipPlanesElement.AppendChild(lowerSlipPlane);
            spencerSlipPlanesElement.SetAttribute("Auto", model.AutoGenerateGeneticSpencer.ToString(CultureInfo.InvariantCulture).ToLower());
            spencerSlipPlanesElement.SetAttribute("SlipPlanePosition", model.SlipPlanePosition.ToString());
            parent.AppendChild(spencerSlipPlanesElement);
        }

        /// <summary>
        /// Appends a Waternets element with one Waternet child for each index whose location is
        /// non-null. If either list is null, nothing is appended to the parent. Locations is read
        /// with the waternet index, so it must be at least as long as waternets.
        /// </summary>
        private static void WriteWaternet(XmlDocument doc, XmlElement parent, List<Data.Geo.Waternet> waternets, List<Location> locations, Dictionary<object, int> keys)
        {
            if (waternets != null && locations != null)
            {
                var allWaternetsElement = doc.CreateElement("Waternets");
                for (int waternetIndex = 0; waternetIndex < waternets.Count; waternetIndex++)
                {
                    // The daily flag depends only on the waternet's Name being exactly
                    // "WaternetDaily", not on its position in the list or on the location paired
                    // with it.
                    bool isDaily = waternets[waternetIndex].Name == "WaternetDaily";
                    if (locations[waternetIndex] != null)
                    {
                        var currentWaternetElement = doc.CreateElement("Waternet");
                        // A waternet without a phreatic line gets a new one with a translated name
                        // and a single point at (0, 0). The new line is assigned to the waternet
                        // itself, so the caller's object is changed and later reads of that
                        // waternet see this line.
                        if (waternets[waternetIndex].PhreaticLine == null)
                        {
                            waternets[waternetIndex].PhreaticLine = new Data.Geo.PhreaticLine
                            {
                                Name = Data.Standard.LocalizationManager.GetTranslatedText(typeof(Data.Geo.Waternet), "PhreaticLine")
                            };
                            waternets[waternetIndex].PhreaticLine.Points.Add(new Data.Geo.GeometryPoint(0, 0));
                        }
                        // The phreatic line and head lines are written before the waternet lines.
                        // This gives every head line in this waternet a key by the time
                        // AssociatedHeadLine is looked up.
                        WriteWaternetLine(doc, currentWaternetElement, waternets[waternetIndex].PhreaticLine, "PhreaticLine", keys);
                        var headLinesElement = doc.CreateElement("HeadLines");
                        foreach (var headLine in waternets[waternetIndex].HeadLineList)
                        {
                            WriteWaternetLine(doc, headLinesElement, headLine, "HeadLine", keys);
                        }
                        currentWaternetElement.AppendChild(headLinesElement);
                        var waternetLinesElement = doc.CreateElement("WaternetLines");
                        foreach (var waternetLine in waternets[waternetIndex].WaternetLineList)
                        {
                            // Waternet lines without a head line are skipped entirely. The head
                            // line of any other line must already be keyed, by this waternet or by
                            // an earlier writer sharing the dictionary; otherwise the lookup
                            // throws KeyNotFoundException.
                            if (waternetLine.HeadLine != null)
                            {
                                var waternetLineElement = doc.CreateElement("WaternetLine");
                                // The result is nested: a WaternetLine wrapper holds an inner
                                // WaternetLine element built by WriteWaternetLine, and
                                // AssociatedHeadLine is set on the wrapper, not on the inner
                                // element.
                                WriteWaternetLine(doc, waternetLineElement, waternetLine, "WaternetLine", keys);
                                waternetLineElement.SetAttribute("AssociatedHeadLine", keys[waternetLine.HeadLine].ToString(CultureInfo.InvariantCulture));
                                waternetLinesElement.AppendChild(waternetLineElement);
                            }
                        }
                        currentWaternetElement.AppendChild(waternetLinesElement);
                        // ToLower on a formatted number only changes letters. For example, an
                        // exponent form "1E-05" becomes "1e-05".
                        currentWaternetElement.SetAttribute("UnitWeightWater", waternets[waternetIndex].UnitWeight.ToString(CultureInfo.InvariantCulture).ToLower());
                        // IsGenerated is true only when the paired location's WaternetCreationMode
                        // is Automatic.
                        currentWaternetElement.SetAttribute("IsGenerated", (locations[waternetIndex].WaternetCreationMode == WaternetCreationMode.Automatic).ToString(CultureInfo.InvariantCulture).ToLower());
                        currentWaternetElement.SetAttribute("IsDaily", isDaily.ToString(CultureInfo.InvariantCulture).ToLower());
                        allWaternetsElement.AppendChild(currentWaternetElement);
                    }
                }

                parent.AppendChild(allWaternetsElement);
            }
        }

        /// <summary>
        /// Writes any point string (phreatic line, head line or waternet line) as an element with
        /// Key, Name and a Points child. The line is keyed before its points. With an empty
        /// dictionary, the line gets 1 and its first two new points get 2 and 3.
        /// </summary>
        private static void WriteWaternetLine(XmlDocument doc, XmlElement parent, Data.Geo.GeometryPointString waternetLine, string name, Dictionary<object, int> keys)
        {
            var waternetLineElement = doc.CreateElement(name);
            waternetLine.SyncPoints();
            if (!keys.ContainsKey(waternetLine))
            {
                // The dictionary only grows, and each new entry gets Count + 1. Keys therefore run
                // 1, 2, 3 and so on without gaps or repeats within one dictionary, and an object
                // already present keeps its first key. The same pattern is used by every keyed
                // writer.
                keys[waternetLine] = keys.Count + 1;
            }
            waternetLineElement.SetAttribute("Key", keys[waternetLine].ToString(CultureInfo.InvariantCulture));
            waternetLineElement.SetAttribute("Name", waternetLine.Name);
            var waternetLinePointsElement = doc.CreateElement("Points");
            foreach (var point in waternetLine.Points)
            {
                WritePoint(doc, waternetLinePointsElement, point, "Point", keys);
            }
            waternetLineElement.AppendChild(waternetLinePointsElement);
            parent.AppendChild(waternetLineElement);
        }

        /// <summary>
        /// Writes one child per factor pair, in list order. The child has the same element name as
        /// the container passed in by WriteStabilityModel. The list is enumerated directly, so it
        /// must not be null.
        /// </summary>
        private static void WriteMultiplicationFactorsCPhiForUplift(XmlDocument doc, XmlElement parent, List<MultiplicationFactorOnCPhiForUplift> list, string name)
        {
            var allFactorsElement = doc.CreateElement(name);
            foreach (var info in list)
            {
                var factorElement = doc.CreateElement("MultiplicationFactorsCPhiForUplift");
                factorElement.SetAttribute("UpliftFactor", info.UpliftFactor.ToString(CultureInfo.InvariantCulture));
                factorElement.SetAttribute("MultiplicationFactor", info.MultiplicationFactor.ToString(CultureInfo.InvariantCulture));
                allFactorsElement.AppendChild(factorElement);
            }
            parent.AppendChild(allFactorsElement);
        }

        private static void WriteConsolidationValues(XmlDocument doc, XmlElement parent, StabilityModel model, string name, Dictionary<object, int> keys)
        {
            var allConsolidationsElement = doc.CreateElement(name);

            //write the consolidation load
            if (!keys.ContainsKey(model.ConsolidationLoad))
            {
                // ConsolidationLoad is used as a dictionary key, so it must not be null. If the
                // same object was already written by WriteUniformLoads, it keeps that key, and the
                // ConsolidationLoad reference matches that UniformLoad element.
                keys[model.ConsolidationLoad] = keys.Count + 1;
            }
            var loadElement = doc.CreateElement("ConsolidationLoad");
            loadElement.SetAttribute("Key", keys[model.ConsolidationLoad].ToString(CultureInfo.InvariantCulture));
            allConsolidationsElement.AppendChild(loadElement);

            //write all the existing consolidation link values
            foreach (var consolidationValue in model.XmlConsolidationValues)
            {
                //only write consolidation links with values one can set
                if (consolidationValue.Consolidator != null && keys.ContainsKey(consolidationValue.Consolidator) &&
                    consolidationValue.Consolidated != null && keys.ContainsKey(consolidationValue.Consolidated))
                {
                    // Example: a link from a soil keyed 1 to a load keyed 12, with value 0.8, is
                    // written as Consolidator="1" Consolidated="12" Value="0.8".
                    var consolidationValueElement = doc.CreateElement("ConsolidationValue");
                    consolidationValueElement.SetAttribute("Consolidator", keys[consolidationValue.Consolidator].ToString(CultureInfo.InvariantCulture));
                    consolidationValueElement.SetAttribute("Consolidated", keys[consolidationValue.Consolidated].ToString(CultureInfo.InvariantCulture));
                    consolidationValueElement.SetAttribute("Value", consolidationValue.Value.ToString(CultureInfo.InvariantCulture));
                    allConsolidationsElement.AppendChild(consolidationValueElement);
                }
            }
            parent.AppendChild(allConsolidationsElement);
        }

        /// <summary>
        /// The result counterpart of WriteConsolidationValues. It writes nothing at all when
        /// TrafficLoad is null or empty. Only the first traffic load is used as the
        /// ConsolidationLoad, and the links come from result.DegreeOfConsolidationMatrix.
        /// </summary>
        private static void WriteConsolidationValuesForTrafficLoad(XmlDocument doc, XmlElement parent, StabilityAssessmentCalculationResult result, string name, Dictionary<object, int> keys)
        {
            if (result.TrafficLoad != null && result.TrafficLoad.Count > 0)
            {
                var allConsolidationsElement = doc.CreateElement(name);

                //write the consolidation load
                if (!keys.ContainsKey(result.TrafficLoad[0]))
                {
                    // With the fresh dictionary from WriteStabilityResult, TrafficLoad[0] gets key
                    // 1. That is the same number WriteUniformLoads gave it in the TrafficLoad
                    // section, which also used a fresh dictionary and wrote this load first.
                    keys[result.TrafficLoad[0]] = keys.Count + 1;
                }
                var loadElement = doc.CreateElement("ConsolidationLoad");
                loadElement.SetAttribute("Key", keys[result.TrafficLoad[0]].ToString(CultureInfo.InvariantCulture));
                allConsolidationsElement.AppendChild(loadElement);

                //write all the existing consolidation link values
                foreach (var consolidationValue in result.DegreeOfConsolidationMatrix.ConsolidationValues)
                {
                    //only write consolidation links with values one can set
                    if (consolidationValue.Consolidator != null && keys.ContainsKey(consolidationValue.Consolidator) &&
                        consolidationValue.Consolidated != null && keys.ContainsKey(consolidationValue.Consolidated))
                    {
                        // When this method is called from WriteStabilityResult, the dictionary
                        // holds only the entry for TrafficLoad[0] at this point. The filter above
                        // therefore passes a link only when both of its ends match that entry.
                        var consolidationValueElement = doc.CreateElement("ConsolidationValue");
                        consolidationValueElement.SetAttribute("Consolidator", keys[consolidationValue.Consolidator].ToString(CultureInfo.InvariantCulture));
                        consolidationValueElement.SetAttribute("Consolidated", keys[consolidationValue.Consolidated].ToString(CultureInfo.InvariantCulture));
                        consolidationValueElement.SetAttribute("Value", consolidationValue.Value.ToString(CultureInfo.InvariantCulture));
                        allConsolidationsElement.AppendChild(consolidationValueElement);
                    }
                }
                parent.AppendChild(allConsolidationsElement);
            }
        }

        /// <summary>
        /// Writes each preconsolidation stress as a PreconsolidationStress element with a
        /// StressValue attribute and a keyed Point child holding its coordinates.
        /// </summary>
        private static void WritePreconsolidationStresses(XmlDocument doc, XmlElement parent, StabilityModel stabilityModel, string name, Dictionary<object, int> keys)
        {
            var preConsolidationStressesElement = doc.CreateElement(name);
            foreach (var preconsolidationStress in stabilityModel.SoilProfile.PreconsolidationStresses)
            {
                var preconsolidationStressElement = doc.CreateElement("PreconsolidationStress");
                // A new GeometryPoint is built from the stress's X and Z, and WritePoint assigns
                // its key when it is written here.
                var point = new Data.Geo.GeometryPoint(preconsolidationStress.X, preconsolidationStress.Z);
                WritePoint(doc, preconsolidationStressElement, point, "Point", keys);
                preconsolidationStressElement.SetAttribute("StressValue", preconsolidationStress.StressValue.ToString(CultureInfo.InvariantCulture));
                preConsolidationStressesElement.AppendChild(preconsolidationStressElement);
            }
            parent.AppendChild(preConsolidationStressesElement);
        }

        /// <summary>
        /// A null list still produces an empty container element. Each load is keyed, so a
        /// consolidation load written later can point to the matching UniformLoad element by
        /// number.
        /// </summary>
        private static void WriteUniformLoads(XmlDocument doc, XmlElement parent, List<UniformLoad> list, string name, Dictionary<object, int> keys)
        {
            var allLoads = doc.CreateElement(name);
            if (list != null)
            {
                foreach (var load in list)
                {
                    if (!keys.ContainsKey(load))
                    {
                        keys[load] = keys.Count + 1;
                    }
                    var loadElement = doc.CreateElement("UniformLoad");
                    loadElement.SetAttribute("Key", keys[load].ToString(CultureInfo.InvariantCulture));
                    loadElement.SetAttribute("Magnitude", load.Magnitude.ToString(CultureInfo.InvariantCulture));
                    loadElement.SetAttribute("DistributionAngle", load.DistributionAngle.ToString(CultureInfo.InvariantCulture));
                    // LoadType is written by its member name, without the invariant-culture
                    // overload.
                    loadElement.SetAttribute("LoadType", load.LoadType.ToString());
                    loadElement.SetAttribute("XEnd", load.XEnd.ToString(CultureInfo.InvariantCulture));
                    loadElement.SetAttribute("XStart", load.XStart.ToString(CultureInfo.InvariantCulture));
                    allLoads.AppendChild(loadElement);
                }
            }
            parent.AppendChild(allLoads);
        }

        /// <summary>
        /// A null location writes nothing at all. This differs from WriteUniformLoads, which
        /// appends an empty element for a null list.
        /// </summary>
        private static void WriteLocation(XmlDocument doc, XmlElement parent, StabilityLocation stabilityLocation, string name)
        {
            if (stabilityLocation != null)
            {
                var locationElement = doc.CreateElement(name);
                locationElement.SetAttribute("DikeSoilScenario", stabilityLocation.DikeSoilScenario.ToString());
                locationElement.SetAttribute("WaterLevelRiver", stabilityLocation.WaterLevelRiver.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("WaterLevelRiverAverage", stabilityLocation.WaterLevelRiverAverage.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("WaterLevelRiverLow", stabilityLocation.WaterLevelRiverLow.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("WaterLevelPolder", stabilityLocation.WaterLevelPolder.ToString(CultureInfo.InvariantCulture));
                // Boolean attributes of the location are lowercased, giving "true" or "false".
                locationElement.SetAttribute("DrainageConstructionPresent", stabilityLocation.DrainageConstructionPresent.ToString(CultureInfo.InvariantCulture).ToLower());
                locationElement.SetAttribute("XCoordMiddleDrainageConstruction", stabilityLocation.XCoordMiddleDrainageConstruction.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("ZCoordMiddleDrainageConstruction", stabilityLocation.ZCoordMiddleDrainageConstruction.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("MinimumLevelPhreaticLineAtDikeTopRiver", stabilityLocation.MinimumLevelPhreaticLineAtDikeTopRiver.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("MinimumLevelPhreaticLineAtDikeTopPolder", stabilityLocation.MinimumLevelPhreaticLineAtDikeTopPolder.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("UseDefaultOffsets", stabilityLocation.UseDefaultOffsets.ToString(CultureInfo.InvariantCulture).ToLower());
                locationElement.SetAttribute("PlLineOffsetBelowPointBRingtoetsWti2017", stabilityLocation.PlLineOffsetBelowPointBRingtoetsWti2017.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("PlLineOffsetBelowDikeTopAtPolder", stabilityLocation.PlLineOffsetBelowDikeTopAtPolder.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("PlLineOffsetBelowShoulderBaseInside", stabilityLocation.PlLineOffsetBelowShoulderBaseInside.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("PlLineOffsetBelowDikeToeAtPolder", stabilityLocation.PlLineOffsetBelowDikeToeAtPolder.ToString(CultureInfo.InvariantCulture));
                // The attribute names spell PLLine in capitals while the properties use PlLine, so
                // readers must match the attribute spelling written here.
                locationElement.SetAttribute("HeadInPLLine2Outwards", stabilityLocation.HeadInPlLine2Outwards.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("HeadInPLLine2Inwards", stabilityLocation.HeadInPlLine2Inwards.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("HeadInPLLine3", stabilityLocation.HeadInPlLine3.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("HeadInPLLine4", stabilityLocation.HeadInPlLine4.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("AdjustPl3And4ForUplift", stabilityLocation.AdjustPl3And4ForUplift.ToString(CultureInfo.InvariantCulture).ToLower());
                locationElement.SetAttribute("PenetrationLength", stabilityLocation.PenetrationLength.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("LeakageLengthOutwardsPl3", stabilityLocation.LeakageLengthOutwardsPl3.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("LeakageLengthInwardsPl3", stabilityLocation.LeakageLengthInwardsPl3.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("LeakageLengthOutwardsPl4", stabilityLocation.LeakageLengthOutwardsPl4.ToString(CultureInfo.InvariantCulture));
                locationElement.SetAttribute("LeakageLengthInwardsPl4", stabilityLocation.LeakageLengthInwardsPl4.ToString(CultureInfo.InvariantCulture));
                parent.AppendChild(locationElement);
            }
        }

        /// <summary>
        /// Writes only the characteristic points of the surface line. Each one gets its type and a
        /// keyed GeometryPoint child. The geometry's own point list is not written here, but
        /// SyncPoints is still called on it first.
        /// </summary>
        private static void WriteSurfaceLine(XmlDocument doc, XmlElement parent, Data.Geo.SurfaceLine2 surfaceLine, string name, Dictionary<object, int> keys)
        {
            var surfaceLineElement = doc.CreateElement(name);
            var characteristicPoints = doc.CreateElement("CharacteristicPoints");
            surfaceLine.Geometry.SyncPoints();

            foreach (var charPoint in surfaceLine.CharacteristicPoints)
            {
                var characteristicPointElem = doc.CreateElement("CharacteristicPoint");
                characteristicPointElem.SetAttribute("CharacteristicPointType", charPoint.CharacteristicPointType.ToString());
                // Characteristic points share the model's key dictionary, so a point object
                // already keyed by an earlier writer reuses that key.
                WritePoint(doc, characteristicPointElem, charPoint.GeometryPoint, "GeometryPoint", keys);
                characteristicPoints.AppendChild(characteristicPointElem);
            }

            surfaceLineElement.AppendChild(characteristicPoints);
            parent.AppendChild(surfaceLineElement);
        }

        /// <summary>
        /// Writes the constant file version together with the version of the assembly that contains
        /// WTISerializer.
        /// </summary>
        private static void WriteVersionInfo(XmlDocument doc, XmlElement parent, string name)
        {
            XmlElement fileVersionElement = doc.CreateElement(name);
            fileVersionElement.SetAttribute("FileVersion", fileVersion.ToString(CultureInfo.InvariantCulture));
            // ProgramVersion is the version of the assembly that wrote the file.
            fileVersionElement.SetAttribute("ProgramVersion", Assembly.GetAssembly(typeof(WTISerializer)).GetName().Version.ToString());
            parent.AppendChild(fileVersionElement);
        }

        /// <summary>
        /// Soils are written in the order of SoilModel.Soils. The keys assigned here are the ones
        /// soil layers look up later.
        /// </summary>
        private static void WriteSoilModel(XmlDocument doc, XmlElement parent, Data.Geo.SoilModel soilModel, string name, Dictionary<object, int> keys)
        {
            var soilModelElement = doc.CreateElement(name);
            var soilsElement = doc.CreateElement("Soils");
            foreach (var soil in soilModel.Soils)
            {
                WriteSoil(doc, soilsElement, soil, "Soil", keys);
            }
            soilModelElement.AppendChild(soilsElement);
            parent.AppendChild(soilModelElement);
        }

        /// <summary>
        /// Writes a soil's key, name and material attributes. Numbers use the invariant culture,
        /// enums use their member names, and UsePop is lowercased.
        /// </summary>
        private static void WriteSoil(XmlDocument doc, XmlElement parent, Data.Geo.Soil soil, string name, Dictionary<object, int> keys)
        {
            var soilElement = doc.CreateElement(name);

            // In a fresh model dictionary, the first soil passed here gets key 1 and the second
            // gets 2.
            if (!keys.ContainsKey(soil))
            {
                keys[soil] = keys.Count + 1;
            }

            soilElement.SetAttribute("Key", keys[soil].ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("Name", soil.Name);
            soilElement.SetAttribute("AbovePhreaticLevel", soil.AbovePhreaticLevel.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("BelowPhreaticLevel", soil.BelowPhreaticLevel.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("DilatancyType", soil.DilatancyType.ToString());
            soilElement.SetAttribute("Cohesion", soil.Cohesion.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("FrictionAngle", soil.FrictionAngle.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("UsePop", soil.UsePop.ToString().ToLower());
            soilElement.SetAttribute("POP", soil.PoP.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("RatioCuPc", soil.RatioCuPc.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("StrengthIncreaseExponent", soil.StrengthIncreaseExponent.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("OCR", soil.Ocr.ToString(CultureInfo.InvariantCulture));
            soilElement.SetAttribute("ShearStrengthModel", soil.ShearStrengthModel.ToString());
            parent.AppendChild(soilElement);
        }

        /// <summary>
        /// Writes the geometry before the layers, because each layer looks up the key of its
        /// geometry surface, which is assigned in WriteSurface.
        /// </summary>
        private static void WriteSoilProfile(XmlDocument doc, XmlElement parent, Data.Geo.SoilProfile2D soilProfile, string name, Dictionary<object, int> keys)
        {
            var soilProfileElement = doc.CreateElement(name);
            WriteGeometry(doc, soilProfileElement, soilProfile.Geometry, "Geometry", keys);
            var surfacesElement = doc.CreateElement("Surfaces");
            foreach (var surface in soilProfile.Surfaces)
            {
                WriteSoilLayer(doc, surfacesElement, surface, "Surface", keys);
            }
            soilProfileElement.AppendChild(surfacesElement);
            parent.AppendChild(soilProfileElement);
        }

        /// <summary>
        /// The layer's own key is assigned here, but surface.Soil and surface.GeometrySurface are
        /// only looked up. Both must have been keyed earlier, the soil by WriteSoilModel and the
        /// geometry surface by WriteGeometry, or a KeyNotFoundException is thrown.
        /// </summary>
        private static void WriteSoilLayer(XmlDocument doc, XmlElement parent, Data.Geo.SoilLayer2D surface, string name, Dictionary<object, int> keys)
        {
            var surfaceElement = doc.CreateElement(name);

            if (!keys.ContainsKey(surface))
            {
                keys[surface] = keys.Count + 1;
            }

            surfaceElement.SetAttribute("Soil", keys[surface.Soil].ToString(CultureInfo.InvariantCulture));
            surfaceElement.SetAttribute("Surface", keys[surface.GeometrySurface].ToString(CultureInfo.InvariantCulture));
            surfaceElement.SetAttribute("IsAquifer", surface.IsAquifer.ToString().ToLower());
            surfaceElement.SetAttribute("WaterpressureInterpolationModel", surface.WaterpressureInterpolationModel.ToString());
            surfaceElement.SetAttribute("Key", keys[surface].ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(surfaceElement);
        }

        /// <summary>
        /// The order is points, then curves, loops and surfaces, because each writer looks up keys
        /// assigned by the one before it. Example: two points keyed 5 and 6, and a curve between
        /// them keyed 7, give a Curve element with HeadPoint="5" EndPoint="6".
        /// </summary>
        private static void WriteGeometry(XmlDocument doc, XmlElement parent, Data.Geo.GeometryData geometry, string name, Dictionary<object, int> keys)
        {
            var geometryElement = doc.CreateElement(name);
            var pointsElement = doc.CreateElement("Points");
            foreach (var point in geometry.Points)
            {
                WritePoint(doc, pointsElement, point, "Point", keys);
            }
            geometryElement.AppendChild(pointsElement);

            var curvesElement = doc.CreateElement("Curves");
            foreach (var curve in geometry.Curves)
            {
                WriteCurve(doc, curvesElement, curve, "Curve", keys);
            }
            geometryElement.AppendChild(curvesElement);

            // SynchronizeLoops is called after the curves are written and before Loops is read, so
            // the loops written are the ones present after that call.
            geometry.SynchronizeLoops();
            var loopsElement = doc.CreateElement("Loops");
            foreach (var loop in geometry.Loops)
            {
                WriteLoop(doc, loopsElement, loop, "Loop", keys);
            }
            geometryElement.AppendChild(loopsElement);

            var surfacesElement = doc.CreateElement("Surfaces");
            foreach (var surface in geometry.Surfaces)
            {
                WriteSurface(doc, surfacesElement, surface, "Surface", keys);
            }
            geometryElement.AppendChild(surfacesElement);

            // The extent attributes are set after the children, but they still appear on the
            // Geometry start tag.
            geometryElement.SetAttribute("Left", geometry.Left.ToString(CultureInfo.InvariantCulture));
            geometryElement.SetAttribute("Right", geometry.Right.ToString(CultureInfo.InvariantCulture));
            geometryElement.SetAttribute("Bottom", geometry.Bottom.ToString(CultureInfo.InvariantCulture));

            parent.AppendChild(geometryElement);
        }

        /// <summary>
        /// Keys the surface, then writes references to its outer loop and to each inner loop. All
        /// of these loops must have been keyed by WriteLoop before this call.
        /// </summary>
        private static void WriteSurface(XmlDocument doc, XmlElement parent, Data.Geo.GeometrySurface surface, string name, Dictionary<object, int> keys)
        {
            var surfaceElement = doc.CreateElement(name);
            if (!keys.ContainsKey(surface))
            {
                keys[surface] = keys.Count + 1;
            }
            surfaceElement.SetAttribute("Key", keys[surface].ToString(CultureInfo.InvariantCulture));
            surfaceElement.SetAttribute("OuterLoop", keys[surface.OuterLoop].ToString(CultureInfo.InvariantCulture));
            var innerLoopsElement = doc.CreateElement("InnerLoops");
            foreach (var loop in surface.InnerLoops)
            {
                var innerLoopElement = doc.CreateElement("InnerLoop");
                innerLoopElement.SetAttribute("Loop", keys[loop].ToString(CultureInfo.InvariantCulture));
                innerLoopsElement.AppendChild(innerLoopElement);
            }
            surfaceElement.AppendChild(innerLoopsElement);
            parent.AppendChild(surfaceElement);
        }

        /// <summary>
        /// Keys the loop and writes one Curve reference per entry in CurveList, in list order. Each
        /// curve must already be keyed by WriteCurve.
        /// </summary>
        private static void WriteLoop(XmlDocument doc, XmlElement parent, Data.Geo.GeometryLoop loop, string name, Dictionary<object, int> keys)
        {
            var loopElement = doc.CreateElement(name);
            if (!keys.ContainsKey(loop))
            {
                keys[loop] = keys.Count + 1;
            }
            loopElement.SetAttribute("Key", keys[loop].ToString(CultureInfo.InvariantCulture));
            var curvesElement = doc.CreateElement("Curves");
            foreach (var curve in loop.CurveList)
            {
                var curveElement = doc.CreateElement("Curve");
                curveElement.SetAttribute("Curve", keys[curve].ToString(CultureInfo.InvariantCulture));
                curvesElement.AppendChild(curveElement);
            }
            loopElement.AppendChild(curvesElement);
            parent.AppendChild(loopElement);
        }

        /// <summary>
        /// Keys the curve and writes the keys of its head and end points, which WritePoint must
        /// already have assigned.
        /// </summary>
        private static void WriteCurve(XmlDocument doc, XmlElement parent, Data.Geo.GeometryCurve curve, string name, Dictionary<object, int> keys)
        {
            var curveElement = doc.CreateElement(name);
            if (!keys.ContainsKey(curve))
            {
                keys[curve] = keys.Count + 1;
            }
            curveElement.SetAttribute("Key", keys[curve].ToString(CultureInfo.InvariantCulture));
            curveElement.SetAttribute("HeadPoint", keys[curve.HeadPoint].ToString(CultureInfo.InvariantCulture));
            curveElement.SetAttribute("EndPoint", keys[curve.EndPoint].ToString(CultureInfo.InvariantCulture));

            parent.AppendChild(curveElement);
        }

        /// <summary>
        /// Produces the same output as the GeometryPoint overload. Which overload runs is decided
        /// by the static type of the point at the call site.
        /// </summary>
        private static void WritePoint(XmlDocument doc, XmlElement parent, Data.Geo.Point2D point, string name, Dictionary<object, int> keys)
        {
            var pointElement = doc.CreateElement(name);
            if (!keys.ContainsKey(point))
            {
                keys[point] = keys.Count + 1;
            }
            pointElement.SetAttribute("Key", keys[point].ToString(CultureInfo.InvariantCulture));
            pointElement.SetAttribute("X", point.X.ToString(CultureInfo.InvariantCulture));
            pointElement.SetAttribute("Z", point.Z.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(pointElement);
        }

        private static void WritePoint(XmlDocument doc, XmlElement parent, Data.Geo.GeometryPoint point, string name, Dictionary<object, int> keys)
        {
            var pointElement = doc.CreateElement(name);
            if (!keys.ContainsKey(point))
            {
                keys[point] = keys.Count + 1;
            }
            pointElement.SetAttribute("Key", keys[point].ToString(CultureInfo.InvariantCulture));
            pointElement.SetAttribute("X", point.X.ToString(CultureInfo.InvariantCulture));
            pointElement.SetAttribute("Z", point.Z.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(pointElement);
        }

        /// <summary>
        /// Writes only X and Z, without a Key, so no other element can refer to these points and
        /// the key dictionary is not touched.
        /// </summary>
        private static void WritePoint2D(XmlDocument doc, XmlElement parent, Data.Geo.GeometryPoint point, string name)
        {
            var pointElement = doc.CreateElement(name);
            pointElement.SetAttribute("X", point.X.ToString(CultureInfo.InvariantCulture));
            pointElement.SetAttribute("Z", point.Z.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(pointElement);
        }

        /// <summary>
        /// Writes a calculation result under a root called name. Each keyed section gets its own
        /// fresh dictionary, so numbering restarts at 1 within Waternets, TrafficLoad and
        /// ConsolidationValues, and keys cannot refer from one section to another.
        /// </summary>
        private static void WriteStabilityResult(XmlDocument doc, StabilityAssessmentCalculationResult result, string name)
        {
            var resultElement = doc.CreateElement(name);
            resultElement.SetAttribute("ModelOption", result.ModelOption.ToString());
            // Succeeded is taken from result.Calculated, written as "true" or "false".
            resultElement.SetAttribute("Succeeded", result.Calculated.ToString().ToLower());
            resultElement.SetAttribute("SafetyFactor", result.FactorOfSafety.ToString(CultureInfo.InvariantCulture));
            resultElement.SetAttribute("ZValue", result.ZValue.ToString(CultureInfo.InvariantCulture));
            // A null location passes the cast and is then skipped by WriteLocation. A location of
            // another type throws InvalidCastException.
            WriteLocation(doc, resultElement, (StabilityLocation)result.Location, "Location");
            WriteLocation(doc, resultElement, (StabilityLocation)result.LocationDaily, "LocationDaily");
            var waternets = new List<Data.Geo.Waternet>();
            var locations = new List<Location>();
            // The main waternet is always paired with result.Location at index 0. The daily pair
            // is added whenever WaternetDaily is non-null, even if LocationDaily is null, and in
            // that case WriteWaternet skips it.
            waternets.Add(result.Waternet);
            locations.Add(result.Location);
            if (result.WaternetDaily != null)
            {
                waternets.Add(result.WaternetDaily);
                locations.Add(result.LocationDaily);
            }
            WriteWaternet(doc, resultElement, waternets, locations, new Dictionary<object, int>());
            WriteSlidingCurve(doc, resultElement, result, "MinimumSafetyCurve");
            WriteUsedUpliftVanCalculationGrid(doc, resultElement, result, "UpliftVanCalculationGrid");
            // A null TrafficLoad list produces an empty TrafficLoad element.
            WriteUniformLoads(doc, resultElement, result.TrafficLoad, "TrafficLoad", new Dictionary<object, int>());
            WriteConsolidationValuesForTrafficLoad(doc, resultElement, result, "ConsolidationValues", new Dictionary<object, int>());
            WriteUsedForbiddenZones(doc, resultElement, result, "ForbiddenZones");
            WriteMessages(doc, resultElement, result.Messages, "Messages");
            doc.AppendChild(resultElement);
        }

        /// <summary>
        /// CurveType is chosen from the model option: BishopBruteForce and SpencerGenetic give
        /// Circle, UpliftVan gives DualCircle, and SpencerGeneticPlane gives Plane. Any other
        /// option leaves the attribute out.
        /// </summary>
        private static void WriteSlidingCurve(XmlDocument doc, XmlElement parent, StabilityAssessmentCalculationResult result, string name)
        {
            var slidingCurveElement = doc.CreateElement(name);
            if (result.ModelOption == Data.Geo.ModelOptions.BishopBruteForce || result.ModelOption == Data.Geo.ModelOptions.SpencerGenetic)
            {
                slidingCurveElement.SetAttribute("CurveType", "Circle");
            }
            else if (result.ModelOption == Data.Geo.ModelOptions.UpliftVan)
            {
                slidingCurveElement.SetAttribute("CurveType", "DualCircle");
            }
            else if (result.ModelOption == Data.Geo.ModelOptions.SpencerGeneticPlane)
            {
                slidingCurveElement.SetAttribute("CurveType", "Plane");
            }

            var slicesElement = doc.CreateElement("Slices");
            // The Slices element is always appended. It is empty when there is no curve or the
            // curve has no slices.
            if (result.Curve != null && result.Curve.Slices.Count > 0)
            {
                foreach (var slice in result.Curve.Slices)
                {
                    var sliceElement = doc.CreateElement("Slice");
                    // The four corners are new points written through WritePoint2D, so they carry
                    // no keys.
                    WritePoint2D(doc, sliceElement, new Data.Geo.GeometryPoint(slice.TopLeftX, slice.TopLeftZ), "TopLeftPoint");
                    WritePoint2D(doc, sliceElement, new Data.Geo.GeometryPoint(slice.TopRightX, slice.TopRightZ), "TopRightPoint");
                    WritePoint2D(doc, sliceElement, new Data.Geo.GeometryPoint(slice.BottomLeftX, slice.BottomLeftZ), "BottomLeftPoint");
                    WritePoint2D(doc, sliceElement, new Data.Geo.GeometryPoint(slice.BottomRightX, slice.BottomRightZ), "BottomRightPoint");
                    sliceElement.SetAttribute("Cohesion", slice.Cohesion.ToString(CultureInfo.InvariantCulture));
                    // Several attributes are renamed from the slice's members: Phi is written as
                    // FrictionAngle, PGrens as CriticalPressure, and PoreOnSurface, HPoreOnSurface
                    // and VPoreOnSurface as PorePressure, HorizontalPorePressure and
                    // VerticalPorePressure.
                    sliceElement.SetAttribute("FrictionAngle", slice.Phi.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("CriticalPressure", slice.PGrens.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("OCR", slice.OCR.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("POP", slice.POP.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("DegreeofConsolidationPorePressure", slice.DegreeofConsolidationPorePressure.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("PorePressureDueToDegreeOfConsolidationLoad", slice.PorePressureDueToDegreeOfConsolidationLoad.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("Dilatancy", slice.Dilatancy.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("ExternalLoad", slice.ExternalLoad.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("HydrostaticPorePressure", slice.HydrostaticPorePressure.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("LeftForce", slice.LeftForce.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("LeftForceAngle", slice.LeftForceAngle.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("LeftForceY", slice.LeftForceY.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("RightForce", slice.RightForce.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("RightForceAngle", slice.RightForceAngle.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("RightForceY", slice.RightForceY.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("LoadStress", slice.LoadStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("NormalStress", slice.NormalStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("PorePressure", slice.PoreOnSurface.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("HorizontalPorePressure", slice.HPoreOnSurface.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("VerticalPorePressure", slice.VPoreOnSurface.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("PiezometricPorePressure", slice.PiezometricPorePressure.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("EffectiveStress", slice.EffectiveStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("EffectiveStressDaily", slice.EffectiveStressDaily.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("ExcessPorePressure", slice.ExcessPorePressure.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("ShearStress", slice.ShearStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("SoilStress", slice.SoilStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("TotalPorePressure", slice.TotalPorePressure.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("TotalStress", slice.TotalStress.ToString(CultureInfo.InvariantCulture));
                    sliceElement.SetAttribute("Weight", slice.Weight.ToString(CultureInfo.InvariantCulture));
                    slicesElement.AppendChild(sliceElement);
                }
            }

            slidingCurveElement.AppendChild(slicesElement);

            // The as cast yields null both for a null curve and for a curve of another type. The
            // dual-circle attributes are therefore written only for a SlidingDualCircle,
            // regardless of the CurveType chosen above.
            var dualCircle = result.Curve as SlidingDualCircle;
            if (dualCircle != null)
            {
                slidingCurveElement.SetAttribute("ActiveCircleCenterX", dualCircle.ActiveCircleCenterX.ToString(CultureInfo.InvariantCulture));
                // The Y values of the circle centres are written under Z attribute names, matching
                // the X/Z naming used for points throughout the output.
                slidingCurveElement.SetAttribute("ActiveCircleCenterZ", dualCircle.ActiveCircleCenterY.ToString(CultureInfo.InvariantCulture));

                slidingCurveElement.SetAttribute("ActiveCircleRadius", dualCircle.ActiveRadius.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("PassiveCircleCenterX", dualCircle.PassiveCircleCenterX.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("PassiveCircleCenterZ", dualCircle.PassiveCircleCenterY.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("PassiveCircleRadius", dualCircle.PassiveRadius.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("NonIteratedHorizontaleForce", dualCircle.HorizontalForce0.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("NonIteratedActiveForce", dualCircle.ActiveForce0.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("NonIteratedPassiveForce", dualCircle.PassiveForce0.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("IteratedHorizontaleForce", dualCircle.HorizontalForce.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("IteratedActiveForce", dualCircle.ActiveForce.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("IteratedPassiveForce", dualCircle.PassiveForce.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("DrivingMomentActive", dualCircle.DrivingMomentActive.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("DrivingMomentPassive", dualCircle.DrivingMomentPassive.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("ResistingMomentActive", dualCircle.ResistingMomentActive.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("ResistingMomentPassive", dualCircle.ResistingMomentPassive.ToString(CultureInfo.InvariantCulture));
                slidingCurveElement.SetAttribute("LeftCircleIsActive", dualCircle.LeftCircleIsActive.ToString(CultureInfo.InvariantCulture).ToLower());
            }

            parent.AppendChild(slidingCurveElement);
        }

        /// <summary>
        /// Writes the messages in list order, each with its MessageType name and text. The list is
        /// enumerated directly, so it must not be null.
        /// </summary>
        private static void WriteMessages(XmlDocument doc, XmlElement parent, List<Data.Standard.LogMessage> messages, string name)
        {
            var allMessagesElement = doc.CreateElement(name);
            foreach (var logMessage in messages)
            {
                var messageElement = doc.CreateElement("Message");
                messageElement.SetAttribute("MessageType", logMessage.MessageType.ToString());
                messageElement.SetAttribute("Message", logMessage.Message);
                allMessagesElement.AppendChild(messageElement);
            }
            parent.AppendChild(allMessagesElement);
        }

        /// <summary>
        /// Builds the same Validations shape as the waternet writer, but under its own root
        /// element.
        /// </summary>
        private static void WriteValidation(XmlDocument doc, Data.Standard.IValidationResult[] validationResults, string name)
        {
            var validationElement = doc.CreateElement(name);
            var validationMessagesElement = doc.CreateElement("Validations");

            foreach (var result in validationResults)
            {
                var validationMessageElement = doc.CreateElement("Validation");
                validationMessageElement.SetAttribute("Severity", result.MessageType.ToString());
                validationMessageElement.SetAttribute("Message", result.Text);
                validationMessagesElement.AppendChild(validationMessageElement);
            }
            validationElement.AppendChild(validationMessagesElement);
            doc.AppendChild(validationElement);
        }

        /// <summary>
        /// Checks whether the given stability model can be serialized.
        /// </summary>
        /// <param name="stabilityModel">
        /// The stability model to check.
        /// </param>
        /// <returns>
        /// A value indicating whether this model can be serialized.
        /// </returns>
        public static bool CanSerialize(StabilityModel stabilityModel)
        {
            // Only BishopBruteForce, SpencerGeneticPlane and UpliftVan pass this check;
            // SpencerGenetic and every other option give false.
            bool canSerialize = stabilityModel.ModelOption == Data.Geo.ModelOptions.BishopBruteForce ||
                                stabilityModel.ModelOption == Data.Geo.ModelOptions.SpencerGeneticPlane ||
                                stabilityModel.ModelOption == Data.Geo.ModelOptions.UpliftVan;

            // The &= keeps the result false once any soil fails, and the loop does not stop early.
            // An empty Soils collection leaves the result equal to the option check. Example:
            // UpliftVan with soils using Mohr and SHANSEP gives true; adding one soil with any
            // other shear strength model gives false.
            foreach (var soil in stabilityModel.Soils)
            {
                canSerialize &= soil.ShearStrengthModel == Data.Geo.ShearStrengthModel.Mohr ||
                                soil.ShearStrengthModel == Data.Geo.ShearStrengthModel.SHANSEP ||
                                soil.ShearStrengthModel == Data.Geo.ShearStrengthModel.CPhi;
            }

            return canSerialize;
        }
    }
}
