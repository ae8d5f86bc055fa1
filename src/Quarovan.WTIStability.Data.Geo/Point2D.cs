namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A point in the vertical plane of a cross section.
    /// </summary>
    public class Point2D
    {
        public double X { get; set; }
        public double Z { get; set; }
    }
}
