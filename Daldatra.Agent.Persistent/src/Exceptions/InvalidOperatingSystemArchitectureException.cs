using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Invalid processor architecture; every constructor forwards message and inner cause unchanged to
/// Exception.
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
