/*
 * Spells out each Azure endpoint path as a literal under "api/v1/azure". None of them reads a
 * handler's route member, unlike the billing and branding routes, so each path changes only when
 * its text is edited here.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.GetAppRegistrationOptions;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.DisambiguateAzureTenantType;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.GetPartnerTenantCustomers;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.GetPartnerTenantInfos;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.HandleTenantConsent;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.PreconsentCustomerTenants;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.SyncAzureDetailsForTenants;
using Daldatra.Backend.Web.Common.Handlers.V1.Azure.SyncAzureUsersForTenants;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class AzureApiRoutes
{
    /// <summary>
    /// This is the only Azure path with a placeholder; the doubled braces yield
    /// "api/v1/azure/partner-tenant-customers/{partnerPrincipalId}".
    /// </summary>
    public const string GetPartnerTenantCustomers = $"{ApiRoutes.Base}/azure/partner-tenant-customers/{{partnerPrincipalId}}";
    public const string GetPartnerTenantInfos = $"{ApiRoutes.Base}/azure/partner-tenant-infos";

    public const string SyncAzureUsersForTenants = $"{ApiRoutes.Base}/azure/sync-users-from-azure-tenants";

    public const string PreconsentCustomerTenants = $"{ApiRoutes.Base}/azure/preconsent-customer-tenants";

    public const string SyncAzureDetailsForTenants = $"{ApiRoutes.Base}/azure/sync-details-from-azure-tenants";

    /// <summary>
    /// The last segment, "tenant-consented", does not repeat the constant's name, so searching for
    /// the name alone will not find the path text.
    /// </summary>
    public const string HandleTenantConsent = $"{ApiRoutes.Base}/azure/tenant-consented";

    public const string DisambiguateAzureTenantType = $"{ApiRoutes.Base}/azure/disambiguate-azure-tenant-type";

    public const string GetAppRegistrationOptions = $"{ApiRoutes.Base}/azure/app-registration-options";
}
