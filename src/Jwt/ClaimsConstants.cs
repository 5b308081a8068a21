/*
 * Claim names written into and read from JWT payloads; sub, iat, exp, name, email and given_name
 * are standard names, while AuthScope and AccessScopes are custom.
 */
namespace AI.Enterprise.Security.Jwt
{
    public static class ClaimsConstants
    {
        public const string Subject = "sub";

        public const string AuthScopeClaimName = "AuthScope";

        public const string AccessScopes = "AccessScopes";

        public const string IssueDate = "iat";

        public const string ExpirationDate = "exp";

        public const string TokenName = "given_name";

        public const string CreatorName = "name";

        public const string CreatorEmail = "email";
    }
}
