using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Failed portable device detection.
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
