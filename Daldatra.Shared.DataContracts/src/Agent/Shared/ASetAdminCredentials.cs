/*
 * Tags a command module as the SET_LOCALADMINCREDENTIALS command and carries three settings: a
 * user name, a password and a HideUser flag.
 */
using System;

namespace Daldatra.Agent.Shared;

public abstract class ASetAdminCredentials : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.SET_LOCALADMINCREDENTIALS;

    public string Username { get; set; }
    public string Password { get; set; }
    public bool HideUser { get; set; }
}
