/*
 * Declares a hosted service that accepts resolver delegates and returns a batcher for each
 * registration. Each resolver gets a list of keys and a cancellation token, and returns its
 * resolved key/value pairs as a collection.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using Daldatra.Shared.Primitives.Collections;
using Daldatra.Shared.Telemetry;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Nito.Disposables;

namespace Daldatra.Shared.Services;

public delegate Task<ICollection<KeyValuePair<TKey, TValue>>> ResolveValuesBatchedAsyncFunc<TKey, TValue>(IReadOnlyList<TKey> keys, CancellationToken cancellationToken);

public interface IBatchingService : IHostedService
{
    /// <summary>
    /// When options are omitted, they are default(BatchingRegistrationOptions). Both methods
    /// require a TKey that implements IEquatable&lt;TKey&gt;.
    /// </summary>
    IOperationBatcher<TKey, TValue> RegisterBatchingResolver<TKey, TValue>(ResolveValuesBatchedAsyncFunc<TKey, TValue> resolver, BatchingRegistrationOptions options = default) where TKey : IEquatable<TKey>;
    IStrictOperationBatcher<TKey, TValue> RegisterStrictBatchingResolver<TKey, TValue>(ResolveValuesBatchedAsyncFunc<TKey, TValue> resolver, BatchingRegistrationOptions options = default) where TKey : IEquatable<TKey>;
}
