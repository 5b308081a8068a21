/*
 * Reads single values from an encoded token: subject, token and creator names, creator email,
 * issue and expiry dates, auth and access scopes, and the full claim list.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace AI.Enterprise.Security.Jwt
{
    public interface ITokenReader
    {
        Guid GetSubject(string token);

        string? GetTokenName(string token);

        string? GetCreatorName(string token);

        string? GetCreatorEmail(string token);

        DateTime GetIssueDate(string token);

        DateTime GetExpirationDate(string token);

        AuthScopeType GetAuthScopeType(string token);

        IEnumerable<Claim> GetClaims(string token);

        AccessTokenScopeType GetAccessTokenScopeType(string token);
    }
}
