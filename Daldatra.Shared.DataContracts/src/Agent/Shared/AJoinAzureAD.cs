/*
 * Tags a command module as the JOIN_AZURE_AD command and carries its BPRT value as a string.
 */
using System;
namespace Daldatra.Agent.Shared;


public abstract class AJoinAzureAD : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.JOIN_AZURE_AD;

    public string BPRT { get; set; }
}
