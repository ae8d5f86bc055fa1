/*
 * Turns XML text into the stability library's object models: a full model input, a calculation
 * result, validation messages, and the waternet used during a calculation. Each public method
 * loads the text into an XmlDocument with no resolver, adds XSD schemas embedded in this assembly,
 * and validates. Validation stops at the first schema event, because the handler throws. A
 * validated element then goes to a tree of private Read methods, each filling one part of the
 * target object. Cross references are integer Key attributes, resolved through a Dictionary<int,
 * object> passed down the calls, so the order of reading matters. Most required elements and
 * attributes have no fallback: a missing one ends in an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Data.Standard;
using Quarovan.WaternetCreator;

using ValidationResult = Quarovan.WTIStability.Data.Standard.ValidationResult;

namespace Quarovan.WTIStability.IO
{
    /// <summary>
    /// Stateless: every member is static, and the only state shared between the Read methods is the
    /// key dictionary each public method creates and passes down.
    /// </summary>
    public class WTIDeserializer
    {
        /// <summary>
        /// Builds a fresh StabilityModel from a document whose root element is WTIStabilityModel.
        /// GetElement searches only the document's direct children, so the root must carry exactly
        /// that name.
        /// </summary>
        public static StabilityModel Deserialize(string xml)
        {
            var doc = new XmlDocument();
            // With the resolver set to null before LoadXml, DTDs and external entities named in
            // the text are not fetched while the document is parsed.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // Schema names are manifest resource names of the executing assembly. Only the last
            // schema is read with ValidationEventHandler attached; for the others, problems in the
            // schema itself do not pass through that handler.
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WtiVersionInfo.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIGeometry.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternetDefinition.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternet.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTISoilModel.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIStabilityModel.xsd", true));
            // ValidationEventHandler throws XmlSchemaValidationException without looking at
            // e.Severity, so a schema warning stops the call just as an error does, and no Read
            // method runs on a document that failed validation.
            doc.Validate(ValidationEventHandler);

            const string rootElementName = "WTIStabilityModel";
            var stabilityModel = new StabilityModel();
            // One key dictionary is shared by every section of the model so that cross references
            // resolve. Sections must be read in this order: soils before layers, geometry before
            // layers and surface line, and the uniform loads and consolidation load before
            // consolidation values. A key must point to an object that has already been read.
            ReadStabilityModel(GetElement(doc, rootElementName), stabilityModel, new Dictionary<int, object>());
            return stabilityModel;
        }

        /// <summary>
        /// Reads the output of a calculation from a document rooted at WTIStabilityModelResult. The
        /// waternet schemas are added alongside the result schema because the result embeds
        /// Waternets elements.
        /// </summary>
        public static StabilityAssessmentCalculationResult DeserializeResult(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // These three are the only schemas registered, so the result document is checked
            // against them alone.
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternetDefinition.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternet.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIStabilityModelResult.xsd", true));
            doc.Validate(ValidationEventHandler);

            const string rootElementName = "WTIStabilityModelResult";
            var result = new StabilityAssessmentCalculationResult();
            // ReadStabilityModelResult uses its own key dictionaries internally, so no keys are
            // shared with any model read earlier.
            ReadStabilityModelResult(GetElement(doc, rootElementName), result);
            return result;
        }

        /// <summary>
        /// Returns the Validation entries under Validations in a document rooted at
        /// WTIStabilityModelValidation, in document order. An empty Validations element gives an
        /// empty array.
        /// </summary>
        public static ValidationResult[] DeserializeValidation(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIStabilityModelValidation.xsd", false));
            doc.Validate(ValidationEventHandler);

            const string rootElementName = "WTIStabilityModelValidation";
            var result = new List<ValidationResult>();
            ReadValidationResult(GetElement(doc, rootElementName), result);
            return result.ToArray();
        }
        
        /// <summary>
        /// Reads one waternet from a WTIWaternetUsedDuringCalculation document. getDaily selects
        /// which Waternet elements are read: only those whose IsDaily attribute equals it.
        /// </summary>
        public static Waternet DeserializeWaternetUsedDuringCalculation(string xml, bool getDaily)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternet.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternetUsedDuringCalculation.xsd", false));
            doc.Validate(ValidationEventHandler);

            // ReadWaternet returns without reading anything when its location is null, so a new
            // Location is passed purely so the waternet gets filled. The WaternetCreationMode it
            // receives is not returned to the caller.
            var waternet = new Waternet();
            var location = new Location();

            // Only the daily waternet is renamed here. A normal waternet keeps whatever name the
            // Waternet constructor gives it.
            if (getDaily)
            {
                waternet.Name = "WaternetDaily";
            }
            // Waternets sits one level below the root element. Every Waternet element that matches
            // getDaily is read into the same object: lines are appended, and scalar values end up
            // holding those of the last match.
            ReadWaternets(GetElement(GetElement(doc, "WTIWaternetUsedDuringCalculation"), "Waternets"), ref waternet, location, getDaily, new Dictionary<int, object>());

            return waternet;
        }

        /// <summary>
        /// Uses the same root element and schemas as DeserializeWaternetUsedDuringCalculation but
        /// reads only its Validations list. A document without a Validations element makes
        /// GetElements dereference null.
        /// </summary>
        public static List<ValidationResult> DeserializeValidationMessagesForWaternet(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternet.xsd", false));
            doc.Schemas.Add(GetSchema("Quarovan.WTIStability.IO.WTIWaternetUsedDuringCalculation.xsd", false));
            doc.Validate(ValidationEventHandler);

            const string rootElementName = "WTIWaternetUsedDuringCalculation";
            var result = new List<ValidationResult>();
            ReadValidationResult(GetElement(doc, rootElementName), result);
            return result;
        }

        /// <summary>
        /// Opens the named manifest resource and parses it as a schema. When no resource has that
        /// name, the stream is null and null is returned instead of a schema.
        /// </summary>
        private static XmlSchema GetSchema(string path, bool validate)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
            // When validate is false, no handler is passed, so problems met while reading the
            // schema are not routed through ValidationEventHandler.
            return stream == null ? null : XmlSchema.Read(stream, validate ? ValidationEventHandler : null);
        }

        /// <summary>
        /// Shared by schema reading and document validation. Throwing here turns the first
        /// validation event of either severity into an exception that ends the whole Deserialize
        /// call.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            throw new XmlSchemaValidationException(e.Message);
        }

        /// <summary>
        /// Returns the first direct child element with the given name, or null when there is none.
        /// Text and comment nodes are skipped, and grandchildren are never searched. Callers that
        /// then call GetAttribute on the result fail with NullReferenceException when the element
        /// is absent, unless they check for null first.
        /// </summary>
        private static XmlElement GetElement(XmlNode parent, string name)
        {
            foreach (var obj in parent.ChildNodes)
            {
                var element = obj as XmlElement;
                if (element != null && element.Name == name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects all direct children with the given name, in document order. A null parent
        /// throws NullReferenceException, and a parent with no matching children gives an empty
        /// list.
        /// </summary>
        private static IEnumerable<XmlElement> GetElements(XmlElement parent, string name)
        {
            var elements = new List<XmlElement>();
            // The foreach casts every child node to XmlElement. Unlike GetElement, this means a
            // text or comment node directly under the parent raises InvalidCastException instead
            // of being skipped.
            foreach (XmlElement childNode in parent.ChildNodes)
            {
                if (childNode.Name == name)
                {
                    elements.Add(childNode);
                }
            }
            return elements;
        }

        /// <summary>
        /// Fills an existing model section by section through one shared key dictionary. Keys must
        /// be unique across all sections. For example, if a Soil registers Key 5 and a geometry
        /// Point also has Key 5, ReadPoint finds the key already taken and its cast of the Soil to
        /// Point2D throws InvalidCastException.
        /// </summary>
        private static void ReadStabilityModel(XmlElement element, StabilityModel model, IDictionary<int, object> keys)
        {
            // Enum.Parse is case-sensitive and also accepts a numeric string. Boolean.Parse
            // accepts only True or False text, ignoring case. A missing attribute reads as an
            // empty string and throws.
            model.MoveGrid = Boolean.Parse(element.GetAttribute("MoveGrid"));
            model.MaximumSliceWidth = Double.Parse(element.GetAttribute("MaximumSliceWidth"), System.Globalization.CultureInfo.InvariantCulture);
            model.SearchAlgorithm = (SearchAlgorithm)Enum.Parse(typeof(SearchAlgorithm), element.GetAttribute("SearchAlgorithm"));
            model.ModelOption = (ModelOptions)Enum.Parse(typeof (ModelOptions), element.GetAttribute("ModelOption"));
            model.GridOrientation = (GridOrientation)Enum.Parse(typeof (GridOrientation), element.GetAttribute("Orientation"));

            // Absent VersionInfo gives 0, so older files read as version 0 rather than failing.
            model.FileVersionAsRead = ReadVersionInfo(GetElement(element, "VersionInfo"));

            // Soils are read first so that the Soil keys they register are there when
            // ReadSoilProfile resolves each layer's Soil attribute.
            ReadSoilModel(GetElement(element, "SoilModel"), model.SoilModel, keys);
            ReadSoilProfile(GetElement(element, "SoilProfile"), model.SoilProfile, keys);
            ReadSurfaceLine(GetElement(element, "SurfaceLine"), model.SurfaceLine2, keys);

            // The location properties are copied to locals because C# cannot pass a property by
            // ref. ReadLocation may replace a null location with a new object, and that object is
            // written back afterwards.
            var location = model.Location;
            ReadLocation(GetElement(element, "Location"), ref location);
            model.Location = location;
            var locationDaily = model.LocationDaily;
            ReadLocation(GetElement(element, "LocationDaily"), ref locationDaily);
            model.LocationDaily = locationDaily;
            
            // Preconsolidation points and uniform loads register their keys here. The uniform
            // loads must come before ReadConsolidationValues, which resolves Consolidator and
            // Consolidated through those keys.
            ReadPreconsolidationStresses(GetElement(element, "PreconsolidationStresses"), model, keys);
            ReadUniformLoads(GetElement(element, "UniformLoads"), model.UniformLoads, keys);
            ReadConsolidationValues(GetElement(element, "ConsolidationValues"), model, keys);

            // Replaces the model's list of uplift factor pairs with the ones in the file.
            ReadMultiplicationFactorsCPhiForUplift(GetElement(element, "MultiplicationFactorsCPhiForUplift"), model.MultiplicationFactorsCPhiForUpliftList);

            // Waternets are read after the locations because ReadWaternet needs a non-null
            // location, sets its WaternetCreationMode, and reads nothing when the location passed
            // in is null.
            var waternet = model.GeotechnicsData.CurrentWaternet;
            ReadWaternets(GetElement(element, "Waternets"), ref waternet, model.Location, false, keys);
            model.GeotechnicsData.CurrentWaternet = waternet;
            var waternetDaily = model.GeotechnicsData.CurrentWaternetDaily;
            // The same Waternets element is read a second time. This pass takes only the entries
            // with IsDaily true, filling the daily waternet and setting the mode on LocationDaily.
            ReadWaternets(GetElement(element, "Waternets"), ref waternetDaily, model.LocationDaily, true, keys);
            model.GeotechnicsData.CurrentWaternetDaily = waternetDaily;

            // Slip plane points are resolved against the shared keys. A point key already
            // registered by the geometry yields a new GeometryPoint owned by the slip plane
            // instead of the shared geometry point.
            ReadSpencerSlipPlanes(GetElement(element, "SpencerSlipPlanes"), model, keys);
            ReadUpliftVanCalculationGrid(GetElement(element, "UpliftVanCalculationGrid"), model);
            ReadSlipPlaneConstraints(GetElement(element, "SlipPlaneConstraints"), model);

            ReadGeneticAlgorithmOptions(GetElement(element, "GeneticAlgorithmOptions"), model.GeneticAlgorithmOptions);
            ReadLevenbergMarquardtOptions(GetElement(element, "LevenbergMarquardtOptions"), model.LevenbergMarquardtOptions);
        }

        /// <summary>
        /// Returns the FileVersion attribute of VersionInfo, or 0 when the element itself is
        /// absent. A present element with a missing or non-numeric attribute still throws
        /// FormatException.
        /// </summary>
        private static int ReadVersionInfo(XmlElement element)
        {
            var xmlVersion = 0;

            // Empty elements are permitted (for backwards compatibility)
            if (element != null)
            {
                xmlVersion = Int32.Parse(element.GetAttribute("FileVersion"), System.Globalization.CultureInfo.InvariantCulture);
            }

            return xmlVersion;
        }
        
        /// <summary>
        /// Copies the five attributes onto the options object passed in. The element is required: a
        /// null element throws NullReferenceException at the first GetAttribute.
        /// </summary>
        private static void ReadLevenbergMarquardtOptions(XmlElement element, Levenberg.LevenbergMarquardtOptions options)
        {
            options.IterationCount = Int32.Parse(element.GetAttribute("IterationCount"), System.Globalization.CultureInfo.InvariantCulture);
            options.Shift = Double.Parse(element.GetAttribute("Shift"), System.Globalization.CultureInfo.InvariantCulture);
            options.DriftGrant = Double.Parse(element.GetAttribute("DriftGrant"), System.Globalization.CultureInfo.InvariantCulture);
            options.ParameterCount = Int32.Parse(element.GetAttribute("ParameterCount"), System.Globalization.CultureInfo.InvariantCulture);
            options.VariableCount = Int32.Parse(element.GetAttribute("VariableCount"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the eleven attributes onto the options object passed in; counts and Seed are
        /// parsed as Int32 and the rest as doubles. Every attribute is required.
        /// </summary>
        private static void ReadGeneticAlgorithmOptions(XmlElement element, Levenberg.GeneticAlgorithmOptions options)
        {
            options.EliteCount = Int32.Parse(element.GetAttribute("EliteCount"), System.Globalization.CultureInfo.InvariantCulture);
            options.PopulationCount = Int32.Parse(element.GetAttribute("PopulationCount"), System.Globalization.CultureInfo.InvariantCulture);
            options.GenerationCount = Int32.Parse(element.GetAttribute("GenerationCount"), System.Globalization.CultureInfo.InvariantCulture);
            options.MutationRate = Double.Parse(element.GetAttribute("MutationRate"), System.Globalization.CultureInfo.InvariantCulture);
            options.CrossOverScatterFraction = Double.Parse(element.GetAttribute("CrossOverScatterFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.CrossOverSinglePointFraction = Double.Parse(element.GetAttribute("CrossOverSinglePointFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.CrossOverDoublePointFraction = Double.Parse(element.GetAttribute("CrossOverDoublePointFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.MutationJumpFraction = Double.Parse(element.GetAttribute("MutationJumpFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.MutationCreepFraction = Double.Parse(element.GetAttribute("MutationCreepFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.MutationInverseFraction = Double.Parse(element.GetAttribute("MutationInverseFraction"), System.Globalization.CultureInfo.InvariantCulture);
            options.MutationCreepReduction = Double.Parse(element.GetAttribute("MutationCreepReduction"), System.Globalization.CultureInfo.InvariantCulture);
            options.Seed = Int32.Parse(element.GetAttribute("Seed"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills the model's SlipPlaneConstraints object in place. The last two attributes of the
        /// same element go directly onto the model rather than onto the constraints.
        /// </summary>
        private static void ReadSlipPlaneConstraints(XmlElement element, StabilityModel model)
        {
            var constraints = model.SlipPlaneConstraints;
            constraints.SlipPlaneMinDepth = Double.Parse(element.GetAttribute("SlipPlaneMinDepth"), System.Globalization.CultureInfo.InvariantCulture);
            constraints.SlipPlaneMinLength = Double.Parse(element.GetAttribute("SlipPlaneMinLength"), System.Globalization.CultureInfo.InvariantCulture);
            constraints.CreateZones = Boolean.Parse(element.GetAttribute("CreateZones"));
            constraints.AutomaticForbiddenZones = Boolean.Parse(element.GetAttribute("AutomaticForbiddenZones"));
            constraints.XEntryMin = Double.Parse(element.GetAttribute("XEntryMin"), System.Globalization.CultureInfo.InvariantCulture);
            constraints.XEntryMax = Double.Parse(element.GetAttribute("XEntryMax"), System.Globalization.CultureInfo.InvariantCulture);
            // These two values live on StabilityModel itself but are stored as attributes of
            // SlipPlaneConstraints in the XML.
            model.MaxAllowedAngleBetweenSlices = Double.Parse(element.GetAttribute("MaxAllowedAngleBetweenSlices"), System.Globalization.CultureInfo.InvariantCulture);
            model.RequiredForcePointsInSlices = Double.Parse(element.GetAttribute("RequiredForcePointsInSlices"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used only for results. AutomaticallyCalculated maps to AreForbiddenZonesAuto, and the
        /// entry range maps to XMinEntry and XMaxEntry.
        /// </summary>
        private static void ReadForbiddenZones(XmlElement element, StabilityAssessmentCalculationResult result)
        {
            result.AreForbiddenZonesAuto = Boolean.Parse(element.GetAttribute("AutomaticallyCalculated"));
            result.XMinEntry = Double.Parse(element.GetAttribute("XEntryMin"), System.Globalization.CultureInfo.InvariantCulture);
            result.XMaxEntry = Double.Parse(element.GetAttribute("XEntryMax"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the input grid for the uplift-Van search. The tangent lines are given as a top, a
        /// bottom and a count, not as a list of levels.
        /// </summary>
        private static void ReadUpliftVanCalculationGrid(XmlElement element, StabilityModel model)
        {
            var upliftVan = model.SlipPlaneUpliftVan;
            ReadCalculationGrid(GetElement(element, "LeftGrid"), upliftVan.SlipPlaneLeftGrid);
            ReadCalculationGrid(GetElement(element, "RightGrid"), upliftVan.SlipPlaneRightGrid);

            var tangentLinesElement = GetElement(element, "TangentLines");

            // The tangent line values and the StabilityModel back reference are all assigned
            // before UpdateBoundaries, so that call runs with the values just read.
            upliftVan.SlipCircleTangentLine.TangentLineZTop = Double.Parse(tangentLinesElement.GetAttribute("TangentLineZTop"), System.Globalization.CultureInfo.InvariantCulture);
            upliftVan.SlipCircleTangentLine.TangentLineZBottom = Double.Parse(tangentLinesElement.GetAttribute("TangentLineZBottom"), System.Globalization.CultureInfo.InvariantCulture);
            upliftVan.SlipCircleTangentLine.TangentLineNumber = Int32.Parse(tangentLinesElement.GetAttribute("TangentLineNumber"), System.Globalization.CultureInfo.InvariantCulture);
            upliftVan.SlipCircleTangentLine.AutomaticAtBoundaries = Boolean.Parse(tangentLinesElement.GetAttribute("AutomaticAtBoundaries"));
            upliftVan.SlipCircleTangentLine.StabilityModel = model;
            upliftVan.SlipCircleTangentLine.UpdateBoundaries();

            // Auto is read from the UpliftVanCalculationGrid element but stored on
            // model.SlipCircle, not on the uplift-Van object.
            model.SlipCircle.Auto = Boolean.Parse(element.GetAttribute("Auto"));
        }

        /// <summary>
        /// Result counterpart of ReadUpliftVanCalculationGrid. Here the tangent lines used by the
        /// calculation arrive as explicit Level values rather than as top, bottom and count.
        /// </summary>
        private static void ReadUsedUpliftVanCalculationGrid(XmlElement element, StabilityAssessmentCalculationResult result)
        {
            result.IsGridAuto = Boolean.Parse(element.GetAttribute("AutomaticallyCalculated"));

            ReadCalculationGrid(GetElement(element, "LeftGrid"), result.SlipPlaneUpliftVan.SlipPlaneLeftGrid);
            ReadCalculationGrid(GetElement(element, "RightGrid"), result.SlipPlaneUpliftVan.SlipPlaneRightGrid);

            var tangentElement = GetElement(element, "TangentLines");
            
            // Each TangentLine element's Level is appended to BoundaryHeights in document order.
            // The list is not cleared first, so it starts from whatever the new SlipPlaneUpliftVan
            // holds.
            foreach (var lineElement in GetElements(tangentElement, "TangentLine"))
            {
                var tangentLine = new TangentLine
                {
                    Height = double.Parse(lineElement.GetAttribute("Level"), System.Globalization.CultureInfo.InvariantCulture)
                };
                result.SlipPlaneUpliftVan.SlipCircleTangentLine.BoundaryHeights.Add(tangentLine);
            }
        }
        
        /// <summary>
        /// Copies the grid bounds and point counts onto an existing grid object. The same reader
        /// serves the left and right grids of both input and result.
        /// </summary>
        private static void ReadCalculationGrid(XmlElement element, SlipCircleGrid grid)
        {
            grid.GridXLeft = Double.Parse(element.GetAttribute("GridXLeft"), System.Globalization.CultureInfo.InvariantCulture);
            grid.GridXRight = Double.Parse(element.GetAttribute("GridXRight"), System.Globalization.CultureInfo.InvariantCulture);
            grid.GridZTop = Double.Parse(element.GetAttribute("GridZTop"), System.Globalization.CultureInfo.InvariantCulture);
            grid.GridZBottom = Double.Parse(element.GetAttribute("GridZBottom"), System.Globalization.CultureInfo.InvariantCulture);
            grid.GridXNumber = Int32.Parse(element.GetAttribute("GridXNumber"), System.Globalization.CultureInfo.InvariantCulture);
            grid.GridZNumber = Int32.Parse(element.GetAttribute("GridZNumber"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rebuilds model.SlipPlanes from the UpperSlipPlane and LowerSlipPlane elements. The upper
        /// plane goes to index 0 and the lower plane to index 1.
        /// </summary>
        private static void ReadSpencerSlipPlanes(XmlElement element, StabilityModel model, IDictionary<int, object> keys)
        {
            var slipPlanes = model.SlipPlanes;
            // Clearing first means the plane at index 0 is created only when the upper element has
            // at least one Point. An upper element without points leaves the list empty at this
            // stage.
            slipPlanes.Clear();
            var upperElement = GetElement(element, "UpperSlipPlane");

            // SyncCalcPoints is called after every point added, not once after the loop.
            foreach (var pointElement in GetElements(upperElement, "Point"))
            {
                if (slipPlanes.Count < 1)
                {
                    slipPlanes.Add(new SlipPlane());
                }
                slipPlanes[0].Points.Add(ReadPoint(pointElement, keys, slipPlanes[0]));
                slipPlanes[0].SyncCalcPoints();
            }

            // The lower plane is read into index 1, which exists only if the upper plane received
            // at least one point before it.
            var lowerElement = GetElement(element, "LowerSlipPlane");

            foreach (var pointElement in GetElements(lowerElement, "Point"))
            {
                if (slipPlanes.Count < 2)
                {
                    slipPlanes.Add(new SlipPlane());
                }
                slipPlanes[1].Points.Add(ReadPoint(pointElement, keys, slipPlanes[1]));
                slipPlanes[1].SyncCalcPoints();
            }
            
            // Auto and SlipPlanePosition are attributes of the SpencerSlipPlanes element itself,
            // and are read after both point lists.
            model.AutoGenerateGeneticSpencer = Boolean.Parse(element.GetAttribute("Auto"));
            model.SlipPlanePosition = (SlipPlanePosition)Enum.Parse(typeof(SlipPlanePosition), element.GetAttribute("SlipPlanePosition"));
        }

        /// <summary>
        /// Filters the Waternet children by their IsDaily flag and reads every match into the one
        /// waternet passed by ref. When the filter matches nothing, the waternet is left unchanged.
        /// </summary>
        private static void ReadWaternets(XmlElement element, ref Waternet currentWaternet, Location location, bool getDaily, IDictionary<int, object> keys)
        {
            foreach (var waternetElement in GetElements(element, "Waternet"))
            {
                // Each Waternet element must carry IsDaily; an empty value makes bool.Parse throw
                // FormatException, even for elements that would have been skipped.
                var isDaily = bool.Parse(waternetElement.GetAttribute("IsDaily"));
                if (isDaily == getDaily)
                {
                    ReadWaternet(waternetElement, ref currentWaternet, location, keys);
                }
            }
        }

        /// <summary>
        /// Adds the phreatic line, head lines and waternet lines of one Waternet element to
        /// waternet. The lines register their keys so that waternet lines can point to the head
        /// line they belong to.
        /// </summary>
        private static void ReadWaternet(XmlElement element, ref Waternet waternet, Location location, IDictionary<int, object> keys)
        {
            // A null location makes the method return before anything is read, including the unit
            // weight and IsGenerated.
            if ((element == null) || (location == null))
            {
                return;
            }

            // A null waternet is replaced with a new one named WaternetDaily whichever list is
            // being read. The ref parameter carries the new object back to the caller.
            if (waternet == null)
            {
                waternet = new Waternet {Name = "WaternetDaily"};
            }
            if (waternet.PhreaticLine == null)
            {
                waternet.PhreaticLine = new PhreaticLine();
            }

            // The phreatic line is read before the head lines, so a waternet line's
            // AssociatedHeadLine can refer to the phreatic line as well as to a head line.
            ReadWaternetLine(GetElement(element, "PhreaticLine"), waternet.PhreaticLine, keys);

            // HeadLines must be present: when it is absent, GetElements receives null and throws
            // NullReferenceException.
            foreach (var headLineElement in GetElements(GetElement(element, "HeadLines"), "HeadLine"))
            {
                var headLine = new HeadLine();
                ReadWaternetLine(headLineElement, headLine, keys);
                waternet.HeadLineList.Add(headLine);
            }

            // Each WaternetLine element wraps a nested WaternetLine element. The inner one holds
            // Key, Name and Points, while AssociatedHeadLine is an attribute of the outer one.
            foreach (var wlElement in GetElements(GetElement(element, "WaternetLines"), "WaternetLine"))
            {
                var waternetLine = new WaternetLine();
                ReadWaternetLine(GetElement(wlElement, "WaternetLine"), waternetLine, keys);
                // The key must already be registered and must belong to a GeometryPointString. An
                // unknown key throws KeyNotFoundException.
                waternetLine.HeadLine = (GeometryPointString)keys[Convert.ToInt32(wlElement.GetAttribute("AssociatedHeadLine"), System.Globalization.CultureInfo.InvariantCulture)];
                waternet.WaternetLineList.Add(waternetLine);
            }
            // UnitWeightWater and IsGenerated are read after all lines, so a failure in any line
            // stops the call before these are set.
            waternet.UnitWeight = Double.Parse(element.GetAttribute("UnitWeightWater"), System.Globalization.CultureInfo.InvariantCulture);
            waternet.IsGenerated = Boolean.Parse(element.GetAttribute("IsGenerated"));
            // Example: IsGenerated="true" sets the location to BackwardsCompatible, and "false"
            // sets it to Manual. Because the location is shared, the last Waternet element read
            // decides the mode.
            location.WaternetCreationMode = waternet.IsGenerated ? WaternetCreationMode.BackwardsCompatible : WaternetCreationMode.Manual;
        }

        /// <summary>
        /// Registers the line under its Key first, so that later elements can refer to it, then
        /// appends its points. Points already on the line are kept, with the new ones added after
        /// them.
        /// </summary>
        private static void ReadWaternetLine(XmlElement element, GeometryPointString waternetLine, IDictionary<int, object> keys)
        {
            var pointContainerKey = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            // Plain assignment, so a key used earlier is silently remapped to this line for every
            // lookup that follows.
            keys[pointContainerKey] = waternetLine;
            waternetLine.Name = element.GetAttribute("Name");

            foreach (var pointElement in GetElements(GetElement(element, "Points"), "Point"))
            {
                waternetLine.Points.Add(ReadPoint(pointElement, keys, waternetLine));
            }
            // Called once after all points of this line are added, unlike the slip plane reader,
            // which calls it after every point.
            waternetLine.SyncCalcPoints();
        }

        /// <summary>
        /// Replaces the list's contents with the uplift and multiplication factor pairs in document
        /// order.
        /// </summary>
        private static void ReadMultiplicationFactorsCPhiForUplift(XmlElement element, IList<MultiplicationFactorOnCPhiForUplift> list)
        {
            list.Clear();

            // The child elements share the name of their MultiplicationFactorsCPhiForUplift
            // parent. A missing parent makes GetElements throw NullReferenceException rather than
            // yielding an empty list.
            foreach (var factorElement in GetElements(element, "MultiplicationFactorsCPhiForUplift"))
            {
                var multFactor = new MultiplicationFactorOnCPhiForUplift
                {
                    UpliftFactor = Double.Parse(factorElement.GetAttribute("UpliftFactor"), System.Globalization.CultureInfo.InvariantCulture),
                    MultiplicationFactor = Double.Parse(factorElement.GetAttribute("MultiplicationFactor"), System.Globalization.CultureInfo.InvariantCulture)
                };

                list.Add(multFactor);
            }
        }

        /// <summary>
        /// Registers the model's ConsolidationLoad under the key given in the file, then links each
        /// consolidation value to two objects through the shared keys.
        /// </summary>
        private static void ReadConsolidationValues(XmlElement element, StabilityModel model, IDictionary<int, object> keys)
        {
            var consolidatorElement = GetElement(element, "ConsolidationLoad");
            var key = Int32.Parse(consolidatorElement.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            // This key lets ConsolidationValue elements name the model's consolidation load as
            // either side of a pair.
            keys[key] = model.ConsolidationLoad;

            // Consolidator and Consolidated may name any object registered so far, such as a
            // uniform load, a soil layer or the consolidation load itself. An unknown key throws
            // KeyNotFoundException.
            foreach (var consolidationValueElement in GetElements(element, "ConsolidationValue"))
            {
                var consolidationValue = new ConsolidationValue
                {
                    Consolidator = keys[Int32.Parse(consolidationValueElement.GetAttribute("Consolidator"), System.Globalization.CultureInfo.InvariantCulture)],
                    Consolidated = keys[Int32.Parse(consolidationValueElement.GetAttribute("Consolidated"), System.Globalization.CultureInfo.InvariantCulture)],
                    Value = Double.Parse(consolidationValueElement.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture)
                };

                // Values are appended to XmlConsolidationValues, which this method does not clear.
                model.XmlConsolidationValues.Add(consolidationValue);
            }
        }

        /// <summary>
        /// Result counterpart of ReadConsolidationValues that fills a DegreeofConsolidationMatrix.
        /// Unlike the input version, a missing element is accepted and leaves the matrix empty.
        /// </summary>
        private static void ReadTrafficLoadConsolidationValues(XmlElement element, DegreeofConsolidationMatrix matrix, IDictionary<int, object> keys)
        {
            if (element != null)
            {
                var consolidatorElement = GetElement(element, "ConsolidationLoad");
                var key = Int32.Parse(consolidatorElement.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
                // The matrix's Consolidators object, not a single load, is what this key resolves
                // to.
                keys[key] = matrix.Consolidators;

                foreach (var consolidationValueElement in GetElements(element, "ConsolidationValue"))
                {
                    var consolidationValue = new ConsolidationValue
                    {
                        Consolidator = keys[Int32.Parse(consolidationValueElement.GetAttribute("Consolidator"), System.Globalization.CultureInfo.InvariantCulture)],
                        Consolidated = keys[Int32.Parse(consolidationValueElement.GetAttribute("Consolidated"), System.Globalization.CultureInfo.InvariantCulture)],
                        Value = Double.Parse(consolidationValueElement.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture)
                    };

                    matrix.ConsolidationValues.Add(consolidationValue);
                }
            }
        }

        /// <summary>
        /// Clears and refills the profile's preconsolidation stresses, one per element, each
        /// positioned by its nested Point.
        /// </summary>
        private static void ReadPreconsolidationStresses(XmlElement element, StabilityModel stabilityModel, IDictionary<int, object> keys)
        {
            stabilityModel.SoilProfile.PreconsolidationStresses.Clear();
            foreach (var xmlPreConsolidationStress in GetElements(element, "PreconsolidationStress"))
            {
                var preConsolidationStress = new PreConsolidationStress();

                var xmlPoint2D = GetElement(xmlPreConsolidationStress, "Point");
                // ReadPoint registers the point under its key if the key is new, so other sections
                // can still refer to it.
                var readPoint = ReadPoint(xmlPoint2D, keys, preConsolidationStress);

                // Only the coordinates are copied into the stress object; the GeometryPoint itself
                // is not kept on it.
                preConsolidationStress.X = readPoint.X;
                preConsolidationStress.Z = readPoint.Z;
                preConsolidationStress.StressValue = Double.Parse(xmlPreConsolidationStress.GetAttribute("StressValue"), System.Globalization.CultureInfo.InvariantCulture);

                stabilityModel.SoilProfile.PreconsolidationStresses.Add(preConsolidationStress);
            }
        }

        /// <summary>
        /// Clears the list, then adds one UniformLoad per element. The same method reads the
        /// model's loads and the result's traffic loads, which is why the key dictionary comes in
        /// as a parameter.
        /// </summary>
        private static void ReadUniformLoads(XmlElement element, IList<UniformLoad> list, IDictionary<int, object> keys)
        {
            list.Clear();

            foreach (var xmlUniformLoad in GetElements(element, "UniformLoad"))
            {
                var uniformLoad = new UniformLoad
                {
                    Magnitude = Double.Parse(xmlUniformLoad.GetAttribute("Magnitude"), System.Globalization.CultureInfo.InvariantCulture),
                    DistributionAngle = Double.Parse(xmlUniformLoad.GetAttribute("DistributionAngle"), System.Globalization.CultureInfo.InvariantCulture),
                    LoadType = (UniformLoad.LoadTypeEnum)Enum.Parse(typeof(UniformLoad.LoadTypeEnum), xmlUniformLoad.GetAttribute("LoadType")),
                    XEnd = Double.Parse(xmlUniformLoad.GetAttribute("XEnd"), System.Globalization.CultureInfo.InvariantCulture),
                    XStart = Double.Parse(xmlUniformLoad.GetAttribute("XStart"), System.Globalization.CultureInfo.InvariantCulture),
                };
                // Registered under its key so that the consolidation values read after it can
                // refer to it.
                keys[Int32.Parse(xmlUniformLoad.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture)] = uniformLoad;

                list.Add(uniformLoad);
            }
        }

        /// <summary>
        /// Assigns every location attribute when the element is present. The ref parameter lets a
        /// null location be replaced by a new StabilityLocation that the caller can see.
        /// </summary>
        private static void ReadLocation(XmlElement element, ref StabilityLocation location)
        {
            if (element != null) // Empty elements are permitted (for backwards compatibility)
            {
                // When the element is absent, a null location stays null and is not created.
                if (location == null)
                {
                    location = new StabilityLocation();
                }

                // All attributes below are required once the element exists. Several attribute
                // names use PL where the property names use Pl, such as HeadInPLLine3 for
                // HeadInPlLine3.
                location.DikeSoilScenario = (DikeSoilScenario)Enum.Parse(typeof(DikeSoilScenario), element.GetAttribute("DikeSoilScenario"));
                location.WaterLevelRiver = Double.Parse(element.GetAttribute("WaterLevelRiver"), System.Globalization.CultureInfo.InvariantCulture);
                location.WaterLevelRiverAverage = Double.Parse(element.GetAttribute("WaterLevelRiverAverage"), System.Globalization.CultureInfo.InvariantCulture);
                location.WaterLevelRiverLow = Double.Parse(element.GetAttribute("WaterLevelRiverLow"), System.Globalization.CultureInfo.InvariantCulture);
                location.WaterLevelPolder = Double.Parse(element.GetAttribute("WaterLevelPolder"), System.Globalization.CultureInfo.InvariantCulture);
                location.DrainageConstructionPresent = Boolean.Parse(element.GetAttribute("DrainageConstructionPresent"));
                location.XCoordMiddleDrainageConstruction = Double.Parse(element.GetAttribute("XCoordMiddleDrainageConstruction"), System.Globalization.CultureInfo.InvariantCulture);
                location.ZCoordMiddleDrainageConstruction = Double.Parse(element.GetAttribute("ZCoordMiddleDrainageConstruction"), System.Globalization.CultureInfo.InvariantCulture);
                location.MinimumLevelPhreaticLineAtDikeTopRiver = Double.Parse(element.GetAttribute("MinimumLevelPhreaticLineAtDikeTopRiver"), System.Globalization.CultureInfo.InvariantCulture);
                location.MinimumLevelPhreaticLineAtDikeTopPolder = Double.Parse(element.GetAttribute("MinimumLevelPhreaticLineAtDikeTopPolder"), System.Globalization.CultureInfo.InvariantCulture);
                location.UseDefaultOffsets = Boolean.Parse(element.GetAttribute("UseDefaultOffsets"));
                location.PlLineOffsetBelowPointBRingtoetsWti2017 = Double.Parse(element.GetAttribute("PlLineOffsetBelowPointBRingtoetsWti2017"), System.Globalization.CultureInfo.InvariantCulture);
                location.PlLineOffsetBelowDikeTopAtPolder = Double.Parse(element.GetAttribute("PlLineOffsetBelowDikeTopAtPolder"), System.Globalization.CultureInfo.InvariantCulture);
                location.PlLineOffsetBelowShoulderBaseInside = Double.Parse(element.GetAttribute("PlLineOffsetBelowShoulderBaseInside"), System.Globalization.CultureInfo.InvariantCulture);
                location.PlLineOffsetBelowDikeToeAtPolder = Double.Parse(element.GetAttribute("PlLineOffsetBelowDikeToeAtPolder"), System.Globalization.CultureInfo.InvariantCulture);
                location.HeadInPlLine2Outwards = Double.Parse(element.GetAttribute("HeadInPLLine2Outwards"), System.Globalization.CultureInfo.InvariantCulture);
                location.HeadInPlLine2Inwards = Double.Parse(element.GetAttribute("HeadInPLLine2Inwards"), System.Globalization.CultureInfo.InvariantCulture);
                location.HeadInPlLine3 = Double.Parse(element.GetAttribute("HeadInPLLine3"), System.Globalization.CultureInfo.InvariantCulture);
                location.HeadInPlLine4 = Double.Parse(element.GetAttribute("HeadInPLLine4"), System.Globalization.CultureInfo.InvariantCulture);
                location.AdjustPl3And4ForUplift = Boolean.Parse(element.GetAttribute("AdjustPl3And4ForUplift"));
                location.PenetrationLength = Double.Parse(element.GetAttribute("PenetrationLength"), System.Globalization.CultureInfo.InvariantCulture);
                location.LeakageLengthOutwardsPl3 = Double.Parse(element.GetAttribute("LeakageLengthOutwardsPl3"), System.Globalization.CultureInfo.InvariantCulture);
                location.LeakageLengthInwardsPl3 = Double.Parse(element.GetAttribute("LeakageLengthInwardsPl3"), System.Globalization.CultureInfo.InvariantCulture);
                location.LeakageLengthOutwardsPl4 = Double.Parse(element.GetAttribute("LeakageLengthOutwardsPl4"), System.Globalization.CultureInfo.InvariantCulture);
                location.LeakageLengthInwardsPl4 = Double.Parse(element.GetAttribute("LeakageLengthInwardsPl4"), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Clears and refills the characteristic points. Each point is read with the surface line
        /// as owner, so a key already held by a geometry point gives a new GeometryPoint copy
        /// rather than the shared one.
        /// </summary>
        private static void ReadSurfaceLine(XmlElement element, SurfaceLine2 surfaceLine, IDictionary<int, object> keys)
        {
            surfaceLine.CharacteristicPoints.Clear();

            foreach (var charPointElement in GetElements(GetElement(element, "CharacteristicPoints"), "CharacteristicPoint"))
            {
                var characteristicPoint = new CharacteristicPoint
                {
                    GeometryPoint = ReadPoint(GetElement(charPointElement, "GeometryPoint"), keys, surfaceLine),
                    CharacteristicPointType = (CharacteristicPointType)Enum.Parse(typeof (CharacteristicPointType), charPointElement.GetAttribute("CharacteristicPointType"))
                };

                surfaceLine.CharacteristicPoints.Add(characteristicPoint);
            }
            // SyncPoints runs once, after all characteristic points have been added.
            surfaceLine.Geometry.SyncPoints();
        }
        
        /// <summary>
        /// Clears the soil list, then adds one Soil per element. The Soils element is required.
        /// </summary>
        private static void ReadSoilModel(XmlElement element, SoilModel soilModel, IDictionary<int, object> keys)
        {
            soilModel.Soils.Clear();
            foreach (var soilElement in GetElements(GetElement(element, "Soils"), "Soil"))
            {
                var soil = new Soil();
                ReadSoil(soilElement, soil, keys);
                soilModel.Soils.Add(soil);
            }
        }

        private static void ReadSoil(XmlElement element, Soil soil, IDictionary<int, object> keys)
        {
            // The soil is registered under its key before its attributes are parsed. If a later
            // attribute fails, the key already points to a partly filled soil.
            keys[Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture)] = soil;

            soil.Name = element.GetAttribute("Name");
            soil.AbovePhreaticLevel = Double.Parse(element.GetAttribute("AbovePhreaticLevel"), System.Globalization.CultureInfo.InvariantCulture);
            soil.BelowPhreaticLevel = Double.Parse(element.GetAttribute("BelowPhreaticLevel"), System.Globalization.CultureInfo.InvariantCulture);
            soil.DilatancyType = (DilatancyType)Enum.Parse(typeof (DilatancyType), element.GetAttribute("DilatancyType"));
            soil.Cohesion = Double.Parse(element.GetAttribute("Cohesion"), System.Globalization.CultureInfo.InvariantCulture);
            soil.FrictionAngle = Double.Parse(element.GetAttribute("FrictionAngle"), System.Globalization.CultureInfo.InvariantCulture);
            // UsePop is parsed with Boolean.Parse and POP with Double.Parse, so both attributes
            // must be present even when one is not used.
            soil.UsePop = Boolean.Parse(element.GetAttribute("UsePop"));
            soil.PoP = Double.Parse(element.GetAttribute("POP"), System.Globalization.CultureInfo.InvariantCulture);
            soil.RatioCuPc = Double.Parse(element.GetAttribute("RatioCuPc"), System.Globalization.CultureInfo.InvariantCulture);
            soil.StrengthIncreaseExponent = Double.Parse(element.GetAttribute("StrengthIncreaseExponent"), System.Globalization.CultureInfo.InvariantCulture);
            soil.Ocr = Double.Parse(element.GetAttribute("OCR"), System.Globalization.CultureInfo.InvariantCulture);
            soil.ShearStrengthModel = (ShearStrengthModel)Enum.Parse(typeof (ShearStrengthModel), element.GetAttribute("ShearStrengthModel"));
        }

        /// <summary>
        /// The geometry must be read first, because each layer's Surface attribute is resolved to a
        /// GeometrySurface registered by ReadGeometry.
        /// </summary>
        private static void ReadSoilProfile(XmlElement element, SoilProfile2D soilProfile, IDictionary<int, object> keys)
        {
            ReadGeometry(GetElement(element, "Geometry"), soilProfile.Geometry, keys);

            // Layers are appended to soilProfile.Surfaces, which this method does not clear.
            foreach (var soilLayerElement in GetElements(GetElement(element, "Surfaces"), "Surface"))
            {
                var surface = new SoilLayer2D();
                ReadSoilLayer(soilLayerElement, surface, keys);
                soilProfile.Surfaces.Add(surface);
            }
        }

        /// <summary>
        /// Links a layer to an already registered Soil and GeometrySurface by key. A missing key
        /// throws KeyNotFoundException, and a key of another type throws InvalidCastException.
        /// </summary>
        private static void ReadSoilLayer(XmlElement element, SoilLayer2D surface, IDictionary<int, object> keys)
        {
            keys[Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture)] = surface;
            surface.Soil = (Soil)keys[Int32.Parse(element.GetAttribute("Soil"), System.Globalization.CultureInfo.InvariantCulture)];
            surface.GeometrySurface = (GeometrySurface)keys[Int32.Parse(element.GetAttribute("Surface"), System.Globalization.CultureInfo.InvariantCulture)];
            surface.IsAquifer = Boolean.Parse(element.GetAttribute("IsAquifer"));
            // Any exception from Enum.Parse here, including the one raised when the attribute is
            // absent and reads as an empty string, falls back to Linear.
            try
            {
                surface.WaterpressureInterpolationModel = (WaterpressureInterpolationModel)Enum.Parse(typeof(WaterpressureInterpolationModel), element.GetAttribute("WaterpressureInterpolationModel"));
            }
            catch
            {
                surface.WaterpressureInterpolationModel = WaterpressureInterpolationModel.Linear;
            }
        }

        /// <summary>
        /// Clears the four geometry lists before reading, then reads the extent values followed by
        /// points, curves, loops and surfaces.
        /// </summary>
        private static void ReadGeometry(XmlElement element, GeometryData geometry, IDictionary<int, object> keys)
        {
            geometry.Points.Clear();
            geometry.Curves.Clear();
            geometry.Loops.Clear();
            geometry.Surfaces.Clear();

            geometry.Left = Double.Parse(element.GetAttribute("Left"), System.Globalization.CultureInfo.InvariantCulture);
            geometry.Right = Double.Parse(element.GetAttribute("Right"), System.Globalization.CultureInfo.InvariantCulture);
            geometry.Bottom = Double.Parse(element.GetAttribute("Bottom"), System.Globalization.CultureInfo.InvariantCulture);

            // The order of these four loops matters: curves look up points, loops look up curves,
            // and surfaces look up loops. Each lookup only succeeds once the earlier loop has
            // registered those keys.
            foreach (var pointElement in GetElements(GetElement(element, "Points"), "Point"))
            {
                geometry.Points.Add(ReadPoint(pointElement, keys));
            }

            foreach (var curveElement in GetElements(GetElement(element, "Curves"), "Curve"))
            {
                geometry.Curves.Add(ReadCurve(curveElement, keys));
            }

            foreach (var loopElement in GetElements(GetElement(element, "Loops"), "Loop"))
            {
                geometry.Loops.Add(ReadLoop(loopElement, keys));
            }

            foreach (var surfaceElement in GetElements(GetElement(element, "Surfaces"), "Surface"))
            {
                geometry.Surfaces.Add(ReadSurface(surfaceElement, keys));
            }
        }

        /// <summary>
        /// Returns the surface already registered under this key without reading the element again.
        /// Otherwise it registers a new surface before resolving its loops.
        /// </summary>
        private static GeometrySurface ReadSurface(XmlElement element, IDictionary<int, object> keys)
        {
            var key = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            if (keys.ContainsKey(key))
            {
                return (GeometrySurface)keys[key];
            }
            var surface = new GeometrySurface();
            // Registration comes before reading, so a repeated Surface element with the same key
            // is added to the list again as the same object.
            keys[key] = surface;

            // OuterLoop and every InnerLoop must name loop keys registered by the Loops section,
            // or the lookup throws.
            surface.OuterLoop = (GeometryLoop)keys[Int32.Parse(element.GetAttribute("OuterLoop"), System.Globalization.CultureInfo.InvariantCulture)];
            surface.InnerLoops.Clear();
            foreach (var loopElement in GetElements(GetElement(element, "InnerLoops"), "InnerLoop"))
            {
                var innerLoop = (GeometryLoop)keys[Int32.Parse(loopElement.GetAttribute("Loop"), System.Globalization.CultureInfo.InvariantCulture)];
                surface.InnerLoops.Add(innerLoop);
            }

            return surface;
        }

        /// <summary>
        /// Returns the loop already registered under this key if there is one. Otherwise it builds
        /// a new loop and registers it before resolving the curves it lists.
        /// </summary>
        private static GeometryLoop ReadLoop(XmlElement element, IDictionary<int, object> keys)
        {
            var key = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            if (keys.ContainsKey(key))
            {
                return (GeometryLoop)keys[key];
            }
            // The curve keys are resolved in document order, so the order of Curve elements sets
            // the order of the loop's CurveList.
            var loop = new GeometryLoop();
            keys[key] = loop;

            loop.CurveList.Clear();
            foreach (var curveElement in GetElements(GetElement(element, "Curves"), "Curve"))
            {
                var loopCurve = (GeometryCurve)keys[Int32.Parse(curveElement.GetAttribute("Curve"), System.Globalization.CultureInfo.InvariantCulture)];
                loop.CurveList.Add(loopCurve);
            }

            return loop;
        }

        /// <summary>
        /// Returns the curve already registered under this key if there is one. Otherwise it
        /// registers a new curve whose head and end points are looked up by key.
        /// </summary>
        private static GeometryCurve ReadCurve(XmlElement element, IDictionary<int, object> keys)
        {
            var key = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            if (keys.ContainsKey(key))
            {
                return (GeometryCurve)keys[key];
            }
            var curve = new GeometryCurve();
            keys[key] = curve;

            // Both keys must belong to Point2D objects, such as those registered by
            // ReadPoint(element, keys) in the geometry section.
            curve.HeadPoint = (Point2D)keys[Int32.Parse(element.GetAttribute("HeadPoint"), System.Globalization.CultureInfo.InvariantCulture)];
            curve.EndPoint = (Point2D)keys[Int32.Parse(element.GetAttribute("EndPoint"), System.Globalization.CultureInfo.InvariantCulture)];

            return curve;
        }
        
        /// <summary>
        /// Reads a point that belongs to an owner object such as a line or slip plane. A new key
        /// creates and registers a GeometryPoint with that owner. A key already present is handled
        /// depending on what it holds.
        /// </summary>
        private static GeometryPoint ReadPoint(XmlElement element, IDictionary<int, object> keys, object owner)
        {
            var key = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            // Example: a surface line point with Key 12, where 12 already maps to a geometry
            // Point2D at (3, 4), returns a new GeometryPoint at (3, 4) owned by the surface line.
            // The stored Point2D is left as it was.
            if (keys.ContainsKey(key))
            {
                // The point might be a Point2D.
                // Let's make sure we return a GeometryPoint with the current owner.
                if (keys[key] is Point2D)
                {
                    var sharedPoint = (Point2D)keys[key];

                    // Return a new GeometryPoint with the owner set.
                    return new GeometryPoint(sharedPoint.X, sharedPoint.Z)
                        {
                            Owner = owner
                        };
                }

                // A stored GeometryPoint is returned as is, keeping the owner it was first created
                // with, so owner is not applied in this case.
                return (GeometryPoint)keys[key];
            }
            var point = new GeometryPoint();
            keys[key] = point;

            point.X = Double.Parse(element.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture);
            point.Z = Double.Parse(element.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);
            // The point is registered before X and Z are parsed; when a coordinate fails to parse,
            // the key still maps to this point.
            point.Owner = owner;             
            return point;
        }

        /// <summary>
        /// Geometry reader for bare points without an owner. A key already present returns the
        /// stored object cast to Point2D, and a new key creates and registers a Point2D.
        /// </summary>
        private static Point2D ReadPoint(XmlElement element, IDictionary<int, object> keys)
        {
            var key = Int32.Parse(element.GetAttribute("Key"), System.Globalization.CultureInfo.InvariantCulture);
            if (keys.ContainsKey(key))
            {
                return (Point2D)keys[key];
            }
            var point = new Point2D();
            keys[key] = point;

            point.X = Double.Parse(element.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture);
            point.Z = Double.Parse(element.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);

            return point;
        }

        /// <summary>
        /// Reads coordinates without a key and registers nothing, so each call returns an
        /// independent point. Slice corners are read this way.
        /// </summary>
        private static GeometryPoint ReadPoint2D(XmlElement element)
        {

            return new GeometryPoint
                {
                    X = Double.Parse(element.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture),
                    Z = Double.Parse(element.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture)
                };
        }

        /// <summary>
        /// Adds one ValidationResult per Validation element. Severity is matched case-sensitively
        /// against ValidationResultType names, and Message becomes the text.
        /// </summary>
        private static void ReadValidationResult(XmlElement element, ICollection<ValidationResult> result)
        {
            foreach (var xmlValidationResult in GetElements(GetElement(element, "Validations"), "Validation"))
            {
                result.Add(new ValidationResult
                {
                    MessageType = (ValidationResultType)Enum.Parse(typeof(ValidationResultType), xmlValidationResult.GetAttribute("Severity")),
                    Text = xmlValidationResult.GetAttribute("Message")
                }
                );
            }
        }

        /// <summary>
        /// Builds a result from scratch: every sub-object is newly created before anything is read
        /// into it, so nothing from an earlier result is carried over.
        /// </summary>
        private static void ReadStabilityModelResult(XmlElement element, StabilityAssessmentCalculationResult result)
        {
            // ModelOption, Succeeded, SafetyFactor and ZValue are attributes of the root element
            // itself.
            result.ModelOption = (ModelOptions)Enum.Parse(typeof (ModelOptions), element.GetAttribute("ModelOption"));

            result.Calculated = Boolean.Parse(element.GetAttribute("Succeeded"));
            result.FactorOfSafety = Double.Parse(element.GetAttribute("SafetyFactor"), System.Globalization.CultureInfo.InvariantCulture);
            result.ZValue = Double.Parse(element.GetAttribute("ZValue"), System.Globalization.CultureInfo.InvariantCulture);
            // Calculated is read first because it decides whether the dual-circle details are
            // parsed.
            result.Curve = ReadSlidingCurve(result.Calculated, GetElement(element, "MinimumSafetyCurve"));

            // A daily waternet created here already carries the WaternetDaily name, so
            // ReadWaternet does not need to create one.
            result.Location = new StabilityLocation();
            result.LocationDaily = new StabilityLocation();
            result.Waternet = new Waternet();
            result.WaternetDaily = new Waternet {Name = "WaternetDaily"};
            result.SlipPlaneUpliftVan = new SlipPlaneUpliftVan();
            result.TrafficLoad = new List<UniformLoad>();
            result.DegreeOfConsolidationMatrix = new DegreeofConsolidationMatrix();

            result.XMinEntry = 0;
            result.XMaxEntry = 0;

            // The result's location properties are cast to StabilityLocation so that they can pass
            // through ReadLocation's ref parameter.
            var location = (StabilityLocation)result.Location;
            ReadLocation(GetElement(element, "Location"), ref location);
            result.Location = location;
            var locationDaily = (StabilityLocation)result.LocationDaily;
            ReadLocation(GetElement(element, "LocationDaily"), ref locationDaily);
            result.LocationDaily = locationDaily;
            var waternet = result.Waternet;
            // Each pass gets its own new dictionary, so an AssociatedHeadLine must refer to a line
            // in the same pass, normal or daily.
            ReadWaternets(GetElement(element, "Waternets"), ref waternet, result.Location, false, new Dictionary<int, object>());
            result.Waternet = waternet;
            var waternetDaily = result.WaternetDaily;
            ReadWaternets(GetElement(element, "Waternets"), ref waternetDaily, result.LocationDaily, true, new Dictionary<int, object>());
            result.WaternetDaily = waternetDaily;

            // UpliftVanCalculationGrid, TrafficLoad, ForbiddenZones and Messages are required
            // here: each of their readers dereferences the element without a null check.
            ReadUsedUpliftVanCalculationGrid(GetElement(element, "UpliftVanCalculationGrid"), result);
            ReadUniformLoads(GetElement(element, "TrafficLoad"), result.TrafficLoad, new Dictionary<int, object>());
            // The traffic loads are keyed in a dictionary of their own. With a new dictionary for
            // the consolidation values, the only registered key is the ConsolidationLoad key. Every
            // Consolidator and Consolidated value must therefore refer to it, or the lookup throws
            // KeyNotFoundException.
            ReadTrafficLoadConsolidationValues(GetElement(element, "ConsolidationValues"), result.DegreeOfConsolidationMatrix, new Dictionary<int, object>());

            // Overwrites the XMinEntry and XMaxEntry set to 0 above with the values from the file.
            ReadForbiddenZones(GetElement(element, "ForbiddenZones"), result);
            ReadMessages(GetElement(element, "Messages"), result.Messages);
        }

        /// <summary>
        /// Picks the curve class from CurveType, then reads the slices common to all of them. Any
        /// other value, including an absent attribute, keeps the plain SlidingCurve.
        /// </summary>
        private static SlidingCurve ReadSlidingCurve(bool calculationSucceeded, XmlElement element)
        {
            var result = new SlidingCurve();
            string curveType = element.GetAttribute("CurveType");

            switch (curveType)
            {
                case "Circle":
                    result = new SlidingCircle();

                    break;
                case "DualCircle":
                    result = new SlidingDualCircle();
                    break;
                case "Plane":
                    result = new SlidingPlane();
                    break;
                default:
                    break;
            }

            // Only a dual circle has its circle, force and moment attributes read. For a Circle or
            // Plane, only the slices below are filled.
            if (result is SlidingDualCircle)
            {
                // After a failed calculation these attributes are not read, so the dual circle
                // keeps its constructor values.
                if (calculationSucceeded)
                {
                    var sliding = (SlidingDualCircle)result;

                    sliding.ActiveCircle.X = Double.Parse(element.GetAttribute("ActiveCircleCenterX"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ActiveCircle.Z = Double.Parse(element.GetAttribute("ActiveCircleCenterZ"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ActiveRadius = Double.Parse(element.GetAttribute("ActiveCircleRadius"), System.Globalization.CultureInfo.InvariantCulture);

                    sliding.PassiveCircle.X = Double.Parse(element.GetAttribute("PassiveCircleCenterX"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.PassiveCircle.Z = Double.Parse(element.GetAttribute("PassiveCircleCenterZ"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.PassiveRadius = Double.Parse(element.GetAttribute("PassiveCircleRadius"), System.Globalization.CultureInfo.InvariantCulture);

                    // The attributes spell Horizontale, and NonIterated and Iterated map to the
                    // properties ending in 0 and those without it.
                    sliding.HorizontalForce0 = Double.Parse(element.GetAttribute("NonIteratedHorizontaleForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ActiveForce0 = Double.Parse(element.GetAttribute("NonIteratedActiveForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.PassiveForce0 = Double.Parse(element.GetAttribute("NonIteratedPassiveForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.HorizontalForce = Double.Parse(element.GetAttribute("IteratedHorizontaleForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ActiveForce = Double.Parse(element.GetAttribute("IteratedActiveForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.PassiveForce = Double.Parse(element.GetAttribute("IteratedPassiveForce"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.DrivingMomentActive = Double.Parse(element.GetAttribute("DrivingMomentActive"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.DrivingMomentPassive = Double.Parse(element.GetAttribute("DrivingMomentPassive"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ResistingMomentActive = Double.Parse(element.GetAttribute("ResistingMomentActive"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.ResistingMomentPassive = Double.Parse(element.GetAttribute("ResistingMomentPassive"), System.Globalization.CultureInfo.InvariantCulture);
                    sliding.LeftCircleIsActive = Boolean.Parse(element.GetAttribute("LeftCircleIsActive"));
                }
            }

            // Slices is required in every case; an absent element makes GetElements throw
            // NullReferenceException.
            foreach (var xmlSlice in GetElements(GetElement(element, "Slices"), "Slice"))
            {
                var xmlTopLeft = GetElement(xmlSlice, "TopLeftPoint");
                var xmlTopRight = GetElement(xmlSlice, "TopRightPoint");
                var xmlBottomLeft = GetElement(xmlSlice, "BottomLeftPoint");
                var xmlBottomRight = GetElement(xmlSlice, "BottomRightPoint");

                // All four corner elements are required, since ReadPoint2D calls GetAttribute on
                // each without a null check.
                var topLeft = ReadPoint2D(xmlTopLeft);
                var topRight = ReadPoint2D(xmlTopRight);
                var bottomLeft = ReadPoint2D(xmlBottomLeft);
                var bottomRight = ReadPoint2D(xmlBottomRight);

                // Several attribute names differ from the property names they fill: FrictionAngle
                // goes to Phi, CriticalPressure to PGrens, PorePressure to PoreOnSurface,
                // HorizontalPorePressure to HPoreOnSurface, and VerticalPorePressure to
                // VPoreOnSurface.
                var slice = new Slice
                {
                    TopLeftX = topLeft.X,
                    TopLeftZ = topLeft.Z,
                    TopRightX = topRight.X,
                    TopRightZ = topRight.Z,
                    BottomLeftX = bottomLeft.X,
                    BottomLeftZ = bottomLeft.Z,
                    BottomRightX = bottomRight.X,
                    BottomRightZ = bottomRight.Z,

                    Cohesion = Double.Parse(xmlSlice.GetAttribute("Cohesion"), System.Globalization.CultureInfo.InvariantCulture),
                    Phi = Double.Parse(xmlSlice.GetAttribute("FrictionAngle"), System.Globalization.CultureInfo.InvariantCulture),

                    PGrens = Double.Parse(xmlSlice.GetAttribute("CriticalPressure"), System.Globalization.CultureInfo.InvariantCulture),
                    OCR = Double.Parse(xmlSlice.GetAttribute("OCR"), System.Globalization.CultureInfo.InvariantCulture),
                    POP = Double.Parse(xmlSlice.GetAttribute("POP"), System.Globalization.CultureInfo.InvariantCulture),

                    DegreeofConsolidationPorePressure = Double.Parse(xmlSlice.GetAttribute("DegreeofConsolidationPorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    PorePressureDueToDegreeOfConsolidationLoad =
                        Double.Parse(xmlSlice.GetAttribute("PorePressureDueToDegreeOfConsolidationLoad"),
                                     System.Globalization.CultureInfo.InvariantCulture),
                    Dilatancy = Double.Parse(xmlSlice.GetAttribute("Dilatancy"), System.Globalization.CultureInfo.InvariantCulture),
                    ExternalLoad = Double.Parse(xmlSlice.GetAttribute("ExternalLoad"), System.Globalization.CultureInfo.InvariantCulture),
                    HydrostaticPorePressure = Double.Parse(xmlSlice.GetAttribute("HydrostaticPorePressure"), System.Globalization.CultureInfo.InvariantCulture),

                    LeftForce = Double.Parse(xmlSlice.GetAttribute("LeftForce"), System.Globalization.CultureInfo.InvariantCulture),
                    LeftForceAngle = Double.Parse(xmlSlice.GetAttribute("LeftForceAngle"), System.Globalization.CultureInfo.InvariantCulture),
                    LeftForceY = Double.Parse(xmlSlice.GetAttribute("LeftForceY"), System.Globalization.CultureInfo.InvariantCulture),

                    RightForce = Double.Parse(xmlSlice.GetAttribute("RightForce"), System.Globalization.CultureInfo.InvariantCulture),
                    RightForceAngle = Double.Parse(xmlSlice.GetAttribute("RightForceAngle"), System.Globalization.CultureInfo.InvariantCulture),
                    RightForceY = Double.Parse(xmlSlice.GetAttribute("RightForceY"), System.Globalization.CultureInfo.InvariantCulture),

                    LoadStress = Double.Parse(xmlSlice.GetAttribute("LoadStress"), System.Globalization.CultureInfo.InvariantCulture),

                    NormalStress = Double.Parse(xmlSlice.GetAttribute("NormalStress"), System.Globalization.CultureInfo.InvariantCulture),
                    PoreOnSurface = Double.Parse(xmlSlice.GetAttribute("PorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    HPoreOnSurface = Double.Parse(xmlSlice.GetAttribute("HorizontalPorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    VPoreOnSurface = Double.Parse(xmlSlice.GetAttribute("VerticalPorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    PiezometricPorePressure = Double.Parse(xmlSlice.GetAttribute("PiezometricPorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    EffectiveStress = Double.Parse(xmlSlice.GetAttribute("EffectiveStress"), System.Globalization.CultureInfo.InvariantCulture),
                    EffectiveStressDaily = Double.Parse(xmlSlice.GetAttribute("EffectiveStressDaily"), System.Globalization.CultureInfo.InvariantCulture),
                    ExcessPorePressure = Double.Parse(xmlSlice.GetAttribute("ExcessPorePressure"), System.Globalization.CultureInfo.InvariantCulture),

                    ShearStress = Double.Parse(xmlSlice.GetAttribute("ShearStress"), System.Globalization.CultureInfo.InvariantCulture),
                    SoilStress = Double.Parse(xmlSlice.GetAttribute("SoilStress"), System.Globalization.CultureInfo.InvariantCulture),
                    TotalPorePressure = Double.Parse(xmlSlice.GetAttribute("TotalPorePressure"), System.Globalization.CultureInfo.InvariantCulture),
                    TotalStress = Double.Parse(xmlSlice.GetAttribute("TotalStress"), System.Globalization.CultureInfo.InvariantCulture),
                    Weight = Double.Parse(xmlSlice.GetAttribute("Weight"), System.Globalization.CultureInfo.InvariantCulture)
                };
                result.Slices.Add(slice);
            }

            return result;
        }

        /// <summary>
        /// Clears the collection, then adds one LogMessage per Message element. MessageType must
        /// name a LogMessageType member, matched case-sensitively.
        /// </summary>
        private static void ReadMessages(XmlElement element, ICollection<LogMessage> messages)
        {
            messages.Clear();

            // Message elements are the direct children of Messages, with no container in between.
            foreach (var messageElement in GetElements(element, "Message"))
            {
                var message = new LogMessage
                {
                    Message = messageElement.GetAttribute("Message"),
                    MessageType = (LogMessageType)Enum.Parse(typeof(LogMessageType), messageElement.GetAttribute("MessageType"))
                };
                messages.Add(message);
            }
        }
    }
}
