/*
 * Names four authentication contexts: login, auth, forgot and register.
 */
namespace OBRIVIA.Models.Identity
{
    public enum AuthContext
    {
        Login,
        Auth,
        Forgot,
        Register,
    }
}
