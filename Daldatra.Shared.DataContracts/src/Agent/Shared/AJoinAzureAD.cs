using System;
namespace Daldatra.Agent.Shared;


/// <summary>
/// BPRT is passed as an opaque string; nothing here checks it.
/// </summary>
public abstract class AJoinAzureAD : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.JOIN_AZURE_AD;

    public string BPRT { get; set; }
}
