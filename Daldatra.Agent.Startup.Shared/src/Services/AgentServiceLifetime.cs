/*
 * Extends the Windows service lifetime so that service start, stop and system shutdown are each
 * logged. Every override writes its log line first and then defers to the base implementation,
 * which performs the actual host start or stop handling.
 */
namespace Daldatra.Agent.Startup.Shared.Services;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

/// <summary>
/// Provides a Lifetime for the Agent running as a service.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform( "windows" )]
public class AgentServiceLifetime( ILogger<AgentServiceLifetime> logger, IHostEnvironment environment, IHostApplicationLifetime hostApplicationLifetime, ILoggerFactory loggerFactory, IOptions<HostOptions> hostOptions ) : WindowsServiceLifetime( environment, hostApplicationLifetime, loggerFactory, hostOptions )
{
	protected override void OnShutdown()
	{
		logger.LogInformation( "DaldaTra Agent is stopping due to a system shutdown." );
		base.OnShutdown();
	}

	protected override void OnStart( string[] args )
	{
		// Arguments are joined with commas, so a start with no arguments logs an empty pair of
		// backticks.
		logger.LogInformation( "DaldaTra Agent is starting as a Windows service: `{Args}`", string.Join( ", ", args ) );
		base.OnStart( args );
	}


	protected override void OnStop()
	{
		logger.LogInformation( "DaldaTra Agent is stopping." );
		base.OnStop();
	}
}
