using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A closed chain of curves.
    /// </summary>
    public class GeometryLoop
    {
        public List<GeometryCurve> CurveList { get; } = new List<GeometryCurve>();
    }
}
