/*
 * Reads the version resource of the agent startup executable through injected file-version and
 * environment abstractions. It returns the version in two forms: a System.Version that never
 * fails, and a semantic version wrapped in an OpResult that reports failures instead of
 * substituting a default.
 */
namespace Daldatra.Agent.Startup.Shared.Services;

using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.JsonConverters;
using Daldatra.Shared.Primitives;
using Logging;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;

public interface IAgentVersionProvider
{
	/// <summary>
	/// Gets the File Version of the agent executable. This is ironically not guaranteed to be valid semver
	/// </summary>
	Version GetAgentFileVersion();

	OpResult<SemanticVersion> GetAgentVersion();
}

public class AgentVersionProvider( ISystemEnvironment environment, IFileVersionProvider fileVersionProvider, ILogger<AgentVersionProvider> logger ) : IAgentVersionProvider
{
	private readonly IFileVersionProvider _fileVersionProvider = fileVersionProvider;
	private readonly ISystemEnvironment _environment = environment;
	private readonly ILogger<AgentVersionProvider> _logger = logger;

	public Version GetAgentFileVersion()
	{
		try
		{
			var fileVersion = _fileVersionProvider.GetFileVersionInfo( _environment.StartupExe );
			return Version.TryParse( fileVersion.FileVersion, out var version ) ? version : new Version( 1, 0, 0 );
		}
		catch( Exception ex )
		{
			_logger.LogError( ex, "Failed to get agent file version." );
			return new Version( 1, 0, 0 );
		}
	}

	/// <summary>
	/// Has three failure paths: a blank version string fails without a log entry, an unparsable one
	/// is logged as a warning, and an exception is logged and carried into the result.
	/// </summary>
	public OpResult<SemanticVersion> GetAgentVersion()
	{
		try
		{
			var fileVersion = _fileVersionProvider.GetFileVersionInfo( _environment.StartupExe ).FileVersion;
			if( string.IsNullOrWhiteSpace( fileVersion ) )
			{
				return OpResult.Fail<SemanticVersion>( "Failed to get agent file version." );
			}
			var parsedVersion = SemanticVersionParser.ParseVersionString(fileVersion);
			if( parsedVersion is null )
			{
				_logger.LogWarning( "Failed to parse agent file version: {fileVersion}", fileVersion );
				return OpResult.Fail<SemanticVersion>( "Failed to parse agent file version." );
			}

			return OpResult.Ok( parsedVersion );
		}
		catch( Exception ex )
		{
			_logger.LogError( ex, "Error while getting agent version." );
			return OpResult.Fail<SemanticVersion>( ex );
		}
	}
}
