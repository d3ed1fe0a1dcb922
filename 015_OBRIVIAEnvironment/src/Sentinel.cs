using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using OBRIVIA.Data;
using OBRIVIA.galriTia;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// Handles error logging activity 
    /// </summary>
    public class Sentinel
    {
        #region "Enums"
        /// <summary>
        /// eErrorLogType enum translates error logging type codes into text and viceversa
        /// </summary>
        public enum errorLogType { none = -1, simple = 0, Detailed = 1 }

        /// <summary>
        /// Values are stored as integers in the error log, so changing them changes what existing
        /// rows mean.
        /// </summary>
        public enum eErrorSeverity
        {
            /// <summary>
            /// Use a low value for a small error encountered that presents no big damage to the application and the user.
            /// </summary>
            Low = 0,
            /// <summary>
            /// Use a high value for a  error encountered that may represent an important data loss or that may affect the application.
            /// </summary>
            High = 1,
            /// <summary>
            /// Use critical value for errors encountered that will prevent the completion of a process.
            ///  e.g., the application cannot connect to a database.
            /// </summary>
            Critical = 2,
            Medium = 3,
            Warning = 4,
            Error = 5,
            Debug = 6,
            Information = 7,
            Exception = 8,
            BlackList = 9,
            GreyList = 10
        }

        /// <summary>
        /// Where the logged error was raised; stored as an integer in the error log.
        /// </summary>
        public enum eErrorLevel { Blacklist, DataAccess, ProcessExecution, WebController }

        #endregion

        public static void logBlackListErrors(string ActionName, IDictionary<string, object> ActionParameters, eErrorSeverity Severity, string UserName, string UserId, string MoreInfo)
        { 
            // The blacklist path bypasses the SentinelLevel check and always reaches logError.
            // ActionType OTHER is no specific CRUD action.
            logError(new Exception("Malicious request detected"), Severity, eErrorLevel.Blacklist, ActionName, ActionParameters, "", "", "", UserName, UserId, eDBAction.OTHER, "666", MoreInfo);
        }
        
        /// <summary>
        /// Logs into the configuration database an error associated with a DataObject.
        /// </summary>
        /// <param name="exc">Exception to be logged</param>
        /// <param name="Severity">Severity of the error</param>
        /// <param name="typeCode">Type of error</param>
        /// <param name="ActionType">CRUD Action trying to be run against the object</param>
        /// <param name="ObjectName">Object Name</param>
        /// <param name="ObjectWhere">Clause that identifies the filter applied to load the object</param>
        /// <param name="ConnStringId">Connection string associated with the Object</param>
        /// <param name="ProcessName">Process Name</param>
        /// <param name="UserName">Use associated with the Exception</param>
        /// <param name="UserId">Use Id associated with the Exception</param>
        /// <param name="MoreInfo">Additional information about the error</param>
        
        public static void logObjectErrors(Exception exc, eErrorSeverity Severity, int typeCode, eDBAction ActionType, string ObjectName, string ObjectWhere, string ConnStringId, string ProcessName, string UserName, string UserId,string MoreInfo="")
        {
            try
            {
                errorLogType err = errorLogType.Detailed;
                // A typeCode that is not a defined errorLogType value falls back to Detailed. For
                // example, 1 gives Detailed, 0 gives simple, and 7 gives Detailed.
                if (Enum.GetName(typeof(errorLogType), typeCode) != null) { err = (errorLogType)Enum.Parse(typeof(errorLogType), typeCode.ToString()); }
                
                // This logs only when bit 1 or bit 2 of SentinelLevel is set.
                if (Util.ConvertToBoolean(Util.SentinelLevel & 3))
                {
                    switch (err)
                    {
                        case errorLogType.simple:
                            // Simple logging drops the filter and extra info; they may hold data
                            // values.
                            ObjectWhere = "";
                            MoreInfo = "";
                            break;
                        case errorLogType.none:
                            return;
                    }
                    if (ObjectName == null) { ObjectName = ""; }
                    if (ProcessName == null) { ProcessName = ""; }
                    if (UserName == null) { UserName = ""; }
                    if (UserId == null) { UserId = ""; }
                    logError(exc, Severity, eErrorLevel.DataAccess, ProcessName, null, ObjectName, ObjectWhere, ConnStringId, UserName, UserId, ActionType, "", MoreInfo);
                }
            }
            catch (Exception e)
            {
                throw new LocalizedException(e, "Error Logging error for object {0}", ObjectName);
            }
        }
        /// <summary>
        /// Logs into the configuration database an error associated with a Process.
        /// </summary>
        /// <param name="exc">Exception to be logged</param>
        /// <param name="Severity">Severity of the error</param>
        /// <param name="typeCode">Type of error</param>
        /// <param name="ProcessName">Name of the process generating the error</param>
        /// <param name="ProcessParams">Params associated with the Process</param>
        /// <param name="ObjectName">Name of the DataObject associated to the error</param>
        /// <param name="ObjectWhere">Filter used to load the DataObject</param>
        /// <param name="ConnStringId">connectionstring id associated with the Dataobject</param>
        /// <param name="UserName">Use associated with the error</param>
        /// <param name="UserId">User id associated with the error</param>
        /// <param name="MoreInfo">Additional information about the error</param>
        public static void logProcessErrors(Exception exc, eErrorSeverity Severity, int typeCode, string ProcessName, BaseCollection ProcessParams, string ObjectName, string ObjectWhere, string ConnStringId, string UserName, string UserId ,string MoreInfo="")
        {
            try
            {
                errorLogType err = errorLogType.Detailed;
                if (Enum.GetName(typeof(errorLogType), typeCode) != null) { err = (errorLogType)Enum.Parse(typeof(errorLogType), typeCode.ToString()); }
                
                // Process errors log only when bit 4 of SentinelLevel is set.
                if (Util.ConvertToBoolean(Util.SentinelLevel & 4))
                {
                    switch (err)
                    {
                        case errorLogType.simple:
                            ObjectWhere = "";
                            ProcessParams = null;
                            MoreInfo = "";
                            break;
                        case errorLogType.none:
                            return;
                            
                    }
                    if (ObjectName == null) { ObjectName = ""; }
                    if (ProcessName == null) { ProcessName = ""; }
                    if (UserName == null) { UserName = ""; }
                    if (UserId == null) { UserId = ""; }
                    
                    logError(exc, Severity, eErrorLevel.ProcessExecution, ProcessName, ProcessParams, ObjectName, ObjectWhere, ConnStringId, UserName, UserId, eDBAction.OTHER, "", MoreInfo);
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Logs into the configuration database an error associated with a WebController.
        /// </summary>
        /// <param name="exc">Exception to be logged</param>
        /// <param name="Severity">Severity of the error</param>
        /// <param name="ControllerName">Name of the controller generating the error</param>
        /// <param name="ObjectName">Name of the DataObject associated to the error</param>
        /// <param name="ObjectWhere">Filter used to load the DataObject</param>
        /// <param name="ConnStringId">connectionstring id associated with the Dataobject</param>
        /// <param name="ProcessName">Name of the process generating the error</param>
        /// <param name="UserName">Use associated with the error</param>
        /// <param name="UserId">User id associated with the error</param>
        /// <param name="MoreInfo">Additional information about the error</param>
        public static void logControllerErrors(Exception exc ,eErrorSeverity Severity, string ControllerName, string ObjectName, string ObjectWhere, string ConnStringId, string ProcessName, string UserName, string UserId, string MoreInfo="")
        {
            try
            {
                // The mask 5 is bits 1 and 4, so controller errors are logged when either the
                // data-access or the process flag is on.
                if (Util.ConvertToBoolean(Util.SentinelLevel & 5))
                {
                    logError(exc, Severity, eErrorLevel.WebController, ProcessName, null, ObjectName, ObjectWhere, ConnStringId, UserName, UserId, eDBAction.OTHER, "", MoreInfo);
                }
            }
            catch (Exception e)
            {             
                throw new LocalizedException(e, "Error Logging error for Controller {0}", ControllerName );
            }
        }
        /// <summary>
        /// Logs into the configuration database an error exception.
        /// </summary>
        /// <param name="UserName">User name associated with the error</param>
        /// <param name="UserId">User Id associated with the error</param>
        /// <param name="exc">Exception to be logged</param>
        /// <param name="Severity">Severity of the error</param>
        /// <param name="ErrorLevel">ErrorLevel</param>
        /// <param name="ProcessName">Name of the process generating the error</param>
        /// <param name="ProcessParams">Params associated with the Process</param>
        /// <param name="ObjectName">Name of the DataObject associated to the error</param>
        /// <param name="ObjectWhere">Filter used to load the DataObject</param>
        /// <param name="ConnStringId">connectionstring id associated with the Dataobject</param>
        /// <param name="ActionType">CRUD Action trying to be performed, 
        /// this parameter is only used in DataObjects, POST and PUT actions.</param>
        /// <param name="Errorcode">manual error code assgined to the error.</param>
        private static void logError(Exception exc, eErrorSeverity Severity, eErrorLevel ErrorLevel, string ProcessName, IDictionary<string,object> ProcessParams, string ObjectName, string ObjectWhere, string ConnStringId, string UserName, string UserId , eDBAction ActionType, string Errorcode, string MoreInfo)
        {
            // A null exception or a disabled sentinel logs nothing.
            if (exc != null && Util.SentinelEnabled)
            {
                DataManager db = new DataManager("ConfConnectionString", false,null, null, null);
                BaseCollection lParams = new BaseCollection();
                StringBuilder parameters = new StringBuilder();

                try
                {
                    if (ProcessParams != null && ProcessParams.Count > 0)
                    {
                        string template = "@{0} = {1}";
                        // Each parameter becomes one line in the form "@Name = Value".
                        foreach (KeyValuePair<string, object> item in ProcessParams)
                        {
                            parameters.AppendLine(string.Format(template, item.Key, item.Value));
                        }
                    }
                    lParams.Add("Id", DBNull.Value);
                    lParams.Add("UserId", UserId);
                    lParams.Add("ErrorLevel", (int)ErrorLevel);
                    lParams.Add("ErrorMessage", exc.Message);
                    lParams.Add("ErrorStack", Util.ReadInnerExceptions(exc));
                    // Only if an App error is added 
                    if (!Util.IsBlank(Errorcode)) { lParams.Add("ErrorCode", Errorcode); }
                    lParams.Add("ErrorSeverity", (int)Severity);
                    if (!Util.IsBlank(ObjectName)) { lParams.Add("ObjectName", ObjectName); }
                    if (!Util.IsBlank(ObjectWhere)) { lParams.Add("ObjectKey", ObjectWhere); }
                    lParams.Add("ActionType", ActionType);
                    if (!Util.IsBlank(ProcessName)) { lParams.Add("ProcessName", ProcessName); }
                    if (!Util.IsBlank(parameters)) { lParams.Add("ProcessParams", parameters.ToString()); }
                    if (!Util.IsBlank(ConnStringId)) { lParams.Add("ConnStringId", ConnStringId); }
                    lParams.Add("UserName", UserName);
                    // This assumes an ICurrent service is registered; a null result would throw
                    // when reading the browser details.
                    ICurrent currentObj = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
                    lParams.Add("Browser", currentObj.UserBrowser);
                    lParams.Add("BrowserVersion", currentObj.UserVersion);
                    if (!Util.IsBlank(MoreInfo)) { lParams.Add("MoreInfo", MoreInfo); }
                    lParams.Add("IP", currentObj.UserIp);
                    // CausesLockout starts as false and is read back after the call, on the
                    // expectation that the procedure sets it.
                    lParams.Add("CausesLockout", false);

                    if (!db.ExecuteStored("pNet_LogError", lParams))
                    {
                        throw db.LastException;
                    }  

                    if (Util.ConvertToBoolean(lParams["CausesLockout"]))
                    {
                        // After a lockout, the cached IP lockout list is dropped so that the next
                        // read picks up the new state.
                        MyCache.RemoveItem("flxIPLockout");
                    }
                    return;
                }
                catch (Exception e)
                {
                    // Logging errors are wrapped and rethrown; the process path catches them,
                    // while the object and controller paths rethrow them again.
                    throw new LocalizedException(e, "Error Logging error ");
                }
                finally
                {
                    db.Close();
                }
            }
        }
    }
}
