using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using cyriMex.Identity;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Data;
using OBRIVIA.Identity;
using OBRIVIA.Models;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// The OAuth token endpoint: grant_type "password" signs the user in (the sign-in policy
    /// applies) and "refresh_token" takes the refresh token of an earlier answer, whose user must
    /// still be allowed to sign in. Each answer is a new bearer token with a new refresh token,
    /// kept in AspNetUsers_Tokens (one per user) in place of the earlier one.
    /// </summary>
    [ApiController]
    [Route("token")]
    public class TokenController : ObriviaController
    {
        private const string TokenType = "Bearer";

        private readonly ApplicationSignInManager<ApplicationUser> _signInManager;
        private readonly ITokenClaimsService _tokenClaimsService;

        public TokenController(ApplicationSignInManager<ApplicationUser> signInManager, ITokenClaimsService tokenClaimsService)
        {
            _signInManager = signInManager;
            _tokenClaimsService = tokenClaimsService;
        }

        /// <summary>
        /// OAuth2 clients post the request as a form (application/x-www-form-urlencoded).
        /// </summary>
        [HttpPost]
        [Consumes("application/x-www-form-urlencoded")]
        public Task<IActionResult> TokenForm([FromForm] TokenControllerModel.TokenRequest request) => Token(request);

        [HttpPost]
        [Consumes("application/json")]
        public async Task<IActionResult> Token(TokenControllerModel.TokenRequest request)
        {
            ApplicationUser user;
            OBRIVIA.Models.Identity.ApplicationSigInResult result;
            // grant_type is compared case-sensitively, so a value such as "Password" gets
            // unsupported_grant_type.
            if (request.grant_type == "password")
            {
                // Wrong passwords count towards the account's lockout.
                result = await _signInManager.PasswordSignIn(request.Username, request.Password, false, lockoutOnFailure: true);
            }
            else if (request.grant_type == "refresh_token")
            {
                DataManager dm = new DataManager("ConfConnectionString", false);
                var refreshToken = dm._connector.GetDbParameter(dm.ParameterNamePrefix + "RefreshToken", DbType.String, -1);
                // A missing refresh token is bound as an empty string, not as null. The blank
                // check below still refuses it.
                refreshToken.Value = request.refresh_token ?? "";
                var tokenType = dm._connector.GetDbParameter(dm.ParameterNamePrefix + "TokenType", DbType.String, 128);
                tokenType.Value = TokenType;
                // Only the parameter names are joined into the SQL text. The token and the token
                // type go in as parameter values.
                object userId = dm.GetValue("select Id from AspNetUsers_Tokens where TokenType = " + dm.ParameterNamePrefix + "TokenType and RefreshToken = " + dm.ParameterNamePrefix + "RefreshToken", new List<System.Data.Common.DbParameter> { tokenType, refreshToken });
                dm.Close();
                // A blank token and a token with no matching row both answer invalid_grant with
                // the same message.
                if (Util.IsBlank(request.refresh_token) || Util.IsBlank(userId))
                    return BadRequest(new TokenControllerModel.ErrorResponse { Error = "invalid_grant", Message = "The refresh token is not valid." });
                // No password is given here; the stored token stands in for it. ForceSignIn's
                // result below still decides whether the user may sign in.
                result = await _signInManager.ForceSignIn(await _signInManager.UserManager.FindByIdAsync(userId.ToString()), false);
            }
            else
            {
                return BadRequest(new TokenControllerModel.ErrorResponse { Error = "unsupported_grant_type", Message = "The grant type must be password or refresh_token." });
            }

            // A user who needs two-factor gets no token here, because this endpoint has no step
            // for the code.
            if (!result.Succeeded || result.RequiresTwoFactor)
                return BadRequest(new TokenControllerModel.ErrorResponse { Error = "invalid_grant", Message = result.ErrorMessage, Details = result.ErrorCode.ToString() });
            user = result.User;

            // The refresh token is 32 random bytes in Base64, which is 44 characters including one
            // trailing "=".
            var response = new TokenControllerModel.TokenResponse
            {
                AccessToken = await _tokenClaimsService.GetTokenAsync(user.UserName),
                TokenType = TokenType,
                RefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            };
            // The lifetime comes from the access token's own exp claim. ValidTo is UTC, so it is
            // compared with UtcNow.
            DateTime expiry = new JwtSecurityTokenHandler().ReadJwtToken(response.AccessToken).ValidTo;
            // The cast truncates. For example, 3599.8 seconds left answers 3599.
            response.ExpiryDate = (int)(expiry - DateTime.UtcNow).TotalSeconds;

            // The stored expiry is in local time, while the answer gives seconds remaining.
            var stored = new BaseCollection { { "Id", user.Id }, { "TokenType", TokenType }, { "AppName", "" }, { "AccessToken", response.AccessToken }, { "RefreshToken", response.RefreshToken }, { "Scope", DBNull.Value }, { "ExpiryDate", expiry.ToLocalTime() } };
            DataManager tokens = new DataManager("ConfConnectionString", false);
            // Token does not go through Answer, so this exception is not turned into
            // AjaxErrorData.
            if (!tokens.ExecuteStored("pNet_InsertAspNetUserToken", stored))
                throw tokens.LastException;
            return Ok(response);
        }
    }
}
