namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// A message that a calculation logged.
    /// </summary>
    public class LogMessage
    {
        public LogMessageType MessageType { get; set; }
        public string Message { get; set; }
    }
}
