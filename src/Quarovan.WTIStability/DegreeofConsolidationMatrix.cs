using System.Collections.Generic;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// The degrees of consolidation due to the loads that consolidate.
    /// </summary>
    public class DegreeofConsolidationMatrix
    {
        public List<UniformLoad> Consolidators { get; } = new List<UniformLoad>();
        public List<ConsolidationValue> ConsolidationValues { get; } = new List<ConsolidationValue>();
    }
}
