using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Services;

/// <summary>
/// Base class for implementing a critical <see cref="IHostedService"/>.
/// A critical service stops the application if the service's <see cref="ExecuteAsync"/>
/// completes or fails with an exception.
/// <br/>
/// Adapted from the <see href="https://github.com/dotnet/aspnetcore/blob/main/src/Hosting/Abstractions/src/BackgroundService.cs">original dotnet base background service</see>
/// </summary>
public abstract class CriticalService : BackgroundService
{
	private CancellationTokenSource? _stoppingCts;
	private readonly ILogger _logger;

	protected CriticalService(ILogger logger)
	{
		_logger = logger;
	}

	public override Task ExecuteTask => _executeTask!;

	protected virtual void LogException(Exception ex)
	{
		_logger.LogCritical(ex, "Critical service failed. Stopping application");
	}

	protected virtual void LogCompletion()
	{
		_logger.LogCritical("Critical service ran to completion. Stopping application");
	}

	private Task? _executeTask;
	public override Task StartAsync(CancellationToken cancellationToken)
	{
		// Linking lets both the start token and StopAsync cancel the service.
		_stoppingCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		// Store the task we're executing
		_executeTask = Task.Run(() => MonitorExecuteTaskForCompletion(_stoppingCts.Token), _stoppingCts.Token);
		return Task.CompletedTask;
	}

	private async Task MonitorExecuteTaskForCompletion(CancellationToken stoppingToken)
	{
		try
		{
			_logger.LogInformation("Starting service");
			// Call the original ExecuteAsync
			await ExecuteAsync(stoppingToken);
		}
		catch (Exception) when (stoppingToken.IsCancellationRequested) { /* ignore, means the host is shutting down */ }
		catch (Exception ex)
		{
			LogException(ex);
			throw;
		}

		// Returning without a stop request counts as a failure, so the service faults and the host
		// is stopped.
		if (!stoppingToken.IsCancellationRequested)
		{
			LogCompletion();
			throw new InvalidOperationException($"Critical service `{GetType().Name}` completed unexpectedly.");
		}
	}

	public override async Task StopAsync(CancellationToken cancellationToken)
	{
		// Stop called without start
		if (_executeTask is null) return;

		// Waiting is bounded by the stop token and exceptions are suppressed so a faulted service
		// does not make stop throw.
		await _stoppingCts!.CancelAsync().ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

		// Wait for the service to stop
		await _executeTask.WaitAsync(cancellationToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

		// Dispose cts
		_stoppingCts.Dispose();
	}
}
