using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Failed portable install detection; passing the causing exception as inner preserves it.
/// </summary>
public class InvalidPortableDetectionException : Exception
{
    public InvalidPortableDetectionException()
    {
    }

    public InvalidPortableDetectionException(string message) : base(message)
    {
    }

    public InvalidPortableDetectionException(string message, Exception inner) : base(message, inner)
    {
    }
}
