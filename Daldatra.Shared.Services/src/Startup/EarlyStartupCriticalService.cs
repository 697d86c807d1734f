/*
 * Moves a CriticalService's start work into the host's StartingAsync phase, which runs before the
 * ordinary StartAsync phase of hosted services.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Services.Startup;

public abstract class EarlyStartupCriticalService : CriticalService, IHostedLifecycleService
{
    protected EarlyStartupCriticalService(ILogger logger) : base(logger)
    {
    }

    public virtual Task StartingAsync(CancellationToken cancellationToken)
    {
        // Calls the base StartAsync directly because this class's own StartAsync does nothing.
        // Overriders must call this to keep the start logic.
        return base.StartAsync(cancellationToken);
    }

    /// <summary>
    /// Sealed as a no-op so the base start logic cannot run a second time during the StartAsync
    /// phase.
    /// </summary>
    public sealed override Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StartedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StoppingAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public virtual Task StoppedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
