/*
 * Classifies and converts AuthScopeType values used when issuing and refreshing tokens. The
 * predicates test for a single scope or for membership in one of two fixed arrays. Two switch
 * mappings convert an access scope to its refresh scope and back, and any unmapped value becomes
 * Undefined.
 */
using AI.Domain.Auth;
using AI.Enterprise.Security.Jwt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace AI.Enterprise.Security.Extensions
{
    public static class AuthScopeExtensions
    {
        private static readonly IEnumerable<AuthScopeType> AllowedScopesForLoginByUserPassword = new[] { AuthScopeType.Agent, AuthScopeType.Portal, AuthScopeType.Web};

        private static readonly IEnumerable<AuthScopeType> RefreshScopes = new[] { AuthScopeType.RefreshAccess, AuthScopeType.WebLongRefresh, AuthScopeType.AccessTokenScopeRefresh };

        public static bool IsAgent(this AuthScopeType scopeType) => scopeType == AuthScopeType.Agent;

        public static bool IsWeb(this AuthScopeType scopeType) => scopeType == AuthScopeType.Web;

        public static bool IsAccessToken(this AuthScopeType scopeType) => scopeType == AuthScopeType.AccessTokenScope;

        public static bool IsInternal(this AuthScopeType scopeType) => scopeType == AuthScopeType.Internal;

        /// <summary>
        /// Reads the scope claim through the reader; with TokenReader, a token that lacks that
        /// claim throws instead of returning false.
        /// </summary>
        public static bool IsInternal(this string token, ITokenReader tokenReader) => tokenReader.GetAuthScopeType(token) == AuthScopeType.Internal;

        /// <summary>
        /// Web maps to WebLongRefresh when isLongRefresh is true and to RefreshAccess otherwise;
        /// AccessTokenScope maps to AccessTokenScopeRefresh whatever the flag is; every other scope
        /// gives Undefined.
        /// </summary>
        public static AuthScopeType GetRefreshScopeType(this AuthScopeType scopeType, bool isLongRefresh = false)
        {
            return scopeType switch
            {
                AuthScopeType.Web => isLongRefresh ? AuthScopeType.WebLongRefresh : AuthScopeType.RefreshAccess,
                AuthScopeType.AccessTokenScope => AuthScopeType.AccessTokenScopeRefresh,
                _ => AuthScopeType.Undefined
            };
        }

        /// <summary>
        /// Reverses GetRefreshScopeType, but both web refresh scopes map back to Web, so the long
        /// flag is lost on a round trip: Web to WebLongRefresh to Web.
        /// </summary>
        public static AuthScopeType GetAccessTokenScopeTypeByRefreshScope(this AuthScopeType refreshScopeType)
        {
            return refreshScopeType switch
            {
                AuthScopeType.RefreshAccess => AuthScopeType.Web,
                AuthScopeType.WebLongRefresh => AuthScopeType.Web,
                AuthScopeType.AccessTokenScopeRefresh => AuthScopeType.AccessTokenScope,
                _ => AuthScopeType.Undefined
            };
        }

        public static bool IsAllowedForLoginByUserPassword(this AuthScopeType scopeType) => AllowedScopesForLoginByUserPassword.Contains(scopeType);

        public static bool IsRefreshScope(this AuthScopeType scopeType) => RefreshScopes.Contains(scopeType);
    }
}
