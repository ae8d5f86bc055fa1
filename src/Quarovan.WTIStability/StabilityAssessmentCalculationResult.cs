/*
 * Gathers the outcome of one stability calculation as settable properties. The lists,
 * SlipPlaneUpliftVan and DegreeOfConsolidationMatrix start non-null, while Location,
 * LocationDaily, Waternet, WaternetDaily and Curve start null.
 */
using System.Collections.Generic;
using Quarovan.WaternetCreator;
using Quarovan.WTIStability.Data.Geo;
using Quarovan.WTIStability.Data.Standard;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// The outcome of a stability calculation: the safety factor, the critical slip plane and what
    /// was used to find it.
    /// </summary>
    public class StabilityAssessmentCalculationResult
    {
        public ModelOptions ModelOption { get; set; }
        public bool Calculated { get; set; }
        public double FactorOfSafety { get; set; }
        public double ZValue { get; set; }
        public Location Location { get; set; }
        public Location LocationDaily { get; set; }
        public Waternet Waternet { get; set; }
        public Waternet WaternetDaily { get; set; }
        /// <summary>
        /// This is typed as SlidingCurve so it can hold a SlidingCircle or a SlidingPlane; check
        /// the runtime type to know the shape.
        /// </summary>
        public SlidingCurve Curve { get; set; }
        public bool IsGridAuto { get; set; }
        public SlipPlaneUpliftVan SlipPlaneUpliftVan { get; set; } = new SlipPlaneUpliftVan();
        public List<UniformLoad> TrafficLoad { get; set; } = new List<UniformLoad>();
        public DegreeofConsolidationMatrix DegreeOfConsolidationMatrix { get; set; } = new DegreeofConsolidationMatrix();
        public bool AreForbiddenZonesAuto { get; set; }
        public double XMinEntry { get; set; }
        public double XMaxEntry { get; set; }
        /// <summary>
        /// There is no setter, so messages are added to this list in place.
        /// </summary>
        public List<LogMessage> Messages { get; } = new List<LogMessage>();
    }
}
