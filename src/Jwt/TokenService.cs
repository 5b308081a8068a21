/*
 * Issues tokens through ITokenBuilder and tracks them per subject in IMemoryCache so they can be
 * refreshed and revoked. Three cache shapes are shared: a set of access tokens per subject, a map
 * from each refresh token to its current access token per subject, and one global set of revoked
 * tokens. Each has its own lock. ValidateToken checks the revoked set before it checks the scope
 * claim.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace AI.Enterprise.Security.Jwt
{
    public class TokenService : ITokenService
    {
        private const string RevokedCacheEntryName = "revokedTokens";

        private const string RefreshCacheEntryName = "refreshToken";

        private const string AccessTokensCacheEntryName = "accessToken";

        /// <summary>
        /// Expiry counts from when an entry is created, and later additions do not extend it; once
        /// an entry expires its tokens are forgotten, and the next write starts a new, empty
        /// collection.
        /// </summary>
        private const byte CacheExpiredDays = 1;

        private readonly ITokenBuilder _tokenBuilder;

        private readonly IMemoryCache _memoryCache;

        private readonly ITokenReader _tokenReader;

        /// <summary>
        /// Scopes for which Guid.Empty is accepted as the subject; CreateInternal refuses an empty
        /// subject for any other scope.
        /// </summary>
        private readonly IEnumerable<AuthScopeType> _scopesWithoutSubject;

        /// <summary>
        /// A thread may take the revoked lock while holding the access or refresh lock, and the
        /// refresh lock while holding the access lock, but never takes another lock while holding
        /// the revoked lock; keeping this order avoids deadlock.
        /// </summary>
        private readonly object _accessTokensLock;

        private readonly object _refreshTokensLock;

        private readonly object _revokedTokensLock;

        public TokenService(ITokenBuilder tokenBuilder, IMemoryCache memoryCache, ITokenReader tokenReader, IEnumerable<AuthScopeType> scopesWithoutSubject)
        {
            _tokenBuilder = tokenBuilder;
            _memoryCache = memoryCache;
            _tokenReader = tokenReader;
            _scopesWithoutSubject = scopesWithoutSubject;
            _accessTokensLock = new object();
            _refreshTokensLock = new object();
            _revokedTokensLock = new object();
        }

        public string Create(Guid subject, AuthScopeType scopeType, IDictionary<string, string>? additionalClaims = null)
        {
            // Tokens with the AccessTokenScope scope must go through CreateByAccessToken, which
            // also writes the access scopes claim.
            if (scopeType == AuthScopeType.AccessTokenScope)
            {
                throw new InvalidOperationException();
            }

            var claims = new List<Claim>();

            var token = CreateInternal(claims, subject, scopeType, additionalClaims).GetToken(subject, claims, scopeType);
            var cacheKey = GetAccessTokenCacheKey(subject);

            lock (_accessTokensLock)
            {
                // The set is changed after it is cached, so later lookups for this subject see the
                // added token only because the cache hands back this same set instance.
                var entry = _memoryCache.TryGetValue(cacheKey, out HashSet<string>? tokens);

                if (!entry)
                {
                    _memoryCache.CreateEntry(cacheKey);
                    tokens = new HashSet<string>();
                    _memoryCache.Set(cacheKey, tokens, TimeSpan.FromDays(CacheExpiredDays));
                }

                tokens!.Add(token);
            }

            return token;
        }

        public string CreateByAccessToken(Guid subject, AuthScopeType scopeType, AccessTokenScopeType accessScopes, IDictionary<string, string>? additionalClaims = null)
        {
            if (scopeType != AuthScopeType.AccessTokenScope)
            {
                throw new InvalidOperationException("Unknown scope type");
            }

            var claims = new List<Claim>();

            // Unlike Create, this does not add the token to the subject's access-token set, so
            // RevokeBySubjects does not revoke it.
            return CreateInternal(claims, subject, scopeType, additionalClaims)
                .BuildAccessTokenScopes(claims, accessScopes)
                .GetToken(subject, claims, scopeType);
        }

        /// <summary>
        /// No scope check is made here; the refresh token is recorded as a key that maps to the
        /// access token it was issued with.
        /// </summary>
        public string CreateRefreshToken(Guid subject, AuthScopeType scopeType, string accessToken,
            IDictionary<string, string>? additionalClaims = null)
        {
            var claims = new List<Claim>();
            var token = CreateInternal(claims, subject, scopeType, additionalClaims).GetToken(subject, claims, scopeType);

            var cacheKey = GetRefreshCacheKey(subject);

            lock (_refreshTokensLock)
            {
                var entry = _memoryCache.TryGetValue(cacheKey, out Dictionary<string, string>? cachedTokens);

                if (!entry)
                {
                    _memoryCache.CreateEntry(cacheKey);

                    cachedTokens = new Dictionary<string, string>();
                    _memoryCache.Set(cacheKey, cachedTokens, TimeSpan.FromDays(CacheExpiredDays));
                }

                cachedTokens!.TryAdd(token, accessToken);
            }

            return token;
        }

        /// <summary>
        /// Skips CreateInternal, so no subject check is made and no additional claims are added;
        /// the token is not recorded in any cache collection.
        /// </summary>
        public string CreateInternalToken(Guid subject)
        {
            var claims = new List<Claim>();
            var scopeType = AuthScopeType.Internal;

            return _tokenBuilder.BuildScope(claims, scopeType).GetToken(subject, claims, scopeType);
        }

        /// <summary>
        /// Revokes the token and also drops any refresh token of its subject that maps to it.
        /// </summary>
        public void Invalidate(string token)
        {
            InvalidateInternal(token, true);
        }

        public void ValidateToken(string token)
        {
            // The revocation check runs first, so a revoked token fails with
            // UnauthorizedAccessException even if its scope is valid.
            lock (_revokedTokensLock)
            {
                _memoryCache.TryGetValue(RevokedCacheEntryName, out HashSet<string>? tokens);

                if (tokens is not null && tokens.Contains(token))
                {
                    throw new UnauthorizedAccessException("Token was revoked");
                }
            }

            // Only the scope claim is checked here: a missing claim raises the reader's exception,
            // and an unrecognised value, parsed as Undefined, is rejected.
            var authScopeType = _tokenReader.GetAuthScopeType(token);

            if (authScopeType == AuthScopeType.Undefined)
            {
                throw new SecurityTokenValidationException("TokenInvalid");
            }
        }

        public bool ValidateTokenSilent(string token)
        {
            try
            {
                // Any exception, including a parse failure on a malformed token, becomes false.
                ValidateToken(token);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ValidateRefreshToken(Guid subject, string token)
        {
            var cacheKey = GetRefreshCacheKey(subject);
            bool isTokenExist;

            lock (_refreshTokensLock)
            {
                var cachedTokensListEntry = _memoryCache.TryGetValue(cacheKey, out Dictionary<string, string>? cachedTokens);
                // Passes only when the refresh token is in the subject's map; if the map has
                // expired or was never created, the token counts as revoked.
                isTokenExist = cachedTokensListEntry && cachedTokens!.ContainsKey(token);
            }

            if (!isTokenExist)
            {
                throw new UnauthorizedAccessException("Token was revoked");
            }
        }

        /// <summary>
        /// Issues the new access token through Create, so it is recorded for the subject, then
        /// points the refresh token at it.
        /// </summary>
        public string Refresh(Guid subject, AuthScopeType scopeType, string refreshToken, IDictionary<string, string>? additionalClaims = null)
        {
            var token = Create(subject, scopeType, additionalClaims);

            return RefreshInternal(token, subject, refreshToken);
        }

        public string RefreshByAccessToken(Guid subject, AuthScopeType scopeType, string refreshToken, AccessTokenScopeType accessScopes, IDictionary<string, string>? additionalClaims = null)
        {
            var token = CreateByAccessToken(subject, scopeType, accessScopes, additionalClaims);

            return RefreshInternal(token, subject, refreshToken);
        }

        private ITokenBuilder CreateInternal(List<Claim> claims, Guid subject, AuthScopeType scopeType, IDictionary<string, string>? additionalClaims = null)
        {
            if (subject == Guid.Empty && !_scopesWithoutSubject.Contains(scopeType))
            {
                throw new UnauthorizedAccessException();
            }

            // Claims are added in this order: the scope claim, then any additional claims; callers
            // may append access scopes before GetToken adds sub.
            return _tokenBuilder
                .BuildScope(claims, scopeType)
                .BuildAdditionalClaims(claims, additionalClaims);
        }

        private string GetRefreshCacheKey(Guid subject) => $"{RefreshCacheEntryName}_{subject}";

        private string GetAccessTokenCacheKey(Guid subject) => $"{AccessTokensCacheEntryName}_{subject}";

        private void InvalidateInternal(string token, bool removeRefreshTokens = false)
        {
            // GetSubject runs before anything is stored, so a token without a valid Guid subject
            // throws and is not revoked.
            var subject = _tokenReader.GetSubject(token);
            lock (_revokedTokensLock)
            {
                GetOrCreateRevokedTokens().Add(token);
            }

            if (removeRefreshTokens)
            {
                RemoveRefreshTokens(subject, token);
            }
        }

        private HashSet<string> GetOrCreateRevokedTokens()
        {
            lock (_revokedTokensLock)
            {
                var isExist = _memoryCache.TryGetValue(RevokedCacheEntryName, out HashSet<string>? tokens);
                if (isExist)
                {
                    return tokens!;
                }

                // A new, empty set is cached for one day; tokens revoked in an earlier set that
                // has expired are no longer listed.
                _memoryCache.CreateEntry(RevokedCacheEntryName);
                tokens = new HashSet<string>();
                _memoryCache.Set(RevokedCacheEntryName, tokens, TimeSpan.FromDays(CacheExpiredDays));

                return tokens;
            }
        }

        private string RefreshInternal(string token, Guid subject, string refreshToken)
        {
            var cacheKey = GetRefreshCacheKey(subject);

            lock (_refreshTokensLock)
            {
                var entry = _memoryCache.TryGetValue(cacheKey, out Dictionary<string, string>? cachedTokens);

                // The map changes only when the refresh token is recorded and points at a
                // different access token; otherwise the new token is returned and nothing else
                // changes.
                if (entry
                    && cachedTokens!.TryGetValue(refreshToken, out var cachedAccessToken)
                    && token != cachedAccessToken)
                {
                    // The old access token is revoked without removing refresh tokens, because the
                    // refresh token is kept and pointed at the new access token.
                    InvalidateInternal(cachedTokens[refreshToken]);
                    cachedTokens[refreshToken] = token;
                }
            }

            return token;
        }

        public void RevokeBySubjects(IReadOnlyCollection<Guid> subjects)
        {
            var cachedRevokedTokens = GetOrCreateRevokedTokens();

            foreach (var subject in subjects)
            {
                var cacheKey = GetAccessTokenCacheKey(subject);

                var entry = _memoryCache.TryGetValue(cacheKey, out HashSet<string>? tokens);

                // Subjects with no recorded access tokens are skipped.
                if (!entry)
                {
                    continue;
                }

                // For a token: it is added to the revoked set, removed from the subject's access
                // set, and any refresh tokens that map to it are dropped.
                lock (_accessTokensLock)
                {
                    foreach (var token in tokens!)
                    {
                        lock (_revokedTokensLock)
                        {
                            cachedRevokedTokens.Add(token);
                        }
                        tokens!.Remove(token);
                        RemoveRefreshTokens(subject, token);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every refresh token whose mapped access token equals the given one; if the
        /// subject has no refresh map, nothing happens.
        /// </summary>
        private void RemoveRefreshTokens(Guid subject, string accessToken)
        {
            var cacheKey = GetRefreshCacheKey(subject);

            lock (_refreshTokensLock)
            {
                var refreshEntryExists = _memoryCache.TryGetValue(cacheKey, out Dictionary<string, string>? tokens);

                if (!refreshEntryExists)
                {
                    return;
                }

                // Matches are collected into a list first so the dictionary is not changed while
                // it is being enumerated.
                var tokensToRemove = tokens!
                    .Where(kvp => kvp.Value == accessToken)
                    .ToList();

                foreach (var token in tokensToRemove)
                {
                    tokens!.Remove(token.Key);
                }
            }
        }
    }
}
