/*
 * Nests the paged list and single audit log paths under a public Base of
 * "api/v1/provider-audit-logs", appending each handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAuditLogs.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.ProviderAuditLogs.GetAllPaged;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ProviderAuditLogRoutes
{
    public const string Base = $"{ApiRoutes.Base}/provider-audit-logs";
    
    public const string GetAllPaged = $"{Base}/{GetAllPagedProviderAuditLogsHandler.BaseRoute}";

    public const string Get = $"{Base}/{GetProviderAuditLogHandler.BaseRoute}";
}
