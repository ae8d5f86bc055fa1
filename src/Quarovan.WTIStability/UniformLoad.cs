namespace Quarovan.WTIStability
{
    /// <summary>
    /// A load spread evenly over the surface between two X coordinates.
    /// </summary>
    public class UniformLoad
    {
        /// <summary>
        /// Whether a load is always there or only now and then.
        /// </summary>
        public enum LoadTypeEnum
        {
            Permanent,
            Temporary
        }

        public double Magnitude { get; set; }
        public double DistributionAngle { get; set; }
        public LoadTypeEnum LoadType { get; set; }
        public double XStart { get; set; }
        public double XEnd { get; set; }
    }
}
