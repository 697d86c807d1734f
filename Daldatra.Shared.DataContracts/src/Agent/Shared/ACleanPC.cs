/*
 * Tags a command module as the CLEAN_PC command; it carries no settings.
 */
using System;

namespace Daldatra.Agent.Shared;
public abstract class ACleanPC : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.CLEAN_PC;
}
