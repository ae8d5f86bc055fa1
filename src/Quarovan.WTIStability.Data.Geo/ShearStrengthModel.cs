namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// How the shear strength of a soil is found.
    /// </summary>
    public enum ShearStrengthModel
    {
        Mohr,
        SHANSEP,
        CPhi,
        CuMeasured
    }
}
