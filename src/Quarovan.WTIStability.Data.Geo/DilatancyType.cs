namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The dilatancy angle of a soil, relative to its friction angle.
    /// </summary>
    public enum DilatancyType
    {
        Zero,
        Phi,
        MinusPhi
    }
}
