/*
 * Registers and runs startup tasks. AddStartupTask adds each implementation as a transient
 * IStartupTask. AddStartupTaskRunner registers StartupTaskRunner, which receives all of them as
 * one injected sequence and awaits each in turn during the host's StartingAsync phase.
 */
namespace Daldatra.Shared.Services.Startup;

using System.Diagnostics.CodeAnalysis;
using Daldatra.Shared.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public static class StartupTaskExtensions
{
    public static IServiceCollection AddStartupTaskRunner(this IServiceCollection services) => services.AddHostedService<StartupTaskRunner>();
    /// <summary>
    /// The DynamicallyAccessedMembers attribute keeps T's public constructors from being trimmed
    /// away, because the container creates T through reflection.
    /// </summary>
    public static IServiceCollection AddStartupTask<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] T>(this IServiceCollection services) where T : class, IStartupTask => services.AddTransient<IStartupTask, T>();
}

public interface IStartupTask
{
    Task ExecuteAsync(CancellationToken cancellationToken = default);
}

public class StartupTaskRunner : EarlyStartupHostedService
{
    private readonly IEnumerable<IStartupTask> _startupTasks;
    private readonly ILogger<StartupTaskRunner> _logger;

    public StartupTaskRunner(IEnumerable<IStartupTask> startupTasks, ILogger<StartupTaskRunner> logger)
    {
        _startupTasks = startupTasks;
        _logger = logger;
    }

    public override async Task StartingAsync(CancellationToken cancellationToken)
    {
        using var activity = Telemetry.StartActivity(ActivityType.IgnorableBackgroundTask, nameof(StartupTaskRunner));
        // Tasks run one after another in the order they were registered. Each task gets its own
        // telemetry activity and a log line naming its type.
        foreach (var task in _startupTasks)
        {
            var taskName = task.GetType().Name;
            using var taskActivity = Telemetry.StartActivity(ActivityType.IgnorableBackgroundTask, $"Startup task `{taskName}`");
            _logger.LogInformation("Running startup task `{StartupTaskName}`", taskName);
            try
            {
                await task.ExecuteAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Startup task `{StartupTaskName}` failed", taskName);
                // Rethrowing ends the loop, so later tasks are skipped and the exception
                // propagates out of StartingAsync to the host.
                throw;
            }
        }
    }
}
