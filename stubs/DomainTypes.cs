// Stand-ins for the maker's AI.Domain assembly, which this project does not hold: only ILdapProvider names them.
namespace AI.Domain.ExternalAuth
{
    public class LdapSettings
    {
    }

    public class UserMapping
    {
    }

    public class RoleMapping
    {
    }
}

namespace AI.Domain.User
{
    public class User
    {
    }

    public class UserWithRoles
    {
    }
}
