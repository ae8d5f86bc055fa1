namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The part of the dike that a <see cref="CharacteristicPoint"/> marks.
    /// </summary>
    public enum CharacteristicPointType
    {
        SurfaceLevelOutside,
        DikeToeAtRiver,
        DikeTopAtRiver,
        DikeTopAtPolder,
        DikeToeAtPolder,
        SurfaceLevelInside
    }
}
