namespace Daldatra.Backend.Web.Common.Handlers.V1.Branding
{
    namespace Create { public static class CreateBrandingHandler { public const string BaseRoute = "create-branding"; } }
    namespace Delete { public static class DeleteBrandingHandler { public const string BaseRoute = "delete-branding"; } }
    namespace Get { public static class GetBrandingHandler { public const string BaseRoute = "get-branding"; } }
    namespace GetAll { public static class GetAllBrandingsHandler { public const string BaseRoute = "get-all-brandings"; } }
    namespace GetSupportBranding { public static class GetSupportBrandingHandler { public const string BaseRoute = "get-support-branding"; } }
    namespace SendTestEmail { public static class SendTestBrandingEmailHandler { public const string BaseRoute = "send-test-branding-email"; } }
    namespace SetDefaultBranding { public static class SetDefaultBrandingHandler { public const string BaseRoute = "set-default-branding"; } }
    namespace Update { public static class UpdateBrandingHandler { public const string BaseRoute = "update-branding"; } }
    namespace ValidateTimeFormat { public static class ValidateTimeFormatHandler { public const string BaseRoute = "validate-time-format"; } }
}
