using System.Collections.Generic;

namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// The water pressures in a cross section: a phreatic line, head lines and waternet lines.
    /// </summary>
    public class Waternet
    {
        public string Name { get; set; } = "Waternet";
        public PhreaticLine PhreaticLine { get; set; }
        public List<HeadLine> HeadLineList { get; } = new List<HeadLine>();
        public List<WaternetLine> WaternetLineList { get; } = new List<WaternetLine>();
        public double UnitWeight { get; set; }
        public bool IsGenerated { get; set; }
    }
}
