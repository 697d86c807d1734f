/*
 * Tags a command module as the INSTALL_SOLRANEXBUNDLE command and carries the URI to download the
 * bundle from.
 */
using System;

namespace Daldatra.Agent.Shared;

public abstract class AInstallSolraNexBundle : ICommandModule
{
    public CommandModuleType Type => CommandModuleType.INSTALL_SOLRANEXBUNDLE;
    public string BundleDownloadUri { get; set; }
}
