using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Invalid operating system name; the parameterless constructor keeps Exception's default message.
/// </summary>
public class InvalidOperatingSystemNameException : Exception
{
    public InvalidOperatingSystemNameException()
    {
    }

    public InvalidOperatingSystemNameException(string message) : base(message)
    {
    }

    public InvalidOperatingSystemNameException(string message, Exception inner) : base(message, inner)
    {
    }
}
