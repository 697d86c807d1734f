namespace Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask
{
    namespace CreateLocal { public static class CreateLocalInventoryTaskHandler { public const string RouteTemplate = "create-local-inventory-task"; } }
    namespace DeleteLocal { public static class DeleteLocalInventoryTaskHandler { public const string RouteTemplate = "delete-local-inventory-task"; } }
    namespace GetAll { public static class GetAllInventoryTasksHandler { public const string RouteTemplate = "get-all-inventory-tasks"; } }
    namespace Local.Scripts.AddScriptsToLocalInventoryTask { public static class AddScriptToLocalInventoryTaskHandler { public const string RouteTemplate = "add-script-to-local-inventory-task"; } }
    namespace Local.Scripts.DeleteScriptOnLocalInventoryTask { public static class DeleteScriptFromLocalInventoryTaskHandler { public const string RouteTemplate = "delete-script-from-local-inventory-task"; } }
    namespace UpdateLocal { public static class UpdateLocalInventoryTaskHandler { public const string RouteTemplate = "update-local-inventory-task"; } }
}
