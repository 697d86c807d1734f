/*
 * Stamps every Serilog event with the agent executable's file version under AgentVersion; the
 * value is read once per process, when the type initializes.
 */
namespace Daldatra.Agent.Startup.Shared.Logging;

using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

internal class AgentVersionEnricher : ILogEventEnricher
{
	public const string AgentVersionPropertyName = "AgentVersion";
	private static readonly string _agentVersion = GetAgentFileVersion();

	public void Enrich( LogEvent logEvent, ILogEventPropertyFactory propertyFactory )
	{
		var agentProperty = propertyFactory.CreateProperty( AgentVersionPropertyName, _agentVersion );
		// don't override anything already written to the event with that name
		logEvent.AddPropertyIfAbsent( agentProperty );
	}

	/// <summary>
	/// Falls back to 1.0.0 when the process path is blank, when the file has no version string, or
	/// when reading it throws for any reason.
	/// </summary>
	private static string GetAgentFileVersion()
	{
		try
		{
			return string.IsNullOrWhiteSpace( Environment.ProcessPath )
				? "1.0.0"
				: FileVersionInfo.GetVersionInfo( Environment.ProcessPath ).FileVersion ?? "1.0.0";
		}
		catch { return "1.0.0"; }
	}
}
