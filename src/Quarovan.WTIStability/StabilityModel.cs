using System.Collections.Generic;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Levenberg;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// Everything a slope-stability calculation needs: soils, soil profile, surface line,
    /// locations, loads, waternets, the search settings of the slip planes and the options of the
    /// search algorithms. Every part exists from the start, except the two locations.
    /// </summary>
    public class StabilityModel
    {
        public bool MoveGrid { get; set; }
        public double MaximumSliceWidth { get; set; }
        public SearchAlgorithm SearchAlgorithm { get; set; }
        public ModelOptions ModelOption { get; set; }
        public GridOrientation GridOrientation { get; set; }
        public int FileVersionAsRead { get; set; }
        public SoilModel SoilModel { get; } = new SoilModel();

        /// <summary>
        /// The soils of <see cref="SoilModel"/>.
        /// </summary>
        public IReadOnlyList<Soil> Soils => SoilModel.Soils;

        public SoilProfile2D SoilProfile { get; } = new SoilProfile2D();
        public SurfaceLine2 SurfaceLine2 { get; } = new SurfaceLine2();
        public StabilityLocation Location { get; set; }
        public StabilityLocation LocationDaily { get; set; }
        public List<UniformLoad> UniformLoads { get; } = new List<UniformLoad>();

        /// <summary>
        /// Stands for the consolidation load in <see cref="XmlConsolidationValues"/>.
        /// </summary>
        public object ConsolidationLoad { get; } = new object();

        public List<ConsolidationValue> XmlConsolidationValues { get; } = new List<ConsolidationValue>();
        public List<MultiplicationFactorOnCPhiForUplift> MultiplicationFactorsCPhiForUpliftList { get; } = new List<MultiplicationFactorOnCPhiForUplift>();
        public GeotechnicsData GeotechnicsData { get; } = new GeotechnicsData();
        public List<SlipPlane> SlipPlanes { get; } = new List<SlipPlane>();
        public bool AutoGenerateGeneticSpencer { get; set; }
        public SlipPlanePosition SlipPlanePosition { get; set; }
        public SlipPlaneUpliftVan SlipPlaneUpliftVan { get; } = new SlipPlaneUpliftVan();
        public SlipCircle SlipCircle { get; } = new SlipCircle();
        public SlipPlaneConstraints SlipPlaneConstraints { get; } = new SlipPlaneConstraints();
        public double MaxAllowedAngleBetweenSlices { get; set; }
        public double RequiredForcePointsInSlices { get; set; }
        public GeneticAlgorithmOptions GeneticAlgorithmOptions { get; } = new GeneticAlgorithmOptions();
        public LevenbergMarquardtOptions LevenbergMarquardtOptions { get; } = new LevenbergMarquardtOptions();
    }
}
