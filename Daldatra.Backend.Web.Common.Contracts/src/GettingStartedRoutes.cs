namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class GettingStartedRoutes
{
    /// <summary>
    /// Unlike the other route classes here, this holds a bare segment without ApiRoutes.Base.
    /// </summary>
    public const string BaseRoute = "getting-started";
}
