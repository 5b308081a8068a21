/*
 * Issues, tracks, validates, refreshes and revokes tokens for a subject. Access tokens and refresh
 * tokens are created separately. Refresh and RefreshByAccessToken issue a new access token against
 * an existing refresh token, and RevokeBySubjects invalidates the access tokens on record for the
 * given subjects.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using System;
using System.Collections.Generic;

namespace AI.Enterprise.Security.Jwt
{
    public interface ITokenService
    {
        string Create(Guid subject, AuthScopeType scopeType, IDictionary<string, string>? additionalClaims = null);

        string CreateByAccessToken(Guid subject, AuthScopeType scopeType, AccessTokenScopeType accessScopes, IDictionary<string, string>? additionalClaims = null);

        string CreateRefreshToken(Guid subject, AuthScopeType scopeType, string accessToken, IDictionary<string, string>? additionalClaims = null);

        string CreateInternalToken(Guid subject);

        void Invalidate(string token);
        
        /// <summary>
        /// ValidateToken reports failure by throwing, while ValidateTokenSilent returns the same
        /// check as a bool.
        /// </summary>
        void ValidateToken(string token);

        bool ValidateTokenSilent(string token);

        void ValidateRefreshToken(Guid subject, string token);

        string Refresh(Guid subject, AuthScopeType scopeType, string refreshToken, IDictionary<string, string>? additionalClaims = null);

        string RefreshByAccessToken(Guid subject, AuthScopeType scopeType, string refreshToken, AccessTokenScopeType accessScopes, IDictionary<string, string>? additionalClaims = null);

        void RevokeBySubjects(IReadOnlyCollection<Guid> subjects);
    }
}
