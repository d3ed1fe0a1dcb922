/*
 * Extends the Identity user with profile and account fields, and builds signed JWT strings per
 * user name. GetTokenAsync looks the user up, throws UserNotFoundException when none exists, and
 * collects a name claim, a subject claim with the user id and one role claim per role. It then
 * signs a seven-day token with HMAC-SHA256, and creates that token only while an HTTP context is
 * present.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace cyriMex.Identity
{

    public class ApplicationUser : IdentityUser
    {
        public string IPGroup { get; set; }
        public string Reference { get; set; }
        public string SubReference { get; set; }
        public string ProfileName { get; set; }
        public string Avatar { get; set; }
        public string Name { get; set; }

        public string SurName { get; set; }

        public string NickName { get; set; }
        public string RoleId { get; set; }

        public string CultureId { get; set; }

        /// <summary>
        /// MustChangePassword and ExclusiveWebAPI default to false for a new user.
        /// </summary>
        public bool MustChangePassword { get; set; }

        public bool ExclusiveWebAPI { get; set; }

        public string MailAccountId { get; set; }

        public string elvavelInsertedBy { get; set; }
        public string elvavelUpdatedBy { get; set; }

    }


    /// <summary>
    /// The three services arrive through the constructor and are held read-only for every token
    /// request.
    /// </summary>
    public class IdentityTokenClaimService : OBRIVIA.Identity.ITokenClaimsService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _configuration;

        public IdentityTokenClaimService(UserManager<ApplicationUser> userManager, IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _userManager = userManager;
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
        }

        public async Task<string> GetTokenAsync(string userName)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // The signing key is the installation's own (JwtSettings:SecretKey in the settings).
            var key = Encoding.ASCII.GetBytes(_configuration["JwtSettings:SecretKey"] ?? "");
            // Lookup is by user name; a null result throws UserNotFoundException before any roles
            // are read.
            var user = await _userManager.FindByNameAsync(userName);
            if (user == null)
                throw new UserNotFoundException(userName);

            var roles = await _userManager.GetRolesAsync(user);

            // The Name claim uses the userName argument as passed and Sub uses the stored user's
            // Id; with two roles the list ends with four claims.
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, userName),
                new Claim(JwtRegisteredClaimNames.Sub, user.Id.ToString())
            };
            foreach (var role in roles)
            {
                claims.Add(
                    new Claim(ClaimTypes.Role, role)
                );
            }

            // Expiry is seven days after the current UTC time, so a token issued at 10:00 UTC runs
            // out 168 hours later; the signature uses the configured key.
            var tokenDescriptor = new SecurityTokenDescriptor
            {

                Subject = new ClaimsIdentity(claims.ToArray(), "Bearer"),
                Expires = DateTime.UtcNow.AddDays(7),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };

            SecurityToken token = null;
            // Token creation happens only inside this branch, right after the two CORS headers are
            // written to the current response.
            if (_httpContextAccessor.HttpContext != null)
            {
                _httpContextAccessor.HttpContext.Response.Headers["Access-Control-Allow-Credentials"] = "true";
                _httpContextAccessor.HttpContext.Response.Headers["Access-Control-Allow-Origin"] = "https://localhost";
                token = tokenHandler.CreateToken(tokenDescriptor);
            }

            return tokenHandler.WriteToken(token);
        }
    }

    /// <summary>
    /// The message places the requested user name after a fixed prefix.
    /// </summary>
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string userName)
            : base($"No user found with username: {userName}")
        {
        }
    }







}
