/*
 * Exposes application-wide state as static members: a lazily created shared data collection, the
 * application version read once from the database, the configuration token of the current user,
 * cached skins and the application path. The ConfToken property resolves a username from the
 * ICurrent service, falls back to "guest" when the AllowGuest setting allows it, and reuses a
 * token kept in that user's session. If no token is stored, CreateConfToken builds one, runs any
 * configured after-login process and stores the result. GetPath and the interface member both go
 * through that same property.
 */
using System;

using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using Globals = OBRIVIA.norveRia.IGlobalVars;
using OBRIVIA.Caching;
using OBRIVIA.Environment;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using OBRIVIA.norveRia;

namespace OBRIVIA.Web
{
    public class GlobalVars : Globals
    {

        /// <summary>
        /// Created on first read of GlobalData and shared by every caller in the process until
        /// replaced through the setter.
        /// </summary>
        private static OBRIVIA.Utilities.General.BaseCollection _GlobalData = null;
        public static OBRIVIA.Utilities.General.BaseCollection GlobalData
        {
            get
            {
                if (_GlobalData == null)
                    _GlobalData = new OBRIVIA.Utilities.General.BaseCollection();
                return _GlobalData;
            }
            set
            {
                _GlobalData = value;
            }
        }

        /// <summary>
        /// Returns the current version of the application
        /// </summary>
        private static string _Version;
        public static string VersionStr
        {
            get
            {
                // The database is queried only while the cached string counts as blank, so a
                // non-blank result is fetched once and then reused.
                if(OBRIVIA.Utilities.General.Util.IsBlank(_Version))
                {
                    DataManager aDataManager = new DataManager();
                    _Version = aDataManager.GetValue("select dbo.fNet_GetCurrentVersion()").ToString();
                    aDataManager.Close();
                }
                return _Version;
            }
        }

        /// <summary>
        /// Parses VersionStr on every read; for example "3.2.1" gives Major 3, Minor 2, Build 1,
        /// and a string that does not parse makes this throw.
        /// </summary>
        public static Version Version
        {
            get {
                return new Version(VersionStr);
                }
        }


        public static ConfToken ConfToken
        {
            get
            {
                string aCurrentUsername;
                aCurrentUsername = ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).Username;
                // With no logged-in name, a guest token is used only when AllowGuest equals "true"
                // ignoring case, such as "True"; otherwise callers get null.
                if (OBRIVIA.Utilities.General.Util.IsBlank(aCurrentUsername))
                {
                    if (Config.AppSettings.Contains("AllowGuest") &&
                        Config.AppSettings["AllowGuest"].Value.ToString().ToLower() == "true")
                    {
                        aCurrentUsername = "guest";
                    }
                    else
                    {
                        return null;
                    }
                }

                ConfToken aConfToken;
                if (MySession.UserSession(aCurrentUsername).ContainsKey("ConfToken"))
                    aConfToken = (ConfToken)MySession.UserSession(aCurrentUsername)["ConfToken"];
                else
                    aConfToken = CreateConfToken(aCurrentUsername);
                return aConfToken;
            }
            set
            {
                MySession.AddItem("ConfToken", value);
            }
        }


        

        /// <summary>
        /// Explicit interface member that forwards to the static ConfToken; the dynamic cast defers
        /// the type check to run time.
        /// </summary>
        object Globals.ConfTokenInterface
        {
            get
            {
                return ConfToken;
            }
            set
            {
                ConfToken = (dynamic)value;
            }
        }


        public static bool IsLoggedIn
        {
            get
            {
                try
                {
                    // Any failure while resolving the ICurrent service or reading it is reported
                    // as not logged in.
                    return ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).IsLoggedIn;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static Skins Skins
        {
            get
            {
                var aUserConnectionCollection = new UserConnectionCollection("ConfConnectionString", "DataConnectionString");
                Skins aSkins;
                // Skins are built from the configuration connection and cached for two hours, so
                // later reads within that window return the cached instance.
                if (MyCache.GetItem("Skins") == null)
                {
                    aSkins = new Skins(aUserConnectionCollection.ConfConnString, aUserConnectionCollection.ConfConnDbType);
                    MyCache.AddItem("Skins", aSkins, new TimeSpan(2, 0, 0), false );
                }
                else
                    aSkins = (Skins)MyCache.GetItem("Skins");
                return aSkins;
            }
        }
        private static object CreateConfTokenLock = new object();
        public static ConfToken CreateConfToken(string userName)
        {
            ConfToken aConfToken;
            // Serializes token creation so concurrent callers do not run generation and the
            // after-login process at the same time.
            lock (CreateConfTokenLock)
            {
                aConfToken = ConfToken.GenerateConfToken(userName);

                if (Config.AppSettings.ContainsKey("AfterLoginProcess") && Util.IsBlank(Config.AppSettings["AfterLoginProcess"].Value) == false)
                {
                    var aProcessManger = new ProcessManager(Config.AppSettings["AfterLoginProcess"].Value, aConfToken);

                    // The process targets the sysUser row for this name, with single quotes
                    // doubled, so O'Neil becomes 'O''Neil' and a null name becomes an empty
                    // string.
                    var aEntityObject = new OBRIVIA.Objects.EntityObject("sysUser", "UserName='" + (userName ?? string.Empty).Replace("'", "''") + "'", aConfToken);
                    var aProcessHelper = aProcessManger.run(aEntityObject, true);
                    if (aProcessHelper.Success == false)
                    {
                        // A failed after-login process rethrows its exception, so the new token is
                        // neither stored in the session nor returned.
                        throw aProcessHelper.LastException;
                    }
                }
                if (MySession.HasSession)
                {
                    // Replaces any earlier token for this user; without a session the token is
                    // returned but not kept.
                    if (MySession.UserSession(userName).ContainsKey("ConfToken"))
                        MySession.UserSession(userName)["ConfToken"] = aConfToken;
                    else
                        MySession.UserSession(userName).Add("ConfToken", aConfToken);

                }
            }
            return aConfToken;
        }

        public static void SetConfToken(ConfToken aConfToken)
        {
            if (MySession.HasSession)
            {
                MySession.AddItem("ConfToken", aConfToken);
            }
        }

        public static string GetPath()
        {
            // A non-blank AppPath setting takes precedence over the path carried by the current
            // token.
            if (Config.AppSettings.Contains("AppPath") && OBRIVIA.Utilities.General.Util.IsBlank(Config.AppSettings["AppPath"].Value) == false)
                return Config.AppSettings["AppPath"].Value.ToString();
            return ConfToken.AppFullPath;
        }
    }
}
