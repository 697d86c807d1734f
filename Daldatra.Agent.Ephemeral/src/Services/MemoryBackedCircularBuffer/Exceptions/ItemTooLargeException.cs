/*
 * Declares an exception type with the usual three constructors: none, a message, or a message with
 * its inner exception.
 */
namespace Daldatra.Agent.Ephemeral.Services.MemoryBackedCircularBuffer.Exceptions;

public class ItemTooLargeException : Exception
{
    public ItemTooLargeException()
    {
    }

    public ItemTooLargeException(string message) : base(message)
    {
    }

    public ItemTooLargeException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
