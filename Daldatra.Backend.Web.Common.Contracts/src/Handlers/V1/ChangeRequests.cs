namespace Daldatra.Backend.Web.Common.Handlers.V1.ChangeRequests
{
    namespace ApproveChangeRequest { public static class ApproveChangeRequestHandler { public const string BaseRoute = "approve-change-request"; } }
    namespace CommentOnChangeRequest { public static class CommentOnChangeRequestHandler { public const string BaseRoute = "comment-on-change-request"; } }
    namespace DeleteChangeRequest { public static class DeleteChangeRequestHandler { } }
    namespace DenyChangeRequest { public static class DenyChangeRequestHandler { public const string BaseRoute = "deny-change-request"; } }
    namespace GetAllDx { public static class GetAllDxHandler { public const string BaseRoute = "get-all-dx"; } }
    namespace GetOpenCount { public static class GetOpenCountHandler { public const string BaseRoute = "get-open-count"; } }
    namespace RequireChanges { public static class RequireChangesHandler { public const string BaseRoute = "require-changes"; } }
}
