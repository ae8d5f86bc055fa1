/*
 * Holds the settings of the genetic search as plain properties with no checks. A new
 * StabilityModel creates this object with every value at zero.
 */
namespace Quarovan.WTIStability.Levenberg
{
    /// <summary>
    /// Settings of the genetic search for the critical slip plane.
    /// </summary>
    public class GeneticAlgorithmOptions
    {
        public int EliteCount { get; set; }
        public int PopulationCount { get; set; }
        public int GenerationCount { get; set; }
        public double MutationRate { get; set; }
        public double CrossOverScatterFraction { get; set; }
        /// <summary>
        /// The three cross-over fractions are separate values, as are the three mutation fractions;
        /// nothing here makes either set add up to one.
        /// </summary>
        public double CrossOverSinglePointFraction { get; set; }
        public double CrossOverDoublePointFraction { get; set; }
        public double MutationJumpFraction { get; set; }
        public double MutationCreepFraction { get; set; }
        public double MutationInverseFraction { get; set; }
        public double MutationCreepReduction { get; set; }
        public int Seed { get; set; }
    }
}
