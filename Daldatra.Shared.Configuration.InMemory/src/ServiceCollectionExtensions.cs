/*
 * Registers the in-memory configuration with dependency injection. Each overload first finds or
 * creates the single InMemoryConfigurationSource in the configuration's source list, so all
 * registrations share one JSON tree. It then registers that source as IInMemoryConfigurationSource
 * through TryAddSingleton, which keeps the first registration. The generic overloads also bind
 * TOptions to the section key through the options system and register a typed source for it. They
 * refuse a second registration for the same TOptions.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Daldatra.Shared.Configuration.InMemory;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddInMemoryConfiguration(this IServiceCollection services, IConfigurationManager configuration)
    {
        var inMemorySource = GetOrCreateSharedSource(configuration);
        services.TryAddSingleton<IInMemoryConfigurationSource>(inMemorySource);

        return services;
    }

    public static IServiceCollection AddInMemoryConfiguration(this IServiceCollection services, IConfigurationManager configuration, string jsonSource)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jsonSource);

        var inMemorySource = GetOrCreateSharedSource(configuration, jsonSource);
        services.TryAddSingleton<IInMemoryConfigurationSource>(inMemorySource);

        return services;
    }

    public static IServiceCollection AddInMemoryConfiguration<TOptions>(this IServiceCollection services, IConfigurationManager configuration, TOptions options, string configurationSectionKey) where TOptions : class
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrWhiteSpace(configurationSectionKey);

        // Scanning the collection, rather than relying on TryAddSingleton, turns a duplicate
        // TOptions registration into an error instead of a silent skip.
        if (services.Any(s => s.ServiceType == typeof(IInMemoryConfigurationSource<TOptions>)))
        {
            throw new InvalidOperationException($"An instance of {typeof(IInMemoryConfigurationSource<TOptions>).Name} is already registered. Only one instance per options type is allowed.");
        }

        var sharedSource = GetOrCreateSharedSource(configuration);
        var configRoot = configuration.Build();
        // Bound at the nested path that "__" in the key stands for, where the source writes it.
        services.Configure<TOptions>(configRoot.GetSection(configurationSectionKey.Replace("__", ":")));

        // The constructor writes options into the section and raises SourceChanged. The bound
        // options therefore carry these values when they are resolved.
        var source = new InMemoryConfigurationSource<TOptions>(options, configurationSectionKey, sharedSource);
        services.TryAddSingleton<IInMemoryConfigurationSource>(sharedSource);
        services.TryAddSingleton<IInMemoryConfigurationSource<TOptions>>(source);

        return services;
    }       

    public static IServiceCollection AddInMemoryConfiguration<TOptions>(this IServiceCollection services, IConfigurationManager configuration, string configurationSectionKey) where TOptions : class
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(configurationSectionKey);
        var sharedSource = GetOrCreateSharedSource(configuration);

        if (services.Any(s => s.ServiceType == typeof(IInMemoryConfigurationSource<TOptions>)))
        {
            throw new InvalidOperationException($"An instance of {typeof(IInMemoryConfigurationSource<TOptions>).Name} is already registered. Only one instance per options type is allowed.");
        }

        services.Configure<TOptions>(configuration.GetSection(configurationSectionKey.Replace("__", ":")));

        // There is no initial write here: until something writes the section, GetCurrentOptions
        // returns null.
        var source = new InMemoryConfigurationSource<TOptions>(configurationSectionKey, sharedSource);
        services.TryAddSingleton<IInMemoryConfigurationSource>(sharedSource);
        services.TryAddSingleton<IInMemoryConfigurationSource<TOptions>>(source);

        return services;
    }

    private static InMemoryConfigurationSource GetOrCreateSharedSource(IConfigurationBuilder configuration, string? jsonSource = null)
    {
        // The first source of this type is reused, so repeated calls against the same
        // configuration never add a second one.
        var sharedSource = configuration.Sources.OfType<InMemoryConfigurationSource>().FirstOrDefault();

        if (sharedSource == null)
        {
            sharedSource = new InMemoryConfigurationSource();
            configuration.Add(sharedSource);
        }

        if (!string.IsNullOrWhiteSpace(jsonSource))
        {
            // The JSON is applied to a reused source as well, so it overwrites whatever tree that
            // source already held.
            sharedSource.UpdateFromJson(jsonSource);
        }

        return sharedSource;
    }
}
