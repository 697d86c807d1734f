/*
 * Gives the Azure-error paths; the per-tenant one puts a {tenantPrincipalId} placeholder before
 * the trailing "dx" segment.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.AzureErrors.GetDx;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class AzureErrorsApiRoutes
{
    public const string GetAllDx = $"{ApiRoutes.Base}/azure-errors/dx";

    public const string GetForTenantDx = $"{ApiRoutes.Base}/azure-errors/for-tenant/{{tenantPrincipalId}}/dx";
}
