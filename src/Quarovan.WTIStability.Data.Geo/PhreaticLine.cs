namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The phreatic line of a waternet.
    /// </summary>
    public class PhreaticLine : GeometryPointString
    {
    }
}
