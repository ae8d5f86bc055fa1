namespace Quarovan.WTIStability
{
    /// <summary>
    /// The settings of the slip circles of a model.
    /// </summary>
    public class SlipCircle
    {
        public bool Auto { get; set; }
    }
}
