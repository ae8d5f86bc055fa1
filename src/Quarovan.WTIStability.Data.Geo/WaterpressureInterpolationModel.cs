namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// How water pressures in a soil layer are found between its boundaries.
    /// </summary>
    public enum WaterpressureInterpolationModel
    {
        Linear,
        Hydrostatic
    }
}
