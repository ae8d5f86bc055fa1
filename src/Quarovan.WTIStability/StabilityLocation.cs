/*
 * Extends Location with water levels, drainage, phreatic-line offsets, heads and leakage lengths
 * as plain properties. StabilityModel holds two of these, Location and LocationDaily, and both are
 * null until set. The example sets only WaternetCreationMode and WaterLevelRiver, so every other
 * value stays at zero, false or ClayDikeOnClay.
 */
using Quarovan.WaternetCreator;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// A location with the water levels, drainage and offsets from which its waternet is made.
    /// </summary>
    public class StabilityLocation : Location
    {
        public DikeSoilScenario DikeSoilScenario { get; set; }
        public double WaterLevelRiver { get; set; }
        public double WaterLevelRiverAverage { get; set; }
        public double WaterLevelRiverLow { get; set; }
        public double WaterLevelPolder { get; set; }
        public bool DrainageConstructionPresent { get; set; }
        /// <summary>
        /// The drainage coordinates are stored whatever DrainageConstructionPresent says; nothing
        /// here clears them when it is false.
        /// </summary>
        public double XCoordMiddleDrainageConstruction { get; set; }
        public double ZCoordMiddleDrainageConstruction { get; set; }
        public double MinimumLevelPhreaticLineAtDikeTopRiver { get; set; }
        public double MinimumLevelPhreaticLineAtDikeTopPolder { get; set; }
        /// <summary>
        /// This is only a flag next to the four offsets below; nothing in this class replaces the
        /// offsets when it is set.
        /// </summary>
        public bool UseDefaultOffsets { get; set; }
        public double PlLineOffsetBelowPointBRingtoetsWti2017 { get; set; }
        public double PlLineOffsetBelowDikeTopAtPolder { get; set; }
        public double PlLineOffsetBelowShoulderBaseInside { get; set; }
        public double PlLineOffsetBelowDikeToeAtPolder { get; set; }
        public double HeadInPlLine2Outwards { get; set; }
        public double HeadInPlLine2Inwards { get; set; }
        public double HeadInPlLine3 { get; set; }
        public double HeadInPlLine4 { get; set; }
        public bool AdjustPl3And4ForUplift { get; set; }
        public double PenetrationLength { get; set; }
        public double LeakageLengthOutwardsPl3 { get; set; }
        public double LeakageLengthInwardsPl3 { get; set; }
        public double LeakageLengthOutwardsPl4 { get; set; }
        public double LeakageLengthInwardsPl4 { get; set; }
    }
}
