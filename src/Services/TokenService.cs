/*
 * Builds and checks HMAC-SHA256 JSON Web Tokens from the Jwt:Issuer, Jwt:Audience and Jwt:Key
 * settings. CreateToken signs a user's claims, and ValidationParameters supplies the checks that
 * UserService.GetUserNameFromToken applies. Both go through SigningKey, so issuing and checking
 * derive the same key.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using zenneDex.Entities;
using zenneDex.Utils;

namespace zenneDex.Services
{
    /// <summary>
    /// Issues the bearer tokens the API accepts: the username as ClaimTypes.Name and the role's
    /// Description as ClaimTypes.Role, signed with the Jwt settings.
    /// </summary>
    public class TokenService
    {
        private readonly IConfiguration _configuration;

        public TokenService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string CreateToken(User user)
        {
            // NameIdentifier carries the numeric user id as text, alongside the Name and Role
            // claims.
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.Username),
                new Claim(ClaimTypes.Role, user.Role.GetDescription())
            };
            var token = new JwtSecurityToken(
                _configuration["Jwt:Issuer"],
                _configuration["Jwt:Audience"],
                claims,
                expires: DateTime.UtcNow.AddDays(7),
                signingCredentials: new SigningCredentials(SigningKey(_configuration), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public static TokenValidationParameters ValidationParameters(IConfiguration configuration) => new()
        {
            ValidIssuer = configuration["Jwt:Issuer"],
            ValidAudience = configuration["Jwt:Audience"],
            IssuerSigningKey = SigningKey(configuration)
        };

        /// <summary>
        /// The key is the UTF-8 bytes of Jwt:Key. A missing setting makes GetBytes throw, since the
        /// null-forgiving operator only silences the compiler.
        /// </summary>
        private static SymmetricSecurityKey SigningKey(IConfiguration configuration) =>
            new(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]!));
    }
}
