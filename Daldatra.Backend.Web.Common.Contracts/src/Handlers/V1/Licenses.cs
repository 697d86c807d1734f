namespace Daldatra.Backend.Web.Common.Handlers.V1.Licenses
{
    namespace Create { public static class CreateLicenseHandler { public const string LicenseBaseRoute = "create-license"; } }
    namespace Delete { public static class DeleteLicenseHandler { public const string LicenseBaseRoute = "delete-license"; } }
    namespace Get { public static class GetLicenseHandler { public const string LicenseBaseRoute = "get-license"; } }
    namespace GetAll { public static class GetAllLicensesHandler { public const string LicenseBaseRoute = "get-all-licenses"; } }
    namespace GetDownloadUrl { public static class GetLicenseDownloadUrlHandler { public const string RouteTemplate = "get-license-download-url"; } }
    namespace GetDx { public static class GetAllLicensesDxHandler { public const string LicenseBaseRoute = "get-all-licenses-dx"; } }
    namespace Update { public static class UpdateLicenseHandler { public const string LicenseBaseRoute = "update-license"; } }
    namespace Upload { public static class UploadLicenseZipHandler { public const string LicensesBaseRoute = "upload-license-zip"; } }
}
