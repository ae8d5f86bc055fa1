using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The ground surface of a cross section with its characteristic points.
    /// </summary>
    public class SurfaceLine2
    {
        public GeometryPointString Geometry { get; } = new GeometryPointString();
        public List<CharacteristicPoint> CharacteristicPoints { get; } = new List<CharacteristicPoint>();
    }
}
