namespace Quarovan.WTIStability
{
    /// <summary>
    /// The search area of an uplift-Van calculation: a grid for each circle centre and the
    /// tangent lines.
    /// </summary>
    public class SlipPlaneUpliftVan
    {
        public SlipCircleGrid SlipPlaneLeftGrid { get; } = new SlipCircleGrid();
        public SlipCircleGrid SlipPlaneRightGrid { get; } = new SlipCircleGrid();
        public SlipCircleTangentLine SlipCircleTangentLine { get; } = new SlipCircleTangentLine();
    }
}
