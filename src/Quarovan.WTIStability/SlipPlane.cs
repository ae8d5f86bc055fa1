using Quarovan.WTIStability.Data.Geo;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// A slip plane given as a line of points, which bounds a Spencer search.
    /// </summary>
    public class SlipPlane : GeometryPointString
    {
    }
}
