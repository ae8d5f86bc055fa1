namespace Quarovan.WTIStability
{
    /// <summary>
    /// The side of the dike towards which the slope fails.
    /// </summary>
    public enum GridOrientation
    {
        Inwards,
        Outwards
    }
}
