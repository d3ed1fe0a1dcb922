/*
 * Builds and holds a per-user configuration token that bundles the user's security configuration,
 * environment settings and the shared system object settings, and maps application, mail, image
 * and document paths. GenerateConfToken is the usual entry point. It names the two
 * connection-string settings, takes the object settings from a two-hour cache entry (building them
 * on a miss) and passes everything to the three-argument constructor. That constructor builds the
 * security config before the environment settings, which need it, then attaches a SQL
 * session-context batch carrying the user name to the configuration connection. The path helpers
 * resolve an ICurrent service on each call and, for file paths, consult AppSettings entries before
 * falling back to the front-end mapping.
 */
using OBRIVIA.Data;
using OBRIVIA.Caching;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Security;
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Web;

namespace OBRIVIA.Configuration.Tokens
{
    [Serializable]
    public class ConfToken : MarshalByRefObject, ISerializable
    {
        #region Attributes
        private SystemObjectSettings _ObjectSettings;

        private UserSecurityConfig _UserSecurityConfig;

        /// <summary>
        /// Separate static locks, so token building is serialized across threads while the settings
        /// cache check can still be entered on its own by other callers.
        /// </summary>
        private static object GenerateConfTokenLock = new object();
        private static object GenerateSystemObjectSettingsLock = new object();

        private EnvironmentSettings _EnvironmentSettings;
        #endregion

        #region Constructors
        public ConfToken()
        {
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Any failure while building the connection collection, the settings or the token is
        /// rethrown as a LocalizedException that carries the user name as its format argument.
        /// </summary>
        public static ConfToken GenerateConfToken(String UserName)
        {
            lock (GenerateConfTokenLock)
            {
                try
                {
                    UserConnectionCollection connString = new UserConnectionCollection("ConfConnectionString", "DataConnectionString");
                    SystemObjectSettings objSettings = GenerateSystemObjectSettings(connString);
                    return new ConfToken(connString, UserName, objSettings);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error Building Conftoken for user {0}", new string[] { UserName });
                }
            }
        }

        /// <summary>
        /// The cache is checked before the connection strings are used, so on a hit the cached
        /// instance is returned whatever cnnStrings was passed. The lock keeps two concurrent
        /// misses from both building and adding an instance.
        /// </summary>
        public static SystemObjectSettings GenerateSystemObjectSettings(UserConnectionCollection cnnStrings = null)
        {
            lock (GenerateSystemObjectSettingsLock)
            {
                // A missing or blank argument falls back to the same two setting names that
                // GenerateConfToken uses.
                if (Utilities.General.Util.IsBlank(cnnStrings))
                {
                    cnnStrings = new UserConnectionCollection("ConfConnectionString", "DataConnectionString");
                }
                SystemObjectSettings objSettings;
                if (Caching.MyCache.GetItem("SystemObjectSettings") == null)
                {
                    objSettings = new SystemObjectSettings(cnnStrings.ConfConnString, cnnStrings.ConfConnDbType, false);
                    // Cached for two hours under a fixed key shared by all users, so every token
                    // built in that window shares one SystemObjectSettings instance.
                    Caching.MyCache.AddItem("SystemObjectSettings", objSettings, new TimeSpan(2, 0, 0), true);
                }
                else
                {
                    objSettings = (SystemObjectSettings)Caching.MyCache.GetItem("SystemObjectSettings");
                }
                return objSettings;
            }
        }
        #endregion

        #region Main Constructor
        /// <summary>
        /// Builds its own SystemObjectSettings from the configuration connection rather than taking
        /// the cached one from GenerateSystemObjectSettings.
        /// </summary>
        public ConfToken(UserConnectionCollection cnnStrings, String userName)
            : this(cnnStrings, userName, new SystemObjectSettings(cnnStrings.ConfConnString, cnnStrings.ConfConnDbType, false))
        {
        }
        public ConfToken(UserConnectionCollection cnnStrings, String userName, SystemObjectSettings sysObjectSettings)
        {
            try
            {
                // Must come first, because EnvironmentSettings takes it as an argument and the SQL
                // context step below reaches the connection strings through UserSecurity.
                _UserSecurityConfig = new UserSecurityConfig(cnnStrings, userName);
                _ObjectSettings = sysObjectSettings;
                _EnvironmentSettings = new EnvironmentSettings(cnnStrings.ConfConnString, cnnStrings.ConfConnDbType, _UserSecurityConfig);
                ArrayList context = new ArrayList();
                // Doubles each single quote so the name stays inside the N'...' literal, for
                // example d'x becomes d''x.
                string safeUserName = userName == null ? null : userName.Replace("'", "''");
                // The batch casts the name to varbinary(128) and stores it under the session key
                // flx-username through sp_set_session_context.
                context.Add("declare @username varbinary(128); set @username = cast(N'" + safeUserName + "' as varbinary(128));EXEC sp_set_session_context 'flx-username', @username;");
                // Replaces whatever SQL context the configuration connection entry held before
                // with this one-item list.
                UserSecurity.ConnectionStrings["ConfConnectionString"].SQLContext = context;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error In conftoken New", LocalizedException.SeverityTypes.Critical, null);
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes only the three backing fields. The key names must match those read in the
        /// protected constructor below.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("UserSecurityConfig", _UserSecurityConfig);
            info.AddValue("EnvironmentSettings", _EnvironmentSettings);
            info.AddValue("ObjectSettings", _ObjectSettings);
        }
        protected ConfToken(SerializationInfo info, StreamingContext context)
        {
            _UserSecurityConfig = (UserSecurityConfig)info.GetValue("UserSecurityConfig", typeof(UserSecurityConfig));
            _EnvironmentSettings = (EnvironmentSettings)info.GetValue("EnvironmentSettings", typeof(EnvironmentSettings));
            _ObjectSettings = (SystemObjectSettings)info.GetValue("ObjectSettings", typeof(SystemObjectSettings));
        }
        /// <summary>
        /// System.Text.Json serializes the public readable properties, so getters such as AppPath,
        /// AppFullPath and InactiveObjOn run during this call.
        /// </summary>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Delegates through UserSecurity, so both connection properties read whatever connection
        /// collection the security config was built with.
        /// </summary>
        public String ConfConnString
        {
            get { return UserSecurity.ConnectionStrings.ConfConnString; }
        }

        public eDBType ConfDBType
        {
            get { return UserSecurity.ConnectionStrings.ConfConnDbType; }
        }
        public UserSecurityConfig UserSecurity
        {
            get { return _UserSecurityConfig; }
        }

        public SystemObjectSettings ObjectsConfiguration
        {
            get { return _ObjectSettings; }
            set { _ObjectSettings = value; }
        }

        public EnvironmentSettings EnvironmentSettings
        {
            get { return _EnvironmentSettings; }
        }

        /// <summary>
        /// Reads through _ObjectSettings, so it depends on ObjectsConfiguration being non-null.
        /// </summary>
        public Boolean InactiveObjOn { get { return _ObjectSettings.InactiveObjOn; } }
        #endregion
        #region Path
        public String AppPath
        {
            // Looks up the ICurrent service on every access instead of holding it in a field.
            get { return ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).AppPath; }
        }

        public String AppFullPath
        {
            get { return ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).AppFullPath; }

        }
        /// <summary>
        /// Replaces every tilde, not only a leading one. For example, with AppPath "/app",
        /// "~/img/a.png" becomes "/app/img/a.png". RelativeUrl must not be null.
        /// </summary>
        public String ResolveUrl(string RelativeUrl)
        {
            if (RelativeUrl.Contains("~"))
            {
                return RelativeUrl.Replace("~", AppPath);
            }
            return RelativeUrl;
        }

        public String ResolveUrlFullPath(string RelativeUrl)
        {
            if (RelativeUrl.Contains("~"))
            {
                return RelativeUrl.Replace("~", AppFullPath);
            }
            return RelativeUrl;
        }

        public String MapFrontPath(string relativePath)
        {
            return ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).MapFrontPath(relativePath);
        }

        public String MapBackPath(string relativePath)
        {
            return ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).MapBackPath(relativePath);
        }

        public String MapMailPath(String RelativePath)
        {
            // The mapped path is passed through ParseDefaultVars from the user's security config.
            // The image and document variants below differ only in the setting name.
            return _UserSecurityConfig.ParseDefaultVars(MapFilePath(RelativePath, "MailPath"));
        }

        public String MapImagePath(String RelativePath)
        {
            return _UserSecurityConfig.ParseDefaultVars(MapFilePath(RelativePath, "ImagePath"));
        }

        public String MapDocumentPath(String RelativePath)
        {
            return _UserSecurityConfig.ParseDefaultVars(MapFilePath(RelativePath, "DocumentPath"));
        }

        /// <summary>
        /// Uses the named AppSettings entry only when it exists and is non-blank; otherwise it
        /// falls back to MapFrontPath. Paths without a tilde come back unchanged even when the
        /// setting exists.
        /// </summary>
        public String MapFilePath(String RelativePath, String SettingsName)
        {
            if (Config.AppSettings.Contains(SettingsName) && !Utilities.General.Util.IsBlank(Config.AppSettings[SettingsName].Value))
            {
                if (RelativePath.Contains("~"))
                {
                    // Normalizes the setting to backslashes and drops trailing backslashes. For
                    // example, with the setting "D:/files/mail/" and RelativePath "~/a/b.txt",
                    // path becomes "D:\files\mail" and the result is "D:\files\mail\a\b.txt".
                    String path = Config.AppSettings[SettingsName].Value.Replace("/", "\\").Trim();
                    if (path.EndsWith(@"\"))
                    {
                        path = path.TrimEnd('\\');
                    }
                    path = path.Replace(RelativePath.Replace("/", "\\"), path);
                    RelativePath = RelativePath.Replace("/", "\\").Replace("~", path);
                    return RelativePath;
                }
                else
                {
                    return RelativePath;
                }
            }
            else
            {
                return MapFrontPath(RelativePath);
            }
        }
        #endregion
    }
}
