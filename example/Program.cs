/*
 * Walks one subject through the token lifecycle and prints each result. It issues a Web access
 * token and a refresh token bound to it, then reads the claims back. It validates the signature
 * against the same issuer, audience and key, refreshes the token, and finally revokes everything
 * held for the subject.
 */
using AI.Domain.Auth;
using AI.Enterprise.Security.Extensions;
using AI.Enterprise.Security.Jwt;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;

const string key = "example-secret-key-of-32-bytes!!";
const string issuer = "example-issuer";
const string audience = "example-audience";

// Lifetimes are looked up by the scope's enum name, and a scope with no entry cannot be built.
// Both Web and RefreshAccess, the refresh scope Web maps to, are used below.
var lifeTimes = new Dictionary<string, TimeSpan>
{
    [nameof(AuthScopeType.Web)] = TimeSpan.FromMinutes(15),
    [nameof(AuthScopeType.RefreshAccess)] = TimeSpan.FromDays(1)
};

var reader = new TokenReader();
var service = new TokenService(new JwtTokenBuilder(key, issuer, audience, lifeTimes),
    new MemoryCache(new MemoryCacheOptions()), reader, Array.Empty<AuthScopeType>());

var subject = Guid.NewGuid();
var token = service.Create(subject, AuthScopeType.Web, new Dictionary<string, string> { [ClaimsConstants.TokenName] = "example" });
var refreshToken = service.CreateRefreshToken(subject, AuthScopeType.Web.GetRefreshScopeType(), token);
Console.WriteLine($"Created token: {token}");
Console.WriteLine($"Created refresh token: {refreshToken}");

Console.WriteLine($"Read back: subject {reader.GetSubject(token)}, scope {reader.GetAuthScopeType(token)}, " +
    $"name {reader.GetTokenName(token)}, expires {reader.GetExpirationDate(token):u}");

var principal = new JwtSecurityTokenHandler().ValidateToken(token,
    JwtConfigurationHelper.GetValidationParams(issuer, audience, key), out _);
Console.WriteLine($"Validated: {principal.Identity?.IsAuthenticated}, token valid in service: {service.ValidateTokenSilent(token)}");

service.ValidateRefreshToken(subject, refreshToken);
// Refresh issues a new Web token and revokes the old one, so the next line prints true for the new
// token and false for the old one.
var newToken = service.Refresh(subject, AuthScopeType.Web, refreshToken, new Dictionary<string, string> { [ClaimsConstants.TokenName] = "refreshed" });
Console.WriteLine($"Refreshed: new token valid {service.ValidateTokenSilent(newToken)}, old token valid {service.ValidateTokenSilent(token)}");

// Revoking by subject also covers the refreshed token, so this prints false.
service.RevokeBySubjects(new[] { subject });
Console.WriteLine($"Revoked by subject: new token valid {service.ValidateTokenSilent(newToken)}");
