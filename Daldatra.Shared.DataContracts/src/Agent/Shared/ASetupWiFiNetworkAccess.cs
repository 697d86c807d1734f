/*
 * Tags a command module as the SET_WIFINETWORKCREDENTIALS command and carries three settings: an
 * SSID, a key and an IsOpen flag.
 */
using System;

namespace Daldatra.Agent.Shared;

public abstract class ASetupWiFiNetworkAccess : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.SET_WIFINETWORKCREDENTIALS;

    public string SSID { get; set; }
    public string Key { get; set; }
    public bool IsOpen { get; set; }
}
