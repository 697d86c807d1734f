namespace Daldatra.Backend.Web.Common.Handlers.V1.OAuth
{
    namespace DeleteOauthAccessToken { public static class DeleteOauthAccessTokenHandler { public const string BaseRoute = "delete-oauth-access-token"; } }
    namespace FailAuthCodeFlow { public static class FailAuthCodeFlowHandler { public const string BaseRoute = "fail-auth-code-flow"; } }
    namespace FinishAuthCodeFlow { public static class FinishAuthCodeFlowHandler { public const string BaseRoute = "finish-auth-code-flow"; } }
    namespace GetOauthAccessToken { public static class GetOauthAccessTokenHandler { public const string BaseRoute = "get-oauth-access-token"; } }
    namespace ListOauthAccessTokens { public static class ListOauthAccessTokensHandler { public const string BaseRoute = "list-oauth-access-tokens"; } }
    namespace RefreshOauthAccessToken { public static class RefreshOauthAccessTokenHandler { public const string BaseRoute = "refresh-oauth-access-token"; } }
    namespace TokenExchange.BeginAuthCodeFlow { public static class BeginAuthCodeFlowHandler { public const string BaseRoute = "begin-auth-code-flow"; } }
}
