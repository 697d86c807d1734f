using Daldatra.Backend.Web.Common.Handlers.V1.Etc.RunTormetixService;
using Daldatra.Backend.Web.Common.Handlers.V1.Etc.RunTormetixServiceNew;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// These are the two Tormetix service routes, each taken from its handler.
/// </summary>
public static class DaldaTraApiRoutes
{
    public const string RunTormetixService = $"{ApiRoutes.Base}/{RunTormetixServiceHandler.BaseRoute}";
    
    public const string RunTormetixServiceNew = $"{ApiRoutes.Base}/{RunTormetixServiceNewHandler.BaseRoute}";
}
