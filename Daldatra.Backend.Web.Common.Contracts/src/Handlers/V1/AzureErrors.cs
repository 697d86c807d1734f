namespace Daldatra.Backend.Web.Common.Handlers.V1.AzureErrors
{
    namespace GetDx { public static class GetDxHandler { } }
}
