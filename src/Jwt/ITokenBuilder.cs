/*
 * Takes the caller's claim list and appends to it, returning a builder so the Build calls chain;
 * GetToken then turns the subject, claims and scope into the token string.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace AI.Enterprise.Security.Jwt
{
    public interface ITokenBuilder
    {
        ITokenBuilder BuildScope(IList<Claim> claims, AuthScopeType scopeType);

        ITokenBuilder BuildAccessTokenScopes(IList<Claim> claims, AccessTokenScopeType scopes);

        ITokenBuilder BuildAdditionalClaims(IList<Claim> claims, IDictionary<string, string>? additionalClaims);

        string GetToken(Guid subject, IList<Claim> claims, AuthScopeType scopeType);
    }
}
