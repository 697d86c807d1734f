namespace Daldatra.Backend.Web.Common.Handlers.V1.Etc
{
    namespace EphemeralSession.GetDevelopmentEphemeralBinary { public static class GetDevelopmentEphemeralBinaryHandler { public const string BaseRoute = "get-development-ephemeral-binary"; } }
    namespace RunTormetixService { public static class RunTormetixServiceHandler { public const string BaseRoute = "run-tormetix-service"; } }
    namespace RunTormetixServiceNew { public static class RunTormetixServiceNewHandler { public const string BaseRoute = "run-tormetix-service-new"; } }
}
