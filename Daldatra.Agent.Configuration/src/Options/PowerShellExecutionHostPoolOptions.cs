/*
 * Adds only a section key constant to the object pool options it inherits.
 */
using Daldatra.Shared.Services;

namespace Daldatra.Agent.Configuration.Options;
public class PowerShellExecutionHostPoolOptions : ObjectPoolOptions
{
    public const string SectionKey = "PowerShellExecutionHostPool";
}
