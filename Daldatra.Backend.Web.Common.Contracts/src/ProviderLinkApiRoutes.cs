namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Every constant here is a route template. In the interpolated strings, "{{id}}" becomes the
/// literal "{id}" placeholder in the value, so "{ProviderLinkBase}/{{id}}" is
/// "api/v1/provider-links/{id}". Get, Update and Delete share one string, as do GetAll and Create,
/// so those endpoints can only be told apart by something other than the path.
/// </summary>
public static class ProviderLinkApiRoutes
{
    /// <summary>
    /// Base route for CRUD operations on ProviderLink.
    /// </summary>
    public const string ProviderLinkBase = "api/v1/provider-links";

    /// <summary>
    /// Base route for CRUD operations on ProviderLink.
    /// </summary>
    public const string GetAll = ProviderLinkBase;

    /// <summary>
    /// Create an external provider link by providing the external client id
    /// </summary>
    public const string Create = ProviderLinkBase;

    /// <summary>
    /// Create an external provider link with an external provider reference. External provider
    /// references can be upgraded to a full provider link when plugins are loaded if the necessary
    /// credentials are available.
    /// </summary>
    public const string CreateWithExternalProviderReference = $"{ProviderLinkBase}/create-with-external-provider-reference";

    /// <summary>
    /// Get an external provider link by id
    /// </summary>
    public const string Get = $"{ProviderLinkBase}/{{id}}";

    /// <summary>
    /// Update an external provider link by id
    /// </summary>
    public const string Update = $"{ProviderLinkBase}/{{id}}";

    /// <summary>
    /// Delete an external provider link by id
    /// </summary>
    public const string Delete = $"{ProviderLinkBase}/{{id}}";

    /// <summary>
    /// Verify external provider credentials using an external provider reference. External
    /// provider references can be upgraded to a full provider link when plugins are loaded
    /// if the necessary credentials are available.
    /// </summary>
    public const string VerifyCredentialsWithExternalProviderReference = $"{ProviderLinkBase}/verify-with-external-provider-reference";

    /// <summary>
    /// Reload the provider link and jobs
    /// </summary>
    public const string Reload = $"{ProviderLinkBase}/{{id}}/reload";

    /// <summary>
    /// Legacy base route for RMM links.
    /// </summary>
    public const string OldRmmLinkBase = "api/v1/rmm-links";
    /// <summary>
    /// These "rmm-links" routes mirror the provider-link GetAll, Get, Update and Create under the
    /// legacy base. They are separate strings, so a change to the new routes does not carry over to
    /// them.
    /// </summary>
    public const string OldGetAll = OldRmmLinkBase;
    public const string OldGet = $"{OldRmmLinkBase}/{{id}}";
    public const string OldUpdate = $"{OldRmmLinkBase}/{{id}}";
    public const string OldCreate = OldRmmLinkBase;

    /// <summary>
    /// Get all cross providable references for a provider link
    /// </summary>
    public const string ProviderLinkXRefBase = $"{ProviderLinkBase}/{{id}}/cross-references";

    /// <summary>
    /// The literal "init-info" segment sits where DeleteLinkedProviderReference and the other
    /// cross-reference routes take {externalLinkId}. The routes still do not clash because the
    /// segment count differs: this one ends there, while the others add a further action segment.
    /// </summary>
    public const string GetExternalProviderLinkInitializationInfo = $"{ProviderLinkBase}/{{id}}/cross-references/init-info";

    /// <summary>
    /// Create a linked provider external link reference
    /// </summary>
    public const string CreateLinkedProviderReference = $"{ProviderLinkBase}/{{id}}/cross-references/create";

    /// <summary>
    /// Each of these four routes needs two values, the provider link {id} and {externalLinkId}.
    /// </summary>
    public const string DeleteLinkedProviderReference = $"{ProviderLinkBase}/{{id}}/cross-references/{{externalLinkId}}/delete";
    public const string DisableLinkedProviderClientLinking = $"{ProviderLinkBase}/{{id}}/cross-references/{{externalLinkId}}/disable-client-linking";
    public const string EnableLinkedProviderClientLinking = $"{ProviderLinkBase}/{{id}}/cross-references/{{externalLinkId}}/enable-client-linking";
    public const string SyncClientsFromLinkedProvider = $"{ProviderLinkBase}/{{id}}/cross-references/{{externalLinkId}}/sync-clients";
    /// <summary>
    /// This route sits outside the cross-references group and binds a {ticketId} instead of an
    /// {externalLinkId}.
    /// </summary>
    public const string GetTechnicianPageInfoFromPsaTicket = $"{ProviderLinkBase}/{{id}}/tickets/{{ticketId}}";


    /// <summary>
    /// ProviderLinkClientBase and GetClients are the same string. The routes below spell the
    /// "/clients" prefix out in full instead of building on ProviderLinkClientBase, so changing
    /// that constant does not move them.
    /// </summary>
    public const string ProviderLinkClientBase = $"{ProviderLinkBase}/{{id}}/clients";
    public const string GetClients = $"{ProviderLinkBase}/{{id}}/clients";
    public const string LinkClientToNewTenant = $"{ProviderLinkBase}/{{id}}/clients/link-to-new-tenant";
    public const string LinkExactMatchClients = $"{ProviderLinkBase}/{{id}}/clients/link-exact-match-clients";
    public const string LinkClientsToTenant = $"{ProviderLinkBase}/{{id}}/clients/link-to-tenant";
    public const string AutoLinkClientsToTenants = $"{ProviderLinkBase}/{{id}}/clients/auto-link-to-tenants";
    public const string UnlinkClients = $"{ProviderLinkBase}/{{id}}/clients/unlink-from-tenants";
    public const string GetClientStatuses = $"{ProviderLinkBase}/{{id}}/clients/statuses";
    public const string GetClientTypes = $"{ProviderLinkBase}/{{id}}/clients/types";
    /// <summary>
    /// The final segment here is "sync", while SyncAgentsForClients below ends in "sync-agents".
    /// Both sit under "/clients".
    /// </summary>
    public const string FetchClientsFromProvider = $"{ProviderLinkBase}/{{id}}/clients/sync";

    /// <summary>
    /// Sync all agent instances for specified client links
    /// </summary>
    public const string SyncAgentsForClients = $"{ProviderLinkBase}/{{id}}/clients/sync-agents";

    /// <summary>
    /// Old Tormetix Agent targeting endpoint
    /// </summary>
    public const string SolraNexProviderOldRekeyEndpoint = "/installer/agent-rekey/request";

    /// <summary>
    /// Every agent route below is built on this base, so each one also needs the provider link
    /// {id}.
    /// </summary>
    public const string ProviderLinkAgentBase = $"{ProviderLinkBase}/{{id}}/agents";

    /// <summary>
    /// The "-with-onboarding" variants are separate literal paths, not optional parameters on the
    /// plain routes.
    /// </summary>
    public const string GetAgentExecutableUri = $"{ProviderLinkAgentBase}/executable-uri";
    public const string GetAgentExecutableUriWithOnboardingOptions = $"{ProviderLinkAgentBase}/executable-uri-with-onboarding";
    public const string GetAgentProvisioningPackageUri = $"{ProviderLinkAgentBase}/provisioning-package-uri";
    public const string GetAgentProvisioningPackageUriWithOnboardingOptions = $"{ProviderLinkAgentBase}/provisioning-package-uri-with-onboarding";
    public const string GetAgentPowerShellInstallScript = $"{ProviderLinkAgentBase}/powershell-install-script";
    public const string GetAgentPowerShellInstallScriptWithOnboardingOptions = $"{ProviderLinkAgentBase}/powershell-install-script-with-onboarding";
    public const string GetAgentBashInstallScript = $"{ProviderLinkAgentBase}/bash-install-script";
    public const string GetAgentBashInstallScriptWithOnboardingOptions = $"{ProviderLinkAgentBase}/bash-install-script-with-onboarding";

    /// <summary>
    /// Install the agent instance for the provider with the specified computer id
    /// </summary>
    public const string InstallAgentOnComputer = $"{ProviderLinkAgentBase}/install-on-computer/{{computerId}}";

    /// <summary>
    /// Depending on the route, the segment after "/agents" is bound as {agentId} or as
    /// {computerId}. A literal segment such as "sync" or "install-on-computer" is matched before
    /// these placeholders, so both kinds of route can coexist.
    /// </summary>
    public const string DeleteOfflineAgentFromComputer = $"{ProviderLinkAgentBase}/{{agentId}}/delete-offline-agent-from-computer";
    public const string RefreshAgentOnlineStatus = $"{ProviderLinkAgentBase}/{{agentId}}/refresh-device-online-status";
    public const string GetExternalProviderAgentUrl = $"{ProviderLinkAgentBase}/{{computerId}}/external-agent-url";
    public const string SyncAgents = $"{ProviderLinkAgentBase}/sync";

    /// <summary>
    /// Route for provider specific api calls. /plugins/api/v1/{providerLinkId}/** is reserved for plugin
    /// authors to create their own endpoints within the Tormetix backend web server that are not PSA, RMM,
    /// or Cloud provider specific but rather used internally by a plugin.
    /// </summary>
    public const string ProviderCustomRoute = "plugins/api/v1/{providerLinkId}/{**catchAll}";
}
