/*
 * Lets a host builder set up the in-memory configuration in one call. Each overload passes the
 * builder's Services and Configuration to the matching IServiceCollection overload and returns the
 * same builder for chaining. Source reuse, registration and the duplicate check all happen in
 * those service-collection methods.
 */
using Microsoft.Extensions.Hosting;

namespace Daldatra.Shared.Configuration.InMemory;

public static class HostApplicationBuilderExtensions
{
    public static IHostApplicationBuilder AddInMemoryConfiguration(this IHostApplicationBuilder host)
    {
        host.Services.AddInMemoryConfiguration(host.Configuration);

        return host;
    }

    /// <summary>
    /// The JSON replaces the whole shared tree, including sections that earlier calls wrote.
    /// </summary>
    public static IHostApplicationBuilder AddInMemoryConfiguration(this IHostApplicationBuilder host, string jsonSource)
    {
        host.Services.AddInMemoryConfiguration(host.Configuration, jsonSource);

        return host;
    }

    public static IHostApplicationBuilder AddInMemoryConfiguration<TOptions>(this IHostApplicationBuilder host, TOptions options, string configurationSectionKey) where TOptions : class
    {
        host.Services.AddInMemoryConfiguration(host.Configuration, options, configurationSectionKey);

        return host;
    }

    public static IHostApplicationBuilder AddInMemoryConfiguration<TOptions>(this IHostApplicationBuilder host, string configurationSectionKey) where TOptions : class
    {
        host.Services.AddInMemoryConfiguration<TOptions>(host.Configuration, configurationSectionKey);

        return host;
    }
}
