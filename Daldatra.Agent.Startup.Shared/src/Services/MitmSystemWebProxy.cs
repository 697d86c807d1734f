/*
 * Wraps the system proxy so that proxy selection, bypass checks and proxy credentials for wss URIs
 * are resolved as if the URI used https; MitmUriModifier swaps the scheme prefix before each
 * lookup. Each call also queries the unmodified URI, only so the log entry can show both results.
 * That entry is written at Information level on every lookup. The credentials handed out wrap the
 * system proxy's credentials as they were at construction.
 */
namespace Daldatra.Agent.Startup.Shared.Services;

using System.Net;
using System.Reflection;
using Microsoft.Extensions.Logging;

public class MitmSystemWebProxy : IWebProxy
{
	public MitmSystemWebProxy( ILoggerFactory loggerFactory )
	{
		_originalWebProxy = WebRequest.GetSystemWebProxy();
		_logger = loggerFactory.CreateLogger<MitmSystemWebProxy>();
		_modifiedCredentials = new MitmCredentials( loggerFactory.CreateLogger<MitmCredentials>(), _originalWebProxy.Credentials );
	}

	/// <summary>
	/// The getter always returns the wrapper and assignments are discarded, so callers cannot
	/// replace the proxy credentials.
	/// </summary>
	public ICredentials? Credentials
	{
		get => _modifiedCredentials;
		set { } //solely added to comply with the IWebProxy interface, as we will not be using a custom implementation for now
	}

	public Uri? GetProxy( Uri destination )
	{
		var interceptedUrl = MitmUriModifier.InterceptAndModifyUriIfRequired( destination );
		// Only target is returned; origTarget is computed for the log line alone.
		var origTarget = _originalWebProxy.GetProxy( destination );
		var target = _originalWebProxy.GetProxy( interceptedUrl );

		_logger.LogInformation( "{ClassName} {MethodName} invoked for '{Destination}' (proxies to: '{OriginalTarget}') was re-written to '{NewTarget}' (proxies to: '{Result}')",
						 nameof(MitmSystemWebProxy),
						 MethodBase.GetCurrentMethod(),
						 destination,
						 origTarget,
						 interceptedUrl,
						 target );

		return target;
	}

	public bool IsBypassed( Uri host )
	{
		var interceptedUrl = MitmUriModifier.InterceptAndModifyUriIfRequired( host );
		var origTargetBypassed = _originalWebProxy.IsBypassed( host );
		// The result reflects the rewritten URI, so a wss host is matched against the bypass list
		// exactly as its https equivalent would be.
		var targetBypassed = _originalWebProxy.IsBypassed( interceptedUrl );

		_logger.LogInformation( "{ClassName} {MethodName} invoked for '{Host}' (IsBypassed?: '{OriginalResult}') was re-written to '{NewTarget}' (IsBypassed?: '{Result}')",
						 nameof(MitmSystemWebProxy),
						 MethodBase.GetCurrentMethod(),
						 host,
						 origTargetBypassed,
						 interceptedUrl,
						 targetBypassed );

		return targetBypassed;
	}

	private readonly ICredentials _modifiedCredentials;
	private readonly IWebProxy _originalWebProxy;
	private readonly ILogger _logger;
}

public class MitmCredentials( ILogger<MitmCredentials> logger, ICredentials? creds ) : ICredentials
{
	private readonly ILogger<MitmCredentials> _logger = logger;
	private readonly ICredentials? _originalCredentials = creds;

	/// <summary>
	/// With no system credentials, both lookups yield null and null is returned; otherwise the
	/// credential chosen for the rewritten https URI is returned.
	/// </summary>
	public NetworkCredential? GetCredential( Uri uri, string authType )
	{
		var interceptedUrl = MitmUriModifier.InterceptAndModifyUriIfRequired( uri );
		var origCreds = _originalCredentials?.GetCredential( uri, authType );
		var newCreds = _originalCredentials?.GetCredential( interceptedUrl, authType );

		_logger.LogInformation( "{ClassName} {MethodName} invoked for '{Uri}' [authType: {AuthType}] (credentials: '{OriginalResult}') was re-written to '{NewTarget}' (credentials: '{Result}')",
								nameof(MitmCredentials),
								MethodBase.GetCurrentMethod(),
								uri,
								authType,
								origCreds,
								interceptedUrl,
								newCreds );

		return newCreds;
	}
}

public static class MitmUriModifier
{
	public static Uri InterceptAndModifyUriIfRequired( Uri destination )
	{
		if( destination.OriginalString.StartsWith( "wss" ) )
		{
			var httpsUrl = "https" + destination.OriginalString.Substring( 3 );
			destination = new Uri( httpsUrl );
		}

		return destination;
	}
}
