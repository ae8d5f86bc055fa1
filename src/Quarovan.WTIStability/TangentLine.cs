namespace Quarovan.WTIStability
{
    /// <summary>
    /// The level of one tangent line.
    /// </summary>
    public class TangentLine
    {
        public double Height { get; set; }
    }
}
