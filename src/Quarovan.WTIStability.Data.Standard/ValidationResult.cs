namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// A validation finding as read back from XML.
    /// </summary>
    public class ValidationResult : IValidationResult
    {
        public ValidationResultType MessageType { get; set; }
        public string Text { get; set; }
    }
}
