/*
 * Tests JwtTokenBuilder, TokenReader and JwtConfigurationHelper directly, without TokenService. A
 * built token must read back its claims and lifetime, and the builder must reject a missing key, a
 * missing lifetime and a null claim value. The reader must map an unknown scope to Undefined and
 * reject missing claims. The validation parameters must accept only tokens whose key, issuer and
 * audience match and that have not expired. CreateBuilder is shared with TokenServiceTests.
 */
using AI.Domain.Auth;
using AI.Enterprise.Contracts.ApiException;
using AI.Enterprise.Security.Jwt;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using Xunit;
using TokenReader = AI.Enterprise.Security.Jwt.TokenReader;

namespace AI.Enterprise.Security.Tests
{
    public class TokenTests
    {
        internal const string Key = "0123456789abcdef0123456789abcdef";

        internal const string Issuer = "issuer";

        internal const string Audience = "audience";

        /// <summary>
        /// Gives every AuthScopeType name the same lifetime, so any scope can be built;
        /// lifetimeSeconds of 1 lets the expiry test finish in about a second.
        /// </summary>
        internal static JwtTokenBuilder CreateBuilder(int lifetimeSeconds = 600, string key = Key, string audience = Audience) => new(key, Issuer, audience,
            Enum.GetNames<AuthScopeType>().ToDictionary(name => name, _ => TimeSpan.FromSeconds(lifetimeSeconds)));

        /// <summary>
        /// Each builder call adds to the shared claims list and returns the builder: first the
        /// scope, then the extra claims, and GetToken then signs them for the subject.
        /// </summary>
        private static string BuildWebToken(JwtTokenBuilder builder, Guid subject)
        {
            var claims = new List<Claim>();

            return builder
                .BuildScope(claims, AuthScopeType.Web)
                .BuildAdditionalClaims(claims, new Dictionary<string, string> { [ClaimsConstants.TokenName] = "ci" })
                .GetToken(subject, claims, AuthScopeType.Web);
        }

        [Fact]
        public void BuiltTokenReadsBack()
        {
            var subject = Guid.NewGuid();
            var token = BuildWebToken(CreateBuilder(), subject);

            var reader = new TokenReader();
            Assert.Equal(subject, reader.GetSubject(token));
            Assert.Equal(AuthScopeType.Web, reader.GetAuthScopeType(token));
            Assert.Equal("ci", reader.GetTokenName(token));
            // With the default 600 seconds, expiry minus issue time is exactly 600 s, so the
            // lifetime comes from the scope's entry.
            Assert.Equal(TimeSpan.FromSeconds(600), reader.GetExpirationDate(token) - reader.GetIssueDate(token));
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
            Assert.Equal((Issuer, Audience, SecurityAlgorithms.HmacSha256), (jwt.Issuer, jwt.Audiences.Single(), jwt.SignatureAlgorithm));
        }

        [Fact]
        public void BuilderRejectsMissingSettingsLifetimeAndClaimValue()
        {
            // An empty key is rejected in the constructor with ArgumentNullException, not only a
            // null one.
            Assert.Throws<ArgumentNullException>(() => new JwtTokenBuilder("", Issuer, Audience, new Dictionary<string, TimeSpan>()));

            var builder = new JwtTokenBuilder(Key, Issuer, Audience, new Dictionary<string, TimeSpan> { [nameof(AuthScopeType.Web)] = TimeSpan.FromMinutes(1) });
            // Only Web has a lifetime, so building an Agent token fails with a BadRequest API
            // exception.
            var noLifetime = Assert.Throws<EnterpriseApiException>(() => builder.GetToken(Guid.NewGuid(), new List<Claim>(), AuthScopeType.Agent));
            // A null claim value is rejected in the same way, also as BadRequest.
            var noValue = Assert.Throws<EnterpriseApiException>(() => builder.BuildAdditionalClaims(new List<Claim>(), new Dictionary<string, string> { ["claim"] = null! }));

            Assert.Equal(HttpStatusCode.BadRequest, noLifetime.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, noValue.StatusCode);
        }

        [Fact]
        public void ReaderReadsUnknownScopeAsUndefinedAndRejectsMissingClaims()
        {
            var reader = new TokenReader();
            // A scope claim that names no AuthScopeType member still builds, and the reader maps
            // it to Undefined.
            var unknownScope = CreateBuilder().GetToken(Guid.NewGuid(), new List<Claim> { new(ClaimsConstants.AuthScopeClaimName, "Unknown") }, AuthScopeType.Web);
            // An unsigned token that has neither a subject claim nor a scope claim.
            var bare = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(Issuer, Audience, new[] { new Claim("other", "value") }));

            Assert.Equal(AuthScopeType.Undefined, reader.GetAuthScopeType(unknownScope));
            // A missing subject claim surfaces with the message TokenInvalid.
            Assert.Equal("TokenInvalid", Assert.Throws<InvalidOperationException>(() => reader.GetSubject(bare)).Message);
            Assert.Throws<InvalidOperationException>(() => reader.GetAuthScopeType(bare));
            // Reading an access-token scope from a token built without one throws.
            Assert.Throws<InvalidOperationException>(() => reader.GetAccessTokenScopeType(unknownScope));
        }

        [Fact]
        public void ValidationParamsAcceptOwnTokenAndRejectOtherKeyAudienceOrExpired()
        {
            var handler = new JwtSecurityTokenHandler();
            var parameters = JwtConfigurationHelper.GetValidationParams(Issuer, Audience, Key);
            // Built with a one-second lifetime; the 1.1 s sleep below only expires it if the
            // parameters allow almost no clock skew, since the library default of five minutes
            // would keep it valid.
            var expired = BuildWebToken(CreateBuilder(1), Guid.NewGuid());

            handler.ValidateToken(BuildWebToken(CreateBuilder(), Guid.NewGuid()), parameters, out _);
            // A token signed with a different key surfaces as a key-not-found exception.
            Assert.Throws<SecurityTokenSignatureKeyNotFoundException>(() => handler.ValidateToken(BuildWebToken(CreateBuilder(key: "another-key-0123456789abcdef-0123"), Guid.NewGuid()), parameters, out _));
            Assert.Throws<SecurityTokenInvalidAudienceException>(() => handler.ValidateToken(BuildWebToken(CreateBuilder(audience: "other"), Guid.NewGuid()), parameters, out _));
            // Here the token is valid and the parameters expect another issuer, so the check is
            // driven from the parameter side.
            Assert.Throws<SecurityTokenInvalidIssuerException>(() => handler.ValidateToken(BuildWebToken(CreateBuilder(), Guid.NewGuid()), JwtConfigurationHelper.GetValidationParams("other", Audience, Key), out _));
            Thread.Sleep(1100);
            Assert.Throws<SecurityTokenExpiredException>(() => handler.ValidateToken(expired, parameters, out _));
        }
    }
}
