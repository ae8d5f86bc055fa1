using System;
using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A named line through points, with a copy of those points for calculations.
    /// </summary>
    public class GeometryPointString
    {
        public string Name { get; set; }
        public List<GeometryPoint> Points { get; } = new List<GeometryPoint>();
        public List<Point2D> CalcPoints { get; } = new List<Point2D>();

        /// <summary>
        /// Rebuilds <see cref="CalcPoints"/> from <see cref="Points"/>.
        /// </summary>
        public void SyncCalcPoints()
        {
            CalcPoints.Clear();
            foreach (var point in Points)
            {
                CalcPoints.Add(new Point2D { X = point.X, Z = point.Z });
            }
        }

        /// <summary>
        /// Copies the coordinates of <see cref="CalcPoints"/> into the same objects of
        /// <see cref="Points"/>, index by index, for as many as both hold.
        /// </summary>
        public void SyncPoints()
        {
            for (int i = 0; i < Math.Min(Points.Count, CalcPoints.Count); i++)
            {
                Points[i].X = CalcPoints[i].X;
                Points[i].Z = CalcPoints[i].Z;
            }
        }
    }
}
