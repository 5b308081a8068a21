/*
 * Builds validation parameters that match JwtTokenBuilder: the key comes from the same UTF-8 bytes
 * of the secret, and issuer, audience, signature and lifetime are all checked.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Text;

namespace AI.Enterprise.Security.Jwt
{
    public static class JwtConfigurationHelper
    {
        public static TokenValidationParameters GetValidationParams(string issuer, string audience, string key)
        {
            // With zero clock skew, a token is rejected as soon as its exp time passes, with no
            // grace period.
            return new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = issuer,
                ValidateAudience = true,
                ValidAudience = audience,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)),
                ValidateIssuerSigningKey = true,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            };
        }
    }
}
