namespace Quarovan.WTIStability.Levenberg
{
    /// <summary>
    /// Settings of the Levenberg-Marquardt refinement of a slip plane.
    /// </summary>
    public class LevenbergMarquardtOptions
    {
        public int IterationCount { get; set; }
        public double Shift { get; set; }
        public double DriftGrant { get; set; }
        public int ParameterCount { get; set; }
        public int VariableCount { get; set; }
    }
}
