using System.Collections.Generic;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// A slip plane found by a calculation, cut into slices.
    /// </summary>
    public class SlidingCurve
    {
        public List<Slice> Slices { get; } = new List<Slice>();
    }
}
