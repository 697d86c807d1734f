/*
 * Gathers single-key lookups from many callers and resolves them in batches, each with one call to
 * a resolver delegate. Each caller queues its key, a completion source and its own token. A
 * long-running runner dequeues up to the maximum batch size, drops cancelled requests, groups the
 * rest by key, and completes every waiter from the resolver's returned pairs. The strict variant
 * fails keys absent from the results with KeyNotFoundException, while the plain one returns
 * default. BatchingService builds one batcher per registration and disposes them all concurrently
 * when the host stops.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Primitives;
using Daldatra.Shared.Primitives.Helpers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nito.Disposables;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Daldatra.Shared.Services;

public interface IOperationBatcher<in TKey, TValue> where TKey : IEquatable<TKey>
{
	Task<TValue> GetAsync(TKey key, CancellationToken token = default);
}

public interface IStrictOperationBatcher<in TKey, TValue> where TKey : IEquatable<TKey>
{
	Task<TValue> GetAsync(TKey key, CancellationToken token = default);
}

public readonly struct BatchingRegistrationOptions
{
	public BatchingRegistrationOptions()
	{
	}

	public int MaxBatchSize { get; init; } = 100;
}

internal sealed class OperationBatcher<TKey, TValue> : IOperationBatcher<TKey, TValue>, IStrictOperationBatcher<TKey, TValue>, IAsyncDisposable
	where TKey : IEquatable<TKey>
{
	private readonly string _operationName;
	private readonly ResolveValuesBatchedAsyncFunc<TKey, TValue> _resolve;
	private readonly int _maxBatchSize;
	private readonly bool _throwOnMissingKey;
	private readonly ILogger<OperationBatcher<TKey, TValue>> _logger;
	/// <summary>
	/// Each entry pairs the key with the caller's completion source and token; only the runner task
	/// reads it.
	/// </summary>
	private readonly SingleConsumerQueue<(TKey, TaskCompletionSource<TValue>, CancellationToken)> _queue = new();
	private readonly Task _runnerTask;
	/// <summary>
	/// Cancelled on dispose and passed to the resolver; after that, any request still queued is
	/// cancelled instead of resolved.
	/// </summary>
	private readonly CancellationTokenSource _cancellationTokenSource = new();
	private readonly IEqualityComparer<TKey> _keyComparer = EqualityComparer<TKey>.Default;

	public OperationBatcher(string operationName, ResolveValuesBatchedAsyncFunc<TKey, TValue> resolver, BatchingRegistrationOptions options, bool throwOnMissingKey, ILogger<OperationBatcher<TKey, TValue>> logger)
	{
		_operationName = operationName;
		_resolve = resolver;
		_throwOnMissingKey = throwOnMissingKey;
		// A default(BatchingRegistrationOptions) carries 0, which falls back to the declared default.
		_maxBatchSize = options.MaxBatchSize > 0 ? options.MaxBatchSize : new BatchingRegistrationOptions().MaxBatchSize;
		_logger = logger;
		// StartNew with an async lambda yields a Task<Task>, and Unwrap makes _runnerTask finish
		// only when RunAsync itself ends, which DisposeAsync relies on.
		_runnerTask = Task.Factory.StartNew(async () => await RunAsync(),
			_cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
	}

	/// <summary>
	/// The interface called does not change the behaviour; strictness comes only from the
	/// constructor flag. Continuations run asynchronously so that a caller's code does not run
	/// inline on the runner while it completes the other waiters.
	/// </summary>
	async Task<TValue> IOperationBatcher<TKey, TValue>.GetAsync(TKey key, CancellationToken token)
	{
		var resultTcs = new TaskCompletionSource<TValue>(TaskCreationOptions.RunContinuationsAsynchronously);
		_queue.Enqueue((key, resultTcs, token));
		return await resultTcs.Task;
	}

	async Task<TValue> IStrictOperationBatcher<TKey, TValue>.GetAsync(TKey key, CancellationToken token)
	{
		var resultTcs = new TaskCompletionSource<TValue>(TaskCreationOptions.RunContinuationsAsynchronously);
		_queue.Enqueue((key, resultTcs, token));
		return await resultTcs.Task;
	}

	private async Task RunAsync()
	{
		using var _ = _logger.BeginScope("`{OperationName}` OperationBatcher runner", _operationName);
		try
		{
			while (true)
			{
				// Not cancelled on dispose: the queue is drained to its end so every waiter is completed.
				var batch = await _queue.DequeueBatchAsync(_maxBatchSize, CancellationToken.None);

				// Duplicate keys in one batch share a single resolver lookup: three requests for
				// the same key become one key with three waiters.
				var waitersByKey = new Dictionary<TKey, List<TaskCompletionSource<TValue>>>(_keyComparer);
				foreach (var (key, tcs, perRequestCt) in batch)
				{
					var masterToken = _cancellationTokenSource.Token;
					// Once disposal has begun, leftover requests are cancelled with the batcher's
					// own token rather than resolved.
					if (masterToken.IsCancellationRequested)
					{
						tcs.TrySetCanceled(_cancellationTokenSource.Token);
						continue;
					}
					if (perRequestCt.IsCancellationRequested)
					{
						tcs.TrySetCanceled(perRequestCt);
						continue;
					}
					if (!waitersByKey.TryGetValue(key, out var waiters))
						waitersByKey[key] = waiters = new List<TaskCompletionSource<TValue>>();

					waiters.Add(tcs);
				}

				// If every request in the batch was cancelled, the resolver is not called at all.
				if (waitersByKey.Count == 0) continue; // All cancelled, skip this batch

				try
				{
					_logger.LogDebug("Running batch for {Count} keys", waitersByKey.Count);
					// The results are rebuilt with the same comparer used for grouping. A resolver
					// that returns a key twice makes ToDictionary throw, which lands in the catch
					// below and fails the whole batch.
					var results = (await _resolve(waitersByKey.Keys.ToList(), _cancellationTokenSource.Token))
						.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, _keyComparer);

					foreach (var (key, waiters) in waitersByKey)
					{
						using var __ = _logger.BeginScope("Key '{Key}' with {Waiters} waiters", key, waiters.Count);
						// Only keys that were requested are looked at, so any extra keys in the
						// results are ignored.
						if (results.TryGetValue(key, out var result))
						{
							_logger.LogDebug("Key found in batch results, setting result to {Result}", result);
							foreach (var tcs in waiters)
								tcs.TrySetResult(result);
						}
						else if (_throwOnMissingKey)
						{
							var exception = new KeyNotFoundException($"Key '{key}' was not found in the `{_operationName}` batch results.");
							_logger.LogDebug(exception, "Key not found and ThrowOnMissingKey is enabled, setting exception");
							foreach (var tcs in waiters)
								tcs.TrySetException(exception);
						}
						else
						{
							_logger.LogDebug("Key not found and ThrowOnMissingKey is disabled, setting default value");
							foreach (var tcs in waiters)
								tcs.TrySetResult(default!);
						}
					}
				}
				catch (Exception ex)
				{
					// An exception from the resolver or from building the dictionary fails every
					// waiter in the batch with that same exception instance.
					foreach (var (key, waiters) in waitersByKey)
					{
						using var __ = _logger.BeginScope("Key '{Key}' with {Waiters} waiters", key, waiters.Count);
						_logger.LogWarning(ex, "Batch resolver threw an exception, failing all waiters");
						foreach (var tcs in waiters)
							tcs.TrySetException(ex);
					}
				}
			}
		}
		catch (Exception ex) when (ex is ChannelClosedException or OperationCanceledException)
		{
			// Closure or cancellation ends the loop with an information log, and other errors are
			// logged as errors. Either way the exception is swallowed, so the runner task
			// completes without faulting and awaiting it in DisposeAsync does not throw.
			_logger.LogInformation(ex, "`{OperationName}` OperationBatcher runner is stopping", _operationName);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Unexpected error in `{OperationName}` OperationBatcher runner", _operationName);
		}
	}

	/// <summary>
	/// The order matters: cancel first so queued requests are cancelled, close the queue to new
	/// producers, wait for the runner to drain it, and only then dispose the token source and queue
	/// that the runner was using.
	/// </summary>
	public async ValueTask DisposeAsync()
	{
		await _cancellationTokenSource.CancelAsync();
		_queue.CloseForProducers();
		await _runnerTask;
		_cancellationTokenSource.Dispose();
		_queue.Dispose();
	}
}

public class BatchingService : IBatchingService, IHostedService
{
	/// <summary>
	/// Each key includes a new Ulid, so GetOrAdd always adds, and every registration gets its own
	/// batcher, even for the same key and value types.
	/// </summary>
	private readonly ConcurrentDictionary<string, IAsyncDisposable> _registry;
	private ILoggerFactory _loggerFactory;

	public BatchingService(ILoggerFactory loggerFactory)
	{
		_loggerFactory = loggerFactory;
		_registry = [];
	}

	public IOperationBatcher<TKey, TValue> RegisterBatchingResolver<TKey, TValue>(ResolveValuesBatchedAsyncFunc<TKey, TValue> resolver, BatchingRegistrationOptions registrationOptions = default) where TKey : IEquatable<TKey>
	{
		return (IOperationBatcher<TKey, TValue>)_registry.GetOrAdd(
			$"{typeof(TKey).Name}->{typeof(TValue).Name}_{Ulid.NewUlid()}",
			static (operationName, state) => new OperationBatcher<TKey, TValue>(operationName, state.Resolver, state.Options, false, state.LoggerFactory.CreateLogger<OperationBatcher<TKey, TValue>>()),
			(Resolver: resolver, Options: registrationOptions, LoggerFactory: _loggerFactory)
		);
	}

	public IStrictOperationBatcher<TKey, TValue> RegisterStrictBatchingResolver<TKey, TValue>(ResolveValuesBatchedAsyncFunc<TKey, TValue> resolver, BatchingRegistrationOptions registrationOptions = default) where TKey : IEquatable<TKey>
	{
		return (IStrictOperationBatcher<TKey, TValue>)_registry.GetOrAdd(
			$"{typeof(TKey).Name}->{typeof(TValue).Name}_{Ulid.NewUlid()}",
			static (operationName, state) => new OperationBatcher<TKey, TValue>(operationName, state.Resolver, state.Options, true, state.LoggerFactory.CreateLogger<OperationBatcher<TKey, TValue>>()),
			(Resolver: resolver, Options: registrationOptions, LoggerFactory: _loggerFactory)
		);
	}

	/// <summary>
	/// There is nothing to start here, since each batcher starts its runner when it is constructed.
	/// </summary>
	public Task StartAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}

	public async Task StopAsync(CancellationToken cancellationToken)
	{
		// All registered batchers are disposed concurrently, so the time taken is set by the
		// slowest one to drain rather than by the sum of all of them.
		await new CollectionAsyncDisposable(_registry.Values, AsyncDisposeFlags.ExecuteConcurrently).DisposeAsync();
		_registry.Clear();
	}
}
