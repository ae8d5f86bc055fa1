namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// The severity of an <see cref="IValidationResult"/>.
    /// </summary>
    public enum ValidationResultType
    {
        Info,
        Warning,
        Error
    }
}
