namespace Daldatra.Backend.Web.Common.Handlers.V1.Azure
{
    namespace DisambiguateAzureTenantType { public static class DisambiguateAzureTenantTypeHandler { } }
    namespace GetAppRegistrationOptions { public static class GetAppRegistrationOptionsHandler { } }
    namespace GetPartnerTenantCustomers { public static class GetPartnerTenantCustomersHandler { } }
    namespace GetPartnerTenantInfos { public static class GetPartnerTenantInfosHandler { } }
    namespace HandleTenantConsent { public static class HandleTenantConsentHandler { } }
    namespace PreconsentCustomerTenants { public static class PreconsentCustomerTenantsHandler { } }
    namespace SyncAzureDetailsForTenants { public static class SyncAzureDetailsForTenantsHandler { } }
    namespace SyncAzureUsersForTenants { public static class SyncAzureUsersForTenantsHandler { } }
}
