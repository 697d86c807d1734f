using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Invalid operating system architecture.
/// </summary>
public class InvalidOperatingSystemArchitectureException : Exception
{
    public InvalidOperatingSystemArchitectureException()
    {
    }

    public InvalidOperatingSystemArchitectureException(string message) : base(message)
    {
    }

    public InvalidOperatingSystemArchitectureException(string message, Exception inner) : base(message, inner)
    {
    }
}
