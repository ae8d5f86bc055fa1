namespace Quarovan.WTIStability
{
    /// <summary>
    /// A circular slip plane.
    /// </summary>
    public class SlidingCircle : SlidingCurve
    {
    }
}
