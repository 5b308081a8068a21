/*
 * Extracts claim values from a compact JWT with ReadJwtToken, which decodes the token without
 * checking its signature or lifetime. Each public method parses the string again and reads one
 * payload entry through GetClaim. The subject and scope readers throw InvalidOperationException
 * when their claim is absent. The name and email readers return null instead, and the date readers
 * return DateTime.MinValue.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace AI.Enterprise.Security.Jwt;

public class TokenReader : ITokenReader
{
    public Guid GetSubject(string token)
    {
        var securityToken = ReadToken(token);

        // A missing sub claim and a sub that is not a Guid both end in the same exception.
        if (Guid.TryParse(GetClaim(securityToken.Payload, ClaimsConstants.Subject), out var subject))
        {
            return subject;
        }

        throw new InvalidOperationException("TokenInvalid");
    }

    public string? GetTokenName(string token)
    {
        return GetClaim(ReadToken(token).Payload, ClaimsConstants.TokenName);
    }

    public string? GetCreatorName(string token)
    {
        return GetClaim(ReadToken(token).Payload, ClaimsConstants.CreatorName);
    }

    public string? GetCreatorEmail(string token)
    {
        return GetClaim(ReadToken(token).Payload, ClaimsConstants.CreatorEmail);
    }

    public DateTime GetIssueDate(string token) => GetDate(token, ClaimsConstants.IssueDate);

    public DateTime GetExpirationDate(string token) => GetDate(token, ClaimsConstants.ExpirationDate);

    public AuthScopeType GetAuthScopeType(string token)
    {
        var securityToken = ReadToken(token);

        var scopeClaim = GetClaim(securityToken.Payload, ClaimsConstants.AuthScopeClaimName);

        if (scopeClaim is not null)
        {
            // A value that is present but not recognised gives Undefined instead of throwing, and
            // TokenService.ValidateToken then rejects it.
            return Enum.TryParse<AuthScopeType>(scopeClaim, out var scopeType) ? scopeType : AuthScopeType.Undefined;
        }

        throw new InvalidOperationException("TokenInvalid");
    }

    public IEnumerable<Claim> GetClaims(string token)
    {
        return ReadToken(token).Claims;
    }

    public AccessTokenScopeType GetAccessTokenScopeType(string token)
    {
        var securityToken = ReadToken(token);

        var scopeClaim = GetClaim(securityToken.Payload, ClaimsConstants.AccessScopes);

        if (scopeClaim is not null)
        {
            // A value that cannot be parsed falls back to default, the enum's zero value.
            return Enum.TryParse<AccessTokenScopeType>(scopeClaim, out var scopeType) ? scopeType : default;
        }

        throw new InvalidOperationException("TokenInvalid");
    }

    private JwtSecurityToken ReadToken(string token)
    {
        return new JwtSecurityTokenHandler().ReadJwtToken(token);
    }

    private string? GetClaim(JwtPayload payload, string type)
    {
        if (!payload.ContainsKey(type)) return null;

        // Values are turned into strings, so numeric claims such as exp come back as digit
        // strings.
        return payload[type]?.ToString();
    }

    private DateTime GetDate(string token, string claim)
    {
        var securityToken = ReadToken(token);

        // The claim is read as seconds since the Unix epoch in UTC, e.g. 86400 gives one day after
        // the epoch; a missing or non-numeric claim gives DateTime.MinValue.
        return long.TryParse(GetClaim(securityToken.Payload, claim), out var timestamp) ? EpochTime.DateTime(timestamp) : DateTime.MinValue;
    }
}
