namespace Quarovan.WTIStability
{
    /// <summary>
    /// The limits on slip planes: their smallest depth and length and where they may enter.
    /// </summary>
    public class SlipPlaneConstraints
    {
        public double SlipPlaneMinDepth { get; set; }
        public double SlipPlaneMinLength { get; set; }
        public bool CreateZones { get; set; }
        public bool AutomaticForbiddenZones { get; set; }
        public double XEntryMin { get; set; }
        public double XEntryMax { get; set; }
    }
}
