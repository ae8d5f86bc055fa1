namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The preconsolidation stress measured at one point of a soil profile.
    /// </summary>
    public class PreConsolidationStress
    {
        public double X { get; set; }
        public double Z { get; set; }
        public double StressValue { get; set; }
    }
}
