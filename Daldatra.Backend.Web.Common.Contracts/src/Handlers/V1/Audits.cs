namespace Daldatra.Backend.Web.Common.Handlers.V1.Audits
{
    namespace GetDx { public static class GetDxHandler { } }
}
