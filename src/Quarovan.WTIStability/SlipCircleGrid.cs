namespace Quarovan.WTIStability
{
    /// <summary>
    /// A rectangular grid of circle centres.
    /// </summary>
    public class SlipCircleGrid
    {
        public double GridXLeft { get; set; }
        public double GridXRight { get; set; }
        public double GridZTop { get; set; }
        public double GridZBottom { get; set; }
        public int GridXNumber { get; set; }
        public int GridZNumber { get; set; }
    }
}
