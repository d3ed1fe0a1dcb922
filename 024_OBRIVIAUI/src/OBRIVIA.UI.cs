/*
 * Static entry points that a UI layer calls to run process chains, read process configuration,
 * change security settings and keep per-user storage. Process and Security read the shared
 * GlobalVars.ConfToken for configuration and the current user, while Storage takes its ConfToken
 * as a parameter. Most methods log failures through Sentinel and rethrow them wrapped in
 * LocalizedException. Security instead rethrows access denials as UnauthorizedAccessException, so
 * callers can tell a permission failure from any other error.
 */
#region "Imports"

#region "System"

using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;

#endregion

#region "obrivia.ns.net"

using OBRIVIA.Objects.Settings;
using OBRIVIA.Localization;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.Processing;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

#endregion
#endregion

namespace OBRIVIA.UI
{
    public class Process
    {
        /// <summary>
        /// Null objectWhere and objectName are turned into empty strings. When objectName is blank,
        /// no entity is built and the chain runs with a null object. Otherwise the object's
        /// configuration decides whether a collection or a single object is loaded with the
        /// objectWhere filter.
        /// </summary>
        public static ProcessManager.ProcessHelper ExecProcessChain(string processName, string objectName, string objectWhere, KeyValuePairs[] processParams, string lastProcessName = null)
        {
            if (objectWhere == null)
            {
                objectWhere = "";
            }
            if (objectName == null)
            {
                objectName = "";
            }

            ProcessManager processManager = new ProcessManager(processName, GlobalVars.ConfToken);

            IEntity @object = null;

            if (!Util.IsBlank(objectName))
            {
                // See if we are calling an object or collection
                if (objectName?.Length > 0 && GlobalVars.ConfToken.ObjectsConfiguration[objectName].IsCollection)
                    @object = new EntityCollection(objectName, objectWhere, GlobalVars.ConfToken);
                else
                    @object = new EntityObject(objectName, objectWhere, GlobalVars.ConfToken);
            }

            return processManager.runProcessChain(@object, processParams, lastProcessName, false, true);

        }


        /// <summary>
        /// A ProcessManager is built only to read its Config. Any failure, such as an unknown
        /// process name, is logged as High severity and rethrown wrapped.
        /// </summary>
        public static ProcessConfig GetProcessInfoByName(string processName)
        {
            try
            {
                return new ProcessManager(processName, GlobalVars.ConfToken).Config;
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.High, "ProcessController.getProcessInfoByName", "", "", "ConfConnectionString", processName, GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId);
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// The inner exception's message is preferred when it adds something new. For example, an
        /// outer "Process failed" wrapping an inner "Timeout" returns "Timeout". With no inner
        /// exception, or an identical message, the translated generic text with processName filled
        /// in is returned.
        /// </summary>
        public static string GetMessageException(string processName, Exception ex)
        {
            Translator translator = new Translator();
            string text = "";
            if (ex.InnerException != null && ex.InnerException.Message != ex.Message)
            {
                text = ex.InnerException.Message;
            }
            else
            {
                text = string.Format(translator.Translate("Error in Process execProcessByName {0}", eTranslation_Areas.Api), processName);
            }

            return text;
        }
    }
    public class Security
    {
        public static bool SetSecurity(string SecurityType, string SecurityKey, string SecurityKey2, string SecurityItem, string SecurityItemValue, string SecurityId, string SecurityKey3)
        {
            try
            {
                // The admin check sits inside the try, so a denied call is logged too before it is
                // rethrown.
                if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator)
                    throw new UnauthorizedAccessException("You do not have permissions to change security");

                return GlobalVars.ConfToken.UserSecurity.SetSecurity(SecurityType, SecurityKey, SecurityKey2, SecurityItem, SecurityItemValue, SecurityId, SecurityKey3);
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Medium, "SecurityController", "", "", "ConfConnectionString", "SetSecurity", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("SecurityType {0} SecurityKey {1} SecurityKey2 {2}", SecurityType, SecurityKey, SecurityKey2));
                // The exact runtime type name is compared, so only UnauthorizedAccessException
                // itself is passed back as a denial. A fresh instance carries the same message,
                // and a subclass would be wrapped like any other error.
                if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
                {
                    throw new UnauthorizedAccessException(ex.Message);
                }

                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Builds a WHERE-clause fragment that matches one row of object SecurityType by its key
        /// fields, pairing each given value with the object's key names in the order they are
        /// listed. The number of keys used comes from which arguments are filled. Only the first
        /// key is used when SecurityKey2 is empty, even if SecurityKey3 is set. If the object has
        /// fewer key fields than values supplied, the index throws, and the error is logged and
        /// wrapped.
        /// </summary>
        public static string GetObjectKey(string SecurityType, string SecurityKey, string SecurityKey2, string SecurityKey3)
        {
            try
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator)
                    throw new UnauthorizedAccessException("You do not have permissions to edit security");

                // An unknown object name is reported as an access denial, not a general error, so
                // it reaches the caller as UnauthorizedAccessException.
                if (!GlobalVars.ConfToken.ObjectsConfiguration.Objects().Contains(SecurityType))
                {
                    throw new UnauthorizedAccessException(string.Format("{0} does not exist as an object", SecurityType));
                }
                ObjectSettings objectSettings;
                objectSettings = GlobalVars.ConfToken.ObjectsConfiguration.Objects(SecurityType);
                string result = "";
                if (string.IsNullOrEmpty(SecurityKey2))
                {
                    result += string.Format(" {0} ='{1}'", ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[0], EscapeSqlValue(SecurityKey));
                }
                else if (string.IsNullOrEmpty(SecurityKey3))
                {
                    // Example: object keys OrderId and LineNo, SecurityKey "A'1" and SecurityKey2
                    // "3" give " OrderId ='A''1' AND LineNo ='3'". The result starts with a space
                    // so it can be appended after WHERE.
                    result += string.Format(" {0} ='{1}' AND {2} ='{3}'", ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[0], EscapeSqlValue(SecurityKey), ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[1], EscapeSqlValue(SecurityKey2));
                }
                else
                {
                    result += string.Format(" {0} ='{1}' AND {2} ='{3}' AND {4} ='{5}'", ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[0], EscapeSqlValue(SecurityKey), ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[1], EscapeSqlValue(SecurityKey2), ((Dictionary<string, FieldSettings>)objectSettings.Keys).Keys.ToList()[2], EscapeSqlValue(SecurityKey3));
                }

                return result;
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Medium, "SecurityController", "", "", "ConfConnectionString", "getObjectKey", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, string.Format("SecurityType {0} SecurityKey {1} SecurityKey2 {2}", SecurityType, SecurityKey, SecurityKey2));
                if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
                {
                    throw new UnauthorizedAccessException(ex.Message);
                }

                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted literal, for example
        /// O'Brien becomes O''Brien. Null is returned unchanged, and string.Format then renders it
        /// as an empty literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }

    public class Storage
    {
        /// <summary>
        /// A null Properties array counts as nothing to save and returns true without touching the
        /// database. A null token returns false. Otherwise all pairs go in one stored-procedure
        /// call, scoped to the user and the active interface.
        /// </summary>
        public static bool Save(KeyValuePairs[] Properties, ConfToken confToken)
        {
            if (Properties == null)
                return true;

            if (confToken == null)
            {
                return false;
            }

            DataManager dataManager = null;
            try
            {
                BaseCollection baseCollection = new BaseCollection();
                dataManager = new DataManager("ConfConnectionString");

                baseCollection.Add("UserId", confToken.UserSecurity.UserId);
                baseCollection.Add("InterfaceName", confToken.UserSecurity.Profile.ActiveInterface().InterfaceName);
                // The key/value array is converted to a DataTable so it can be passed to the
                // procedure as a single parameter.
                baseCollection.Add("Properties", SQLUtilities.ArrayToDatatable(Properties));

                if (dataManager.ExecuteStored("pNet_StorageSave", baseCollection))
                {
                    return true;
                }

                // When the procedure reports failure, the data manager's recorded exception is
                // thrown, so it reaches the same logging and wrapping as any other error.
                throw dataManager.LastException;
            }
            catch (Exception ex)
            {
                Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Low, "StorageController", "", "", "ConfConnectionString", "Save", confToken.UserSecurity.UserName, confToken.UserSecurity.UserId);
                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                // The connection is closed on every path, including the early return after success
                // and a thrown error.
                if (dataManager != null)
                {
                    dataManager.Close();
                }
            }
        }

        /// <summary>
        /// Loads the rows that pNet_StorageLoad returns for the current user and active interface,
        /// turning each row into a BaseCollection. Unlike Save, a null token is not checked up
        /// front. It fails inside the try when the user is read, and the error is then wrapped
        /// without being logged.
        /// </summary>
        public static List<BaseCollection> Load(ConfToken confToken)
        {
            DataManager dataManager = null;
            BaseCollection baseCollection = new BaseCollection();
            DataTable data = new DataTable();
            try
            {
                dataManager = new DataManager("ConfConnectionString");

                baseCollection.Add("UserId", confToken.UserSecurity.UserId);
                baseCollection.Add("InterfaceName", confToken.UserSecurity.Profile.ActiveInterface().InterfaceName);

                if (dataManager.ExecuteStoredResult("pNet_StorageLoad", baseCollection, ref data))
                {
                    return SQLUtilities.DataTableToList(data, confToken, false);
                }

                throw dataManager.LastException;
            }
            catch (Exception ex)
            {
                if (confToken != null)
                {
                    Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Low, "StorageController", "", "", "ConfConnectionString", "Load", confToken.UserSecurity.UserName, confToken.UserSecurity.UserId);
                }

                throw new LocalizedException(ex, LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                if (dataManager != null)
                {
                    dataManager.Close();
                }
            }
        }
    }
}
