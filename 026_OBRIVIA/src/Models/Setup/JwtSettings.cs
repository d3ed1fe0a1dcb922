/*
 * Holds the JWT secret key as a string, empty by default.
 */
namespace OBRIVIA.Models.Setup
{
    public class JwtSettings
    {
		public string SecretKey { get; set; } = "";
	}
}
