/*
 * Names the dynamic provider type endpoints under "api/v1/". Create, get, update, delete and
 * reload each have local and global variants, kept as separate constants that read separate
 * handlers, so each variant's path can change on its own.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.Create;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.Delete;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.Reload;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.SetupTestIntegration;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.TestIntegrationBindConfigurationForm;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.TestIntegrationMethod;
using Daldatra.Backend.Web.Common.Handlers.V1.DynamicProviders.Update;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// These routes take their paths from each handler's RouteTemplate.
/// </summary>
public static class DynamicIntegrationTypeRoutes
{
    private const string _base = $"{ApiRoutes.Base}/dynamic-provider-types";

    public const string GetAll = $"{ApiRoutes.Base}/{GetAllDynamicIntegrationTypesHandler.RouteTemplate}";
    public const string CreateLocal = $"{ApiRoutes.Base}/{CreateLocalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string CreateGlobal = $"{ApiRoutes.Base}/{CreateGlobalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string GetLocal = $"{ApiRoutes.Base}/{GetLocalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string GetGlobal = $"{ApiRoutes.Base}/{GetGlobalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string UpdateLocal = $"{ApiRoutes.Base}/{UpdateLocalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string UpdateGlobal = $"{ApiRoutes.Base}/{UpdateGlobalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string DeleteLocal = $"{ApiRoutes.Base}/{DeleteLocalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string DeleteGlobal = $"{ApiRoutes.Base}/{DeleteGlobalDynamicIntegrationTypeHandler.RouteTemplate}";
    /// <summary>
    /// Reload reads one handler for all types, while ReloadByGlobalId and ReloadByLocalId read
    /// per-type handlers. Three reload paths therefore exist side by side.
    /// </summary>
    public const string Reload = $"{ApiRoutes.Base}/{ReloadDynamicIntegrationTypesHandler.RouteTemplate}";
    public const string ReloadByGlobalId = $"{ApiRoutes.Base}/{ReloadGlobalDynamicIntegrationTypeHandler.RouteTemplate}";
    public const string ReloadByLocalId = $"{ApiRoutes.Base}/{ReloadLocalDynamicIntegrationTypeHandler.RouteTemplate}";

    /// <summary>
    /// Setup and removal of the test integration each read their own handler's template rather than
    /// sharing one.
    /// </summary>
    public const string SetupTestIntegration = $"{ApiRoutes.Base}/{SetupTestIntegrationHandler.RouteTemplate}";
    public const string RemoveTestIntegration = $"{ApiRoutes.Base}/{RemoveTestIntegrationHandler.RouteTemplate}";
    /// <summary>
    /// This path and TestIntegrationMethod below both extend the RouteTemplate of
    /// BindDynamicProviderTypeWithTestIntegrationHandler. This one appends the fixed
    /// "bind-configuration-form" segment.
    /// </summary>
    public const string TestIntegrationBindConfigurationForm = $"{ApiRoutes.Base}/{BindDynamicProviderTypeWithTestIntegrationHandler.RouteTemplate}/bind-configuration-form";
    /// <summary>
    /// This one appends "execute-method/" and a {method} placeholder written with doubled braces,
    /// so the method name is the last path segment. Any placeholders in the template must be filled
    /// as well.
    /// </summary>
    public const string TestIntegrationMethod = $"{ApiRoutes.Base}/{BindDynamicProviderTypeWithTestIntegrationHandler.RouteTemplate}/execute-method/{{method}}";
}
