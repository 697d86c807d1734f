using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.DataContracts.WindowsRegistry;
using Daldatra.Shared.DataContracts.WindowsRegistry.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;

namespace Daldatra.Tests.Device;

public class RemoteRegistryProviderTests
{
    private const string Acme = @"HKEY_LOCAL_MACHINE\SOFTWARE\Acme";
    private const RegistryViewDto View = RegistryViewDto.Registry64;

    private readonly Daldatra.WindowsHost.FileRegistry _registry = new(Path.Combine(Directory.CreateTempSubdirectory().FullName, "registry.json"));
    private readonly RemoteRegistryProvider _provider;

    public RemoteRegistryProviderTests()
    {
        _provider = new RemoteRegistryProvider(_registry, NullLogger<RemoteRegistryProvider>.Instance);
        using var acme = _registry.LocalMachine.CreateSubKey(@"SOFTWARE\Acme");
        acme.SetValue("Name", "Widget");
        acme.SetValue("Path", @"%TEMP%\w", RegistryValueKind.ExpandString);
        acme.SetValue("Blob", new byte[] { 1, 2, 3 });
        acme.SetValue("Count", 7);
        acme.SetValue("List", new[] { "ab", "cd" });
        acme.SetValue("Big", 1L << 40);
        using var run = acme.CreateSubKey("Run");
        run.SetValue("Runner", "go");
    }

    [Fact]
    public void GetBaseKeys_ListsTheSixHivesByTheirRegistryNames()
    {
        Assert.Equal(
            ["HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS", "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG"],
            _provider.GetBaseKeys(View).Select(k => k.Name));
    }

    [Fact]
    public void GetSubKeys_AcceptsAnyHiveCaseAndStrayBackslashes_AndRejectsUnknownHivesAndMissingKeys()
    {
        var acme = Assert.Single(_provider.GetSubKeys(View, @"hkey_local_machine\SOFTWARE\\"));

        Assert.Equal(new RegistryKeyDto("Acme", Acme, 1, 6), acme);
        Assert.Throws<ArgumentException>(() => _provider.GetSubKeys(View, @"HKEY_NOWHERE\SOFTWARE"));
        Assert.Throws<InvalidOperationException>(() => _provider.GetSubKeys(View, @"HKEY_LOCAL_MACHINE\Missing"));
    }

    [Fact]
    public void GetValues_FillsTheMemberOfEachKind()
    {
        var values = _provider.GetValues(View, Acme).ToDictionary(v => v.ValueName);

        Assert.Equal(6, values.Count);
        Assert.Equal(("Widget", RegistryValueKindDto.String), (values["Name"].StringValue, values["Name"].Kind));
        Assert.Equal(("%TEMP%\\w", RegistryValueKindDto.ExpandString), (values["Path"].StringValue, values["Path"].Kind));
        Assert.Equal("AQID", values["Blob"].BinaryValue);
        Assert.Equal(7, values["Count"].DWordValue);
        Assert.Equal(["ab", "cd"], values["List"].MultiStringValue!);
        Assert.Equal(1L << 40, values["Big"].QWordValue);
        Assert.Equal(Acme, values["Big"].ParentKeyPath);
    }

    [Fact]
    public void SetValue_WritesDataOfTheMatchingType_AndRejectsAnyOther()
    {
        _provider.SetValue(View, Acme, "Count", 9, RegistryValueKindDto.DWord);

        Assert.Equal(9, _provider.GetValues(View, Acme).Single(v => v.ValueName == "Count").DWordValue);
        Assert.Throws<RegistryValueDataTypeException>(() => _provider.SetValue(View, Acme, "Count", 9L, RegistryValueKindDto.DWord));
    }

    [Fact]
    public void CreateAndRenameKey_CopiesTheWholeSubtree_AndRefusesBaseKeysAndTakenNames()
    {
        Assert.Equal(new RegistryKeyDto("Extra", Acme + @"\Extra", 0, 0), _provider.CreateSubKey(View, Acme, "Extra"));

        _provider.RenameKey(View, Acme, "Renamed");

        Assert.Equal(["Renamed"], _provider.GetSubKeys(View, @"HKEY_LOCAL_MACHINE\SOFTWARE").Select(k => k.Name));
        Assert.Equal("go", _provider.GetValues(View, @"HKEY_LOCAL_MACHINE\SOFTWARE\Renamed\Run").Single().StringValue);
        Assert.Equal(6, _provider.GetValues(View, @"HKEY_LOCAL_MACHINE\SOFTWARE\Renamed").Count());
        Assert.Throws<ArgumentException>(() => _provider.RenameKey(View, @"HKEY_LOCAL_MACHINE\SOFTWARE\Renamed\Extra", "RUN"));
        Assert.Throws<InvalidOperationException>(() => _provider.RenameKey(View, "HKEY_LOCAL_MACHINE", "Other"));
    }

    [Fact]
    public void DeleteKey_RemovesTheTreeOnlyWhenRecursive_AndNeverABaseKey()
    {
        Assert.Throws<InvalidOperationException>(() => _provider.DeleteKey(View, Acme, recursive: false));
        Assert.Throws<InvalidOperationException>(() => _provider.DeleteKey(View, @"HKEY_LOCAL_MACHINE\"));

        _provider.DeleteKey(View, Acme);

        Assert.Empty(_provider.GetSubKeys(View, @"HKEY_LOCAL_MACHINE\SOFTWARE"));
    }

    [Fact]
    public void RenameAndDeleteValue_KeepKindAndData_AndRenameRefusesATakenName()
    {
        Assert.Throws<ArgumentException>(() => _provider.RenameValue(View, Acme, "Blob", "NAME"));
        Assert.Throws<ArgumentException>(() => _provider.RenameValue(View, Acme, "Blob", "blob"));
        Assert.Equal("Widget", _provider.GetValues(View, Acme).Single(v => v.ValueName == "Name").StringValue);

        _provider.RenameValue(View, Acme, "Blob", "Bytes");
        _provider.DeleteValue(View, Acme, "Name");

        var names = _provider.GetValues(View, Acme).Select(v => v.ValueName).ToList();
        Assert.DoesNotContain("Blob", names);
        Assert.DoesNotContain("Name", names);
        Assert.Equal("AQID", _provider.GetValues(View, Acme).Single(v => v.ValueName == "Bytes").BinaryValue);
    }

    [Fact]
    public async Task SearchRegistry_StreamsKeyNameValueNameAndDataMatches_ForTheTargetsAsked()
    {
        async Task<List<(RegistrySearchResultType, string, string?)>> Search(string pattern, RegistrySearchTargets targets, bool wholeWord = false)
        {
            var request = new RegistrySearchRequestDto { StartKeyPath = Acme, SearchPattern = pattern, Targets = targets, MatchWholeWord = wholeWord };
            var results = new List<(RegistrySearchResultType, string, string?)>();
            await foreach (var r in _provider.SearchRegistry(request, CancellationToken.None)) results.Add((r.Type, r.FullKeyPath, r.ValueName));
            return results;
        }
        var all = RegistrySearchTargets.SearchKeys | RegistrySearchTargets.SearchValueNames | RegistrySearchTargets.SearchValueData;

        Assert.Equal(
            [(RegistrySearchResultType.KeyName, Acme + @"\Run", null), (RegistrySearchResultType.ValueName, Acme + @"\Run", "Runner")],
            await Search("RUN", all));
        Assert.Equal([(RegistrySearchResultType.KeyName, Acme + @"\Run", (string?)null)], await Search("run", all, wholeWord: true));
        // Multi-string entries are joined before matching, so "bc" spans "ab" and "cd".
        Assert.Equal([(RegistrySearchResultType.ValueData, Acme, "List")], await Search("bc", all));
        Assert.Empty(await Search("run", RegistrySearchTargets.SearchValueData));
    }
}
