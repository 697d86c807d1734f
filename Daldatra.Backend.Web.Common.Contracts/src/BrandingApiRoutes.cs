/*
 * Maps each branding operation to "api/v1/" followed by its handler's BaseRoute. A constant
 * interpolated string can only hold constant strings, so each handler's BaseRoute must be a const
 * string. A leading slash in that value would put "//" after the version segment. Each constant
 * reads a different handler, so each path can be changed on its own.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.Create;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.Delete;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.GetSupportBranding;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.SendTestEmail;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.SetDefaultBranding;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.Update;
using Daldatra.Backend.Web.Common.Handlers.V1.Branding.ValidateTimeFormat;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Relative
/// </summary>
public static class BrandingApiRoutes
{
    /// <summary>
    /// GetAll and Get read separate handlers, so nothing here ties the single-item path to the list
    /// path. Either can move without the other.
    /// </summary>
    public const string GetAll = $"{ApiRoutes.Base}/{GetAllBrandingsHandler.BaseRoute}";

    public const string Get = $"{ApiRoutes.Base}/{GetBrandingHandler.BaseRoute}";

    public const string Update = $"{ApiRoutes.Base}/{UpdateBrandingHandler.BaseRoute}";

    public const string Create = $"{ApiRoutes.Base}/{CreateBrandingHandler.BaseRoute}";

    public const string Delete = $"{ApiRoutes.Base}/{DeleteBrandingHandler.BaseRoute}";

    public const string SetDefaultBranding = $"{ApiRoutes.Base}/{SetDefaultBrandingHandler.BaseRoute}";

    public const string SendTestBrandingEmail = $"{ApiRoutes.Base}/{SendTestBrandingEmailHandler.BaseRoute}";

    public const string ValidateTimeFormat = $"{ApiRoutes.Base}/{ValidateTimeFormatHandler.BaseRoute}";

    public const string GetSupportBranding = $"{ApiRoutes.Base}/{GetSupportBrandingHandler.BaseRoute}";
}
