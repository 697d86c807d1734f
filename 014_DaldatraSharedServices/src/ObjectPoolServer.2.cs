using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using Daldatra.Shared.Extensions;
using Daldatra.Shared.Services.Startup;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.Disposables;

namespace Daldatra.Shared.Services;

/// <summary>
/// Disposing the rental gives the object back to the pool.
/// </summary>
public interface IObjectPoolRental<out TObject, out TRequest> : IAsyncDisposable
{
    TObject Object { get; }
    TRequest Request { get; }
}

public interface IObjectPoolServer<TObject, TRequest> : IHostedService
{
    /// <summary>
    /// Completes once an object is available for the request; the caller must dispose the rental.
    /// </summary>
    Task<IObjectPoolRental<TObject, TRequest>> BorrowAsync(TRequest request, CancellationToken token);
}
