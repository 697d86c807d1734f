/*
 * Gathers change-request paths. All but one are a handler's BaseRoute appended to "api/v1/".
 */
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.ApproveChangeRequest;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.CommentOnChangeRequest;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.DeleteChangeRequest;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.DenyChangeRequest;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.GetAllDx;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.GetOpenCount;
using Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests.RequireChanges;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ChangeRequestApiRoutes
{
    /// <summary>
    /// This is the one literal path, with an {id} placeholder written as doubled braces, giving
    /// "api/v1/change-requests/{id}". It reads no member of DeleteChangeRequestHandler, so it
    /// changes only when edited here.
    /// </summary>
    public const string DeleteChangeRequest = $"{ApiRoutes.Base}/change-requests/{{id}}";

    /// <summary>
    /// Approve, deny, require-changes and comment each take their whole remainder from their own
    /// handler. No shared change-requests segment is added here.
    /// </summary>
    public const string ApproveChangeRequest = $"{ApiRoutes.Base}/{ApproveChangeRequestHandler.BaseRoute}";

    public const string DenyChangeRequest = $"{ApiRoutes.Base}/{DenyChangeRequestHandler.BaseRoute}";

    public const string RequireChanges = $"{ApiRoutes.Base}/{RequireChangesHandler.BaseRoute}";

    public const string CommentOnChangeRequest = $"{ApiRoutes.Base}/{CommentOnChangeRequestHandler.BaseRoute}";

    public const string GetAllDx = $"{ApiRoutes.Base}/{GetAllDxHandler.BaseRoute}";

    public const string GetOpenCount = $"{ApiRoutes.Base}/{GetOpenCountHandler.BaseRoute}";
}
