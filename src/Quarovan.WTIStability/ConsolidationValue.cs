namespace Quarovan.WTIStability
{
    /// <summary>
    /// The degree to which one object (a load) consolidates another (a soil layer).
    /// </summary>
    public class ConsolidationValue
    {
        public object Consolidator { get; set; }
        public object Consolidated { get; set; }
        public double Value { get; set; }
    }
}
