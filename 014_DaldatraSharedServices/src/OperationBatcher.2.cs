using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Nito.Disposables;

namespace Daldatra.Shared.Services;

public interface IOperationBatcher<in TKey, TValue> where TKey : IEquatable<TKey>
{
    /// <summary>
    /// Single-key lookup served through a batched resolver call.
    /// </summary>
    Task<TValue> GetAsync(TKey key, CancellationToken token = default);
}

/// <summary>
/// Same shape as IOperationBatcher, kept as a separate type so strict registrations cannot be used
/// in its place.
/// </summary>
public interface IStrictOperationBatcher<in TKey, TValue> where TKey : IEquatable<TKey>
{
    Task<TValue> GetAsync(TKey key, CancellationToken token = default);
}
