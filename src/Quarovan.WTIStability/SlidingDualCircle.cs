/*
 * Holds an uplift-Van slip plane: the centres of its two circles as points, with their radii,
 * forces and moments, and the slices from SlidingCurve. The centre X and Y properties read live
 * from the two points, whose instances cannot be replaced; their coordinates are set in place.
 */
using Quarovan.WTIStability.Data.Geo;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// An uplift-Van slip plane: an active and a passive circle joined by a horizontal part,
    /// with the forces and moments on it.
    /// </summary>
    public class SlidingDualCircle : SlidingCurve
    {
        public Point2D ActiveCircle { get; } = new Point2D();
        public Point2D PassiveCircle { get; } = new Point2D();
        public double ActiveCircleCenterX => ActiveCircle.X;
        /// <summary>
        /// The Y of each centre is the point's Z, the vertical coordinate of the cross section.
        /// </summary>
        public double ActiveCircleCenterY => ActiveCircle.Z;
        public double PassiveCircleCenterX => PassiveCircle.X;
        public double PassiveCircleCenterY => PassiveCircle.Z;
        public double ActiveRadius { get; set; }
        public double PassiveRadius { get; set; }
        public double HorizontalForce0 { get; set; }
        public double ActiveForce0 { get; set; }
        public double PassiveForce0 { get; set; }
        public double HorizontalForce { get; set; }
        public double ActiveForce { get; set; }
        public double PassiveForce { get; set; }
        public double DrivingMomentActive { get; set; }
        public double DrivingMomentPassive { get; set; }
        public double ResistingMomentActive { get; set; }
        public double ResistingMomentPassive { get; set; }
        public bool LeftCircleIsActive { get; set; }
    }
}
