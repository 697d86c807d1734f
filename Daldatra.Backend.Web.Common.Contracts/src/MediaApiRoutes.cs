/*
 * Gathers media paths under "api/v1/", with local and global variants of get, get by id, update,
 * delete, create, download URL and upload. The CRUD handlers are read through BaseRoute, while the
 * search, download-URL and upload handlers are read through RouteTemplate. Adding a route means
 * checking which member the handler declares.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Media.CreateGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.CreateLocalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.DeleteGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.DeleteLocalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetDownloadUrl.ForGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetDownloadUrl.ForLocalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetGlobalMediaById;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetLocalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.GetLocalMediaById;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.RequestFileDownloadUrl;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.Search;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.UpdateGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.UpdateLocalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.Upload.UploadSupportMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.Upload.UploadGlobalMedia;
using Daldatra.Backend.Web.Common.Handlers.V1.Media.Upload.UploadLocalMedia;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class MediaApiRoutes
{
    public const string Search = $"{ApiRoutes.Base}/{SearchMediaHandler.RouteTemplate}";
    public const string GetLocal = $"{ApiRoutes.Base}/{GetLocalMediaHandler.BaseRoute}";
    public const string GetLocalById = $"{ApiRoutes.Base}/{GetLocalMediaByIdHandler.BaseRoute}";
    public const string UpdateLocal = $"{ApiRoutes.Base}/{UpdateLocalMediaHandler.BaseRoute}";
    public const string DeleteLocal = $"{ApiRoutes.Base}/{DeleteLocalMediaHandler.BaseRoute}";
    public const string CreateLocal = $"{ApiRoutes.Base}/{CreateLocalMediaHandler.BaseRoute}";
    public const string GetGlobal = $"{ApiRoutes.Base}/{GetGlobalMediaHandler.BaseRoute}";
    public const string GetGlobalById = $"{ApiRoutes.Base}/{GetGlobalMediaByIdHandler.BaseRoute}";
    public const string UpdateGlobal = $"{ApiRoutes.Base}/{UpdateGlobalMediaHandler.BaseRoute}";
    public const string DeleteGlobal = $"{ApiRoutes.Base}/{DeleteGlobalMediaHandler.BaseRoute}";
    public const string CreateGlobal = $"{ApiRoutes.Base}/{CreateGlobalMediaHandler.BaseRoute}";

    /// <summary>
    /// RequestFileDownloadUrl is a single route with no local or global form. It is separate from
    /// the two download-URL routes below.
    /// </summary>
    public const string RequestFileDownloadUrl = $"{ApiRoutes.Base}/{RequestFileDownloadUrlHandler.BaseRoute}";

    /// <summary>
    /// The two download-URL handlers come from namespaces ending ForLocalMedia and ForGlobalMedia
    /// under GetDownloadUrl.
    /// </summary>
    public const string GetLocalDownloadUrl = $"{ApiRoutes.Base}/{GetLocalMediaDownloadUrlHandler.RouteTemplate}";
    public const string GetGlobalDownloadUrl = $"{ApiRoutes.Base}/{GetGlobalMediaDownloadUrlHandler.RouteTemplate}";

    public const string UploadGlobalMedia = $"{ApiRoutes.Base}/{UploadGlobalMediaHandler.RouteTemplate}";
    public const string UploadLocalMedia = $"{ApiRoutes.Base}/{UploadLocalMediaHandler.RouteTemplate}";

    /// <summary>
    /// Support media upload has only this one route, with no local or global variant.
    /// </summary>
    public const string UploadSupportMedia = $"{ApiRoutes.Base}/{UploadSupportMediaHandler.RouteTemplate}";
}
