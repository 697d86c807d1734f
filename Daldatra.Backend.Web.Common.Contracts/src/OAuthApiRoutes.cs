/*
 * Builds OAuth paths in two groups. One covers the three auth code flow steps, begin, fail and
 * finish. The other covers access tokens: list, delete, get and refresh. Each path is "api/v1/"
 * plus its handler's BaseRoute.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.DeleteOauthAccessToken;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.FailAuthCodeFlow;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.FinishAuthCodeFlow;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.GetOauthAccessToken;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.ListOauthAccessTokens;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.RefreshOauthAccessToken;
using Daldatra.Backend.Web.Common.Handlers.V1.OAuth.TokenExchange.BeginAuthCodeFlow;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class OAuthApiRoutes
{
    /// <summary>
    /// BeginAuthCodeFlowHandler comes from a TokenExchange sub-namespace, while the fail and finish
    /// handlers sit directly under OAuth.
    /// </summary>
    public const string BeginAuthCodeFlow = $"{ApiRoutes.Base}/{BeginAuthCodeFlowHandler.BaseRoute}";
    public const string FailAuthCodeFlow = $"{ApiRoutes.Base}/{FailAuthCodeFlowHandler.BaseRoute}";
    public const string FinishAuthCodeFlow = $"{ApiRoutes.Base}/{FinishAuthCodeFlowHandler.BaseRoute}";
    
    public const string ListOauthAccessTokens = $"{ApiRoutes.Base}/{ListOauthAccessTokensHandler.BaseRoute}";
    public const string DeleteOauthAccessToken = $"{ApiRoutes.Base}/{DeleteOauthAccessTokenHandler.BaseRoute}";
    public const string GetOauthAccessToken = $"{ApiRoutes.Base}/{GetOauthAccessTokenHandler.BaseRoute}";
    public const string RefreshOauthAccessToken = $"{ApiRoutes.Base}/{RefreshOauthAccessTokenHandler.BaseRoute}";
}
