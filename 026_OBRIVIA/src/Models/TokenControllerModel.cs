/*
 * Nested shapes for token exchange: the incoming token request, an error reply, the token reply, a
 * bare token pair, and a stored token row per user and app.
 */
using System;
using System.Web;
using System.Security.Claims;
using IMM = Microsoft.IdentityModel.Tokens;
using JWT = System.IdentityModel.Tokens.Jwt;

namespace OBRIVIA.Models
{
	public class TokenControllerModel
	{
		public class TokenRequest
		{
		    /// <summary>
		    /// grant_type and refresh_token keep their snake-case spelling, and matching by name
		    /// depends on that exact spelling.
		    /// </summary>
		    public string grant_type { get; set; }
		    public string refresh_token { get; set; }
		    public string Username { get; set; }
		    public string Password { get; set; }
		}

		public class ErrorResponse
		{
		    public string Error { get; set; }
		    public string Message { get; set; }
		    public string Details { get; set; }
		}
        
		public class TokenResponse
		{
		    public string AccessToken { get; set; }
		    public string TokenType { get; set; }
		    /// <summary>
		    /// Unlike the stored row's nullable DateTime, the reply gives ExpiryDate as an int.
		    /// </summary>
		    public int ExpiryDate { get; set; }
		    public string RefreshToken { get; set; }
		}
        
		public class Tokens
		{
		    public string AccessToken { get; set; }
		    public string RefreshToken { get; set; }
		}
     
		/// <summary>
		/// One stored token record: it ties access and refresh tokens to a user, scope and app
		/// name, with nullable expiry and insert times.
		/// </summary>
		public class AspNetUsers_Token
		{
		    public string UserId { get; set; }
		    public string TokenType { get; set; }
		    public string AccessToken { get; set; }
		    public string RefreshToken { get; set; }
		    public string RefreshData { get; set; }
		    public string Scope { get; set; }
		    public string AppName { get; set; }
		    public DateTime? ExpiryDate { get; set; }
		    public DateTime? InsertedDate { get; set; }
		}
		}
}
