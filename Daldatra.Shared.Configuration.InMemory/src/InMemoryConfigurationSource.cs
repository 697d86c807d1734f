/*
 * Holds all in-memory configuration as one mutable JSON tree, which serves both as a configuration
 * source and as a read/write store. Update, UpdateFromJson and UpdateSection each change the tree
 * under _backingSource.Lock() and then raise SourceChanged. The provider that Build creates
 * answers that event by flattening the tree through LoadData into colon-separated keys. GetSection
 * walks the same tree and deserializes a copy. The generic class ties one section key to TOptions
 * and sends whole option objects through JSON into that section.
 */
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Daldatra.Shared.Configuration.InMemory;

internal class InMemoryConfigurationSource : IInMemoryConfigurationSource, IConfigurationSource
{
    private readonly Mutex<JsonObject> _backingSource = new(new JsonObject());

    public InMemoryConfigurationSource()
    {
    }

    public InMemoryConfigurationSource(string jsonSource)
    {
        // Malformed JSON throws from Parse. A non-object root such as an array throws from
        // AsObject. The literal null reaches the ArgumentException.
        _backingSource = JsonNode.Parse(jsonSource)?.AsObject() ?? throw new ArgumentException("The provided JSON source is not a valid JSON object.");
    }

    internal event EventHandler? SourceChanged;

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new InMemoryConfigurationProvider(this);
    }

    public TOptions? GetSection<TOptions>(string sectionKey) where TOptions : class
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sectionKey);
        // Environment-style separators are accepted: "Logging__Level" becomes "Logging:Level" and
        // walks root["Logging"]["Level"].
        var normalizedSectionKey = sectionKey.Replace("__", ":");
        using var source = _backingSource.Lock();
        var sectionPathParts = normalizedSectionKey.Split(':');
        JsonNode? current = source.Value;
        foreach (var part in sectionPathParts)
        {
            if (current is JsonObject obj && obj.ContainsKey(part))
            {
                current = obj[part];
            }
            else
            {
                // A missing segment, or one that lands on an array or a plain value, ends the walk
                // with null instead of throwing.
                return null;
            }
        }
        // An explicit JSON null at the path also yields null. Otherwise the caller gets a newly
        // deserialized object, so changing it leaves the tree unchanged.
        return current is null ? null : JsonSerializer.Deserialize<TOptions>(current);
    }

    public void Update<TValue>(string key, TValue value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        using (var source = _backingSource.Lock())
        {
            var normalizedKey = key.Replace("__", ":");
            var newValueNode = JsonValue.Create(value);
            SetJsonNodeAtPath(source.Value, normalizedKey, newValueNode);
        }
        // The event is raised after the lock scope is disposed. The provider's handler, which
        // calls LoadData and takes the lock again, therefore runs outside this scope.
        SourceChanged?.Invoke(this, EventArgs.Empty);
    }

    public void UpdateFromJson(string jsonSource)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jsonSource);

        using (var source = _backingSource.Lock())
        {
            // Assigning through the ref swaps the whole tree rather than merging into it. If
            // parsing throws, the old tree stays.
            ref var newSource = ref source.Value;
            newSource = JsonNode.Parse(jsonSource)?.AsObject() ?? throw new ArgumentException("The provided JSON source is not a valid JSON object.");
        }

        SourceChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void LoadData(IDictionary<string, string?> data)
    {
        using var source = _backingSource.Lock();
        FlattenJsonNode(source.Value, string.Empty, data);
    }

    internal void UpdateSection(JsonNode newSectionNode, string sectionKey)
    {
        using (var source = _backingSource.Lock())
        {
            // Environment-style keys are normalized as GetSection does, so reads find the write.
            SetJsonNodeAtPath(source.Value, sectionKey.Replace("__", ":"), newSectionNode);
        }

        SourceChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Example: {"A":{"B":[1,null]}} yields "A:B:0" = "1" and "A:B:1" = null. An empty object or
    /// array adds no key.
    /// </summary>
    private static void FlattenJsonNode(JsonNode? node, string prefix, IDictionary<string, string?> result)
    {
        switch (node)
        {
            case JsonObject obj:
                foreach (var property in obj)
                {
                    var key = string.IsNullOrEmpty(prefix) ? property.Key : prefix + ":" + property.Key;
                    FlattenJsonNode(property.Value, key, result);
                }
                break;
            case JsonArray arr:
                foreach (var (index, item) in arr.Index())
                {
                    var key = string.IsNullOrEmpty(prefix) ? $"{index}" : $"{prefix}:{index}";
                    FlattenJsonNode(item, key, result);
                }
                break;
            case JsonValue value:
                result.Add(prefix, value.ToString());
                break;
            case null:
                result.Add(prefix, null);
                break;
        }
    }

    /// <summary>
    /// Missing intermediate objects are created, so "A:B:C" on {} gives {"A":{"B":{"C":value}}}.
    /// The last segment is overwritten, whatever it held.
    /// </summary>
    private static void SetJsonNodeAtPath(JsonObject root, string path, JsonNode? value)
    {
        var parts = path.Split(':');
        var current = root;

        for (var i = 0; i < parts.Length - 1; i++)
        {
            var part = parts[i];
            if (!current.ContainsKey(part))
            {
                current[part] = new JsonObject();
            }

            var next = current[part];
            // An existing JSON null here reaches this throw. An array or a plain value makes
            // AsObject throw first.
            current = next?.AsObject() ?? throw new InvalidOperationException($"Path segment '{part}' is not an object.");
        }

        current[parts[^1]] = value;
    }
}

/// <summary>
/// The section key is stored as given and converted to colon form by the shared source on every
/// read and write.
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
        // If the section is absent, the delegate receives null. Whatever it returns replaces the
        // entire section.
        var updatedOptions = optionsUpdate(currentOptions!);
        ApplyOptionsObjectToBackingSource(updatedOptions);
    }

    private void ApplyOptionsObjectToBackingSource(TOptions options)
    {
        var newSection = JsonSerializer.SerializeToNode(options) ?? throw new InvalidOperationException("Failed to serialize options to JsonNode.");
        _backingSource.UpdateSection(newSection, _configurationSectionKey);
    }
}
