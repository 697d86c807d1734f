namespace Daldatra.Shared.DataContracts.Agent
{
    /// <summary>
    /// Feature switches the backend may hand the agent through the "AgentFeatureOptions" in-memory
    /// section. No switch is read yet.
    /// </summary>
    public class AgentFeatureOptions
    {
    }
}
