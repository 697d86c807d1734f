using System.Collections.Immutable;
using System.Reflection;
using Daldatra.Shared.Abstractions.Device.Processes;
using Daldatra.Shared.Primitives;

namespace Daldatra.Agent.Ephemeral.Services;

/// <summary>
/// Loads the embedded .ps1 resources on first call and caches them; later calls return a snapshot
/// of the cache.
/// </summary>
public class PowerShellScriptStore : IPowerShellScriptStore
{
    private readonly Mutex<Dictionary<string, PowershellScript>> _scripts = new([]);
    public async Task<IDictionary<string, PowershellScript>> GetScripts()
    {
        using (var scripts = await _scripts.LockAsync())
        {
            // An empty cache means not yet loaded, so an assembly with no scripts rescans every
            // call.
            if (scripts.Value.Count == 0)
            {
                var assembly = Assembly.GetExecutingAssembly();

                var resourcePrefix = $"{assembly.GetName().Name}.PowerShellScripts.";
                var resourceNames = assembly.GetManifestResourceNames().Where(x => x.EndsWith(".ps1"));
                foreach (var resourceName in resourceNames)
                {
                    // Only the namespace prefix is stripped, so a script in a subfolder keeps its
                    // dotted folder path in the name.
                    var fileName = resourceName.Replace(resourcePrefix, "");

                    await using var resourceStream = assembly.GetManifestResourceStream(resourceName);
                    if (resourceStream is null)
                    {
                        throw new FileLoadException($"Failure to load internal Powershell script {resourceName}!");
                    }

                    using var reader = new StreamReader(resourceStream);
                    {
                        var script = await reader.ReadToEndAsync();

                        // Reading the script consumed the stream; rewinding lets the hash cover
                        // the same bytes.
                        resourceStream.Seek(0, SeekOrigin.Begin);

                        // Calculate the checksum
                        var hash = BitConverter.ToString(await System.Security.Cryptography.SHA256.HashDataAsync(resourceStream));

                        // Keyed by name without extension; a duplicate name throws and leaves a
                        // partly filled cache.
                        scripts.Value.Add(Path.GetFileNameWithoutExtension(fileName), new PowershellScript(fileName, script, hash));
                    }
                }
            }

            return scripts.Value.ToImmutableDictionary(x => x.Key, x => x.Value);
        }
    }
}
