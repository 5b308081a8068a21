using AI.Domain.ExternalAuth;
using AI.Domain.User;
using System.Collections.Generic;

namespace AI.Enterprise.Security.Contracts
{
    /// <summary>
    /// LDAP provider
    /// </summary>
    public interface ILdapProvider
    {
        /// <summary>
        /// Test connection with specified LDAP settings
        /// </summary>
        /// <param name="settings">LDAP settings</param>
        bool TestConnection(LdapSettings settings);

        /// <summary>
        /// LDAP authenticate with specified credentials
        /// </summary>
        /// <param name="settings">LDAP settings</param>
        /// <param name="userName">User name</param>
        /// <param name="password">Password</param>
        /// <param name="userMappings">User claims mappings</param>
        void ValidateCredentials(LdapSettings settings, string userName, string password, IReadOnlyCollection<UserMapping> userMappings);

        UserWithRoles Authenticate(LdapSettings settings, string login, string password, IReadOnlyCollection<UserMapping> userMappings, IReadOnlyCollection<RoleMapping> roleMappings);

        User ExtractUser(LdapSettings settings, string userName, IReadOnlyCollection<UserMapping> userMappings);

        IEnumerable<UserWithRoles> ExtractUsersWithRoles(LdapSettings settings, IReadOnlyCollection<User> existingUsers, IReadOnlyCollection<UserMapping> userMappings, IReadOnlyCollection<RoleMapping> roleMappings);

        long[] ExtractRoles(LdapSettings settings, string userName, IReadOnlyCollection<UserMapping> userMappings, IReadOnlyCollection<RoleMapping> roleMappings);
    }
}
