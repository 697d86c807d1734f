using Daldatra.Shared.DataContracts.WindowsRegistry;

namespace Daldatra.Shared.Abstractions.Device.Windows;

/// <summary>
/// Registry browsing and editing for the backend; key paths start with the hive's HKEY_ name.
/// </summary>
public interface IRemoteRegistryProvider
{
    RegistryKeyDto CreateSubKey(RegistryViewDto registryView, string parentKeyPath, string subKeyName);
    void DeleteKey(RegistryViewDto registryView, string fullKeyPath, bool recursive = true, bool throwIfSubKeyMissing = false);
    void DeleteValue(RegistryViewDto registryView, string fullKeyPath, string valueName, bool throwIfValueMissing = false);
    IEnumerable<RegistryKeyDto> GetBaseKeys(RegistryViewDto registryView);
    IEnumerable<RegistryKeyDto> GetSubKeys(RegistryViewDto registryView, string fullKeyPath);
    IEnumerable<RegistryValueDto> GetValues(RegistryViewDto registryView, string fullKeyPath);
    void RenameKey(RegistryViewDto registryView, string fullKeyPath, string newKeyName);
    void RenameValue(RegistryViewDto registryView, string fullKeyPath, string valueName, string newValueName);
    IAsyncEnumerable<RegistrySearchResultDto> SearchRegistry(RegistrySearchRequestDto requestDto, CancellationToken cancellationToken);
    void SetValue(RegistryViewDto registryView, string fullKeyPath, string valueName, object value, RegistryValueKindDto valueKind);
}
