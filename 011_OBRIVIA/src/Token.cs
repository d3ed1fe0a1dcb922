using OBRIVIA.Exceptions;

namespace OBRIVIA
{
    /// <summary>
    /// Admin tokens for the Jalsalia services (sign, SMS, tickets). The callers hand over a key
    /// from the application settings, an account and three more values (user, password and the
    /// users server in Sign and Ticket; password, app id and app secret in Sms) and send the
    /// answer as their Authorization header. How the token is made from them is not in this code
    /// base: getAdminToken throws, so a Jalsalia job stops there.
    /// </summary>
    public class Token
    {
        public static string getAdminToken(string Key, string Account, string Value1, string Value2, string Value3)
        {
            throw new LocalizedException("The Jalsalia admin token is not in this code base.");
        }
    }
}
