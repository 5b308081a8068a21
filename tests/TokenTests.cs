using AI.Domain.Auth;
using AI.Enterprise.Security.Jwt;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AI.Enterprise.Security.Tests
{
    public class TokenTests
    {
        internal const string Key = "0123456789abcdef0123456789abcdef";

        internal const string Issuer = "issuer";

        internal const string Audience = "audience";

        internal static JwtTokenBuilder CreateBuilder(int lifetimeSeconds = 600) => new(Key, Issuer, Audience,
            Enum.GetNames<AuthScopeType>().ToDictionary(name => name, _ => TimeSpan.FromSeconds(lifetimeSeconds)));

        [Fact]
        public void BuiltTokenReadsBack()
        {
            var subject = Guid.NewGuid();
            var claims = new List<System.Security.Claims.Claim>();
            var token = CreateBuilder()
                .BuildScope(claims, AuthScopeType.Web)
                .BuildAdditionalClaims(claims, new Dictionary<string, string> { [ClaimsConstants.TokenName] = "ci" })
                .GetToken(subject, claims, AuthScopeType.Web);

            var reader = new TokenReader();
            Assert.Equal(subject, reader.GetSubject(token));
            Assert.Equal(AuthScopeType.Web, reader.GetAuthScopeType(token));
            Assert.Equal("ci", reader.GetTokenName(token));
        }
    }
}
