/*
 * Holds one soil's weights and strength values as plain properties with no logic. The example sets
 * only Name, both weights, Cohesion, FrictionAngle and ShearStrengthModel; the rest keep their
 * defaults.
 */
namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A soil with its weights and shear strength parameters.
    /// </summary>
    public class Soil
    {
        public string Name { get; set; }
        public double AbovePhreaticLevel { get; set; }
        public double BelowPhreaticLevel { get; set; }
        /// <summary>
        /// Defaults to Zero, the first member of DilatancyType.
        /// </summary>
        public DilatancyType DilatancyType { get; set; }
        public double Cohesion { get; set; }
        public double FrictionAngle { get; set; }
        public bool UsePop { get; set; }
        public double PoP { get; set; }
        public double RatioCuPc { get; set; }
        public double StrengthIncreaseExponent { get; set; }
        public double Ocr { get; set; }
        public ShearStrengthModel ShearStrengthModel { get; set; }
    }
}
