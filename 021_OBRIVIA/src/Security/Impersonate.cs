/*
 * Runs a callback either as the current identity or, when the ImpersonateEnabled setting reads
 * "true" in any letter case, as a Windows account named in configuration. The public
 * startImpersonation reads user name, domain and password, rejects a blank user name or password,
 * and decrypts any value Encryption reports as encrypted. The private overload logs that account
 * on through LogonUser and runs the callback under the token, returning its result.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
    public class Impersonate
    {
        /// <summary>
        /// SetLastError lets the failure path read the Win32 error code; CharSet.Unicode selects
        /// the wide-character form of LogonUser.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(
        string lpszUsername,
        string lpszDomain,
        string lpszPassword,
        int dwLogonType,
        int dwLogonProvider,
        out Microsoft.Win32.SafeHandles.SafeAccessTokenHandle phToken);

        /// <summary>
        /// Interactive logon with the default provider, passed to LogonUser as the Win32 values
        /// these names carry.
        /// </summary>
        private int LOGON32_LOGON_INTERACTIVE = 2;
        private int LOGON32_PROVIDER_DEFAULT = 0;

        public object startImpersonation(Func<object> func)
        {
            if (Config.AppSettings["ImpersonateEnabled"].Value.ToLower() == "true")
            {
                string username = Config.AppSettings["ImpersonateUsername"].Value;
                string domain = Config.AppSettings["ImpersonateDomain"].Value;
                string password = Config.AppSettings["ImpersonatePassword"].Value;

                Encryption encryption = new Encryption();


                // Blank checks run on the raw settings before decryption; the domain is allowed to
                // be blank.
                if (Util.IsBlank(username))
                {
                    throw new ArgumentException("Setting ImpersonateUsername can't be blank with Impersonate enabled");
                }
                if (Util.IsBlank(password))
                {
                    throw new ArgumentException("Setting ImpersonatePassword can't be blank with Impersonate enabled");
                }

                if (encryption.IsEncrypted(username))
                {
                    username = encryption.DeCrypt(username);
                }
                if (encryption.IsEncrypted(domain))
                {
                    domain = encryption.DeCrypt(domain);
                }
                if (encryption.IsEncrypted(password))
                {
                    password = encryption.DeCrypt(password);
                }

                return this.startImpersonation(username, domain, password, func);
            }
            else
            {
                return func();
            }
        }

        private object startImpersonation(string userName, string domain, string password, Func<object> func)
        {
           
            Microsoft.Win32.SafeHandles.SafeAccessTokenHandle safeTokenHandle;
            // Call LogonUser to obtain a handle to an access token.
            bool returnValue = LogonUser(userName, domain, password,
           LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out safeTokenHandle);

            if (returnValue == false)
            {
                // A failed logon raises Win32Exception with the error code, so the callback never
                // runs.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            if (!returnValue)
                return null;

            object retVal = null;

            // RunImpersonated takes an action with no result, so the callback's return value is
            // carried out through retVal.
            WindowsIdentity.RunImpersonated(
                safeTokenHandle,
                () =>
                {
                    // All code in this block runs as the impersonated user
                    retVal = func();
                });

            // Subsequent code does not run as the impersonated user

            return retVal;
        }
    }
}
