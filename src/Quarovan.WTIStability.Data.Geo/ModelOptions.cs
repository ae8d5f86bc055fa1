namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The method of a stability calculation.
    /// </summary>
    public enum ModelOptions
    {
        BishopBruteForce,
        SpencerGenetic,
        UpliftVan,
        SpencerGeneticPlane
    }
}
