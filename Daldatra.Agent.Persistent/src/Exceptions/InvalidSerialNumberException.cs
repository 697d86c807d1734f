using System;

namespace Daldatra.Agent.Persistent.Exceptions;

/// <summary>
/// Invalid hardware serial number.
/// </summary>
[Serializable]
public class InvalidSerialNumberException : Exception
{
    public InvalidSerialNumberException()
    {
    }

    public InvalidSerialNumberException(string message) : base(message)
    {
    }

    public InvalidSerialNumberException(string message, Exception inner) : base(message, inner)
    {
    }
}
