using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// An area of the geometry: inside its outer loop and outside its inner loops.
    /// </summary>
    public class GeometrySurface
    {
        public GeometryLoop OuterLoop { get; set; }
        public List<GeometryLoop> InnerLoops { get; } = new List<GeometryLoop>();
    }
}
