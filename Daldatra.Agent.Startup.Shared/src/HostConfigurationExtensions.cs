/*
 * Sets up the shared host for the agent processes: a Refit-generated backend client, layered
 * configuration, Serilog file logging alongside event log and console providers, and a set of
 * default device and platform singletons. AddSharedConfiguration must run before anything reads
 * LoggingOptions or AgentStartupOptions. It adds the configuration sources and also assigns the
 * global Log.Logger that AddSerilog forwards to. AddSharedServices uses TryAdd registrations, so
 * services a caller registered earlier are kept and repeated calls add nothing.
 */
namespace Daldatra.Agent.Startup.Shared;

using CommunityToolkit.Mvvm.Messaging;
using Configuration;
using Configuration.Options;
using Http;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Abstractions.Device.Timers;
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Native;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Daldatra.Shared.Extensions;
using Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.Options;
using Refit;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;
using System.IO.Abstractions;
using System.Net;
using System.Runtime.CompilerServices;
using Services;

public static class HostConfigurationExtensions
{
	/// <summary>
	/// Process-wide rather than per builder: once set, a second builder in the same process never
	/// gets AddServiceDefaults, even under Aspire.
	/// </summary>
	private static bool _serviceDefaultsAdded;

	public static IHostApplicationBuilder AddBackendApiClient( this IHostApplicationBuilder builder, Uri tormetixBackendBaseUrl )
	{
		// AddRefitClient registers IBackendApi through the HTTP client factory, so each resolved
		// client gets a configured HttpClient whose base address comes from the URL passed here
		// after ToHttpUri and GetOrigin.
		builder.Services
			.AddRefitClient<IBackendApi>()
			.ConfigureHttpClient(client => client.BaseAddress = tormetixBackendBaseUrl.ToHttpUri().GetOrigin());

		return builder;
	}
	public static IHostApplicationBuilder AddSharedConfiguration( this IHostApplicationBuilder builder, StartupMode startupMode )
	{
		// The custom lifetime handles start, stop and shutdown notifications only when the process
		// runs as a Windows service; console runs keep the default lifetime.
		if( WindowsServiceHelpers.IsWindowsService() )
		{
			builder.Services.AddSingleton<IHostLifetime, AgentServiceLifetime>();
		}

		// Settings files are looked up in the startup directory when one is known, otherwise
		// beside the application binaries; both JSON files are optional and reload on change.
		var settingsDirectory = SystemEnvironment.Instance.StartupDirectory ?? AppContext.BaseDirectory;
		var logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "DaldaTra", "Logs" );
		// Later sources override earlier ones: the environment JSON overrides the base JSON, then
		// DALDATRA_AGENT_ variables, then the in-memory log path, which always wins over any file
		// or variable value.
		var configuration = builder.Configuration
			.AddJsonFile( Path.Join( settingsDirectory, "appsettings.json" ), true, true )
			.AddJsonFile( Path.Join( settingsDirectory, $"appsettings.{builder.Environment.EnvironmentName}.json" ), true, true )
			.AddEnvironmentVariables( "DALDATRA_AGENT_" )
			.AddInMemoryCollection(
			[
				new KeyValuePair<string, string?>( "LoggingOptions:LogPath", logPath ),
			]);

		// Added after the log path source, so the startup mode passed in overrides any
		// AgentStartup:StartupMode from the JSON files or DALDATRA_AGENT_ variables.
		configuration.AddInMemoryCollection(
		[
			new KeyValuePair<string, string?>( "AgentStartup:StartupMode", startupMode.ToString() ),
		]);
		builder.Services.Configure<DeveloperOptions>( builder.Configuration.GetSection( "Developer" ) );
		builder.Services.Configure<AgentStartupOptions>( builder.Configuration.GetSection( "AgentStartup" ) );

		// Bound once at this point, so later configuration reloads do not move the directory used
		// by the Serilog logger built below.
		var loggingOptions = builder.Configuration.GetSection("LoggingOptions").Get<LoggingOptions>();
		if( string.IsNullOrWhiteSpace( loggingOptions?.LogPath ) )
			throw new InvalidOperationException($"{nameof(LoggingOptions)}.{nameof(LoggingOptions.LogPath)} must be set.");


		// Configure Serilog general settings
		Log.Logger = new LoggerConfiguration()
			.Enrich.FromLogContext()
			.Enrich.WithProcessName()
			.Enrich.WithProcessId()
			.Enrich.WithThreadId()
			.Enrich.With<AgentVersionEnricher>()
			.Enrich.WithProperty( "StartupMode", startupMode.ToString() )
			.MinimumLevel.Debug()
			.WriteTo.Map( "FromPipeHostPID", "", ( pipePid, wt ) =>
			{
				// Map keys sinks by the FromPipeHostPID property, defaulting to an empty string
				// when it is missing, so ordinary events go to Log.clef and events carrying a
				// non-blank value go to PSPipeHostLog.clef.
				var hasNoPipeHostPid = string.IsNullOrWhiteSpace( pipePid );

				// Files roll daily and also when one reaches 10,000,000 bytes, and both retention
				// limits apply: a file is removed once 31 newer files exist or once it is older
				// than 7 days, whichever comes first. shared is set because several mapped sinks,
				// one per distinct property value, can write to the same file, and
				// sinkMapCountLimit keeps at most two of them open.
				wt.File( new CompactJsonFormatter(),
						hasNoPipeHostPid
							? Path.Combine( loggingOptions.LogPath, "Log.clef" )
							: Path.Combine( loggingOptions.LogPath, "PSPipeHostLog.clef" ),
						rollingInterval: RollingInterval.Day,
						rollOnFileSizeLimit: true,
						retainedFileCountLimit: 31,
						fileSizeLimitBytes: 10_000_000,
						shared: true,
						retainedFileTimeLimit: TimeSpan.FromDays( 7 ),
						buffered: false
				);
			}, sinkMapCountLimit: 2 )
			.CreateLogger();

		// Serilog is added alongside the event log (Windows only) and console providers, so each
		// message goes to all three.
		builder.Logging.AddSerilog();
		if( OperatingSystem.IsWindows() ) builder.Logging.AddEventLog( eventLogSettings =>
		{
			// Configure the name of this event source, as it will be displayed using a tool such as Event Viewer.
			// This value defaults to .NET Runtime.
			eventLogSettings.SourceName = "DaldaTra";
		} );
		// UseUtcTimestamp makes the literal Z in the format string accurate, and scopes are
		// included so BeginScope values appear on each console line.
		builder.Logging.AddSimpleConsole( config =>
		{
			config.TimestampFormat = "yyyy-MM-ddTHH:mm:ss.fffffffZ";
			config.UseUtcTimestamp = true;
			config.IncludeScopes = true;
			config.ColorBehavior = LoggerColorBehavior.Enabled;
		} );
		return builder;
	}

	/// <summary>
	/// This is used just to add things like TimeProvider, IMessenger, etc. that are shared by our agents
	/// </summary>
	public static IHostApplicationBuilder AddSharedServices( this IHostApplicationBuilder builder )
	{
		var services = builder.Services;

		// Ensures AddServiceDefaults runs at most once per process, and only when the environment
		// reports Aspire.
		if( !_serviceDefaultsAdded )
		{
			_serviceDefaultsAdded = true;
			if( builder.Environment.IsAspire() )
			{
				builder.AddServiceDefaults();
			}
		}

		// TryAdd keeps any registration made before this call, so a specific agent or a test can
		// substitute an implementation by registering it first.
		services.TryAddSingleton<IFileSystemEx, FileSystemEx>();
		// if FileSystemEx is in the DI, it will be used as the IFileSystem implementation
		services.TryAddSingleton<IFileSystem>( sp => sp.GetRequiredService<IFileSystemEx>() );
		services.TryAddSingleton<IProcessManager, ProcessManager>();
		services.TryAddSingleton<ISystemEnvironment, SystemEnvironment>();
		services.TryAddSingleton( TimeProvider.System );
		services.TryAddSingleton<IAgentVersionProvider, AgentVersionProvider>();
		services.TryAddSingleton<IWebProxy, MitmSystemWebProxy>();
		services.TryAddSingleton<IElevationChecker, ElevationChecker>();
		services.TryAddSingleton<IPowerControl, PowerControl>();
		services.TryAddSingleton<IRegistryAccessor, RegistryAccessor>();
		services.TryAddSingleton<IRemoteRegistryProvider, RemoteRegistryProvider>();
		services.TryAddSingleton<IServiceController, ServiceControllerImpl>();
		services.TryAddSingleton<IWin32Interop, Win32Interop>();
		services.TryAddSingleton<IFileVersionProvider, FileVersionProvider>();
		services.TryAddSingleton<ITimerFactory, TimerFactory>();
		// Registering the static default means code that uses StrongReferenceMessenger.Default
		// directly and code that resolves IMessenger share one instance; it holds strong
		// references, so recipients stay alive until they unregister.
		services.TryAddSingleton<IMessenger>( StrongReferenceMessenger.Default );
		services.TryAddSingleton<IGlobalEventWaitProvider, GlobalEventWaitProvider>();
		services.TryAddSingleton<IGlobalSemaphoreProvider, GlobalSemaphoreProvider>();
		services.TryAddSingleton<IGlobalMutexProvider, GlobalMutexProvider>();
		services.TryAddSingleton<IDelayer, Delayer>();

		return builder;
	}
}
