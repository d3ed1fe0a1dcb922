using System.Threading.Tasks;

namespace OBRIVIA.Identity
{
    /// <summary>
    /// Issues bearer tokens for signed-in users by user name.
    /// </summary>
    public interface ITokenClaimsService
    {
        /// <summary>
        /// Retrieves a JWT token for the specified user.
        /// </summary>
        /// <param name="userName">The username of the user for whom the token is to be generated.</param>
        /// <returns>A JWT token as a string.</returns>
        Task<string> GetTokenAsync(string userName);
    }
}
