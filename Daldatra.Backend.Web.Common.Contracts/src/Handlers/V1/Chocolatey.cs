namespace Daldatra.Backend.Web.Common.Handlers.V1.Chocolatey
{
    namespace FindPackagesById { public static class FindPackagesByIdHandler { } }
    namespace Search { public static class SearchHandler { } }
}
