/*
 * Builds preference paths for reading preferences and for updating tenant, application and user
 * preferences.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Preference.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.Preference.Get.Tenants;
using Daldatra.Backend.Web.Common.Handlers.V1.Preference.Update.GlobalTenant;
using Daldatra.Backend.Web.Common.Handlers.V1.Preference.Update.Tenant;
using Daldatra.Backend.Web.Common.Handlers.V1.Preference.Update.User;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class PreferenceApiRoutes
{
    public const string Get = $"{ApiRoutes.Base}/{GetPreferenceHandler.BaseRoute}";

    public const string GetTenantPreferences = $"{ApiRoutes.Base}/{GetTenantPreferenceHandler.BaseRoute}";

    public const string UpdateTenantPreferences = $"{ApiRoutes.Base}/{UpdateTenantPreferenceHandler.BaseRoute}";

    /// <summary>
    /// The application update path is the only literal here, "api/v1/preferences/application". It
    /// reads no handler member, so it changes only when edited here.
    /// </summary>
    public const string UpdateAppPreferences = $"{ApiRoutes.Base}/preferences/application";

    public const string UpdateUserPreferences = $"{ApiRoutes.Base}/{UpdateUserPreferenceHandler.BaseRoute}";
}
