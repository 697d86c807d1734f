using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace Daldatra.Shared.Configuration.InMemory;

/// <summary>
/// A typed view of one section in the shared source; reads deserialize the section and writes
/// serialize the whole object back over it.
/// </summary>
internal class InMemoryConfigurationSource<TOptions> : IInMemoryConfigurationSource<TOptions> where TOptions : class
{
    private readonly InMemoryConfigurationSource _backingSource;
    private readonly string _configurationSectionKey;

    public InMemoryConfigurationSource(TOptions options, string configurationSectionKey, InMemoryConfigurationSource backingSource)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(configurationSectionKey);
        _backingSource = backingSource;
        _configurationSectionKey = configurationSectionKey;
        // Seeding writes the object over whatever the section already held and raises a reload.
        ApplyOptionsObjectToBackingSource(options);
    }

    public InMemoryConfigurationSource(string configurationSectionKey, InMemoryConfigurationSource backingSource)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(configurationSectionKey);
        _backingSource = backingSource;
        _configurationSectionKey = configurationSectionKey;
    }

    public TOptions? GetCurrentOptions() => _backingSource.GetSection<TOptions>(_configurationSectionKey);

    public void Update(Func<TOptions, TOptions> optionsUpdate)
    {
        var currentOptions = GetCurrentOptions();
        // If the section is absent, the update delegate receives null despite the non-nullable
        // parameter.
        var updatedOptions = optionsUpdate(currentOptions!);
        ApplyOptionsObjectToBackingSource(updatedOptions);
    }

    private void ApplyOptionsObjectToBackingSource(TOptions options)
    {
        var newSection = JsonSerializer.SerializeToNode(options) ?? throw new InvalidOperationException("Failed to serialize options to JsonNode.");
        _backingSource.UpdateSection(newSection, _configurationSectionKey);
    }
}
