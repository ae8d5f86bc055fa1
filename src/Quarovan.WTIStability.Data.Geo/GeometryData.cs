using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The geometry of a soil profile: points, curves between them, loops of curves and surfaces
    /// bounded by loops.
    /// </summary>
    public class GeometryData
    {
        public List<Point2D> Points { get; } = new List<Point2D>();
        public List<GeometryCurve> Curves { get; } = new List<GeometryCurve>();
        public List<GeometryLoop> Loops { get; } = new List<GeometryLoop>();
        public List<GeometrySurface> Surfaces { get; } = new List<GeometrySurface>();
        public double Left { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        /// <summary>
        /// Adds every outer and inner loop of the surfaces that <see cref="Loops"/> lacks, each once.
        /// </summary>
        public void SynchronizeLoops()
        {
            foreach (var surface in Surfaces)
            {
                var surfaceLoops = new List<GeometryLoop> { surface.OuterLoop };
                surfaceLoops.AddRange(surface.InnerLoops);
                foreach (var loop in surfaceLoops)
                {
                    if (!Loops.Contains(loop))
                    {
                        Loops.Add(loop);
                    }
                }
            }
        }
    }
}
