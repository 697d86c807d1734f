using System.Text;
using Serilog.Events;
using Serilog.Formatting.Compact.Reader;

namespace PSPipeHost.Client.Infrastructure;

/// <summary>
/// Tails a PSPipeHost's log file, written as compact JSON lines (CLEF), and hands each whole line
/// to the handler as a log event. Tailing stops when the token is cancelled; the file is then read
/// to its end once more on Dispose, so lines written while the child quits are not lost.
/// </summary>
public sealed class PSPipeHostLogWatcher : IDisposable
{
    private static readonly TimeSpan _pollInterval = TimeSpan.FromMilliseconds(250);

    private readonly string _logFilePath;
    private readonly Func<LogEvent, Task> _logPsPipeHostMessageHandler;
    private readonly CancellationTokenSource _disposed = new();
    private readonly StringBuilder _partialLine = new();
    private readonly char[] _chunk = new char[4096];
    private StreamReader? _reader;

    public Task ReaderTaskCompletion { get; }

    public PSPipeHostLogWatcher(string logFilePath, CancellationToken cancellationToken, Func<LogEvent, Task> logPsPipeHostMessageHandler)
    {
        _logFilePath = logFilePath;
        _logPsPipeHostMessageHandler = logPsPipeHostMessageHandler;
        ReaderTaskCompletion = Task.Run(() => WatchAsync(cancellationToken));
    }

    private async Task WatchAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var tailing = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposed.Token);
            while (!tailing.IsCancellationRequested)
            {
                await ReadNewLinesAsync();
                await Task.Delay(_pollInterval, tailing.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }

            await Task.Delay(Timeout.InfiniteTimeSpan, _disposed.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            await ReadNewLinesAsync();
        }
        finally
        {
            _reader?.Dispose();
        }
    }

    private async Task ReadNewLinesAsync()
    {
        if (_reader is null)
        {
            // The child creates the file; until it does there is nothing to read.
            if (!File.Exists(_logFilePath)) return;
            _reader = new StreamReader(new FileStream(_logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8);
        }

        int count;
        while ((count = await _reader.ReadAsync(_chunk)) > 0)
        {
            _partialLine.Append(_chunk, 0, count);
            // Only whole lines are parsed; the rest waits for the next read.
            var text = _partialLine.ToString();
            var end = text.LastIndexOf('\n');
            if (end < 0) continue;
            _partialLine.Clear().Append(text, end + 1, text.Length - end - 1);
            foreach (var line in text[..end].Split('\n'))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                LogEvent logEvent;
                try
                {
                    logEvent = LogEventReader.ReadFromString(line.TrimEnd('\r'));
                }
                catch (Exception)
                {
                    // A line that is not CLEF is skipped.
                    continue;
                }
                await _logPsPipeHostMessageHandler(logEvent);
            }
        }
    }

    public void Dispose() => _disposed.Cancel();
}
