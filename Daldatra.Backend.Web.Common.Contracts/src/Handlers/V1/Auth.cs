namespace Daldatra.Backend.Web.Common.Handlers.V1.Auth
{
    namespace DeleteAzureTenantAuthDetails { public static class DeleteAzureTenantAuthDetailsHandler { } }
    namespace GetAzureTenantAuthDetails { public static class GetAzureTenantAuthDetailsHandler { } }
    namespace GetCurrentAuthState { public static class GetCurrentAuthStateHandler { } }
    namespace GetDaldatraIPAddresses { public static class GetDaldatraIPAddressesHandler { } }
    namespace RequestAccess { public static class RequestAccessHandler { } }
    namespace UpdateTenantAuthDetails { public static class UpdateTenantAuthDetailsHandler { } }
}
