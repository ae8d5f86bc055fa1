using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The soils that a model uses.
    /// </summary>
    public class SoilModel
    {
        public List<Soil> Soils { get; } = new List<Soil>();
    }
}
