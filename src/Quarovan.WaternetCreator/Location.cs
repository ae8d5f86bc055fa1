namespace Quarovan.WaternetCreator
{
    /// <summary>
    /// A location for which a waternet is made, and how that waternet is made.
    /// </summary>
    public class Location
    {
        public WaternetCreationMode WaternetCreationMode { get; set; }
    }
}
