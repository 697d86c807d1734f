/*
 * A disposable RPC connection driven by RunAsync with a cancellation token.
 */
namespace Daldatra.Agent.Ephemeral.Services;

public interface IEphemeralRpcConnection : IDisposable
{
    Task RunAsync(CancellationToken cancellationToken);
}
