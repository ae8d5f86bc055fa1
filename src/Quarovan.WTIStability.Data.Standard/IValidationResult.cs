namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// One finding of the validation of a model.
    /// </summary>
    public interface IValidationResult
    {
        ValidationResultType MessageType { get; }
        string Text { get; }
    }
}
