namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// The "local" and "global" path segments divide the script routes between the two kinds of script.
/// Literal segments such as "names", "search" or "dx" take precedence over {scriptId} when
/// matching.
/// </summary>
public static class ScriptApiRoutes
{
    public const string Base = "api/v1/scripts";
    /// <summary>
    /// The "/dx" suffix gives this path its own literal segment, separate from the plain Base path.
    /// </summary>
    public const string DxGetAll = Base + "/dx";

    /// <summary>
    /// Search is a literal path at the same depth as "local" and "global", so it does not collide
    /// with the routes below.
    /// </summary>
    public const string Search = Base + "/search";

    /// <summary>
    /// Get all local scripts.
    /// </summary>
    public const string GetAllLocalScripts = $"{Base}/local";

    /// <summary>
    /// Get all global scripts.
    /// </summary>
    public const string GetAllGlobalScripts = $"{Base}/global";

    /// <summary>
    /// Get all local script names.
    /// </summary>
    public const string GetAllLocalScriptNames = $"{Base}/local/names";

    /// <summary>
    /// Get all global script names.
    /// </summary>
    public const string GetAllGlobalScriptNames = $"{Base}/global/names";

    /// <summary>
    /// Get a local script by id. Includes script content.
    /// </summary>
    public const string GetLocalScript = $"{Base}/local/{{scriptId}}";

    /// <summary>
    /// Get a global script by id. Includes script content.
    /// </summary>
    public const string GetGlobalScript = $"{Base}/global/{{scriptId}}";

    /// <summary>
    /// Update a local script by id.
    /// </summary>
    public const string UpdateLocalScript = $"{Base}/local/{{scriptId}}";

    /// <summary>
    /// Update a global script by id.
    /// </summary>
    public const string UpdateGlobalScript = $"{Base}/global/{{scriptId}}";

    /// <summary>
    /// Create a local script.
    /// </summary>
    public const string CreateLocalScript = $"{Base}/local";

    /// <summary>
    /// Create a global script.
    /// </summary>
    public const string CreateGlobalScript = $"{Base}/global";

    /// <summary>
    /// Delete a local script by id.
    /// </summary>
    public const string DeleteLocalScript = $"{Base}/local/{{scriptId}}";

    /// <summary>
    /// Delete a global script by id.
    /// </summary>
    public const string DeleteGlobalScript = $"{Base}/global/{{scriptId}}";

    /// <summary>
    /// The syntax check is not scoped to local or global and takes no script id.
    /// </summary>
    public const string ScriptSyntaxCheck = $"{Base}/syntax-check";

    /// <summary>
    /// Get script reference counts by script ids.
    /// </summary>
    public const string GetScriptReferenceCounts = $"{Base}/references/count";

    /// <summary>
    /// Get global script references.
    /// </summary>
    public const string GetGlobalScriptReferences = $"{Base}/global/{{scriptId}}/references";

    /// <summary>
    /// Get local script references.
    /// </summary>
    public const string GetLocalScriptReferences = $"{Base}/local/{{scriptId}}/references";
    /// <summary>
    /// DuplicateScript takes no id segment in the path.
    /// </summary>
    public const string DuplicateScript = $"{Base}/duplicate";

    /// <summary>
    /// Run what-if migration for a local script to global, shows what would happen.
    /// </summary>
    public const string MigrateLocalToGlobalWhatIf = $"{Base}/local/{{scriptId}}/migrate-local-to-global-what-if";

    /// <summary>
    /// Migrate a local script to global.
    /// </summary>
    public const string MigrateLocalToGlobal = $"{Base}/local/{{scriptId}}/migrate-local-to-global";

    /// <summary>
    /// These routes are built by concatenation rather than interpolation, so the placeholders like
    /// "{terminalId}" are written with single braces.
    /// </summary>
    public const string RunScript = Base + "/run";
    public const string RunAdHocMetascript = Base + "/run-adhoc-metascript";

    public const string EditorServicesBase = Base + "/language-service";
    public const string StartEditorServices = EditorServicesBase + "/start";
    /// <summary>
    /// The language and debug connections are reached under the same {terminalId} placeholder.
    /// </summary>
    public const string ConnectLanguageService = EditorServicesBase + "/{terminalId}/language";
    public const string ConnectDebuggerService = EditorServicesBase + "/{terminalId}/debug";
    /// <summary>
    /// Cancellation is addressed by {cancellationId}, not by a script id.
    /// </summary>
    public const string CancelScript = Base + "/debug/cancel/{cancellationId}";
    public const string GetScriptVariablesAndParameters = Base + "/default-variables";
    public const string FindFunctions = Base + "/functions";
    public const string GetFunctionSyntax = Base + "/functions/syntax";

    /// <summary>
    /// Both param-block routes are literal paths taking no id segment.
    /// </summary>
    public const string ValidateParamBlockParameters = Base + "/validate-param-block-parameters";
    public const string DoesScriptHaveParamBlock = Base + "/does-script-have-param-block";

    /// <summary>
    /// The get and set routes for preflight script enablement are separate paths, not one path with
    /// different verbs.
    /// </summary>
    public const string GetDisabledPreflightScripts = Base + "/disabled-preflight-scripts";
    public const string SetPreflightScriptEnablement = Base + "/set-preflight-script-enablement";

    /// <summary>
    /// Get audit logs for a global script by id.
    /// </summary>
    public const string GetGlobalScriptAudits = $"{Base}/global/{{scriptId}}/audit";

    /// <summary>
    /// Get audit logs for a local script by id.
    /// </summary>
    public const string GetLocalScriptAudits = $"{Base}/local/{{scriptId}}/audit";
}
