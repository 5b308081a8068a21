/*
 * Builds the string keys under which user, role and project security data is cached. The public
 * constants can serve as keys on their own, while the private prefixes are reachable only through
 * the Get*Key methods. Those methods join a prefix and one or two ids with '#', and Guids are
 * written in their default hyphenated form.
 */
using System;

namespace AI.Enterprise.Security.Caching
{
    public static class CacheKeys
    {
        public const string User = "user";

        public const string Users = "users";

        private const string UserInfo = "userInfo";

        public const string UserInfos = "userInfos";

        private const string UserProjects = "userprojects";

        private const string UserProjectRoles = "userprojectroles";

        private const string UserGlobalRoles = "userglobalroles";

        private const string UserProjectPermissions = "userprojectpermissions";

        private const string UserPermissions = "userpermissions";

        public const string Roles = "roles";

        private const string RolePermissions = "rolepermissions";

        public const string ProjectMembers = "projectmembers";

        private const string ProjectPermissions = "projectpermissions";

        public const string ProjectAllowedPermissionsTypes = "projectallowedpermissionstypes";
        public const string GlobalMembers = "globalMembers";

        public static string GetUserGlobalRolesKey(Guid userId) => $"{UserGlobalRoles}#{userId}";

        public static string GetUserPermissionsKey(Guid userId) => $"{UserPermissions}#{userId}";

        public static string GetUserProjectsKey(Guid userId) => $"{UserProjects}#{userId}";

        /// <summary>
        /// Ids are joined user first, then project, e.g. 'userprojectroles#' + userId + '#' +
        /// projectId, so swapping the arguments gives a different key.
        /// </summary>
        public static string GetUserProjectRolesKey(Guid userId, Guid projectId) => $"{UserProjectRoles}#{userId}#{projectId}";

        public static string GetUserInfoKey(Guid userId) => $"{UserInfo}#{userId}";

        public static string GetUserProjectPermissionsKey(Guid userId) => $"{UserProjectPermissions}#{userId}";

        /// <summary>
        /// The single-id overload's key is a leading substring of this one, so the two keys share a
        /// text prefix but stay distinct.
        /// </summary>
        public static string GetUserProjectPermissionsKey(Guid userId, Guid projectId) => $"{UserProjectPermissions}#{userId}#{projectId}";

        public static string GetProjectMembersKey(Guid projectId) => $"{ProjectMembers}#{projectId}";

        /// <summary>
        /// Takes a numeric role id rather than a Guid: id 42 gives 'rolepermissions#42'.
        /// </summary>
        public static string GetRolePermissionsKey(long id) => $"{RolePermissions}#{id}";

        public static string GetProjectPermissionsKey(Guid projectId) => $"{ProjectPermissions}#{projectId}";
    }
}
