namespace Daldatra.Agent.Shared;

/// <summary>
/// A command the agent can be asked to carry out; Type tells which one.
/// </summary>
public interface ICommandModule
{
    CommandModuleType Type { get; }
}
