using Quarovan.WTIStability.Data.Geo;

namespace Quarovan.WTIStability
{
    /// <summary>
    /// The waternets of a model: the one for normal conditions, and the one for daily conditions
    /// (null until set).
    /// </summary>
    public class GeotechnicsData
    {
        public Waternet CurrentWaternet { get; set; } = new Waternet();
        public Waternet CurrentWaternetDaily { get; set; }
    }
}
