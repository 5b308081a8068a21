/*
 * Pins down the pure mappings of the scope extensions and the format of cache keys. Access scopes
 * map to their refresh scopes and back, and the scope sets classify each scope. Cache keys join a
 * lowercase name to ids with '#'. None of these tests needs a token or a cache.
 */
using AI.Domain.Auth;
using AI.Enterprise.Security.Caching;
using AI.Enterprise.Security.Extensions;
using System;
using Xunit;

namespace AI.Enterprise.Security.Tests
{
    public class ScopeAndCacheKeyTests
    {
        [Fact]
        public void RefreshScopesMapBothWays()
        {
            Assert.Equal(AuthScopeType.RefreshAccess, AuthScopeType.Web.GetRefreshScopeType());
            // The boolean selects the long-lived refresh scope; without it Web maps to
            // RefreshAccess.
            Assert.Equal(AuthScopeType.WebLongRefresh, AuthScopeType.Web.GetRefreshScopeType(true));
            Assert.Equal(AuthScopeType.AccessTokenScopeRefresh, AuthScopeType.AccessTokenScope.GetRefreshScopeType());
            // A scope with no refresh pairing, such as Agent, maps to Undefined and does not
            // throw.
            Assert.Equal(AuthScopeType.Undefined, AuthScopeType.Agent.GetRefreshScopeType());

            Assert.Equal(AuthScopeType.Web, AuthScopeType.RefreshAccess.GetAccessTokenScopeTypeByRefreshScope());
            // The mapping back is many-to-one: both Web refresh scopes return Web.
            Assert.Equal(AuthScopeType.Web, AuthScopeType.WebLongRefresh.GetAccessTokenScopeTypeByRefreshScope());
            Assert.Equal(AuthScopeType.AccessTokenScope, AuthScopeType.AccessTokenScopeRefresh.GetAccessTokenScopeTypeByRefreshScope());
            // A scope that is not itself a refresh scope maps back to Undefined.
            Assert.Equal(AuthScopeType.Undefined, AuthScopeType.Web.GetAccessTokenScopeTypeByRefreshScope());
        }

        [Fact]
        public void ScopeSetsHoldTheirScopes()
        {
            Assert.All(new[] { AuthScopeType.Agent, AuthScopeType.Portal, AuthScopeType.Web }, scope => Assert.True(scope.IsAllowedForLoginByUserPassword()));
            // AccessTokenScope is the case that must stay outside the user-password login set.
            Assert.False(AuthScopeType.AccessTokenScope.IsAllowedForLoginByUserPassword());
            Assert.All(new[] { AuthScopeType.RefreshAccess, AuthScopeType.WebLongRefresh, AuthScopeType.AccessTokenScopeRefresh }, scope => Assert.True(scope.IsRefreshScope()));
            Assert.False(AuthScopeType.Web.IsRefreshScope());
            Assert.True(AuthScopeType.Agent.IsAgent() && AuthScopeType.Web.IsWeb() && AuthScopeType.AccessTokenScope.IsAccessToken() && AuthScopeType.Internal.IsInternal());
            // Portal matches none of the four single-scope checks, which catches a check that
            // matches too broadly.
            Assert.False(AuthScopeType.Portal.IsAgent() || AuthScopeType.Portal.IsWeb() || AuthScopeType.Portal.IsAccessToken() || AuthScopeType.Portal.IsInternal());
        }

        [Fact]
        public void CacheKeysJoinNameAndIds()
        {
            var user = Guid.NewGuid();
            var project = Guid.NewGuid();

            // The user id comes before the project id, so swapping the arguments yields a
            // different key.
            Assert.Equal($"userprojectroles#{user}#{project}", CacheKeys.GetUserProjectRolesKey(user, project));
            // Integer ids are written with no padding, so role 5 gives rolepermissions#5.
            Assert.Equal("rolepermissions#5", CacheKeys.GetRolePermissionsKey(5));
        }
    }
}
