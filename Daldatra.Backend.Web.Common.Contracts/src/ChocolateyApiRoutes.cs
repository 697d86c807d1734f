/*
 * Holds the two Chocolatey lookup paths as literals under "api/v1/chocolatey": one for search and
 * one for lookup by package id.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Chocolatey.FindPackagesById;
using Daldatra.Backend.Web.Common.Handlers.V1.Chocolatey.Search;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class ChocolateyApiRoutes
{
    public const string Search = $"{ApiRoutes.Base}/chocolatey/search";

    public const string FindPackagesById = $"{ApiRoutes.Base}/chocolatey/find-packages-by-id";
}
