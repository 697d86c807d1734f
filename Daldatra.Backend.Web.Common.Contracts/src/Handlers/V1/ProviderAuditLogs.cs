namespace Daldatra.Backend.Web.Common.Handlers.V1.ProviderAuditLogs
{
    namespace Get { public static class GetProviderAuditLogHandler { public const string BaseRoute = "get-provider-audit-log"; } }
    namespace GetAllPaged { public static class GetAllPagedProviderAuditLogsHandler { public const string BaseRoute = "get-all-paged-provider-audit-logs"; } }
}
