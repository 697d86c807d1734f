using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Invalid operating system name.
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
