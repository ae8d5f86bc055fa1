namespace Quarovan.WTIStability
{
    /// <summary>
    /// Where slip planes are searched for between the upper and lower Spencer slip planes.
    /// </summary>
    public enum SlipPlanePosition
    {
        High,
        Low
    }
}
