namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A line of piezometric heads in a waternet.
    /// </summary>
    public class HeadLine : GeometryPointString
    {
    }
}
