using Daldatra.Agent.Http;
using Daldatra.Backend.Web.Common.Contracts.V1;
using Daldatra.Shared.DataContracts.Agent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Refit;

namespace Daldatra.Tests.Contract;

public class BackendApiTests
{
    [Fact]
    public async Task GetAgentSha256Hash_reads_the_backend_answer_at_the_agent_hash_route()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var backend = builder.Build();
        backend.MapGet("/" + SolraNexMetadataRoutes.AgentHash, () => new GetAgentSha256HashResponse { AgentSha256Hash = "0A1B", DownloadUrl = "http://127.0.0.1/agent.exe" });
        await backend.StartAsync();

        // Registered as the agent's start-up part does it.
        var services = new ServiceCollection();
        services.AddRefitClient<IBackendApi>().ConfigureHttpClient(client => client.BaseAddress = new Uri(backend.Urls.First()));
        await using var provider = services.BuildServiceProvider();

        var response = await provider.GetRequiredService<IBackendApi>().GetAgentSha256Hash(CancellationToken.None);

        Assert.Equal("0A1B", response.AgentSha256Hash);
        Assert.Equal("http://127.0.0.1/agent.exe", response.DownloadUrl);
    }
}
