using Daldatra.Shared.DataContracts.Signalr.AgentDtos;
using MessagePack;
using NuGet.Versioning;

namespace Daldatra.Tests.Shared;

public class DataContractsTests
{
    private static readonly AgentDeviceDetails Details = new() { AgentVersion = SemanticVersion.Parse("1.2.3-beta.1+abc"), DeviceName = "pc" };

    [Fact]
    public void AgentVersion_travels_as_normalized_string_through_all_three_serializers()
    {
        var stj = System.Text.Json.JsonSerializer.Serialize(Details);
        // The build metadata "+abc" is dropped on the wire, so only the normalized "1.2.3-beta.1"
        // is written.
        Assert.Contains("\"AgentVersion\":\"1.2.3-beta.1\"", stj);
        // The round trip still compares equal because NuGet version equality ignores build
        // metadata.
        Assert.Equal(Details.AgentVersion, System.Text.Json.JsonSerializer.Deserialize<AgentDeviceDetails>(stj)!.AgentVersion);

        var newtonsoft = Newtonsoft.Json.JsonConvert.SerializeObject(Details);
        Assert.Contains("\"AgentVersion\":\"1.2.3-beta.1\"", newtonsoft);
        Assert.Equal(Details.AgentVersion, Newtonsoft.Json.JsonConvert.DeserializeObject<AgentDeviceDetails>(newtonsoft)!.AgentVersion);

        var msgpack = MessagePackSerializer.Deserialize<AgentDeviceDetails>(MessagePackSerializer.Serialize(Details));
        Assert.Equal(Details.AgentVersion, msgpack.AgentVersion);
        Assert.Equal("pc", msgpack.DeviceName);
    }

    [Fact]
    public void Missing_or_loose_versions_read_as_null_or_parsed()
    {
        Assert.Null(System.Text.Json.JsonSerializer.Deserialize<AgentDeviceDetails>("{\"AgentVersion\":null}")!.AgentVersion);
        // Parsing is lenient: a two-part "1.0" reads as 1.0.0, and an explicit null stays null.
        Assert.Equal(new NuGetVersion(1, 0, 0), System.Text.Json.JsonSerializer.Deserialize<AgentDeviceDetails>("{\"AgentVersion\":\"1.0\"}")!.AgentVersion);
        Assert.Null(MessagePackSerializer.Deserialize<AgentDeviceDetails>(MessagePackSerializer.Serialize(new AgentDeviceDetails())).AgentVersion);
        // Under Newtonsoft, text that cannot be parsed throws ArgumentException instead of reading
        // as null.
        Assert.Throws<ArgumentException>(() => Newtonsoft.Json.JsonConvert.DeserializeObject<AgentDeviceDetails>("{\"AgentVersion\":\"x.y\"}"));
    }
}
