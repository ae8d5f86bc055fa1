using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A cross section of soil layers on a geometry.
    /// </summary>
    public class SoilProfile2D
    {
        public GeometryData Geometry { get; } = new GeometryData();
        public List<SoilLayer2D> Surfaces { get; } = new List<SoilLayer2D>();
        public List<PreConsolidationStress> PreconsolidationStresses { get; } = new List<PreConsolidationStress>();
    }
}
