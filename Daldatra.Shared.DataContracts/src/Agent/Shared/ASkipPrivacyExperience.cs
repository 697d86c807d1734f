/*
 * Tags a command module as the SKIP_PRIVACY_EXPERIENCE command; it carries no settings.
 */
using System;

namespace Daldatra.Agent.Shared;

public abstract class ASkipPrivacyExperience : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.SKIP_PRIVACY_EXPERIENCE;
}
