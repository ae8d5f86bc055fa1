namespace Quarovan.WTIStability
{
    /// <summary>
    /// The factor on cohesion and friction that applies at one uplift factor.
    /// </summary>
    public class MultiplicationFactorOnCPhiForUplift
    {
        public double UpliftFactor { get; set; }
        public double MultiplicationFactor { get; set; }
    }
}
