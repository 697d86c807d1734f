/*
 * Tags a command module as the DISABLE_HIBERNATION command; it carries no settings.
 */
using System;

namespace Daldatra.Agent.Shared;

public abstract class ADisableHibernation : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.DISABLE_HIBERNATION;
}
