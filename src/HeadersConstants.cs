/*
 * Names the HTTP headers and the Bearer scheme that carry tokens in requests.
 */
namespace AI.Enterprise.Security;

public static class HeadersConstants
{
    public const string AccessTokenHeaderName = "Access-Token";

    public const string AuthorizationHeaderName = "Authorization";

    public const string BearerSchemeName = "Bearer";

    public const string TokenHeaderName = "Token";
}
