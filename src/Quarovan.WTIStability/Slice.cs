/*
 * Carries the values of one slice of a sliding curve as plain properties, with no logic. A
 * SlidingCurve keeps its slices in a list, in list order.
 */
namespace Quarovan.WTIStability
{
    /// <summary>
    /// One slice of a sliding curve: its corners, soil values, forces, stresses and pressures.
    /// </summary>
    public class Slice
    {
        /// <summary>
        /// The four corners make a quadrilateral; nothing here keeps the left X below the right X
        /// or the top above the bottom.
        /// </summary>
        public double TopLeftX { get; set; }
        public double TopLeftZ { get; set; }
        public double TopRightX { get; set; }
        public double TopRightZ { get; set; }
        public double BottomLeftX { get; set; }
        public double BottomLeftZ { get; set; }
        public double BottomRightX { get; set; }
        public double BottomRightZ { get; set; }
        public double Cohesion { get; set; }
        public double Phi { get; set; }
        public double PGrens { get; set; }
        public double OCR { get; set; }
        public double POP { get; set; }
        public double DegreeofConsolidationPorePressure { get; set; }
        public double PorePressureDueToDegreeOfConsolidationLoad { get; set; }
        public double Dilatancy { get; set; }
        public double ExternalLoad { get; set; }
        public double HydrostaticPorePressure { get; set; }
        /// <summary>
        /// The left and right forces each come as a magnitude, an angle and a Y value; none of
        /// these is derived from the others.
        /// </summary>
        public double LeftForce { get; set; }
        public double LeftForceAngle { get; set; }
        public double LeftForceY { get; set; }
        public double RightForce { get; set; }
        public double RightForceAngle { get; set; }
        public double RightForceY { get; set; }
        public double LoadStress { get; set; }
        public double NormalStress { get; set; }
        public double PoreOnSurface { get; set; }
        public double HPoreOnSurface { get; set; }
        public double VPoreOnSurface { get; set; }
        public double PiezometricPorePressure { get; set; }
        public double EffectiveStress { get; set; }
        /// <summary>
        /// EffectiveStressDaily sits beside EffectiveStress and nothing ties the two, just as the
        /// calculation result keeps a daily waternet beside the normal one.
        /// </summary>
        public double EffectiveStressDaily { get; set; }
        public double ExcessPorePressure { get; set; }
        public double ShearStress { get; set; }
        public double SoilStress { get; set; }
        public double TotalPorePressure { get; set; }
        public double TotalStress { get; set; }
        /// <summary>
        /// The weight is stored as given and is not computed from the corners or the soil values.
        /// </summary>
        public double Weight { get; set; }
    }
}
