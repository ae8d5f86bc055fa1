namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A boundary in a waternet, below which the heads of its head line apply.
    /// </summary>
    public class WaternetLine : GeometryPointString
    {
        public GeometryPointString HeadLine { get; set; }
    }
}
