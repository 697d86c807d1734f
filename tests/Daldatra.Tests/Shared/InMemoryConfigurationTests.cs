using Daldatra.Shared.Configuration.InMemory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Daldatra.Tests.Shared;

public class InMemoryConfigurationTests
{
    public class SampleOptions
    {
        public string Name { get; set; } = "";
        public int Count { get; set; }
    }

    [Fact]
    public void Updates_reach_bound_options()
    {
        var builder = Host.CreateApplicationBuilder();
        builder.AddInMemoryConfiguration(new SampleOptions { Name = "first", Count = 1 }, "Sample");
        using var host = builder.Build();
        var monitor = host.Services.GetRequiredService<IOptionsMonitor<SampleOptions>>();
        Assert.Equal("first", monitor.CurrentValue.Name);

        // Update receives the currently bound object, and its result replaces the section. The
        // monitor sees the change without a host rebuild.
        host.Services.GetRequiredService<IInMemoryConfigurationSource<SampleOptions>>().Update(o => new SampleOptions { Name = o.Name + "+", Count = o.Count + 1 });
        Assert.Equal(("first+", 2), (monitor.CurrentValue.Name, monitor.CurrentValue.Count));

        var shared = host.Services.GetRequiredService<IInMemoryConfigurationSource>();
        // The shared source accepts "__" as the key separator, like environment variables, and the
        // write reaches the typed monitor.
        shared.Update("Sample__Count", 5);
        Assert.Equal(5, monitor.CurrentValue.Count);
        Assert.Equal(5, shared.GetSection<SampleOptions>("Sample")!.Count);
        // A section that does not exist reads as null, not as a default instance.
        Assert.Null(shared.GetSection<SampleOptions>("Missing:Section"));
        // Writing beneath a key that already holds a scalar value throws.
        Assert.Throws<InvalidOperationException>(() => shared.Update("Sample:Name:Deeper", 1));

        var nested = Host.CreateApplicationBuilder();
        // A "__" path nests the options under "Outer", and the typed Update still finds and
        // rewrites them there.
        nested.AddInMemoryConfiguration(new SampleOptions { Name = "nested" }, "Outer__Sample");
        using var nestedHost = nested.Build();
        nestedHost.Services.GetRequiredService<IInMemoryConfigurationSource<SampleOptions>>().Update(o => new SampleOptions { Name = o.Name + "+" });
        Assert.Equal("nested+", nestedHost.Services.GetRequiredService<IOptionsMonitor<SampleOptions>>().CurrentValue.Name);
    }
}
