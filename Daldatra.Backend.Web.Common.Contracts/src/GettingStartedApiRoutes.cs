/*
 * Builds checklist paths in two levels. Base joins "api/v1/" with GettingStartedRoutes.BaseRoute,
 * and each checklist constant appends its handler's BaseRoute to that. Handler routes here are
 * therefore relative to the getting-started segment.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.GettingStarted.CompleteChecklist;
using Daldatra.Backend.Web.Common.Handlers.V1.GettingStarted.DxChecklist;
using Daldatra.Backend.Web.Common.Handlers.V1.GettingStarted.ResetChecklist;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class GettingStartedApiRoutes
{
    public const string Base = $"{ApiRoutes.Base}/{GettingStartedRoutes.BaseRoute}";

    public const string Checklist = $"{Base}/{ChecklistDxHandler.BaseRoute}";

    public const string ResetChecklist = $"{Base}/{ResetChecklistHandler.BaseRoute}";
    
    public const string CompleteChecklist = $"{Base}/{CompleteChecklistHandler.BaseRoute}";
}
