/*
 * Decides whether a user may sign in, returning reason and message.
 */
using System.Threading.Tasks;

namespace OBRIVIA.Models.Identity
{
    public interface ISignInPolicy
    {
        Task<(bool Allowed, LoginErrorCode Reason, string Message)> CanUserSignInAsync(cyriMex.Identity.ApplicationUser user);
    }
}
