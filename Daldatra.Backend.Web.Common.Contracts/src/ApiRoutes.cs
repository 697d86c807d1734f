/*
 * Sets the shared "api/v1" prefix, with no leading or trailing slash.
 */
namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ApiRoutes
{
    public const string Root = "api";
    public const string Version = "v1";

    public const string Base = $"{Root}/{Version}";
}
