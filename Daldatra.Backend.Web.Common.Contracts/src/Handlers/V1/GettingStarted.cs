namespace Daldatra.Backend.Web.Common.Handlers.V1.GettingStarted
{
    namespace CompleteChecklist { public static class CompleteChecklistHandler { public const string BaseRoute = "complete-checklist"; } }
    namespace DxChecklist { public static class ChecklistDxHandler { public const string BaseRoute = "checklist-dx"; } }
    namespace ResetChecklist { public static class ResetChecklistHandler { public const string BaseRoute = "reset-checklist"; } }
}
