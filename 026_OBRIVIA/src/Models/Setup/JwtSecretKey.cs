/*
 * Holds one nullable secret key string for JWT settings.
 */
namespace OBRIVIA.Models.Setup
{
    public class JwtSecretKey
    {
        public string? SecretKey { get; set; }
    }
}
