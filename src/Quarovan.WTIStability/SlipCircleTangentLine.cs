using System.Collections.Generic;
using System.Linq;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// The levels of the tangent lines of slip circles, set by a top, a bottom and a count, or by
    /// the boundaries of the soil profile between top and bottom.
    /// </summary>
    public class SlipCircleTangentLine
    {
        public double TangentLineZTop { get; set; }
        public double TangentLineZBottom { get; set; }
        public int TangentLineNumber { get; set; }
        public bool AutomaticAtBoundaries { get; set; }
        public StabilityModel StabilityModel { get; set; }
        public List<TangentLine> BoundaryHeights { get; } = new List<TangentLine>();

        /// <summary>
        /// Rebuilds <see cref="BoundaryHeights"/>, highest first: with
        /// <see cref="AutomaticAtBoundaries"/>, one level at each distinct height of the soil
        /// profile's geometry points from bottom to top; otherwise
        /// <see cref="TangentLineNumber"/> levels evenly spaced from top to bottom, both included.
        /// </summary>
        public void UpdateBoundaries()
        {
            BoundaryHeights.Clear();
            IEnumerable<double> heights;
            if (AutomaticAtBoundaries)
            {
                heights = StabilityModel.SoilProfile.Geometry.Points.Select(p => p.Z)
                    .Where(z => z >= TangentLineZBottom && z <= TangentLineZTop).Distinct().OrderByDescending(z => z);
            }
            else
            {
                var spacing = TangentLineNumber > 1 ? (TangentLineZTop - TangentLineZBottom) / (TangentLineNumber - 1) : 0;
                heights = Enumerable.Range(0, TangentLineNumber).Select(i => TangentLineZTop - i * spacing);
            }
            BoundaryHeights.AddRange(heights.Select(height => new TangentLine { Height = height }));
        }
    }
}
