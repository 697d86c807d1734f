namespace Daldatra.Shared.Abstractions.Device.Enums;

public enum SystemPlatform
{
    /// <summary>
    /// Unknown is the default value. Inserting a member renumbers every later one.
    /// </summary>
    Unknown = 0,
    Windows,
    Linux,
    MacOS,
    MacCatalyst,
    Android,
    IOS,
    Browser,
}
