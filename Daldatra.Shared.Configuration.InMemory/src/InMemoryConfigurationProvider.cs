using Microsoft.Extensions.Configuration;
using System.Threading;

namespace Daldatra.Shared.Configuration.InMemory;

/// <summary>
/// Exposes the shared JSON tree as flat configuration keys and rebuilds them whenever the source
/// reports a change.
/// </summary>
internal sealed class InMemoryConfigurationProvider : ConfigurationProvider, IDisposable
{
    private readonly InMemoryConfigurationSource _source;
    private readonly Lock _updateLock = new();

    public InMemoryConfigurationProvider(InMemoryConfigurationSource source)
    {
        _source = source;
        _source.LoadData(Data);
        source.SourceChanged += HandleSourceChanged;
    }

    public void Dispose()
    {
        _source.SourceChanged -= HandleSourceChanged;
    }

    private void HandleSourceChanged(object? sender, EventArgs e)
    {
        // The keys are loaded into a new dictionary that then replaces Data, so readers never see
        // it half-filled; the lock keeps two overlapping changes from interleaving.
        using var updateScope = _updateLock.EnterScope();
        var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        _source.LoadData(data);
        Data = data;
        OnReload();
    }
}
