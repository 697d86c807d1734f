/*
 * There are two views of the in-memory configuration: one reads and writes any key path of the
 * whole tree, the other one typed options section.
 */
namespace Daldatra.Shared.Configuration.InMemory;

public interface IInMemoryConfigurationSource
{
    TOptions? GetSection<TOptions>(string sectionKey) where TOptions : class;
    void Update<TValue>(string key, TValue value);
    void UpdateFromJson(string jsonSource);
}

public interface IInMemoryConfigurationSource<TOptions> where TOptions : class
{
    TOptions? GetCurrentOptions();
    void Update(Func<TOptions, TOptions> optionsUpdate);
}
