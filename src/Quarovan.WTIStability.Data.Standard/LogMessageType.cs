namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// The severity of a <see cref="LogMessage"/>.
    /// </summary>
    public enum LogMessageType
    {
        Info,
        Warning,
        Error
    }
}
