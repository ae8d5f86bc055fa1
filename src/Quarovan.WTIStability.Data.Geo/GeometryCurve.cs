namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A straight curve between two points of the geometry.
    /// </summary>
    public class GeometryCurve
    {
        public Point2D HeadPoint { get; set; }
        public Point2D EndPoint { get; set; }
    }
}
