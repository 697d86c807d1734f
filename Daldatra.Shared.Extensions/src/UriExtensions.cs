/*
 * Converts URIs between web and websocket forms and derives an origin from scheme plus authority.
 */
namespace Daldatra.Shared.Extensions;

public static class UriExtensions
{
  public static Uri GetOrigin(this Uri uri)
  {
    return new Uri(uri.Scheme + "://" + uri.Authority);
  }

  public static Uri ToHttpUri(this Uri uri)
  {
    if (uri.Scheme is "http" or "https")
    {
      return uri;
    }

    // ws and ftp map to http, and wss and ftps map to https; any other scheme throws. User info
    // and fragment are not carried over.
    var httpScheme = uri.Scheme switch
    {
      "ws" => Uri.UriSchemeHttp,
      "ftp" => Uri.UriSchemeHttp,
      "wss" => Uri.UriSchemeHttps,
      "ftps" => Uri.UriSchemeHttps,
      _ => throw new ArgumentException("Unsupported Uri scheme."),
    };

    return new Uri(httpScheme + "://" + uri.Authority + uri.PathAndQuery);
  }

  public static Uri ToWebsocketUri(this Uri uri)
  {
    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
    {
      throw new ArgumentException("Only http and https schemes are supported.");
    }

    // The check above limits the scheme to http or https, so https becomes wss and http becomes
    // ws.
    return new Uri((uri.Scheme.StartsWith(Uri.UriSchemeHttps,
      StringComparison.OrdinalIgnoreCase)
        ? Uri.UriSchemeWss
        : Uri.UriSchemeWs)
      + "://" + uri.Authority
      + uri.PathAndQuery
    );
  }
}
