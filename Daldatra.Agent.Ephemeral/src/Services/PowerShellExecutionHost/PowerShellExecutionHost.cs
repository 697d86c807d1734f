using Daldatra.Shared.Abstractions.Device.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Daldatra.Agent.Configuration.Options;
using System.IO.Pipes;
using Overby.Extensions.AsyncBinaryReaderWriter;
using PSPipeHost.Client.Infrastructure;
using Serilog.Formatting.Compact.Reader;
using System.Linq;
using Serilog.Events;
using Daldatra.Shared.Primitives;
using System.Text;
using Daldatra.Shared.Abstractions.Device.Processes;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading.Channels;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost.PowerShellExecutionHostProtocol;

namespace Daldatra.Agent.Ephemeral.Services.PowerShellExecutionHost;

public class PowerShellExecutionHost : IPowerShellExecutionHost, IAsyncDisposable
{
    private readonly IPowerShellScriptStore _powershellScriptStore;
    private readonly IProcessManager _processManager;
    private readonly ILogger<PowerShellExecutionHost> _logger;
    private readonly string _scriptDir;
    private readonly string _instanceId;
    private readonly string _namedPipeId;
    private readonly uint _agentPID;
    private readonly CancellationTokenSource _cancellation;

    private bool _hasAlreadyShutdown = false;
    private ProcessRunner _pipeHost;
    private readonly NamedPipeServerStream _pipeServer;
    private string? _hostInitStdOut;
    private PSPipeHostLogWatcher? _logWatcher;
    private static readonly SemaphoreSlim _psPipeHostFileSemaphore = new(1, 1);

    public PowershellContext ExecutionContext { get; private set; }
    public bool IsReady => _pipeServer.IsConnected;
    public bool IsRunningPowershell { get; set; } = false;
    public bool IsHostUnrecoverable { get; private set; }
    public uint PipeHostPID { get; private set; }
    public string? PipeHostLogFilePath { get; private set; }
    public DateTime CreatedAt { get; } = DateTime.UtcNow;
    public DateTime LastUsedAt { get; private set; } = DateTime.UtcNow;
    public DateTime LastOutputAt { get; private set; } = DateTime.MinValue;

    public PowerShellExecutionHost(IPowerShellScriptStore powershellScriptStore, IProcessManager processManager, IOptionsMonitor<EphemeralAgentOptions> ephemeralOptions, ILogger<PowerShellExecutionHost> logger)
    {
        _powershellScriptStore = powershellScriptStore;
        _processManager = processManager;
        _logger = logger;
        // Read when the host is made, as the options change per ephemeral session.
        var options = ephemeralOptions.CurrentValue;
        _scriptDir = options.TormetixScriptPath;
        _instanceId = options.InstanceId;
        // Short, as on Linux the pipe is a socket under /tmp with a ~100-character path limit.
        _namedPipeId = $"psh-{Ulid.NewUlid()}";
        _agentPID = (uint)Environment.ProcessId;
        _cancellation = new CancellationTokenSource();
        _pipeServer = new NamedPipeServerStream(_namedPipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    public async Task<string> InitializeHostAsync(PowershellContext targetContext, CancellationToken token)
    {
        ExecutionContext = targetContext;

        // Stage 1 - ENSURE & RUN PSPipeHost
        _logger.LogInformation("Retrieving script from embedded resources.");
        if (!(await _powershellScriptStore.GetScripts()).TryGetValue("Invoke-PSPipeHost", out var startPipeHostScript))
        {
            throw new FileNotFoundException("Failed to retrieve Invoke-PSPipeHost script.");
        }

        _logger.LogInformation("Awaiting semaphore to write/validate/invoke PSPipeHost script...");
        // The lock is static, so only one host instance at a time writes, validates and launches
        // the helper script. The lock is released before the pipe wait, so a slow connection does
        // not hold up other instances.
        await _psPipeHostFileSemaphore.WaitAsync(token);
        try
        {
            _logger.LogInformation("Granted acccess to PSPipeHost script.");
            _pipeHost = await _processManager
                .EnsureScriptExistsAndValidatedThenExecute(ExecutionContext, startPipeHostScript, _scriptDir, $"-AgentPID {_agentPID} -PipeName {_namedPipeId} -InstanceName {_instanceId}");

            // stage 2 - Initialize _pipeserver (established connection with invoked PSPipeHost)
        }
        finally
        {
            _psPipeHostFileSemaphore.Release();
            _logger.LogInformation("Released PSPipeHost script semaphore.");
        }

        _logger.LogInformation("{PipeId} launched PSPipeHost. Awaiting pipe connection...", _namedPipeId);
        // The helper has sixty seconds to connect. The linked token also fires on the caller's
        // token and on host shutdown. In the catch below, timeoutCts tells the timeout apart from
        // other failures.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        using var linkedCts = PairHostCancelTo(token, timeoutCts.Token);
        var cancellationToken = linkedCts.Token;


        var accumulatedOutput = new StringBuilder();
        // Stdout is drained in the background while the pipe connection is pending. If the
        // connection fails, the text collected so far goes into the exception message.
        _ = Task.Run(async () =>
        {
            using var _ = _logger.BeginScope("PSPipeHost({PipeHostPID})", PipeHostPID);
            try
            {
                _logger.LogDebug("StdOutReader subscribed.");
                using var reader = _pipeHost.OpenStandardOutputReader();
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var line = await reader.ReadLineAsync(cancellationToken);
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            // Blank lines are skipped with a short delay. Only non-blank lines are
                            // collected.
                            await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
                            continue;
                        }
                        lock (accumulatedOutput) accumulatedOutput.AppendLine(line);
                        _logger.LogDebug("StdOutReader: {Line}", line);
                    }
                }
                catch
                {
                    // prob cancellation
                }
                finally
                {
                    _logger.LogInformation("StdOutReader exited.");
                }
            }
            catch
            {

            }
        }, cancellationToken);

        try
        {
            await _pipeServer.WaitForConnectionAsync(cancellationToken);

            // The final true leaves the pipe open when the reader is disposed. Every reader and
            // writer in this class relies on this, because all of them share one pipe stream.
            using var reader = new AsyncBinaryReader(_pipeServer, Encoding.UTF8, true);

            // Handshake order: the helper first sends its PID as a UInt32, then its log file path
            // as a string. Reading them in any other order would misparse the stream.
            PipeHostPID = await reader.ReadUInt32Async(cancellationToken);
            PipeHostLogFilePath = await reader.ReadStringAsync(cancellationToken);

            // init PSPipeHost log watcher
            _logWatcher = new PSPipeHostLogWatcher(
                PipeHostLogFilePath,
                _cancellation.Token,
                logPsPipeHostMessageHandler: (evt) =>
                {
                    _logger.LogInformation("{RealTimestamp} PSPipeHost({FromPipeHostPID}): {Message}",
                        evt.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ"), // round-trip format with UTC & 7-digit precision
                        PipeHostPID,
                        evt.RenderMessage()
                    );
                    return Task.CompletedTask;
                }
            );

            _logger.LogInformation("Established pipe connection with child PSPipeHost {PipeHostPID} ({PipeHostLogFilePath}). Ready to accept commands.", PipeHostPID, PipeHostLogFilePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to establish pipe connection with PSPipeHost {PipeHostPID}.", PipeHostPID);

            // The stdout reader may still be appending, so the text is read under its lock.
            string stdOut;
            lock (accumulatedOutput) stdOut = accumulatedOutput.ToString();

            // if timeout is triggered, need to throw a better exception connection timedout
            if (timeoutCts.IsCancellationRequested)
            {
                throw new PSPipeHostFailedToConnectException($"The PSPipeHost (PID: {PipeHostPID}) failed to connect to the pipe within expected window. PSPipeHostStdOut: {stdOut}", ex);
            }

            throw new PSPipeHostFailedToConnectException($"The PSPipeHost (PID: {PipeHostPID}) experienced an unexpected error during initialization. PSPipeHostStdOut: {stdOut}", ex);
        }
        finally
        {
            // Cancelling here ends the stdout reader once the handshake is done, whether it
            // succeeded or failed.
            await linkedCts.CancelAsync();
        }

        lock (accumulatedOutput) _hostInitStdOut = accumulatedOutput.ToString();
        return _hostInitStdOut;
    }

    public async Task StartInvokeScriptAsync(string cliXmlParams, string script, ChannelWriter<IPowershellHostOutput> outputChannelWriter, CancellationToken startInvocationCancellationToken)
    {
        // Only one script may run at a time. The reader task clears this flag when the script's
        // output ends.
        if (IsRunningPowershell)
            throw new PSExecutionHostNotReadyException("Unable to RunScript as Host is already running a script.");

        // A disconnected pipe cannot be recovered, so the host is shut down before throwing.
        if (!_pipeServer.IsConnected)
        {
            await ShutdownHostAsync();
            throw new PSExecutionHostLostPipeConnectionException("Unable to RunScript as pipe connection was unexpectedly lost.");
        }

        _logger.LogInformation("Sending script to PSPipeHost {PipeHostPID}...", PipeHostPID);

        // pair top-level cancellation stuff to this method
        using var pairedCancellation = PairHostCancelTo(startInvocationCancellationToken);

        LastUsedAt = DateTime.UtcNow;
        await SendScriptToPipeHostAsync(cliXmlParams, script, pairedCancellation.Token);

        _logger.LogInformation("Sent script to PSPipeHost {PipeHostPID}. Starting reader task.", PipeHostPID);
        IsRunningPowershell = true;

        // dont wait for reader task to start or finish
        _ = Task.Run(async () => await HandlePipeOutputAsync(outputChannelWriter));
    }

    public Task CancelScriptExecutionAsync()
    {
        return ShutdownHostAsync();
    }

    #region PSPipeHost Management

    private async Task HandlePipeOutputAsync(ChannelWriter<IPowershellHostOutput> outputChannel)
    {
        using var _ = _logger.BeginScope("PSPipeHost({PipeHostPID})", PipeHostPID);

        var startStamp = Stopwatch.GetTimestamp();

        _logger.LogInformation("Reader task started.");
        uint nextOutputIndex = 0;
        try
        {
            using var reader = new AsyncBinaryReader(_pipeServer, Encoding.UTF8, true);
            while (true)
            {
                // Each frame starts with one status byte. OutputContinueExact is followed by a
                // length-prefixed string, and RequestClose ends the script. Any other byte also
                // ends reading.
                var responseStatus = await reader.ReadByteAsync(_cancellation.Token);

                // Check if was expecting an continuation of exact length
                if (responseStatus == (byte)ScriptResponseStatus.OutputContinueExact)
                {
                    // The payload should follow its header at once, so a read that takes longer
                    // than one second counts as a broken stream and is rethrown.
                    var payloadReadCts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                    var payload = "";
                    try
                    {
                        // assuming we got the continuation header, the next string should be present immediately
                        _logger.LogDebug("Output continuation header received. Attempting payload read with short timeout...");
                        payload = await reader.ReadStringAsync(payloadReadCts.Token);
                    }
                    catch (Exception ex) when (payloadReadCts.IsCancellationRequested)
                    {
                        // payload read timeout == fatal exception
                        _logger.LogError(ex, "Payload read failed due to read-timeout.");
                        throw;
                    }
                    finally
                    {
                        payloadReadCts.Dispose();
                    }

                    if (!await outputChannel.WaitToWriteAsync(_cancellation.Token))
                    {
                        _logger.LogWarning("Output channel is no longer writable. Aborting reader task.");
                        // A closed output channel cancels the whole host token, not just this
                        // task. The loop then ends at the next read.
                        await _cancellation.CancelAsync();
                    }
                    else
                    {
                        // Indexes start at 0 for each script and go up by one per chunk, so
                        // consumers can check the order.
                        await outputChannel.WriteAsync(new PowershellHostOutputContent(nextOutputIndex++, payload), _cancellation.Token);
                        _logger.LogDebug("Output of {OutputLength} written to channel.", payload.Length);
                        LastOutputAt = DateTime.UtcNow;
                    }
                    continue;
                }
                else if (responseStatus == (byte)ScriptResponseStatus.RequestClose)
                {
                    _logger.LogDebug("Indicated entire output has been sent & script execution is complete.");
                    break;
                }
                else
                {
                    _logger.LogWarning("Sent an unknown responseStatus Byte ({ResponseStatus}", responseStatus);
                }

                break;
            }
        }
        catch (Exception ex)
        {
            // Any failure here means the pipe framing can no longer be trusted. The host is
            // cancelled and marked unrecoverable so status checks report it.
            _logger.LogError(ex, "Reader task encountered an exception.");

            // this is an extremely fatal exception, as it supposedly represents disintegrity of the PSPipeHost <-> HANC control channel.
            await _cancellation.CancelAsync();

            // mark host as unrecoverable, so it will be recycled on next command run run attempt or next healthcheck if applicable.
            IsHostUnrecoverable = true;
            throw;
        }
        finally
        {
            var executionDuration = Stopwatch.GetElapsedTime(startStamp);

            // An end marker is always written, carrying the count of chunks sent. For example,
            // three chunks indexed 0 to 2 give an end index of 3.
            outputChannel.TryWrite(new PowershellHostOutputEnd(nextOutputIndex));
            if (!outputChannel.TryComplete())
            {
                _logger.LogWarning("Output channel TryComplete() failed. This is likely due to the channel being disposed or closed before script finished execution.");
            }

            // The flag is cleared last, after the end marker and channel completion, so a new
            // script cannot start while this one is still finishing.
            IsRunningPowershell = false;
            _logger.LogInformation("Reader task exited. Script execution time: {ExecutionTime:m\\:ss\\.fff}", executionDuration);
        }
    }


    private async Task SendScriptToPipeHostAsync(string cliXmlParams, string script, CancellationToken token)
    {
        // ExecuteScript frame: one header byte, then the CLIXML parameters, then the script text,
        // each written as a length-prefixed UTF-8 string.
        using var writer = new AsyncBinaryWriter(_pipeServer, Encoding.UTF8, true);

        await writer.WriteAsync((byte)PSPipeHostRequestHeaderType.ExecuteScript, token);
        await writer.WriteAsync(cliXmlParams, token);
        await writer.WriteAsync(script, token);
    }

    private async Task<OpResult> RequestPipeHostExitAndWaitAsync(CancellationToken token = default, TimeSpan? timeout = default)
    {
        try
        {
            // The timeout defaults to one second. The token parameter is not used here.
            var timeAllowed = timeout ?? TimeSpan.FromSeconds(1);

            using var timeoutCancellation = new CancellationTokenSource(timeAllowed);

            using var writer = new AsyncBinaryWriter(_pipeServer, Encoding.UTF8, true);
            await writer.WriteAsync((byte)PSPipeHostRequestHeaderType.Quit, timeoutCancellation.Token);
            await writer.FlushAsync(timeoutCancellation.Token);
            _logger.LogInformation("PSPipeHost({PipeHostPID}) signaled to shutdown.", PipeHostPID);

            await _pipeHost.WaitForExitAsync(timeAllowed, timeoutCancellation.Token);
            _logger.LogInformation("PSPipeHost({PipeHostPID}) has exited.", PipeHostPID);

            return OpResult.Ok();

        }
        catch (Exception ex)
        {

            _logger.LogError(ex, "PSPipeHost({PipeHostPID}) encountered an error while signaling to shutdown.", PipeHostPID);
            return OpResult.Fail(ex);
        }
    }

    /// <summary>
    /// The ping needs an idle, connected host. While a script runs, the reader task owns the pipe,
    /// and a pong read would take bytes from it.
    /// </summary>
    private async Task<OpResult> SendPingAndWaitForPongAsync(TimeSpan timeout, CancellationToken token = default)
    {
        if (!IsReady)
        {
            return OpResult.Fail(new InvalidOperationException("Unable to PING as Host connection likely hasn't been established yet."));
        }

        if (!_pipeServer.IsConnected)
        {
            return OpResult.Fail(new InvalidOperationException("Unable to PING as pipe connection is marked as disconnected."));
        }

        if (IsRunningPowershell)
        {
            return OpResult.Fail(new InvalidOperationException("Unable to PING as Host is still running a script."));
        }

        try
        {
            using var timeoutCancellation = new CancellationTokenSource(timeout);
            using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCancellation.Token);

            using var writer = new AsyncBinaryWriter(_pipeServer, Encoding.UTF8, true);
            await writer.WriteAsync((byte)PSPipeHostRequestHeaderType.Ping, linkedCancellation.Token);

            using var reader = new AsyncBinaryReader(_pipeServer, Encoding.UTF8, true);
            // A single Ready status byte is the expected reply. Any other byte fails the ping.
            var pong = await reader.ReadByteAsync(linkedCancellation.Token);
            if (pong == (byte)PowershellHostStatusCode.Ready)
            {
                return OpResult.Ok();
            }
            else
            {
                return OpResult.Fail(new PSExecutionHostNotReadyException($"PSPipeHost did not respond with expected PONG response, instead {pong}."));
            }
        }
        catch (Exception ex)
        {
            return OpResult.Fail(ex);
        }
    }

    // pairs tokens to the current host cancellation token(s) using Linked CancellationTokenSource and returns the linked CTS
    private CancellationTokenSource PairHostCancelTo(params CancellationToken[] tokens)
    {
        // The host's own token comes first, so shutting down the host cancels every token built
        // here.
        return CancellationTokenSource.CreateLinkedTokenSource([_cancellation.Token, .. tokens]);
    }

    private async Task ShutdownHostAsync()
    {
        // Interlocked.Exchange makes only the first caller run the shutdown; later calls from
        // DisposeAsync, CancelScriptExecutionAsync or a lost pipe just log and return.
        if (Interlocked.Exchange(ref _hasAlreadyShutdown, true))
        {
            _logger.LogInformation("PSPipeHost({PipeHostPID}) has already been shutdown. Ignoring successive request.", PipeHostPID);
            return;
        }

        // Cancelling first stops the reader task and any pending pipe reads before the Quit byte
        // is written, so the two never use the pipe at the same time.
        await _cancellation.CancelAsync();

        try
        {
            if (_pipeHost != null)
            {
                // The Quit byte and the wait for exit share one timeout, which defaults to one
                // second. A failed result sends the code to the forced kill below.
                var exitResult = await RequestPipeHostExitAndWaitAsync();
                await Task.Delay(TimeSpan.FromMilliseconds(100)); // send some time for logs to be written before watcher is closed.

                if (!exitResult.IsSuccess)
                {
                    _logger.LogWarning("PSPipeHost({PipeHostPID}) graceful shutdown of pipe failed. Will forcefully kill process Reason:'{Reason}'.", PipeHostPID, exitResult.Reason);
                    // The process id is held as uint and cast unchecked to int. Killing the entire
                    // tree also ends any child processes the helper started. A helper that has
                    // already exited is not looked up, as the lookup would throw.
                    if (!_pipeHost.HasExited)
                    {
                        using var process = Process.GetProcessById(unchecked((int)_pipeHost.ProcessId));
                        process.Kill(entireProcessTree: true);
                    }
                }
                _pipeHost.Dispose();

                // The pipe is disconnected and disposed only when a helper was launched, so a host
                // that never got past launch leaves the pipe server alone.
                if (_pipeServer.IsConnected) _pipeServer.Disconnect();
                await _pipeServer.DisposeAsync();
                _logger.LogWarning("PSPipeHost({PipeHostPID}) has been shutdown.", PipeHostPID);
            }

            // dispose cancel source to cut-off any remaining pipe read I/O
            _cancellation.Dispose();

            // attempt to capture entire log file output
            _logWatcher?.Dispose();
            try
            {
                if (_logWatcher != null)
                {
                    _logger.LogInformation("PSPipeHost({PipeHostPID}) log watcher task requested to exit.", PipeHostPID);

                    // allow last logs to write, this may just cause that sweet sweet AV I/O hell but doing best effort right now (plz dont fire)
                    await _logWatcher.ReaderTaskCompletion.WaitAsync(TimeSpan.FromSeconds(5));

                    _logger.LogInformation("PSPipeHost({PipeHostPID}) log watcher task exited.", PipeHostPID);
                }
            }
            catch (SEHException ex)
            {
                // so "this" happened... xref608394 "SubLogReader never aquires access with some versions of PSPipeHost.Client.exe"
                _logger.LogWarning(ex, "PSPipeHost({PipeHostPID}) encountered an SEHException while waiting for log reader task to complete. PipeHost log file was potentially tampered with.", PipeHostPID);
            }
            catch (Exception ex)
            {
                // so "this" happened... xref608394 "SubLogReader never aquires access with some versions of PSPipeHost.Client.exe"
                _logger.LogError(ex, "PSPipeHost({PipeHostPID}) encountered an exception while waiting for log reader task to complete.", PipeHostPID);
            }
            finally
            {
                // The finally makes sure the helper's log file is removed even when waiting for
                // the watcher fails. The path is null when the helper never sent its handshake.
                if (PipeHostLogFilePath != null)
                {
                    File.Delete(PipeHostLogFilePath);
                    _logger.LogInformation("PSPipeHost({PipeHostPID}) log file ({LogFilePath}) has been deleted.", PipeHostPID, PipeHostLogFilePath);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PSPipeHost({PipeHostPID}) encountered an exception during shutdown procedure. Ignoring: ", PipeHostPID);
        }
    }
    #endregion

    public async Task<PowerShellHostStatus> GetStatusAsync(CancellationToken token)
    {
        // The checks run in this order: no connection, then unrecoverable, then busy. Only an
        // idle, connected host is pinged.
        if (!IsReady)
        {
            return PowerShellHostStatus.Uninitialized;
        }
        if (IsHostUnrecoverable)
        {
            return PowerShellHostStatus.Unrecoverable;
        }
        if (IsRunningPowershell)
        {
            return PowerShellHostStatus.RunningScript;
        }
        // A ping failure or a three-second timeout marks the host unrecoverable for good, and it
        // is not checked again.
        var pingResult = await SendPingAndWaitForPongAsync(TimeSpan.FromSeconds(3), token);
        if (!pingResult.IsSuccess)
        {
            _logger.LogWarning("PSPipeHost({PipeHostPID}) failed ping test: {Reason}", PipeHostPID, pingResult.Reason);
            IsHostUnrecoverable = true;
            return PowerShellHostStatus.Unrecoverable;
        }
        return PowerShellHostStatus.Ready;
    }

    public async ValueTask DisposeAsync()
    {
        await ShutdownHostAsync();
    }
}
