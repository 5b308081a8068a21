// Stand-in for the maker's AI.Domain assembly, which this project does not hold: the library names none of its members.
using System;

namespace AI.Domain.AccessToken.Enums
{
    [Flags]
    public enum AccessTokenScopeType
    {
    }
}
