/*
 * Composes license paths from handler constants, but three differently named members are read.
 * LicenseBaseRoute serves the CRUD and Dx handlers, LicensesBaseRoute the zip upload, and
 * RouteTemplate the download URL.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.Create;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.Delete;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.GetDownloadUrl;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.GetDx;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.Update;
using Daldatra.Backend.Web.Common.Handlers.V1.Licenses.Upload;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class LicenseApiRoutes
{
    public const string Dx = $"{ApiRoutes.Base}/{GetAllLicensesDxHandler.LicenseBaseRoute}";

    public const string GetAll = $"{ApiRoutes.Base}/{GetAllLicensesHandler.LicenseBaseRoute}";
    
    public const string Get = $"{ApiRoutes.Base}/{GetLicenseHandler.LicenseBaseRoute}";
    
    public const string Update = $"{ApiRoutes.Base}/{UpdateLicenseHandler.LicenseBaseRoute}";

    public const string Create = $"{ApiRoutes.Base}/{CreateLicenseHandler.LicenseBaseRoute}";

    public const string Delete = $"{ApiRoutes.Base}/{DeleteLicenseHandler.LicenseBaseRoute}";

    /// <summary>
    /// This reads the plural LicensesBaseRoute. A rename on the upload handler to match the others
    /// must also change this reference, or the file will not compile.
    /// </summary>
    public const string Upload = $"{ApiRoutes.Base}/{UploadLicenseZipHandler.LicensesBaseRoute}";

    public const string GetDownloadUrl = $"{ApiRoutes.Base}/{GetLicenseDownloadUrlHandler.RouteTemplate}";
}
