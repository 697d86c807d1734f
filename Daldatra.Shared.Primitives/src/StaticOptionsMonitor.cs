/*
 * IOptionsMonitor that always returns the one non-null options object it was built with, whatever
 * name is asked for. OnChange registers nothing and returns null.
 */
using Microsoft.Extensions.Options;

namespace Daldatra.Shared.Primitives;

public class StaticOptionsMonitor<TOptions> : IOptionsMonitor<TOptions>
{
    public StaticOptionsMonitor(TOptions currentValue)
    {
        CurrentValue = currentValue ?? throw new ArgumentNullException(nameof(currentValue));
    }

    public IDisposable OnChange(Action<TOptions, string> listener) => null;

    public TOptions Get(string name) => CurrentValue;

    public TOptions CurrentValue { get; }
}
