/*
 * Reads, changes and searches the Windows registry through an injected accessor, taking key paths
 * whose first backslash-separated segment names a hive. Each public operation splits its path with
 * GetPathParts, opens the key with OpenRegistryKey, acts on it and disposes it before returning.
 * Values cross the boundary as DTOs: TryGetValueDto converts on read, and SetValue accepts only
 * matching kind and CLR type pairs on write. Renaming keys and values is done by copying and then
 * deleting. Search walks keys depth-first, yielding each match as it is found and logging, then
 * skipping, any part that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daldatra.Shared.DataContracts.WindowsRegistry;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Runtime.Versioning;
using Daldatra.Shared.DataContracts.WindowsRegistry.Exceptions;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Daldatra.Shared.Abstractions.Device.Windows;

[SupportedOSPlatform("windows")]
public partial class RemoteRegistryProvider : IRemoteRegistryProvider
{
    /// <summary>
    /// Holds a split path. For a path "A\B\C" whose first segment A is a hive name, FullPathParts
    /// is [A, B, C] and SubKeyParts is [B, C]. An empty SubKeyParts means the path names a base
    /// key.
    /// </summary>
    private sealed record KeyPathParts(RegistryHive Hive, string[] FullPathParts, string[] SubKeyParts)
    {
        /// <summary>
        /// For SubKeyParts [B, C] this gives "B\C"; for a base key it is empty, but OpenRegistryKey
        /// returns before using it in that case.
        /// </summary>
        public string SubKeyPath => string.Join('\\', SubKeyParts);
    }

    /// <summary>
    /// Every key this class touches starts from a base key opened through this accessor.
    /// </summary>
    private IRegistryAccessor _registryAccessor;
    private ILogger<RemoteRegistryProvider> _logger;

    public RemoteRegistryProvider(IRegistryAccessor registryAccessor, ILogger<RemoteRegistryProvider> logger)
    {
        this._registryAccessor = registryAccessor;
        this._logger = logger;
    }

    /// <summary>
    /// The parent must already exist, because OpenRegistryKey throws when it does not. The DTO is
    /// built before either key is disposed, so its counts reflect the key at creation time.
    /// </summary>
    public RegistryKeyDto CreateSubKey(RegistryViewDto registryView, string parentKeyPath, string subKeyName)
    {
        using var parentKey = OpenRegistryKey(registryView, parentKeyPath, writable: true);
        using var subKey = parentKey.CreateSubKey(subKeyName);

        return CreateKeyDto(subKey);
    }

    public void DeleteKey(
        RegistryViewDto registryView,
        string fullKeyPath,
        bool recursive = true,
        bool throwIfSubKeyMissing = false)
    {
        // Path validation happens first, so an unknown hive throws ArgumentException before any
        // key is opened.
        var keyPathParts = GetPathParts(fullKeyPath);
        // A base key has no parent to delete it from, so a path made of the hive segment alone is
        // refused.
        if (keyPathParts.SubKeyParts.Length == 0)
        {
            throw new InvalidOperationException("Cannot delete a base key.");
        }
        // Drops the last segment: "A\B\C" gives parent "A\B", and "A\B" gives "A", which
        // OpenRegistryKey opens as the base key itself.
        var parentKeyPath = string.Join('\\', keyPathParts.FullPathParts[..^1]);

        using var parentKey = OpenRegistryKey(registryView, parentKeyPath, writable: true) ?? throw new InvalidOperationException($"Parent key not found: {parentKeyPath}");
        // With recursive set, the child and its whole subtree go; otherwise the child is deleted
        // alone. In both cases throwIfSubKeyMissing is passed through to decide whether a missing
        // child raises an error.
        if (recursive)
        {
            parentKey.DeleteSubKeyTree(keyPathParts.SubKeyParts.Last(), throwIfSubKeyMissing);
        }
        else
        {
            parentKey.DeleteSubKey(keyPathParts.SubKeyParts.Last(), throwIfSubKeyMissing);
        }
    }

    public void DeleteValue(RegistryViewDto registryView, string fullKeyPath, string valueName, bool throwIfValueMissing = false)
    {
        // The key itself must exist, since OpenRegistryKey throws for a missing key; only a
        // missing value is governed by throwIfValueMissing.
        using var registryKey = OpenRegistryKey(registryView, fullKeyPath, writable: true);
        registryKey.DeleteValue(valueName, throwIfValueMissing);
    }

    public IEnumerable<RegistryKeyDto> GetBaseKeys(RegistryViewDto registryView)
    {
        // The DTO enum is cast to RegistryView by its numeric value, so the two enums must keep
        // matching numbers.
        var viewFromDto = (RegistryView)registryView;
        // Six hives in fixed order; the collection is built eagerly, so each base key is opened,
        // read and disposed during this call.
        return
        [
            CreateBaseKeyDto(RegistryHive.ClassesRoot, viewFromDto),
            CreateBaseKeyDto(RegistryHive.CurrentUser, viewFromDto),
            CreateBaseKeyDto(RegistryHive.LocalMachine, viewFromDto),
            CreateBaseKeyDto(RegistryHive.Users, viewFromDto),
            CreateBaseKeyDto(RegistryHive.PerformanceData, viewFromDto),
            CreateBaseKeyDto(RegistryHive.CurrentConfig, viewFromDto),
        ];
    }

    public IEnumerable<RegistryKeyDto> GetSubKeys(RegistryViewDto registryView, string fullKeyPath)
    {
        using var registryKey = OpenRegistryKey(registryView, fullKeyPath, writable: false);

        // The list is filled before returning so every subkey is read while the parent key is
        // still open.
        var subKeys = new List<RegistryKeyDto>();

        foreach (var subKeyName in registryKey.GetSubKeyNames())
        {
            try
            {
                using var subKey = registryKey.OpenSubKey(subKeyName);
                // A name that was listed but opens as null is logged as a warning and left out of
                // the result.
                if (subKey is null)
                {
                    _logger.LogWarning("Subkey not found: {SubKeyName}", subKeyName);
                    continue;
                }

                var keyInfo = CreateKeyDto(subKey);
                subKeys.Add(keyInfo);
            }
            catch (Exception e)
            {
                // A failure on one subkey is logged and skipped, so the caller may get a partial
                // list without any exception.
                _logger.LogError(e, "Error while opening subkey.  Parent Key: {ParentKeyName}.  Subkey: {SubKeyName}",
                    registryKey.Name, subKeyName);
                continue;
            }
        }

        return subKeys;
    }

    public IEnumerable<RegistryValueDto> GetValues(RegistryViewDto registryView, string fullKeyPath)
    {
        using var registryKey = OpenRegistryKey(registryView, fullKeyPath, writable: false);

        var valueNames = registryKey.GetValueNames();
        var valueInfos = new List<RegistryValueDto>();

        foreach (var valueName in valueNames)
        {
            // Exceptions from GetValue or GetValueKind are not caught here and end the whole call.
            var valueObj = registryKey.GetValue(valueName);
            var valueKind = registryKey.GetValueKind(valueName);
            // Values whose kind or data type TryGetValueDto does not handle are left out, logged
            // as warnings.
            if (TryGetValueDto(valueName, valueKind, valueObj, fullKeyPath, out var valueDto))
            {
                valueInfos.Add(valueDto);
            }
        }

        return valueInfos;
    }

    public void RenameKey(RegistryViewDto registryView, string fullKeyPath, string newKeyName)
    {
        // Renaming is done as copy then delete, since the keys are only created, copied and
        // deleted here.
        var keyToRenameParts = GetPathParts(fullKeyPath);
        if(keyToRenameParts.SubKeyParts.Length == 0)
        {
            throw new InvalidOperationException("Cannot rename a base key.");
        }
        // Same parent derivation as DeleteKey: "A\B\C" renames within "A\B".
        var parentPath = string.Join('\\', keyToRenameParts.FullPathParts[..^1]);

        using var parentKey = OpenRegistryKey(registryView, parentPath, writable: true)!;

        // The check ignores case, so a rename that only changes the case of the key's own name is
        // rejected too.
        if (parentKey.GetSubKeyNames().Any(x => x.Equals(newKeyName, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException("A key with the same name already exists.", nameof(newKeyName));
        }

        // Opened before the new key is created, so a missing source key throws before anything is
        // written.
        using var existingKey = OpenRegistryKey(registryView, fullKeyPath, writable: true);
        // Create the new key beneath the parent
        using var newKey = parentKey.CreateSubKey(newKeyName, writable: true);

        // If copying fails, the partly built new tree is removed and the exception rethrown with
        // its stack, leaving the original key in place.
        try
        {
            // Copy everything from existing key
            CopyKeyRecursively(existingKey!, newKey);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while renaming key.  Parent Key: {ParentKeyName}.  Old Key: {OldKeyName}.  New Key: {NewKeyName}",
                parentKey.Name, fullKeyPath, newKeyName);
            parentKey.DeleteSubKeyTree(newKeyName, throwOnMissingSubKey: false);
            throw;
        }

        // Delete the existing key
        parentKey.DeleteSubKeyTree(keyToRenameParts.SubKeyParts.Last());
    }

    public void RenameValue(RegistryViewDto registryView, string fullKeyPath, string valueName, string newValueName)
    {
        // Open key for read/write
        using var registryKey = OpenRegistryKey(registryView, fullKeyPath, writable: true);

        // As for keys, the name check ignores case; a taken name, the value's own included, would
        // be overwritten and then deleted below.
        if (registryKey.GetValueNames().Any(x => x.Equals(newValueName, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException("A value with the same name already exists.", nameof(newValueName));
        }

        // The kind is read first so the copy is written with the same type as the original.
        var valueKind = registryKey.GetValueKind(valueName);
        // Null data is replaced by an empty value of the same kind, so SetValue always receives an
        // object.
        var valueData = registryKey.GetValue(valueName) ?? GetDefaultValue(valueKind);

        // The new value is written before the old one is deleted, so a failed write keeps the
        // original.
        registryKey.SetValue(newValueName, valueData, valueKind);

        // Delete the existing value
        registryKey.DeleteValue(valueName);
    }

    /// <summary>
    /// Streams back any key/value (name or data) that matches the search pattern starting at the specified path,
    /// recursing into subkeys. This method returns an IAsyncEnumerable and avoids building the list in memory.
    /// </summary>
    public async IAsyncEnumerable<RegistrySearchResultDto> SearchRegistry(
            RegistrySearchRequestDto requestDto,
            [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The search always opens its start key in the 64-bit view, whatever view other calls use.
        using var startKey = OpenRegistryKey(
                RegistryViewDto.Registry64,
                requestDto.StartKeyPath,
                writable: false)
            ?? throw new InvalidOperationException($"Start key not found: {requestDto.StartKeyPath}");

        // We'll yield from a synchronous enumerator in small increments
        // to avoid overloading the thread, so we can do iterative streaming:
        foreach (var result in SearchRegistryImpl(requestDto, startKey))
        {
            // Cancellation is checked only between yielded results, and ends the stream quietly
            // rather than throwing; a long run of non-matching keys is walked without a check.
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            yield return result;

            // Let the caller do some I/O or partial flush:
            // This gives the UI a chance to display the data as it arrives.
            await Task.Yield();
        }
    }


    public void SetValue(
        RegistryViewDto registryView,
        string fullKeyPath,
        string valueName,
        object value,
        RegistryValueKindDto valueKind)
    {
        using var registryKey = OpenRegistryKey(registryView, fullKeyPath, writable: true);
        // Each kind is accepted only with its exact CLR type: DWord needs a boxed int and QWord a
        // boxed long, so a long passed as DWord, or a null value, falls through to the default
        // branch.
        switch (valueKind)
        {
            case RegistryValueKindDto.String when value is string stringValue:
                registryKey.SetValue(valueName, stringValue, global::Microsoft.Win32.RegistryValueKind.String);
                break;
            case RegistryValueKindDto.ExpandString when value is string expandedStringValue:
                registryKey.SetValue(valueName, expandedStringValue, global::Microsoft.Win32.RegistryValueKind.ExpandString);
                break;
            case RegistryValueKindDto.Binary when value is byte[] binaryValue:
                registryKey.SetValue(valueName, binaryValue, global::Microsoft.Win32.RegistryValueKind.Binary);
                break;
            case RegistryValueKindDto.DWord when value is int dwordValue:
                registryKey.SetValue(valueName, dwordValue, global::Microsoft.Win32.RegistryValueKind.DWord);
                break;
            case RegistryValueKindDto.MultiString when value is string[] multiStringValue:
                registryKey.SetValue(valueName, multiStringValue, global::Microsoft.Win32.RegistryValueKind.MultiString);
                break;
            case RegistryValueKindDto.QWord when value is long qwordValue:
                registryKey.SetValue(valueName, qwordValue, global::Microsoft.Win32.RegistryValueKind.QWord);
                break;
            default:
                // The message includes the kind, the runtime type name (empty for null) and the
                // value itself.
                throw new RegistryValueDataTypeException(
                    $"Invalid registry value kind and data type combination.  " +
                    $"Key: {fullKeyPath}, Value Name: {valueName}, Value Kind: {valueKind}, " +
                    $"Data Type {value?.GetType().FullName}, Value Data: {value}");
        }
    }

    /// <summary>
    /// Copies depth-first: all values of a key, then each subkey in turn, so recursion depth equals
    /// the depth of the tree below existingKey.
    /// </summary>
    private static void CopyKeyRecursively(IRegistryKey existingKey, IRegistryKey newKey)
    {
        // Copy values first
        foreach (var valueName in existingKey.GetValueNames())
        {
            var valueKind = existingKey.GetValueKind(valueName);
            // As in RenameValue, null data is written as an empty value of the same kind.
            var data = existingKey.GetValue(valueName) ?? GetDefaultValue(valueKind);
            newKey.SetValue(valueName, data, valueKind);
        }

        // Then copy subkeys
        foreach (var subKeyName in existingKey.GetSubKeyNames())
        {
            using var subKey = existingKey.OpenSubKey(subKeyName, writable: false);
            // A subkey that opens as null is skipped without logging, so the copy can be missing
            // that branch with no error raised.
            if (subKey is null) continue;

            using var newSubKey = newKey.CreateSubKey(subKeyName, writable: true);

            CopyKeyRecursively(subKey, newSubKey);
        }
    }

    private static RegistryKeyDto CreateKeyDto(IRegistryKey registryKey)
    {
        // Name is the last segment of the full name: "A\B\C" gives "C", and a base key name with
        // no backslash is returned whole.
        return new RegistryKeyDto(
            Name: registryKey.Name.Split(@"\", StringSplitOptions.RemoveEmptyEntries).Last(),
            FullPath: registryKey.Name,
            SubKeyCount: registryKey.SubKeyCount,
            ValueCount: registryKey.ValueCount
        );
    }

    /// <summary>
    /// Supplies an empty value whose CLR type fits each kind: 0 as int for DWord, 0 as long for
    /// QWord, empty arrays for binary and multi-string, and an empty string for anything else.
    /// </summary>
    private static object GetDefaultValue(Microsoft.Win32.RegistryValueKind valueKind)
    {
        return valueKind switch
        {
            Microsoft.Win32.RegistryValueKind.String => string.Empty,
            Microsoft.Win32.RegistryValueKind.ExpandString => string.Empty,
            Microsoft.Win32.RegistryValueKind.Binary => Array.Empty<byte>(),
            Microsoft.Win32.RegistryValueKind.DWord => default(int),
            Microsoft.Win32.RegistryValueKind.MultiString => Array.Empty<string>(),
            Microsoft.Win32.RegistryValueKind.QWord => default(long),
            _ => string.Empty,
        };
    }

    private static KeyPathParts GetPathParts(string fullKeyPath)
    {
        // Empty segments are dropped, so "A\\B\" splits to [A, B]; a path made only of backslashes
        // yields no segments, and indexing the first one then throws.
        var fullPathParts = fullKeyPath.Split(@"\", StringSplitOptions.RemoveEmptyEntries);
        // The first segment must name a hive; any other path is rejected before the registry is
        // touched.
        if (!TryGetHive(fullPathParts[0], out var hive))
        {
            throw new ArgumentException($"Invalid registry key path: {fullKeyPath}");
        }

        var subKeyParts = fullPathParts.Skip(1).ToArray();

        return new(hive.Value, fullPathParts, subKeyParts);
    }

    /// <summary>
    /// Both modes ignore case. Whole-word mode compares the entire string: pattern "run" matches
    /// "Run" but not "RunOnce", while the contains mode matches both.
    /// </summary>
    private static bool StringMatchesPattern(string value, string pattern, bool matchWholeWord)
    {
        if (matchWholeWord)
        {
            return value.Equals(pattern, StringComparison.OrdinalIgnoreCase);
        }

        return value.Contains(pattern, StringComparison.OrdinalIgnoreCase);
    }

    private RegistryKeyDto CreateBaseKeyDto(RegistryHive hive, RegistryView view)
    {
        // The base key is disposed once its name and counts have been copied into the DTO.
        using var registryKey = _registryAccessor.OpenBaseKey(hive, view);
        return CreateKeyDto(registryKey);
    }

    private IRegistryKey OpenRegistryKey(RegistryViewDto registryView, string fullPath, bool writable)
    {
        // Whitespace-only paths are rejected here too, with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(fullPath))
        {
            throw new ArgumentNullException(nameof(fullPath), "Key path cannot be null or empty.");
        }

        var registryViewConverted = (RegistryView)registryView;
        var keyPathParts = GetPathParts(fullPath);

        // For a base-key path the base key itself is returned and the caller owns its disposal.
        var baseKey = _registryAccessor.OpenBaseKey(keyPathParts.Hive, registryViewConverted);

        if (keyPathParts.SubKeyParts.Length == 0)
        {
            return baseKey;
        }

        // Otherwise the base key is disposed on return, and only the opened subkey is handed to
        // the caller; a missing subkey throws InvalidOperationException naming the full path.
        using var disposedBaseKey = baseKey;
        return disposedBaseKey.OpenSubKey(keyPathParts.SubKeyPath, writable: writable)
            ?? throw new InvalidOperationException($"Registry key not found: {fullPath}");
    }

    /// <summary>
    /// Walks keys in pre-order: first the key's own name, then its values, then each subkey in
    /// turn. Because this is an iterator, the keys along the current path stay open until the
    /// consumer moves past their subtree.
    /// </summary>
    private IEnumerable<RegistrySearchResultDto> SearchRegistryImpl(
        RegistrySearchRequestDto requestDto,
        IRegistryKey currentKey)
    {
        // 1) Check if the pattern matches the key name
        if (TryMatchByKey(requestDto, currentKey, out var keyNameResult))
            yield return keyNameResult;

        // 2) Get value names in the current key
        if (TryGetValueNames(currentKey, out var valueNames))
        {
            // Check each value name and value data
            foreach (var valueName in valueNames)
            {
                // Check the value name
                if (TryMatchByValueName(requestDto, currentKey, valueName, out var valueNameMatch))
                {
                    // Data is checked only when the name did not match, so each value produces at
                    // most one result.
                    yield return valueNameMatch;
                }
                else
                {
                    // Check the value data
                    if (TryMatchByValueData(requestDto, currentKey, valueName, out var valueDataMatch))
                    {
                        yield return valueDataMatch;
                    }
                }
            }
        }

        // If subkey names cannot be read, the error is logged and the subtree below this key is
        // skipped, but results already yielded stand.
        if (TryGetSubKeyNames(currentKey, out var subKeyNames))
        {
            foreach (var subKeyName in subKeyNames)
            {
                // Go deeper for each subkey
                if (TryOpenKey(currentKey, subKeyName, out var subKey))
                {
                    // Each subkey is disposed as soon as its whole subtree has been enumerated.
                    using (subKey)
                    {
                        foreach (var subKeyResult in SearchRegistryImpl(requestDto, subKey))
                        {
                            yield return subKeyResult;
                        }
                    }
                }
            }
        }
    }

    private bool TryGetSubKeyNames(
        IRegistryKey currentKey,
        [NotNullWhen(true)] out string[]? subKeyNames)
    {
        try
        {
            subKeyNames = currentKey.GetSubKeyNames();
            return true;
        }
        catch (Exception ex)
        {
            // Returning false instead of throwing lets the search continue with sibling keys.
            _logger.LogError(ex, "Failed to open subkeys for key {CurrentKeyName}.", currentKey.Name);
            subKeyNames = null;
            return false;
        }
    }

    private bool TryGetValueDto(string valueName, Microsoft.Win32.RegistryValueKind valueKind, object valueObj, string fullKeyPath, [NotNullWhen(true)] out RegistryValueDto? valueDto)
    {
        // String and ExpandString accept any data through string interpolation, so null data
        // becomes an empty string; every other kind requires the matching CLR type, and a mismatch
        // falls to the default branch.
        switch (valueKind)
        {
            case Microsoft.Win32.RegistryValueKind.String:
            case Microsoft.Win32.RegistryValueKind.ExpandString:
                valueDto = new RegistryValueDto()
                {
                    Kind = (RegistryValueKindDto)valueKind,
                    ParentKeyPath = fullKeyPath,
                    ValueName = valueName,
                    StringValue = $"{valueObj}",
                };
                return true;
            case Microsoft.Win32.RegistryValueKind.Binary when valueObj is byte[] valueObjBytes:
                valueDto = new RegistryValueDto()
                {
                    Kind = RegistryValueKindDto.Binary,
                    ParentKeyPath = fullKeyPath,
                    ValueName = valueName,
                    BinaryValue = Convert.ToBase64String(valueObjBytes),
                };
                return true;
            case Microsoft.Win32.RegistryValueKind.DWord when valueObj is int valueObjDWord:
                valueDto = new RegistryValueDto()
                {
                    Kind = RegistryValueKindDto.DWord,
                    ParentKeyPath = fullKeyPath,
                    ValueName = valueName,
                    DWordValue = valueObjDWord,
                };
                return true;
            case Microsoft.Win32.RegistryValueKind.MultiString when valueObj is string[] valueObjStringArray:
                valueDto = new RegistryValueDto()
                {
                    Kind = RegistryValueKindDto.MultiString,
                    ParentKeyPath = fullKeyPath,
                    ValueName = valueName,
                    MultiStringValue = valueObjStringArray,
                };
                return true;
            case Microsoft.Win32.RegistryValueKind.QWord when valueObj is long valueObjQWord:
                valueDto = new RegistryValueDto()
                {
                    Kind = RegistryValueKindDto.QWord,
                    ParentKeyPath = fullKeyPath,
                    ValueName = valueName,
                    QWordValue = valueObjQWord,
                };
                return true;
            default:
                // Unsupported kinds and mismatched data are logged with the data serialized, and
                // the caller drops the value.
                _logger.LogWarning(
                    "Invalid registry value kind.  Key: {ParentKeyPath}, Value Name: {ValueName}, Value Kind: {ValueKind}, Value Data: {@ValueData}",
                    fullKeyPath, valueName, valueKind, valueObj);
                valueDto = null;
                return false;
        }
    }

    private bool TryGetValueNames(
        IRegistryKey currentKey,
        [NotNullWhen(true)] out string[]? valueNames)
    {
        try
        {
            // A failure here skips only this key's values; its subkeys are still searched by
            // SearchRegistryImpl.
            valueNames = currentKey.GetValueNames();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open subkeys for key {CurrentKeyName}.", currentKey.Name);
            valueNames = null;
            return false;
        }
    }

    private bool TryMatchByKey(
        RegistrySearchRequestDto requestDto,
        IRegistryKey key,
        [NotNullWhen(true)] out RegistrySearchResultDto? result)
    {
        result = null;
        // The key name check runs only when the SearchKeys flag is set in Targets.
        if (!requestDto.Targets.HasFlag(RegistrySearchTargets.SearchKeys)) return false;

        try
        {
            // Matches only the last path segment: for "A\B\Run" the pattern is tested against
            // "Run", while the result carries the full path.
            var keyName = key.Name.Split('\\', StringSplitOptions.RemoveEmptyEntries).Last();
            if (StringMatchesPattern(keyName, requestDto.SearchPattern, requestDto.MatchWholeWord))
            {
                result = new RegistrySearchResultDto
                {
                    FullKeyPath = key.Name,
                    Type = RegistrySearchResultType.KeyName,
                };
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            // Errors are logged with the whole request and treated as no match, so the walk
            // carries on.
            _logger.LogError(ex,
                "Error while searching registry.  Current Key: {CurrentKeyPath}, Request: {@Request}",
                key.Name, requestDto);

            return false;
        }
    }

    private bool TryMatchByValueData(
        RegistrySearchRequestDto requestDto,
        IRegistryKey key,
        string valueName,
        [NotNullWhen(true)] out RegistrySearchResultDto? result)
    {
        result = null;
        // Values are read only when SearchValueData is requested, avoiding a GetValue call per
        // value otherwise.
        if (!requestDto.Targets.HasFlag(RegistrySearchTargets.SearchValueData)) return false;

        try
        {
            if (requestDto.Targets.HasFlag(RegistrySearchTargets.SearchValueData))
            {
                var valueObj = key.GetValue(valueName);
                // A value with no data never matches.
                if (valueObj is null) return false;

                // Multi-string elements are joined with no separator, so ["ab", "cd"] becomes
                // "abcd" and pattern "bc" matches across elements; other data is formatted with
                // its default ToString, so DWord 255 is searched as "255".
                var valueDataStr = valueObj is string[] valueStringArray
                    ? string.Join("", valueStringArray)
                    : $"{valueObj}";

                if (StringMatchesPattern(valueDataStr, requestDto.SearchPattern, requestDto.MatchWholeWord))
                {
                    result = new RegistrySearchResultDto
                    {
                        FullKeyPath = key.Name,
                        Type = RegistrySearchResultType.ValueData,
                        ValueName = valueName,
                    };
                    return true;
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Error while searching registry.  Current Key: {CurrentKeyPath}, Request: {@Request}",
                key.Name, requestDto);

            return false;
        }
    }

    private bool TryMatchByValueName(
        RegistrySearchRequestDto requestDto,
        IRegistryKey key,
        string valueName,
        [NotNullWhen(true)] out RegistrySearchResultDto? result)
    {
        result = null;
        // Value names are compared only when SearchValueNames is requested.
        if (!requestDto.Targets.HasFlag(RegistrySearchTargets.SearchValueNames)) return false;

        try
        {
            if (StringMatchesPattern(valueName, requestDto.SearchPattern, requestDto.MatchWholeWord))
            {
                result = new RegistrySearchResultDto
                {
                    FullKeyPath = key.Name,
                    Type = RegistrySearchResultType.ValueName,
                    ValueName = valueName,
                };
                return true;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and fall through to the false return below.
            _logger.LogError(ex,
                "Error while searching registry.  Current Key: {CurrentKeyPath}, Request: {@Request}",
                key.Name, requestDto);
        }

        return false;
    }

    private bool TryOpenKey(IRegistryKey currentKey, string subKeyName, [NotNullWhen(true)] out IRegistryKey? subKey)
    {
        try
        {
            // Subkeys are opened read-only for searching; a null result reports false with subKey
            // left null.
            subKey = currentKey.OpenSubKey(subKeyName, writable: false);
            return subKey is not null;
        }
        catch (Exception ex)
        {
            // Failing to open one subkey is logged and only that branch of the search is skipped.
            _logger.LogError(ex,
                "Error while searching registry. Failed to open subkey {SubKeyName} for key {CurrentKeyName}.",
                subKeyName, currentKey.Name);
            subKey = null;
            return false;
        }
    }
}
