namespace Quarovan.WaternetCreator
{
    /// <summary>
    /// The soil of the dike body and of the subsoil at a location.
    /// </summary>
    public enum DikeSoilScenario
    {
        ClayDikeOnClay,
        SandDikeOnClay,
        ClayDikeOnSand,
        SandDikeOnSand
    }
}
