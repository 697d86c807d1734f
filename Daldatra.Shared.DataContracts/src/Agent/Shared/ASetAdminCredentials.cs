using System;

namespace Daldatra.Agent.Shared;

/// <summary>
/// Username and password travel in plain properties alongside the HideUser flag.
/// </summary>
public abstract class ASetAdminCredentials : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.SET_LOCALADMINCREDENTIALS;

    public string Username { get; set; }
    public string Password { get; set; }
    public bool HideUser { get; set; }
}
