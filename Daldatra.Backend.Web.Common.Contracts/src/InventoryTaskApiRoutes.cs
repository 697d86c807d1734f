/*
 * Lists the inventory task paths. They cover reading all tasks, creating, updating and deleting
 * local tasks, and adding and removing scripts on a local task, each built as "api/v1/" plus a
 * handler value.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.CreateLocal;
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.Local.Scripts.AddScriptsToLocalInventoryTask;
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.Local.Scripts.DeleteScriptOnLocalInventoryTask;
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.UpdateLocal;
using Daldatra.Backend.Web.Common.Handlers.V1.InventoryTask.DeleteLocal;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Paths come from each handler's RouteTemplate.
/// </summary>
public static class InventoryTaskApiRoutes
{
    private const string _base = $"{ApiRoutes.Base}/inventory-tasks";

    public const string GetAll = $"{ApiRoutes.Base}/{GetAllInventoryTasksHandler.RouteTemplate}";

    public const string CreateLocal = $"{ApiRoutes.Base}/{CreateLocalInventoryTaskHandler.RouteTemplate}";

    public const string UpdateLocal = $"{ApiRoutes.Base}/{UpdateLocalInventoryTaskHandler.RouteTemplate}";

    public const string DeleteLocal = $"{ApiRoutes.Base}/{DeleteLocalInventoryTaskHandler.RouteTemplate}";

    /// <summary>
    /// The script constants use singular names (AddScriptToLocalInventoryTask) while their
    /// namespaces are plural (AddScriptsToLocalInventoryTask). The delete constant says
    /// DeleteScriptFrom while its namespace says DeleteScriptOn. Search by the handler type name.
    /// </summary>
    public const string AddScriptToLocalInventoryTask = $"{ApiRoutes.Base}/{AddScriptToLocalInventoryTaskHandler.RouteTemplate}";

    public const string DeleteScriptFromLocalInventoryTask = $"{ApiRoutes.Base}/{DeleteScriptFromLocalInventoryTaskHandler.RouteTemplate}";
}
