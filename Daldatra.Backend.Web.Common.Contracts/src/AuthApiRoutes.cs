/*
 * Builds the auth paths from one prefix, Get, which joins ApiRoutes.Base and "/auth" by plain
 * concatenation; every other constant here extends Get.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.DeleteAzureTenantAuthDetails;
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.GetAzureTenantAuthDetails;
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.GetCurrentAuthState;
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.GetDaldatraIPAddresses;
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.RequestAccess;
using Daldatra.Backend.Web.Common.Handlers.V1.Auth.UpdateTenantAuthDetails;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class AuthApiRoutes
{
    public const string Get = ApiRoutes.Base + "/auth";

    public const string UpdateAzureTenantAuthDetails = $"{Get}/update-azure-tenant-auth-details";

    public const string DeleteAzureTenantAuthDetails = $"{Get}/delete-azure-tenant-auth-details";

    /// <summary>
    /// The doubled braces emit a literal placeholder rather than an interpolation hole, giving
    /// "api/v1/auth/get-azure-tenant-auth-details/{azureTenantPrincipalId}" for a router or client
    /// to fill.
    /// </summary>
    public const string GetAzureTenantAuthDetails = $"{Get}/get-azure-tenant-auth-details/{{azureTenantPrincipalId}}";

    public const string GetDaldatraIPAddresses = $"{Get}/get-ip-addresses";

    public const string RequestAccess = $"{Get}/request-access";
}
