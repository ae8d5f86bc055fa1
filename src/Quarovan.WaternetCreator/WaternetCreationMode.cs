namespace Quarovan.WaternetCreator
{
    /// <summary>
    /// How the waternet of a location is made.
    /// </summary>
    public enum WaternetCreationMode
    {
        Automatic,
        BackwardsCompatible,
        Manual
    }
}
