/*
 * Decides whether a user may sign in by running three checks in a fixed order: the caller's remote
 * IP against a stored procedure, the lock flag from the user's configuration token, and the
 * license state read through ICurrent. The first check that fails ends the decision and yields its
 * LoginErrorCode and a message. The tuple (true, None, null) comes back only when all three pass.
 * The HTTP context accessor and the license source are injected once and reused on every call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using cyriMex.Identity;
using OBRIVIA.Data;
using OBRIVIA.Identity;
using OBRIVIA.Models.Identity;
using OBRIVIA.Utilities;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using OBRIVIA.Utilities.General;
using OBRIVIA.Configuration.Tokens;

namespace OBRIVIA.Identity
{
    public class ApplicationSignInPolicy: ISignInPolicy
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ICurrent _current;

        public ApplicationSignInPolicy(IHttpContextAccessor httpContextAccessor, ICurrent current)
        {
            _httpContextAccessor = httpContextAccessor;
            _current = current;
        }

        /// <summary>
        /// Returns Allowed, the reason code of the first failed check, and a message. IP and lock
        /// failures carry fixed English text, while a license failure carries the text built by
        /// CheckLoginSecurity.
        /// </summary>
        public async Task<(bool Allowed, LoginErrorCode Reason, string Message)> CanUserSignInAsync(ApplicationUser user)
        {
            // With no current HTTP context or no remote address, ip is null, and it is then sent
            // to the procedure as an empty string.
            string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
            if (!await CheckIPFromUserAsync(user.UserName, ip))
            {
                return (false, LoginErrorCode.IpNotAllowed, "This IP is not allowed to log in.");
            }
            
            ConfToken globals = GlobalVars.CreateConfToken(user.UserName);
            if (globals.UserSecurity.IsLocked)
            {
                return (false, LoginErrorCode.UserLocked, "The user is currently locked.");
            }

            if (!CheckLoginSecurity(user, out string reason))
            {
                return (false, LoginErrorCode.NotLicensed, reason);
            }

            return (true, LoginErrorCode.None, null);
        }

        /// <summary>
        /// Runs pNet_CheckUserIP synchronously and wraps the answer in a completed task. Sign-in is
        /// refused when the connected call returns no data, or returns data with zero rows.
        /// </summary>
        private Task<bool> CheckIPFromUserAsync(string username, string ipAddress)
        {
            DataManager con = null;

            try
            {
                con = new("ConfConnectionString", false);
                DataTable res = new();
                BaseCollection args = new() { { "UserName", username }, { "IP", ipAddress ?? "" } };
                bool isConnected = false;

                bool haveData = con.ExecuteStoredResult("pNet_CheckUserIP", args, ref res, ref isConnected);

                if (!haveData && isConnected)
                {
                    return Task.FromResult(false);
                }

                if (haveData && isConnected && res.Rows.Count == 0)
                {
                    return Task.FromResult(false);
                }

                return Task.FromResult(true);
            }
            finally
            {
                // Closes the connection on every path, including when the procedure call throws.
                con?.Close();
            }
        }

        /// <summary>
        /// Fails only when licensing is on, the license is not valid, and the user name is not
        /// admin in any letter case, so admin can still log in to refresh the license. A validation
        /// message containing " err cod " is reported as a license server connection error, and any
        /// other message as an invalid license.
        /// </summary>
        private bool CheckLoginSecurity(ApplicationUser user, out string reason)
        {
            reason = "";
            string sMessageError = "";

            if (Convert.ToBoolean(_current.LGetValue("islicensed"))
                && !Convert.ToBoolean(_current.LGetValue("isValid", ref sMessageError))
                && (user?.UserName?.ToLower() != "admin"))
            {
                if (sMessageError.ToLower().Contains(" err cod "))
                {
                    reason = $"Error connection license server. Please use admin user to refresh connection.{System.Environment.NewLine}{System.Environment.NewLine}Error data:{System.Environment.NewLine}{sMessageError}{System.Environment.NewLine}";
                }
                else
                {
                    reason = $"Invalid license.{System.Environment.NewLine}{sMessageError}{System.Environment.NewLine}Please contact with system administrator.";
                }

                return false;
            }            

            return true;
        }
    }
}
