namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A point of a line, which knows the object it belongs to.
    /// </summary>
    public class GeometryPoint
    {
        public GeometryPoint()
        {
        }

        public GeometryPoint(double x, double z)
        {
            X = x;
            Z = z;
        }

        public double X { get; set; }
        public double Z { get; set; }
        public object Owner { get; set; }
    }
}
