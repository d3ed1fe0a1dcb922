/*
 * Static process handlers on the partial SysProcess class, each reporting its outcome through a
 * ProcessManager.ProcessHelper (Success, LastException, Data, JSCode and the message fields) and
 * mostly catching exceptions instead of letting them escape. Several work against configuration
 * data through DataManager and EntityObject: cloning an object for offline use through a stored
 * procedure, reading and toggling the WebAPI_Enabled setting, inserting the Web API permission
 * rows an offline app relies on, and reading Power BI report settings for embedding. Others serve
 * the UI: firing a SignalR notification, rebuilding table and schema choices when a form's
 * connection string changes, and saving a user's photo or profile. After a successful write, the
 * clone and profile handlers clear the shared Caching.MyCache and Caching.MySession.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Web;

namespace OBRIVIA
{
    public partial class SysProcess
    {
        /// <summary>
        /// Runs pNet_OfflineCloneObject on the configuration connection with the five string
        /// arguments and, on success, copies any script the procedure returns into Ret.JSCode
        /// before clearing both caches. Entity is not read. The result always equals Ret.Success.
        /// </summary>
        public static bool OfflineCloneObject(EntityObject Entity, string AppName,
          string ObjectName, string Properties, string NewObjectName,
          string NewCollectionName, ref ProcessManager.ProcessHelper Ret)
        {
            // Created before the try, so the finally can close it on every later path; if the
            // constructor itself throws, the exception is not caught here and reaches the caller.
            Data.DataManager Emg = new Data.DataManager("ConfConnectionString");
            try
            {
                var parameters = new Utilities.General.BaseCollection();
                parameters.Add("AppName", AppName);
                parameters.Add("ObjectName", ObjectName);
                parameters.Add("Properties", Properties);
                parameters.Add("NewObjectName", NewObjectName);
                parameters.Add("NewCollectionName", NewCollectionName);
                DataSet DTResult = new DataSet();
                // A false return means the procedure call failed, and the else branch builds
                // Ret.LastException. An empty DataSet still counts as success.
                if (Emg.ExecuteStoredResult("pNet_OfflineCloneObject", parameters, ref DTResult, "Code"))
                {
                    if (DTResult.Tables.Count > 0)
                    {
                        // Every returned table is checked, but only its first row is read, so when
                        // several tables carry script the last non-blank one wins. Example: table
                        // 0 has JSCode "a()" and table 1 has JAVASCRIPT "b()", so Ret.JSCode ends
                        // as "b()".
                        foreach (DataTable dt in DTResult.Tables)
                        {
                            // Si existe el codigo del control
                            if (dt.Rows.Count > 0)
                            {
                                // Within one table, a non-blank JSCode column is preferred over
                                // JAVASCRIPT. A table with neither column, or with only blank
                                // values, leaves Ret.JSCode unchanged.
                                if (dt.Columns.Contains("JSCode") && Utilities.General.Util.IsBlank(dt.Rows[0]["JSCode"]) == false)
                                {
                                    Ret.JSCode = dt.Rows[0]["JSCode"].ToString();
                                }
                                else if (dt.Columns.Contains("JAVASCRIPT") && Utilities.General.Util.IsBlank(dt.Rows[0]["JAVASCRIPT"]) == false)
                                {
                                    Ret.JSCode = dt.Rows[0]["JAVASCRIPT"].ToString();
                                }
                            }
                        }
                    }
                    // Both caches are cleared only after the procedure succeeded. A failed call
                    // leaves them as they were.
                    Caching.MyCache.Clear();
                    Caching.MySession.Clear();
                    Ret.Success = true;
                }
                else
                {
                    // When the DataManager recorded no exception of its own, a generic localized
                    // exception naming the procedure is created, so a failure never leaves
                    // LastException unset.
                    if (Utilities.General.Util.IsBlank(Emg.LastException))
                    {
                        Ret.Success = false;
                        Ret.LastException = new Exceptions.LocalizedException("Error in stored procedure pNet_OfflineCloneObject", Exceptions.LocalizedException.SeverityTypes.Medium, null);
                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = Emg.LastException;
                    }
                }
                // The finally still closes the connection after this return.
                return Ret.Success;
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }
            finally
            {
                Emg.Close();
            }
        }

        /// <summary>
        /// Builds a Push/Notify event with the one-entry payload and the master identity "PRUEBA".
        /// A blank Username broadcasts it to all users, and any other value sends it to that user
        /// only. Success is reported without checking whether the send reached anyone.
        /// </summary>
        public static bool TestSignalRProcess(EntityObject Entity, object Username, ref ProcessManager.ProcessHelper Ret)
        {
            var myEvent = new Interfaces.SignalR.Events.EventHelper(Interfaces.SignalR.Events.eEventClass.Push, Interfaces.SignalR.Events.eEventType.Notify);

            var data = new Dictionary<string, object>();
            data.Add("prueba", "pruebavalor");

            myEvent.sender = data;
            myEvent.masterIdentity = "PRUEBA";

            // IsBlank is applied to the raw object before any ToString, so a null Username takes
            // the broadcast branch instead of throwing.
            if (Utilities.General.Util.IsBlank(Username))
            {
                OBRIVIA.SignalR.Events.FireGenericAllUserEvent(myEvent);
            }
            else
            {
                OBRIVIA.SignalR.Events.FireGenericUserEvent(myEvent, Username.ToString());

            }

            Ret.Success = true;
            return true;
        }

        /// <summary>
        /// Puts {"Enabled": bool} in Ret.Data and always returns true with Ret.Success true, so
        /// callers must read Data for the state. Enabled is true only when the WebAPI_Enabled
        /// setting converts to true and the site's ~/token URL either answers or answers with an
        /// HTTP error other than 404.
        /// </summary>
        public static bool WebApiIsEnabled(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            EntityObject sysSetting = new EntityObject("sysSetting", "SettingName='WebAPI_Enabled'", Ret.ConfToken);
            if (Utilities.General.Util.ConvertToBoolean(sysSetting["SettingValue"]))
            {
                try
                {
                    // Any successful response counts. The body is never read.
                    var myReq = WebRequest.Create(new Uri(Ret.ConfToken.ResolveUrlFullPath("~/token")));
                    myReq.GetResponse();
                    Ret.Data = new Utilities.General.BaseCollection() { { "Enabled", true } };
                }
                catch (WebException wex)
                {
                    // An HTTP error response other than 404 (for example 400 or 405 from the token
                    // route) still proves the endpoint exists, so Enabled is true. A 404, or a
                    // WebException with no response at all (refused connection, name resolution
                    // failure, timeout), gives false. Exceptions other than WebException are not
                    // caught here and leave the method.
                    if (wex.Response != null && ((HttpWebResponse)wex.Response).StatusCode != HttpStatusCode.NotFound)
                    {
                        Ret.Data = new Utilities.General.BaseCollection() { { "Enabled", true } }; ;
                    }
                    else
                    {
                        Ret.Data = new Utilities.General.BaseCollection() { { "Enabled", false } }; ;
                    }
                }
            }
            else
            {
                Ret.Data = new Utilities.General.BaseCollection() { { "Enabled", false } }; ;
            }

            Ret.Success = true;
            return true;
        }

        /// <summary>
        /// Saves Enable into the WebAPI_Enabled setting and, when RefreshApplication is set,
        /// recycles the web application by renaming app_online.htm to app_offline.htm, requesting
        /// the site root, and renaming it back. A failed setting update is thrown and turned into
        /// Ret.LastException. A failed recycle only sets a warning, and the call still succeeds.
        /// </summary>
        public static bool EnableWebApi(EntityObject Entity, bool Enable, bool RefreshApplication, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                EntityObject sysSetting = new EntityObject("sysSetting", "SettingName='WebAPI_Enabled'", Ret.ConfToken);
                sysSetting["SettingValue"] = Enable;
                // A false return goes to the else branch, whose exception is caught below and
                // stored in Ret.LastException.
                if (sysSetting.Update(true, null, null))
                {
                    if (RefreshApplication)
                    {
                        try
                        {
                            // ASP.NET takes an application offline while a file named
                            // app_offline.htm is in its root. This Move requires app_online.htm to
                            // exist and app_offline.htm not to exist; otherwise it throws, no
                            // restart happens, and only the warning is set.
                            System.IO.File.Move(Ret.ConfToken.MapFrontPath("~/app_online.htm"), Ret.ConfToken.MapFrontPath("~/app_offline.htm"));

                            try
                            {
                                // Made while the app is offline. Its response or error is
                                // swallowed here so the rename back always runs.
                                var myReq = WebRequest.Create(Ret.ConfToken.ResolveUrlFullPath("~"));
                                myReq.GetResponse();


                            }
                            catch (Exception)
                            {

                            }


                            // Renaming back brings the application online again. If this Move
                            // throws, app_offline.htm stays in place and the outer catch only
                            // reports the warning.
                            System.IO.File.Move(Ret.ConfToken.MapFrontPath("~/app_offline.htm"), Ret.ConfToken.MapFrontPath("~/app_online.htm"));

                            // A second request to the root, now online. An error from it is also
                            // reported only as the warning.
                            var myReqCache = WebRequest.Create(Ret.ConfToken.ResolveUrlFullPath("~"));
                            myReqCache.GetResponse();
                        }
                        catch (Exception)
                        {
                            Ret.WarningMessage = "Can't restar server, please do it manually.";
                        }
                    }
                }
                else
                {
                    throw new Exceptions.LocalizedException("Error " + (Enable ? "enabling" : "disabling") + " WebApi", Exceptions.LocalizedException.SeverityTypes.Medium, null);
                }
                // The reload script is returned on both the clean and the warning path, once the
                // setting was saved.
                Ret.JSCode = "document.location.reload();";
                Ret.SuccessMessage = (Enable ? "Enabled" : "Disabled") + " WebApi";
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
        }

        /// <summary>
        /// Inserts a fixed set of rows granting view access: twelve WebAPI_Process entries, one
        /// WebAPI_Object, one WebAPI_User and eight WebAPI_View entries. Each row is first loaded
        /// by its filter, then its fields are set and Insert is called. An Insert that returns
        /// false only sets HadNoExistingEntity, so every insert is attempted before the single
        /// error at the end. An exception from a constructor or Insert stops the sequence at that
        /// row.
        /// </summary>
        public static bool EnableOfflineRequirements(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                bool HadNoExistingEntity = false;
                // The key field is assigned again after loading by the same filter, so the
                // inserted row carries it whatever the load returned.
                EntityObject sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'GetAppConfig'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "GetAppConfig"; 
                sysWebAPIProcess["CanView"] = true;
                // Failure is recorded, not acted on. The flag is read only after all inserts have
                // been tried.
                if (!sysWebAPIProcess.Insert(true, null,null,false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'RegisterToken'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "RegisterToken";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'Push_MessageRead'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "Push_MessageRead";
                sysWebAPIProcess["CanView"] = true;
                
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                // The only WebAPI_Object row. It sets CanViewCollection as well as CanView.
                EntityObject sysWebAPIObject = new EntityObject("WebAPI_Object", "ObjectName = 'sysOfflineApp'", Ret.ConfToken);
                sysWebAPIObject["ObjectName"] = "sysOfflineApp";
                sysWebAPIObject["CanView"] = true;
                sysWebAPIObject["CanViewCollection"] = true;
                if (!sysWebAPIObject.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'GetAPPFileResource'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "GetAPPFileResource";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'sysOfflineSendTable'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "sysOfflineSendTable";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'SyncData'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "SyncData";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'ChangeUserPassword'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "ChangeUserPassword";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'SendErrorData'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "SendErrorData";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'SendLocationData'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "SendLocationData";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                //Procesos AI
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'OfflineAI_GetChatGPTSetting'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "OfflineAI_GetChatGPTSetting";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIProcess = new EntityObject("WebAPI_Process", "ProcessName = 'OfflineAI_RequestChatGPT'", Ret.ConfToken);
                sysWebAPIProcess["ProcessName"] = "OfflineAI_RequestChatGPT";
                sysWebAPIProcess["CanView"] = true;
                if (!sysWebAPIProcess.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                //creamos el usuario
                EntityObject sysWebAPIUser = new EntityObject("WebAPI_User", "UserId = '1'", Ret.ConfToken);
                // The user id is stored as the string "1", and isAuthorized is granted to that
                // fixed id.
                sysWebAPIUser["UserId"] = "1";
                sysWebAPIUser["isAuthorized"] = true;
                if (!sysWebAPIUser.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                //creamos los views offline
                EntityObject sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'Offline_Images' AND ObjectName='sysObjectImage'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "Offline_Images";
                sysWebAPIView["ObjectName"] = "sysObjectImage";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'ImageClass' AND ObjectName='sysObjectImageClassification'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "ImageClass";
                sysWebAPIView["ObjectName"] = "sysObjectImageClassification";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }

                //creamos los views offline para ERP - Documento y img
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'Offline_Images_ERP' AND ObjectName='RENRAVIA_Imagen'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "Offline_Images_ERP";
                sysWebAPIView["ObjectName"] = "RENRAVIA_Imagen";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'ImageClass_ERP' AND ObjectName='RENRAVIA_Imagen'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "ImageClass_ERP";
                sysWebAPIView["ObjectName"] = "RENRAVIA_Imagen";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'Offline_Documents' AND ObjectName='Document'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "Offline_Documents";
                sysWebAPIView["ObjectName"] = "Document";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'DocumentCategories' AND ObjectName='sysDocumentsCategory'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "DocumentCategories";
                sysWebAPIView["ObjectName"] = "sysDocumentsCategory";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }


                //creamos los views offline para ERP - Documento y img
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'Offline_Documents_ERP' AND ObjectName='RENRAVIA_Documento'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "Offline_Documents_ERP";
                sysWebAPIView["ObjectName"] = "RENRAVIA_Documento";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }
                sysWebAPIView = new EntityObject("WebAPI_View", "ViewName = 'DocumentCategories_ERP' AND ObjectName='RENRAVIA_Documento'", Ret.ConfToken);
                sysWebAPIView["ViewName"] = "DocumentCategories_ERP";
                sysWebAPIView["ObjectName"] = "RENRAVIA_Documento";
                sysWebAPIView["CanView"] = true;
                if (!sysWebAPIView.Insert(true, null, null, false))
                {
                    HadNoExistingEntity = true;
                }

                // Thrown inside the try, so it ends in Ret.LastException with Success false. Rows
                // inserted earlier in this call are not removed.
                if (HadNoExistingEntity)
                {
                    throw new Exceptions.LocalizedException("Error enabling all offline requirements", Exceptions.LocalizedException.SeverityTypes.Medium, null);
                }

                Ret.SuccessMessage =  "Enabled offline requirements";
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {
                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }
        }

        /// <summary>
        /// Gets the report id, filter and roles from GetPBIReportInfo, asks EmbedService for an
        /// embed token, and on success returns Token, Url and Id in Ret.Data. If embedding fails,
        /// the service's error message is wrapped in an ArgumentException. Any thrown exception,
        /// including the lookup's, is wrapped in a localized message about missing Power BI
        /// settings.
        /// </summary>
        public static bool GetPowerBISettings(EntityObject Entity, string ReportName, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // Empty strings are what EmbedReport receives when the report has no filter or
                // role sentence, because GetPBIReportInfo leaves blank sentences untouched.
                string Filter = "";
                string PowerBiroles = "";
                string PowerBIReportId = "";
                
                GetPBIReportInfo(ReportName, Ret.ConfToken,
                                ref PowerBIReportId, ref Filter, ref PowerBiroles);

                var EmbedSrv = new PowerBI.Services.EmbedService();
                Utilities.General.BaseCollection Token = new Utilities.General.BaseCollection();

                // EmbedReport fills the Token collection in place. Its three keys are read only
                // after it returns true.
                if (EmbedSrv.EmbedReport(PowerBIReportId, Token, Filter, PowerBiroles))
                {
                    Ret.Data = new Utilities.General.BaseCollection();
                    Ret.Data.Add("Token", Token["Token"]);
                    Ret.Data.Add("Url", Token["Url"]);
                    Ret.Data.Add("Id", Token["Id"]);  
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.LastException = new ArgumentException(EmbedSrv.EmbedConfig.ErrorMessage); ;
                    Ret.Success = false;
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Ret.LastException = new Exceptions.LocalizedException(Ex, "Error loading BI. Make sure your powerBI settings exist in your App settings", Exceptions.LocalizedException.SeverityTypes.Medium, null);
                Ret.Success = false;
                return false;
            }
        }

        /// <summary>
        /// Loads the sysReport row by name and takes ReportPath as the Power BI report id. Each
        /// non-blank FilterSentence and RoleSentence is passed through the user security's
        /// ParseDefaultVars and then run as a query on the configuration connection, and its result
        /// text becomes the filter or roles string. Any failure is replaced by a generic "Error
        /// loading Report Info" localized exception.
        /// </summary>
        private static void GetPBIReportInfo(string ReportName, ConfToken aConfToken, ref string PowerBIReportId, ref string Filter, ref string Roles)
        {
            Data.DataManager Emg = new Data.DataManager("ConfConnectionString");
            try
            {

                // Single quotes in the name are doubled before the filter is built, for example
                // O'Neil becomes 'O''Neil', and a null name becomes an empty string.
                EntityObject sysReport = new EntityObject("sysReport", "ReportName='" + (ReportName ?? "").Replace("'", "''") + "'", aConfToken);
                PowerBIReportId = sysReport["ReportPath"].ToString();

                // A blank sentence leaves the ref value exactly as the caller passed it in.
                if (Utilities.General.Util.IsBlank(sysReport["FilterSentence"].ToString()) == false)
                {
                    Filter = Emg.GetValue(aConfToken.UserSecurity.ParseDefaultVars(sysReport["FilterSentence"].ToString()),
                                                                                                                   null).ToString();
                }
                if (Utilities.General.Util.IsBlank(sysReport["RoleSentence"].ToString()) == false)
                {
                    Roles = Emg.GetValue(aConfToken.UserSecurity.ParseDefaultVars(sysReport["RoleSentence"].ToString()),
                                                                                                                   null).ToString();
                }
            }
            catch (Exception)
            {
                throw new Exceptions.LocalizedException("Error loading Report Info",
                                                                Exceptions.LocalizedException.SeverityTypes.Medium, null);
            }
            finally
            {
                // Closing in the finally runs on both the success and the rethrow path.
                if (Emg != null)
                {
                    Emg.Close();
                }
            }
        }

        /// <summary>
        /// Form dependency handler for a form with ConnStringId, Schema and TableName fields. When
        /// ConnStringId is non-blank, it opens a DataManager for that connection, lists the tables
        /// of the chosen or default schema, and returns a FormAction that replaces TableName's SQL
        /// items. When the connection itself changed, or no property is named, it also reloads the
        /// schema list. When the connection changed or Schema is blank, it sets Schema to the
        /// connection's InnerSchema. A blank ConnStringId returns an empty list with Success true,
        /// and errors return null.
        /// </summary>
        public static List<ProcessManager.FormAction> ProcessDependeciesConnString
            (ProcessManager.FormSender aSender, ref ProcessManager.ProcessHelper Ret)
        {
          
            try
            {
                List<ProcessManager.FormAction> FormActions = new List<ProcessManager.FormAction>();
                Data.DataManager Emg = null;
                DataTable Schemas = new DataTable();
                DataTable Tables = new DataTable();
                
                List<Utilities.General.BaseCollection> colTables = new List<Utilities.General.BaseCollection>();
                List<Utilities.General.BaseCollection> colSchemas = new List<Utilities.General.BaseCollection>();
                
                if (!Utilities.General.Util.IsBlank(aSender.FormValues["ConnStringId"]))
                {
                    //obtenemos el Data manager
                    Emg = new Data.DataManager(aSender.FormValues["ConnStringId"].ToString());
                    // Changing the connection discards the previous schema choice. Example: sender
                    // ConnStringId with Schema "sales" lists InnerSchema's tables, while sender
                    // TableName with Schema "sales" lists the tables of "sales".
                    if (aSender.PropertyName == "ConnStringId" ||
                        aSender.FormValues["Schema"].ToString() == null ||
                        aSender.FormValues["Schema"].ToString() == "")
                    {
                        Tables = Emg.DataTable(SqlResources.getDataTables(Emg.Type, Emg.InnerSchema));
                    }
                    else
                    {
                        Tables = Emg.DataTable(SqlResources.getDataTables(Emg.Type,
                            aSender.FormValues["Schema"].ToString()));
                    }

                    foreach (DataRow row in Tables.Rows)
                    {
                        // Each item keys the table name by the SQLValueField configured for
                        // sysObjectAdditionalTable.TableName, read from GlobalVars.ConfToken
                        // rather than Ret's token. The query's rows must provide table_name and
                        // IconClass columns.
                        colTables.Add(new Utilities.General.BaseCollection() 
                        {
                             {GlobalVars.ConfToken.ObjectsConfiguration["sysObjectAdditionalTable"].Properties["TableName"].SQLValueField, row["table_name"]},
                             {"IconClass", row["IconClass"]}
                        });
                    }
                    //asignarlos
                    FormActions.Add(new ProcessManager.FormAction() {
                        PropertyName = "TableName",
                        changeSQL = true,
                        newSqlItems = colTables
                    });
                    //cargar esquemas
                    if (aSender.PropertyName == "ConnStringId" ||
                        aSender.PropertyName == null)
                    {
                        // The schema list is rebuilt only when the connection changed or
                        // PropertyName is null. Each item is keyed by the configured SQLValueField
                        // of the Schema property.
                        Schemas = Emg.DataTable(SqlResources.getSchemaList(Emg.Type));

                        foreach (DataRow row in Schemas.Rows)
                        {
                            colSchemas.Add(new Utilities.General.BaseCollection()
                            {
                                {GlobalVars.ConfToken.ObjectsConfiguration["sysObjectAdditionalTable"].Properties["Schema"].SQLValueField, row["table_schema"]}
                            });
                        }

                        FormActions.Add(new ProcessManager.FormAction()
                            {
                                PropertyName = "Schema",
                                changeSQL = true,
                                newSqlItems = colSchemas
                            });
                    }
                    //establcer el esquema a por default
                    if (aSender.PropertyName == "ConnStringId" ||
                        aSender.FormValues["Schema"].ToString() == null ||
                        aSender.FormValues["Schema"].ToString() == "")
                    {

                        // Uses the same condition as the table query above, so the Schema value
                        // set here is the schema the tables were just read from.
                        FormActions.Add(new ProcessManager.FormAction()
                            {
                                PropertyName = "Schema",
                                changeValue = true,
                                newValue = Emg.InnerSchema
                            });
                    }
                }                
                
                // Success is true even when ConnStringId was blank and no actions were produced.
                Ret.Success = true;
                return FormActions;
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return null;
            }
        }

        /// <summary>
        /// Saves Photo into Avatar when the signed-in user is editing their own record or has
        /// RoleId "admins". A denied request is not an error: it returns true with Success true and
        /// a warning, so only WarningMessage tells it apart from a save.
        /// </summary>
        public static bool ChangePhoto(EntityObject Entity, string Photo, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // The role check is an exact string match on "admins".
                if (Entity.ConfToken.UserSecurity.UserId.Equals(Entity["Id"]) ||
                    Entity.ConfToken.UserSecurity.RoleId == "admins")
                {
                    Entity["Avatar"] = Photo;
                    // On failure, the entity's own LastException is passed on to Ret.
                    if (Entity.UpdateProcess(Objects.Settings.ObjectSettings.eUpdateType.Standard, ""))
                    {
                        Ret.Success = true;
                        return true;
                    }
                    else
                    {
                        Ret.LastException = Entity.LastException;
                        Ret.Success = false;
                        return false;
                    }
                }
                else
                {
                    Ret.WarningMessage = "You do not have enought credentials to change the photo";
                    Ret.Success = true;
                    return true;
                }
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }
        }

        /// <summary>
        /// Rejects the call when Entity.CanUpdate is false, sets the normalized name and email from
        /// their source fields, saves, and then clears both caches. If the signed-in user changed
        /// their own MailAccountId, it also returns a page reload script.
        /// </summary>
        public static bool UpdateUser(EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {            
            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new Exceptions.LocalizedException("You do Not have enough credentials to update this Object.", Exceptions.LocalizedException.SeverityTypes.Medium, null);
                    return false;
                }

                //at the moment we are forcing this properties to NormalizedUserName
                if (Entity["NormalizedUserName"].ToString() != Entity["UserName"].ToString().ToUpper())
                {
                    // ToUpper uses the current culture, for example "ana" becomes "ANA". The value
                    // is written only when it differs, so an already normalized field is left
                    // alone.
                    Entity["NormalizedUserName"] = Entity["UserName"].ToString().ToUpper();
                }

                if (Entity["NormalizedEmail"].ToString() != Entity["Email"].ToString().ToUpper())
                {
                    Entity["NormalizedEmail"] = Entity["Email"].ToString().ToUpper();
                }
                //https://docs.microsoft.com/en-us/dotnet/framework/data/adonet/disconnected-datasets
                DataTable dt = Entity.GetData.Tables[0].GetChanges();
                
                // dt was taken from GetChanges before saving, so it still holds the Original and
                // Current versions of MailAccountId for the comparison below.
                if (Entity.UpdateProcess(Objects.Settings.ObjectSettings.eUpdateType.Standard, ""))
                {
                    string vMailAccountIdOriginal = dt.Rows[0]["MailAccountId", DataRowVersion.Original].ToString(); 
                    
                    // A reload is sent only when the mail account changed and the edited record is
                    // the signed-in user. Example: user 7 changing their own account from "2" to
                    // "5" gets the reload, while an admin editing user 7 does not.
                    if (dt.Rows[0]["MailAccountId", DataRowVersion.Current].ToString() != vMailAccountIdOriginal && 
                        Entity["Id"].ToString() == Ret.ConfToken.UserSecurity.UserId)
                    {
                        Ret.JSCode = "document.location.reload();";
                    }

                    // Both caches are cleared only after a successful save. The failure branch
                    // below leaves them untouched.
                    Caching.MyCache.Clear();
                    Caching.MySession.Clear();
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.LastException;
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }
        }
    }
}
