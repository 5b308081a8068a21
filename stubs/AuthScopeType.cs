// Stand-in for the maker's AI.Domain assembly, which this project does not hold: the scopes the library names.
namespace AI.Domain.Auth
{
    public enum AuthScopeType
    {
        Undefined,
        Agent,
        Portal,
        Web,
        RefreshAccess,
        WebLongRefresh,
        AccessTokenScope,
        AccessTokenScopeRefresh,
        Internal
    }
}
