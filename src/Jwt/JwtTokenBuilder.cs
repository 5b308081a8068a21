/*
 * Creates JWTs signed with HMAC-SHA256 from a claim list that callers fill step by step. The Build
 * methods append to the caller's list and return this, so the calls chain. GetToken then adds the
 * subject, sets issuer, audience, issue, not-before and expiry times, and serializes the token.
 * Lifetimes are looked up per scope by the scope's enum name.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using AI.Enterprise.Contracts.ApiException;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;

namespace AI.Enterprise.Security.Jwt
{
    public class JwtTokenBuilder : ITokenBuilder
    {
        private readonly string _secretKey;

        private readonly string _issuer;

        private readonly string _audience;

        /// <summary>
        /// Keyed by AuthScopeType names such as 'Web'; a token cannot be issued for a scope with no
        /// entry.
        /// </summary>
        private readonly IDictionary<string, TimeSpan> _lifeTimes;

        public JwtTokenBuilder(string secretKey, string issuer, string audience, IDictionary<string, TimeSpan> lifeTimes)
        {
            // IsNullOrEmpty rejects both null and empty strings with ArgumentNullException; values
            // made only of whitespace pass.
            if (string.IsNullOrEmpty(secretKey))
            {
                throw new ArgumentNullException(nameof(secretKey));
            }

            if (string.IsNullOrEmpty(issuer))
            {
                throw new ArgumentNullException(nameof(issuer));
            }

            if (string.IsNullOrEmpty(audience))
            {
                throw new ArgumentNullException(nameof(audience));
            }

            _secretKey = secretKey;
            _issuer = issuer;
            _audience = audience;
            _lifeTimes = lifeTimes ?? throw new ArgumentNullException(nameof(lifeTimes));
        }

        public ITokenBuilder BuildScope(IList<Claim> claims, AuthScopeType scopeType)
        {
            claims.Add(new Claim(ClaimsConstants.AuthScopeClaimName, scopeType.ToString()));

            return this;
        }

        public ITokenBuilder BuildAccessTokenScopes(IList<Claim> claims, AccessTokenScopeType scopes)
        {
            claims.Add(new Claim(ClaimsConstants.AccessScopes, scopes.ToString()));
            return this;
        }

        /// <summary>
        /// A null dictionary adds nothing; otherwise each pair becomes one claim, in enumeration
        /// order.
        /// </summary>
        public ITokenBuilder BuildAdditionalClaims(IList<Claim> claims, IDictionary<string, string>? additionalClaims)
        {
            if (additionalClaims is null)
            {
                return this;
            }

            foreach (var (claimName, claimValue) in additionalClaims)
            {
                // A null key or value stops the build with a BadRequest error, and claims added
                // before it stay in the caller's list.
                if (claimName is null || claimValue is null)
                {
                    throw new EnterpriseApiException($"JWT Token building error. Claim without key or value not supported. Claim key: {claimName} Claim value: {claimValue}", HttpStatusCode.BadRequest, null!);
                }

                claims.Add(new(claimName, claimValue));
            }

            return this;
        }

        public string GetToken(Guid subject, IList<Claim> claims, AuthScopeType scopeType)
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_secretKey));

            // This changes the caller's list, so calling GetToken twice on the same list adds a
            // second sub claim.
            claims.Add(new(ClaimsConstants.Subject, subject.ToString()));

            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            // Not-before and issued-at are set to now and expiry to now plus the scope's lifetime,
            // so a one-hour Web lifetime makes the token expire one hour after it is issued.
            var token = new JwtSecurityToken(new JwtHeader(creds),
                new JwtPayload(_issuer, _audience, claims, DateTime.UtcNow, DateTime.UtcNow.Add(GetLifetime(scopeType)), DateTime.UtcNow));

            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        private TimeSpan GetLifetime(AuthScopeType scopeType)
        {
            // The lookup uses the enum's ToString, so AuthScopeType.Web needs a 'Web' key;
            // matching follows the dictionary's own comparer.
            if (_lifeTimes.TryGetValue(scopeType.ToString(), out var expireTime))
            {
                return expireTime;
            }

            throw new EnterpriseApiException($"Lifetime for scope {scopeType} is not exists", HttpStatusCode.BadRequest, null!);
        }
    }
}
