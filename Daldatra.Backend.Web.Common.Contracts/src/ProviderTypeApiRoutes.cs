/*
 * Holds route templates for provider-type endpoints. The other three templates extend GetAll, so
 * with providerType "x", BindParameters expands to api/v1/provider-types/x/bind-parameters.
 */
namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ProviderTypeApiRoutes
{
    /// <summary>
    /// Get all provider types
    /// </summary>
    public const string GetAll = "api/v1/provider-types";

    public const string GetDeviceGroups = $"{GetAll}/device-group-types/{{deviceGroupTypeId}}/device-groups";

    public const string GetClientGroups = $"{GetAll}/client-group-types/{{clientGroupTypeId}}/client-groups";

    public const string BindParameters = $"{GetAll}/{{providerType}}/bind-parameters";
}
