namespace Quarovan.WTIStability
{
    /// <summary>
    /// A slip plane of free form.
    /// </summary>
    public class SlidingPlane : SlidingCurve
    {
    }
}
