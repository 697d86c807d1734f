namespace Daldatra.Backend.Web.Common.Handlers.V1.Media
{
    namespace CreateGlobalMedia { public static class CreateGlobalMediaHandler { public const string BaseRoute = "create-global-media"; } }
    namespace CreateLocalMedia { public static class CreateLocalMediaHandler { public const string BaseRoute = "create-local-media"; } }
    namespace DeleteGlobalMedia { public static class DeleteGlobalMediaHandler { public const string BaseRoute = "delete-global-media"; } }
    namespace DeleteLocalMedia { public static class DeleteLocalMediaHandler { public const string BaseRoute = "delete-local-media"; } }
    namespace GetDownloadUrl.ForGlobalMedia { public static class GetGlobalMediaDownloadUrlHandler { public const string RouteTemplate = "get-global-media-download-url"; } }
    namespace GetDownloadUrl.ForLocalMedia { public static class GetLocalMediaDownloadUrlHandler { public const string RouteTemplate = "get-local-media-download-url"; } }
    namespace GetGlobalMedia { public static class GetGlobalMediaHandler { public const string BaseRoute = "get-global-media"; } }
    namespace GetGlobalMediaById { public static class GetGlobalMediaByIdHandler { public const string BaseRoute = "get-global-media-by-id"; } }
    namespace GetLocalMedia { public static class GetLocalMediaHandler { public const string BaseRoute = "get-local-media"; } }
    namespace GetLocalMediaById { public static class GetLocalMediaByIdHandler { public const string BaseRoute = "get-local-media-by-id"; } }
    namespace RequestFileDownloadUrl { public static class RequestFileDownloadUrlHandler { public const string BaseRoute = "request-file-download-url"; } }
    namespace Search { public static class SearchMediaHandler { public const string RouteTemplate = "search-media"; } }
    namespace UpdateGlobalMedia { public static class UpdateGlobalMediaHandler { public const string BaseRoute = "update-global-media"; } }
    namespace UpdateLocalMedia { public static class UpdateLocalMediaHandler { public const string BaseRoute = "update-local-media"; } }
    namespace Upload.UploadGlobalMedia { public static class UploadGlobalMediaHandler { public const string RouteTemplate = "upload-global-media"; } }
    namespace Upload.UploadLocalMedia { public static class UploadLocalMediaHandler { public const string RouteTemplate = "upload-local-media"; } }
    namespace Upload.UploadSupportMedia { public static class UploadSupportMediaHandler { public const string RouteTemplate = "upload-support-media"; } }
}
