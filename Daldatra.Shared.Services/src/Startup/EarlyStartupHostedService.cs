/*
 * Base for hosted services whose only required work is StartingAsync. Every other lifecycle hook,
 * including StopAsync, returns a completed task, so derived classes override only the phases they
 * need.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Services.Startup;

public abstract class EarlyStartupHostedService : IHostedLifecycleService
{
    public abstract Task StartingAsync(CancellationToken cancellationToken);

    public virtual Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StartedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StoppedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StoppingAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
