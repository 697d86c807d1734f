namespace Daldatra.Backend.Web.Common.Handlers.V1.Preference
{
    namespace Get { public static class GetPreferenceHandler { public const string BaseRoute = "get-preference"; } }
    namespace Get.Tenants { public static class GetTenantPreferenceHandler { public const string BaseRoute = "get-tenant-preference"; } }
    namespace Update.GlobalTenant { public static class GlobalTenantHandler { } }
    namespace Update.Tenant { public static class UpdateTenantPreferenceHandler { public const string BaseRoute = "update-tenant-preference"; } }
    namespace Update.User { public static class UpdateUserPreferenceHandler { public const string BaseRoute = "update-user-preference"; } }
}
