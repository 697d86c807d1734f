/*
 * Holds literal paths for the application-log source-context and streaming endpoints. Each is
 * written out in full under ApiRoutes.Base rather than read from a handler member, so it changes
 * only when edited here.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLogs.ClearSourceContext;
using Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLogs.ClearSourceContexts;
using Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLogs.GetSourceContexts;
using Daldatra.Backend.Web.Common.Handlers.V1.ApplicationLogs.ToggleStreaming;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ApplicationLogsApiRoutes
{
    public const string GetSourceContexts = $"{ApiRoutes.Base}/application-logs/source-contexts";

    public const string UpdateSourceContext = $"{ApiRoutes.Base}/application-logs/source-context";

    /// <summary>
    /// The clear and clear-all paths sit one segment below UpdateSourceContext's path, for example
    /// "api/v1/application-logs/source-context/clear".
    /// </summary>
    public const string ClearSourceContext = $"{ApiRoutes.Base}/application-logs/source-context/clear";

    public const string ClearAllSourceContexts = $"{ApiRoutes.Base}/application-logs/source-context/clear-all";

    public const string ToggleStreaming = $"{ApiRoutes.Base}/application-logs/streaming";
}
