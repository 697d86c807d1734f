namespace Daldatra.Shared.Primitives;

/// <summary>
///     Exception thrown when an operation has failed but the context no longer exists to handle the error
/// </summary>
public class OperationFailedException : Exception
{
    private readonly string _message;

    public OperationFailedException(string message)
    {
        _message = message;
    }

    /// <summary>
    /// Message is overridden, so the base class's default text never appears.
    /// </summary>
    public override string Message => _message;
}
