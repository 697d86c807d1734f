/*
 * Tags a command module as the INSTALL_AUTOMATEAGENT command and carries two string settings for
 * it: AutomateServerUri and LocationID.
 */
using System;

namespace Daldatra.Agent.Shared
{
    public abstract class AInstallAutomateAgent : ICommandModule
    {
        public CommandModuleType Type => CommandModuleType.INSTALL_AUTOMATEAGENT;
        public string AutomateServerUri { get; set; }
        public string LocationID { get; set; }
    }
}
