/*
 * Exercises TokenService over a real JwtTokenBuilder and an in-memory cache. It covers issuing
 * each kind of token, refusing a wrong scope or an empty subject, and revocation through
 * Invalidate, RevokeBySubjects and Refresh. xUnit builds a new instance for each test, so every
 * test gets its own cache and subject and no revocation carries over. Tokens are read back with
 * the same TokenReader the service was given.
 */
using AI.Domain.AccessToken.Enums;
using AI.Domain.Auth;
using AI.Enterprise.Security.Extensions;
using AI.Enterprise.Security.Jwt;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using TokenReader = AI.Enterprise.Security.Jwt.TokenReader;

namespace AI.Enterprise.Security.Tests
{
    public class TokenServiceTests
    {
        private readonly TokenReader _reader = new();

        private readonly TokenService _service;

        private readonly Guid _subject = Guid.NewGuid();

        public TokenServiceTests()
        {
            // Portal is the scope given here, and it is the one scope the tests issue for
            // Guid.Empty.
            _service = new TokenService(TokenTests.CreateBuilder(), new MemoryCache(new MemoryCacheOptions()), _reader, new[] { AuthScopeType.Portal });
        }

        private static IDictionary<string, string> Named(string name) => new Dictionary<string, string> { [ClaimsConstants.TokenName] = name };

        [Fact]
        public void IssuesTokensOfEachKind()
        {
            var token = _service.Create(_subject, AuthScopeType.Web, Named("web"));
            // The cast value has no named member in the enum; the test only checks that it goes
            // into the token and reads back unchanged.
            var accessToken = _service.CreateByAccessToken(_subject, AuthScopeType.AccessTokenScope, (AccessTokenScopeType)3);
            var refreshToken = _service.CreateRefreshToken(_subject, AuthScopeType.RefreshAccess, token);
            var internalToken = _service.CreateInternalToken(_subject);

            Assert.Equal((_subject, AuthScopeType.Web, "web"), (_reader.GetSubject(token), _reader.GetAuthScopeType(token), _reader.GetTokenName(token)));
            Assert.Equal((AuthScopeType.AccessTokenScope, (AccessTokenScopeType)3), (_reader.GetAuthScopeType(accessToken), _reader.GetAccessTokenScopeType(accessToken)));
            // ValidateRefreshToken returns nothing, so this passes as long as it does not throw.
            _service.ValidateRefreshToken(_subject, refreshToken);
            Assert.True(internalToken.IsInternal(_reader));
        }

        [Fact]
        public void CreateRefusesWrongScopeAndEmptySubject()
        {
            // Create and CreateByAccessToken each refuse the other's kind of scope with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => _service.Create(_subject, AuthScopeType.AccessTokenScope));
            Assert.Throws<InvalidOperationException>(() => _service.CreateByAccessToken(_subject, AuthScopeType.Web, default));
            Assert.Throws<UnauthorizedAccessException>(() => _service.Create(Guid.Empty, AuthScopeType.Web));
            // For Portal, Guid.Empty is accepted and reads back as Guid.Empty.
            Assert.Equal(Guid.Empty, _reader.GetSubject(_service.Create(Guid.Empty, AuthScopeType.Portal)));
        }

        [Fact]
        public void InvalidateRevokesTokenAndDropsItsRefreshTokens()
        {
            var token = _service.Create(_subject, AuthScopeType.Web);
            var refreshToken = _service.CreateRefreshToken(_subject, AuthScopeType.RefreshAccess, token);
            // Validating first shows the token was good before Invalidate, so the later failure
            // can only come from revocation.
            _service.ValidateToken(token);

            _service.Invalidate(token);

            Assert.Equal("Token was revoked", Assert.Throws<UnauthorizedAccessException>(() => _service.ValidateToken(token)).Message);
            Assert.False(_service.ValidateTokenSilent(token));
            Assert.Throws<UnauthorizedAccessException>(() => _service.ValidateRefreshToken(_subject, refreshToken));
            // A token with the Undefined scope fails with a token validation exception, not with
            // the revocation error.
            Assert.Throws<SecurityTokenValidationException>(() => _service.ValidateToken(_service.Create(_subject, AuthScopeType.Undefined)));
        }

        [Fact]
        public void ConcurrentInvalidationsLoseNoRevocation()
        {
            // The distinct names make every token distinct, so each invalidation has to record its
            // own revocation.
            var tokens = Enumerable.Range(0, 50000).Select(i => _service.Create(_subject, AuthScopeType.Web, Named(i.ToString()))).ToList();

            // Invalidate runs on many threads at once; a lost update would leave some token still
            // valid.
            Parallel.ForEach(tokens, _service.Invalidate);

            Assert.All(tokens, token => Assert.False(_service.ValidateTokenSilent(token)));
        }

        [Fact]
        public void RevokeBySubjectsRevokesAllTokensOfThoseSubjectsOnly()
        {
            var other = Guid.NewGuid();
            var first = _service.Create(_subject, AuthScopeType.Web, Named("first"));
            var second = _service.Create(_subject, AuthScopeType.Agent, Named("second"));
            // The refresh token is bound to the Agent token, so it must fall with the subject's
            // revocation too.
            var refreshToken = _service.CreateRefreshToken(_subject, AuthScopeType.RefreshAccess, second);
            var othersToken = _service.Create(other, AuthScopeType.Web);

            _service.RevokeBySubjects(new[] { _subject });

            Assert.False(_service.ValidateTokenSilent(first));
            Assert.False(_service.ValidateTokenSilent(second));
            Assert.Throws<UnauthorizedAccessException>(() => _service.ValidateRefreshToken(_subject, refreshToken));
            // Another subject's token must survive, which checks that revocation stays limited to
            // the listed subjects.
            Assert.True(_service.ValidateTokenSilent(othersToken));
        }

        [Fact]
        public void RefreshRevokesOldTokenAndKeepsRefreshTokenForNewOne()
        {
            var token = _service.Create(_subject, AuthScopeType.Web, Named("old"));
            var refreshToken = _service.CreateRefreshToken(_subject, AuthScopeType.RefreshAccess, token);

            // Refresh revokes the old token but keeps the refresh token, which is then tied to the
            // new one and is used again below.
            var newToken = _service.Refresh(_subject, AuthScopeType.Web, refreshToken, Named("new"));
            Assert.False(_service.ValidateTokenSilent(token));
            Assert.True(_service.ValidateTokenSilent(newToken));
            _service.ValidateRefreshToken(_subject, refreshToken);

            // Refreshing again into an access-token scope revokes newToken, the token the refresh
            // token was last tied to.
            var accessToken = _service.RefreshByAccessToken(_subject, AuthScopeType.AccessTokenScope, refreshToken, (AccessTokenScopeType)1);
            Assert.False(_service.ValidateTokenSilent(newToken));
            Assert.Equal((AccessTokenScopeType)1, _reader.GetAccessTokenScopeType(accessToken));
        }
    }
}
