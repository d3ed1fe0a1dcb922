/*
 * Static process entry points that change settings, caches, user preferences, translations,
 * process definitions and object images or documents, each reporting its outcome through a
 * ProcessHelper passed as Ret. Ret carries Success, LastException, an optional SuccessMessage and
 * often JSCode, a script string for the browser to run afterwards, such as a page reload. Many
 * methods clear the shared MyCache and MySession after a change, and several call ReloadCache so
 * the new state is picked up. Most methods catch exceptions into Ret and return false, but the
 * image, document and mail methods rethrow a wrapped LocalizedException, so their callers must
 * handle exceptions.
 */
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using OBRIVIA.Data;
using Microsoft.Extensions.FileSystemGlobbing.Internal;
using DocumentFormat.OpenXml.Wordprocessing;
using OBRIVIA.Web;
using System.Buffers.Text;
using System.Threading;
using System.Threading.Tasks;
using OBRIVIA.Processing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using OBRIVIA.Caching;
using OBRIVIA.UI;
using OBRIVIA.Localization;
using System.Security.Cryptography.X509Certificates;
using OBRIVIA.Configuration;
using OBRIVIA.Exceptions;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Logging;
using OBRIVIA.Security;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Processing;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml.Drawing.Charts;
using Microsoft.AspNetCore.Http.HttpResults;


namespace OBRIVIA
{
    public partial class SysProcess
    {
        #region "UpdateQuickSetting"
         
        /// <summary>
        /// Saves one quick setting through the pNetUpdateQuickSetting procedure, passing all eight
        /// arguments as named parameters, including the nullable BitValue and IsBoolean as they
        /// are. Only the procedure's result decides success; the object-property reload that
        /// follows is done for the side effect alone.
        /// </summary>
        public static bool UpdateQuickSetting(string ObjectName, string ProcessName, string ReportName, string PropertyName, string SettingName, string StringValue, bool? BitValue, bool? IsBoolean, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // Parameter names must match the stored procedure's parameter names, since they
                // are passed by key.
                BaseCollection aoParams = new BaseCollection();
                aoParams.Add("ObjectName", ObjectName);
                aoParams.Add("ProcessName", ProcessName);
                aoParams.Add("ReportName", ReportName);
                aoParams.Add("PropertyName", PropertyName);
                aoParams.Add("SettingName", SettingName);
                aoParams.Add("StringValue", StringValue);
                aoParams.Add("BitValue", BitValue);
                aoParams.Add("IsBoolean", IsBoolean);

                // A false result from the procedure is reported as a failure.
                DataManager dm = new DataManager(Ret.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
                if (!dm.ExecuteStored("pNetUpdateQuickSetting", aoParams))
                {
                    Ret.Success = false;
                    Ret.LastException = dm.LastException;
                    return false;
                }
                // The cached sysObjectProperty configuration is reloaded only when an object name
                // was given. A setting that belongs only to a process or report leaves that cache
                // untouched.
                if (!ObjectName.IsBlank())
                {
                    // This reload goes through the global configuration token, not Ret's, so the
                    // shared object configuration is the one that gets refreshed.
                    GlobalVars.ConfToken.ObjectsConfiguration.Reload("sysObjectProperty", ObjectName);
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        
        #endregion
        #region "ReloadCache"
        /// <summary>
        /// Full cache reset: clears the host's memory cache, MyCache, MySession and the report
        /// schemas, then each connection's parameter cache, and finally rotates BundleGUID. Entity
        /// is not used, so callers such as ChangeCurrentUserLang pass null.
        /// </summary>
        public static bool ReloadCache(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {

                // The as-cast gives null when the registered IMemoryCache is not a MemoryCache,
                // and in that case this step is skipped.
                MemoryCache oCache = ServiceProvider.GetService(typeof(IMemoryCache)) as MemoryCache;
                if (oCache != null)
                    oCache.Clear();

                MyCache.Clear();
                MySession.Clear();
                ReportDevExpress.ClearSchemas(); 
                // Parameter caches can only be cleared when Ret has a token. With a blank token
                // the per-connection step is skipped, and the method still reports success.
                if (!Ret.ConfToken.IsBlank())
                    foreach (KeyValuePair<string, UserConnection> aoEntry in Ret.ConfToken.UserSecurity.ConnectionStrings)
                    {
                        // Each connection gets its own short-lived DataManager, used only to clear
                        // the parameter cache keyed by that connection string, and is closed
                        // straight away.
                        DataManager dm = new DataManager(aoEntry.Value);
                        dm.ClearParamsCache(aoEntry.Value.ConnString, null);
                        dm.Close();
                    }

                // BundleGUID is replaced with a fresh GUID on every reload, so anything keyed on
                // it sees a new value. The step is skipped when the setting is absent.
                if (Config.AppSettings.Contains("BundleGUID"))
                    Config.AppSettings["BundleGUID"].Value = Guid.NewGuid().ToString();

                Ret.Success = true;
                Ret.SuccessMessage = "Cache reloaded";
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "ReloadQuietCache"
        /// <summary>
        /// Same reset as ReloadCache except that the host's IMemoryCache is left alone and no
        /// SuccessMessage is set, so the caller gets no visible notice.
        /// </summary>
        public static bool ReloadQuietCache(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {

                MyCache.Clear();
                MySession.Clear();
                ReportDevExpress.ClearSchemas();
                
                if (!Ret.ConfToken.IsBlank())
                    foreach (KeyValuePair<string, UserConnection> aoEntry in Ret.ConfToken.UserSecurity.ConnectionStrings)
                    {
                        DataManager dm = new DataManager(aoEntry.Value);
                        dm.ClearParamsCache(aoEntry.Value.ConnString, null);
                        dm.Close();
                    }

                if (Config.AppSettings.Contains("BundleGUID"))
                    Config.AppSettings["BundleGUID"].Value = Guid.NewGuid().ToString();

                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "SetTelemetry"
        /// <summary>
        /// Stores the telemetry value through pNet_SetTelemetry and mirrors it into the client
        /// script variable. The DataManager is created before the try so that the finally block can
        /// always close it.
        /// </summary>
        public static bool SetTelemetry(OBRIVIA.Objects.EntityObject Entity, string Value, ref ProcessManager.ProcessHelper Ret)
        {
            DataManager dm = new DataManager(Ret.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
            try
            {
                BaseCollection aoParams = new BaseCollection();
                aoParams.Add("Value", Value);
                
                if (!dm.ExecuteStored("pNet_SetTelemetry", aoParams))
                {
                    Ret.Success = false;
                    Ret.LastException = dm.LastException;
                    return false;
                }
                else
                {
                    // The caches are cleared only after the procedure succeeds, so a failed write
                    // leaves cached values in place.
                    MyCache.Clear();
                    MySession.Clear();
                    // The value is JSON-serialized so it becomes a quoted, escaped script string.
                    // For example, Value "1" gives obrivia.utils.TelemetryEnabled = "1"; and a
                    // null Value gives "".
                    Ret.JSCode = "obrivia.utils.TelemetryEnabled = " + JsonConvert.SerializeObject(Value ?? "") + ";";
                    Ret.Success = true;
                    return true;

                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally {
                dm.Close();
            }
        }
        #endregion
        #region "UpdateContext"
        /// <summary>
        /// Sets a context variable both on the server, in the user's DefaultVars, and on the client
        /// through JSCode. Nothing is persisted to the database.
        /// </summary>
        public static bool UpdateContextVar(OBRIVIA.Objects.EntityObject Entity, string contextName, string Value, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // The indexer assignment adds the key if it is missing and overwrites it if it is
                // present.
                Ret.ConfToken.UserSecurity.DefaultVars[contextName] = Value;
                // Both the name and the value are JSON-serialized to keep the script well formed.
                // For example, contextName "Region" with a null Value yields
                // obrivia.context["Region"]="".
                Ret.JSCode = $"obrivia.context[{JsonConvert.SerializeObject(contextName)}]={JsonConvert.SerializeObject(Value ?? "")}";
                Ret.Success = true;
             
                return true;

            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "SetDbDevelopMode"
        /// <summary>
        /// Switches the database to a development state. It removes every license row, locks every
        /// user except IdUser, admin and guest, runs the check on the bin path, then reloads caches
        /// and asks the browser to reload the page.
        /// </summary>
        public static bool SetDbDevelopMode(OBRIVIA.Objects.IEntity Entity, string IdUser, ref ProcessManager.ProcessHelper Ret)
        {
            DataManager dm = new DataManager("ConfConnectionString",false,null,null,null);
            try
            {
                // The ICurrent service is resolved from the service provider and cast directly, so
                // an unregistered service ends in the catch block.
                ICurrent cast = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));

                //execute queries
                dm.ExecuteSql("Delete license");
                // Single quotes in IdUser are doubled before it is placed inside the SQL literal.
                // For example, O'Neil becomes O''Neil.
                dm.ExecuteSql("Update AspnetUsers set locked=1 where Id<>'" + IdUser?.Replace("'", "''") + "' and username<>'admin' and username<>'guest'");

                // The bin folder path is resolved through ICurrent and then passed to lCheckValue.
                string currentPath = cast.MapBackPath("~\\bin\\");
                cast.lCheckValue(currentPath);

                //Reload cache config
                ProcessHelper ph = new ProcessHelper();
                ReloadCache(null, ref ph);
                

                Ret.Success = true;
                Ret.SuccessMessage = "Activate the new license. You can now log in with the selected user with the same password as admin";
                Ret.JSCode = "document.location.reload();";
                
                
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                // Only the original message is kept; the exception type and stack trace are not
                // passed on to Ret.
                Ret.LastException = new Exception(ex.Message);
                return false;
            }
       
        }
        #endregion
        #region "CloneObject"
        /// <summary>
        /// Copies an object definition through pNet_CloneObject, with one flag for each part to
        /// copy, then clears caches and opens the new object in the ObjectWizard process on the
        /// client.
        /// </summary>
        public static bool CloneObject(EntityObject Entity, ref ProcessManager.ProcessHelper Ret, string ObjID, string NewObjID, string NewObjDescrip, string NewCollectionID, string NewCollectionDescrip, bool Relationships, bool Properties, bool PropertiesDependencies, bool Views, bool Templates, bool Presets, bool Search, bool ImageSettings, bool DocumentSettings)
        {
            try
            {

                // Each flag is sent as a named parameter, so each added option needs a matching
                // parameter in the stored procedure.
                BaseCollection aoParams = new BaseCollection();
                aoParams.Add("ObjID", ObjID);
                aoParams.Add("NewObjID", NewObjID);
                aoParams.Add("NewObjDescrip", NewObjDescrip);
                aoParams.Add("NewCollectionID", NewCollectionID);
                aoParams.Add("NewCollectionDescrip", NewCollectionDescrip);
                aoParams.Add("Relationships", Relationships);
                aoParams.Add("Properties", Properties);
                aoParams.Add("PropertiesDependencies", PropertiesDependencies);
                aoParams.Add("Views", Views);
                aoParams.Add("Templates", Templates);
                aoParams.Add("Search", Search);
                aoParams.Add("ImageSettings", ImageSettings);
                aoParams.Add("DocumentSettings", DocumentSettings);


                // The clone runs on the entity's own DataManager, so it uses whatever connection
                // the entity was loaded with.
                if (!Entity.DataManager.ExecuteStored("pNet_CloneObject", aoParams))
                {
                    Ret.Success = false;
                    Ret.LastException = Entity.DataManager.LastException;
                    return false;
                }

                MyCache.Clear();
                MySession.Clear();
                // The filter string is JSON-serialized as a single script argument. For example,
                // NewObjID "Customer2" gives "Objects.ObjectName='Customer2' " wrapped in double
                // quotes inside the execProcess call.
                Ret.JSCode = "obrivia.nav.execProcess('ObjectWizard','sysObject'," + JsonConvert.SerializeObject("Objects.ObjectName='" + NewObjID + "' ") + ",'null','null','main',false,'')";
                Ret.Success = true;
                Ret.SuccessMessage = "Cloned Object";
                return true;
            }
            catch(Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }

        }
        #endregion
        #region "Gipe_Test_Add3"
        /// <summary>
        /// Adds 3 to FirstNumber in place through the ref parameter. For example, 4.5 becomes 7.5.
        /// Decimal addition throws OverflowException past decimal.MaxValue, and that lands in the
        /// catch.
        /// </summary>
        public static bool Gipe_Test_Add3(OBRIVIA.Objects.EntityObject Entity, ref decimal FirstNumber, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {


                FirstNumber = FirstNumber+ 3;
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }

        }
        #endregion
        #region "ChangeAdminProfile"
        /// <summary>
        /// Switches the current user's security profile through the user-security object, then
        /// sends the browser to index.aspx so the page is rebuilt under the new profile.
        /// </summary>
        public static bool ChangeAdminProfile(OBRIVIA.Objects.EntityObject Entity, string NewProfile, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                HostingEnvironment hostingEnvironment = new HostingEnvironment();

                Ret.ConfToken.UserSecurity.ChangeProfile(NewProfile);

                Ret.Success = true;
                Ret.SuccessMessage = "Profile changed";
                String oPath = hostingEnvironment.ContentRootPath;
                Ret.JSCode = "document.location.href=obrivia.utils.resolveUrl('~/index.aspx');";
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            
        }
        #endregion
        #region "ChangeCurrentUserLang"
        /// <summary>
        /// Stores the new culture for the current user, reloads caches and reloads the page so the
        /// new language takes effect.
        /// </summary>
        public static bool ChangeCurrentUserLang(OBRIVIA.Objects.EntityObject Entity, string NewCultureId, ref ProcessManager.ProcessHelper Ret)
        {
            DataManager dm = new DataManager("ConfConnectionString",false,null,null,null);
            ProcessHelper oRet = new ProcessHelper();
            try
            {
                // Quotes in NewCultureId are doubled before it is placed in the SQL literal;
                // UserId is taken from Ret's token.
                dm.ExecuteSql(string.Format("Update AspnetUsers set CultureId='{0}' where Id='{1}'", NewCultureId?.Replace("'", "''"), Ret.ConfToken.UserSecurity.UserId));

                //Reload cache config
                ReloadCache(null, ref oRet);

                Ret.Success = true;
                Ret.SuccessMessage = "Language changed.";

                Ret.JSCode = "document.location.reload();";
                
               
               
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }
        #endregion
        #region "ChangeCurrentUserMode"
        /// <summary>
        /// Toggles the current user's display mode between "dark" and blank. For example, a stored
        /// blank or null-equivalent value becomes "dark", and "dark" or any other non-blank value
        /// becomes blank. It then reloads caches and the page.
        /// </summary>
        public static bool ChangeCurrentUserMode(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
            ProcessHelper oRet = new ProcessHelper();
            try
            {

                // The stored value is read as text; the toggle below only checks whether it is
                // blank, not which mode it names.
                string currentOption = dm.GetValue(string.Format("Select  Mode from aspnetUsers where Id='{0}'", Ret.ConfToken.UserSecurity.UserId),null).ToString();

                if (currentOption.IsBlank())
                {
                    currentOption = "dark";   
                }else
                {
                    currentOption = "";   
                }
                   
                

               
                // The new mode is written back for the same user Id that was read, so two quick
                // calls flip the mode twice.
                dm.ExecuteSql(string.Format("Update AspnetUsers set Mode='{0}' where Id='{1}'", currentOption, Ret.ConfToken.UserSecurity.UserId));

                //Reload cache config
                ReloadCache(null, ref oRet);

                Ret.Success = true;
                Ret.SuccessMessage = "Mode changed. Wait until screen is reloaded";

                Ret.JSCode = "document.location.reload();";



                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                dm.Close();
            }
        }
        #endregion
        #region "TranslateTo"
        /// <summary>
        /// Fills in empty translation entries for each target culture and adds up how many strings
        /// were translated. For example, Lang "fr|de" makes two calls, and if they return 10 and 5
        /// the message reads "Strings Translated: 15".
        /// </summary>
        public static bool TranslateTo(OBRIVIA.Objects.EntityObject Entity, string Lang, ref Processing.ProcessManager.ProcessHelper Ret, int OriginId)
        {
            try
            {
                int iCount = 0;
               
                // Cultures are separated by '|'. An empty Lang still yields one empty entry, which
                // is passed on as it is.
                string[] langs = Lang.Split('|');
                for (int i = 0; i < langs.Length; i++)
                {
                    // The API key is read from the app setting named GoolgeAPIKey on every
                    // iteration; if that setting is missing, the lookup throws and the catch
                    // reports the failure.
                    iCount += Localization.GoogleTranslate.TranslateAllEmptyEntriesForCulture(langs[i], Config.AppSettings["GoolgeAPIKey"].Value.ToString(), OriginId);
                }

                Ret.Success = true;
                Ret.SuccessMessage = $"Strings Translated: {iCount}";
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "Async functions test"
        /// <summary>
        /// Blocks the calling thread with 61 one-second sleeps, for i from 0 through 60, which is
        /// about 61 seconds, and has no other effect.
        /// </summary>
        public static void FuncionAsincrona()
        {
            
            for (int i = 0; i <= 60; i++)
            {
                System.Threading.Thread.Sleep(1000);
            }
          
        }

        #endregion
        #region Update object
        /// <summary>
        /// Updates the entity after a permission check. On success it starts myAsyncFunction on a
        /// thread-pool task without awaiting it, so the method returns as soon as the update is
        /// done.
        /// </summary>
        public static bool UpdateObj(OBRIVIA.Objects.EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // A denied update returns false with a localized exception but leaves Ret.Success
                // unchanged.
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to update this Object.", Exceptions.LocalizedException.SeverityTypes.Error);
                    return false;
                }
               
                if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, ""))
                {

                    // The task is fire-and-forget: its completion and any exception from it are
                    // never observed here.
                    Task.Run(() => {
                        myAsyncFunction();
                    });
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
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }



        }
        #endregion
        #region "Async methods"
        /// <summary>
        /// Sleeps 61 times for one second each, on whichever thread runs it. When started from
        /// UpdateObj, that ties up a thread-pool thread for about a minute.
        /// </summary>
        public static void myAsyncFunction()
        {
            for (int i = 0; i <= 60; i++)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }
        #endregion
        #region "Google Translate a Text"
        /// <summary>
        /// Translates a single text into Lang and returns the translator's result in Ret.JSCode for
        /// the client.
        /// </summary>
        public static bool TranslateTextTo(OBRIVIA.Objects.EntityObject Entity, string Text, string Lang, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {


                // An exactly empty string returns true at once without setting Ret.Success or
                // JSCode; a null Text is not caught here and goes on to the translator.
                if (Text == "") { return true; }
                // The translator takes a list of texts, so the single text is wrapped in a
                // one-element list.
                List<string> salida = new List<string>();
                salida.Add(Text);
                Ret.JSCode = Localization.GoogleTranslate.TranslateText(salida, Lang, Config.AppSettings["GoolgeAPIKey"].Value.ToString());
               
                Ret.Success = true;
                return true;

            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "InsertOrUpdateProcess"
        /// <summary>
        /// Saves a process definition for designers only. For embedded C# processes it builds the
        /// assembly from the code first, then inserts or updates depending on whether the entity is
        /// new, checking the matching permission.
        /// </summary>
        public static bool InsertOrUpdateProcess(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (!Ret.ConfToken.UserSecurity.IsDesigner)
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Only designers can create or update processes", Exceptions.LocalizedException.SeverityTypes.Error);
                    return false;
                }

                // The single '&' evaluates both sides, so the Code field is read even when the
                // type is not CSharpEmbedded. Building happens before the save, so code that fails
                // to build throws into the catch and nothing is stored.
                if((Convert.ToInt32(Entity["TypeId"]) == (int)eProcessType.CSharpEmbedded) & !Entity["Code"].IsBlank())
                {
                    // The assembly is generated under the application root path resolved from
                    // Ret's token.
                    Processing.ProcessManager.generateAssemblyFromCode(Entity["Code"].ToString(), Ret.ConfToken.MapBackPath("~"), Ret.ConfToken);

                }

                // New and existing entities take separate paths: CanInsert with InsertProcess on
                // the entity's table, or CanUpdate with UpdateProcess.
                if (Entity.IsNew)
                {
                    if (!Entity.CanInsert)
                    {
                        Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to insert this Object.", Exceptions.LocalizedException.SeverityTypes.Error);
                        return false;
                    }
                    if(!Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
                    {
                        Ret.Success = false;
                        Ret.LastException = Entity.LastException;
                        return false;
                    }
                }
                else
                {
                    if (!Entity.CanUpdate)
                    {
                        Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("You do Not have enough credentials to update this Object.", Exceptions.LocalizedException.SeverityTypes.Error);
                        return false;
                    }
                    if(!Entity.UpdateProcess( ObjectSettings.eUpdateType.Standard, ""))
                    {
                        Ret.Success = false;
                        Ret.LastException = Entity.LastException;
                        return false;
                    }
                }

                Ret.Success = true;
                return Ret.Success;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }

        }
        #endregion
        #region "CreateProcessParameters"
        /// <summary>
        /// Reads the parameter list from the named process and saves it as sysProcessParam rows.
        /// The return value is true whenever no exception occurs, even when the process type cannot
        /// list parameters, so callers must check Ret.Success.
        /// </summary>
        public static bool CreateProcessParameters(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                Localization.Translator oTranslate = new Localization.Translator();

              
                   
                   
                    // The process is loaded by the ProcessName field with the entity's token,
                    // while the root path below comes from Ret's token.
                    Processing.ProcessManager oProcess = new Processing.ProcessManager(Entity["ProcessName"].ToString(), Entity.ConfToken);

                    BaseCollection oList = new BaseCollection();

                    // GetParamList fills oList and returns false for process types that cannot
                    // provide parameters.
                    if (oProcess.GetParamList(oList,Ret.ConfToken.MapBackPath("~")))
                    {
                        //remove system params
                        if (oList.ContainsKey("sysCollectionSentence"))
                            oList.Remove("sysCollectionSentence");

                        //Save parameters in database for the Web UI to work
                        _SaveProcessParams(Entity["ProcessName"].ToString(), oList, (eProcessType)Entity["TypeId"], oProcess.Config.ConnStringId, Entity.ConfToken);    
                        Ret.Success = true;
                        Ret.SuccessMessage = string.Format("{0} Params generated", oList.Count);
                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = new Exceptions.LocalizedException("Can not generate parameters for this type of process.", Exceptions.LocalizedException.SeverityTypes.Error);
                    }

                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Inserts or updates one sysProcessParam row per parameter, laying them out in one column,
        /// four wide and one high, with rows stacked in list order. An empty or null list does
        /// nothing. Any failure is rethrown wrapped as "Error saving Process param list".
        /// </summary>
        private static void _SaveProcessParams(string ProcessName, BaseCollection ParamList, eProcessType ProcessType, string ConnStringId, OBRIVIA.Configuration.Tokens.ConfToken aConftoken)
        {
            if (ParamList != null && ParamList.Count > 0)
            {
                try
                {
                    // iPosY goes up by one after each successful save, so the parameters get rows
                    // 0, 1, 2 and so on in list order.
                    int iPosY = 0;

                    foreach (Processing.ProcessManager.BasicParam ooParam in ParamList.Values)
                    {
                        bool bIsLast = false;

                        // The last entry is found by comparing its name with the collection's
                        // final key, and only for that entry true is passed to Insert or Update.
                        if (ooParam.Name == ParamList.Last().Key)
                            bIsLast = true;

                        // Each row is looked up by process name and parameter name, with quotes
                        // doubled. A missing row comes back as a new entity.
                        OBRIVIA.Objects.EntityObject oParam = new OBRIVIA.Objects.EntityObject("sysProcessParam", string.Format("ProcessName='{0}' and ParamName='{1}'", ProcessName?.Replace("'", "''"), ooParam.Name?.Replace("'", "''")), aConftoken);
                        if (oParam.IsNew)
                        {
                            // New rows get full defaults: the parameter name as Label, visible,
                            // required, and the connection id only when one was given.
                            oParam["ProcessName"] = ProcessName;
                            if (!ConnStringId.IsBlank())
                                oParam["ConnStringId"] = ConnStringId;
                            oParam["ParamName"] = ooParam.Name;
                            oParam["ParamTypeId"] = ooParam.ParamType;
                            oParam["PositionX"] = 0;
                            oParam["PositionY"] = iPosY;
                            oParam["Width"] = 4;
                            oParam["Height"] = 1;
                            oParam["Label"] = ooParam.Name;
                            oParam["TypeId"] = ooParam.ControlType;
                            oParam["Hide"] = false;
                            oParam["IsRequired"] = true;

                            if (oParam.Insert(bIsLast))
                                iPosY += 1;
                            else
                                throw new OBRIVIA.Exceptions.LocalizedException(oParam.LastException, "Error in insert process parameter Name {0}", ooParam.Name.ToUpper());
                        }
                        else
                        {
                            // Existing rows only have their type and layout reset; Label, control
                            // type, Hide, IsRequired and ConnStringId keep their stored values.
                            oParam["ParamTypeId"] = ooParam.ParamType;
                            oParam["PositionX"] = 0;
                            oParam["PositionY"] = iPosY;
                            oParam["Width"] = 4;
                            oParam["Height"] = 1;

                            if (oParam.Update(bIsLast))
                                iPosY += 1;
                            else
                                throw new OBRIVIA.Exceptions.LocalizedException(oParam.LastException, "Error in insert process parameter Name {0}", ooParam.Name.ToUpper());
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error saving Process param list", Exceptions.LocalizedException.SeverityTypes.Error);
                }
            }
        }
        #endregion
        #region "UpdateImage"
        /// <summary>
        /// Updates an image record and then keeps the main-image flag and the order numbers
        /// consistent with the other images of the same object. Old values are read before the
        /// update so the changes can be detected.
        /// </summary>
        public static bool UpdateImage(OBRIVIA.Objects.EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (Entity.CanUpdate)
                {
                    // Quotes are doubled in the ids, which are reused in every SQL statement
                    // below.
                    string sImageId = Entity["ImageId"].ToString().Replace("'", "''");
                    string sObjectName = Entity["ObjectName"].ToString().Replace("'", "''");
                    string sObjectId = Entity["ObjectId"].ToString().Replace("'", "''");
                    short iOrderNumber = Convert.ToInt16(Entity["OrderNumber"]);
                    bool bMainImage = Convert.ToBoolean(Entity["MainImage"]);

                    // These reads run before UpdateProcess, so they return the stored values
                    // rather than the edited ones.
                    short iOldOrderNumber = Convert.ToInt16(Entity.DataManager.GetValue(string.Format("SELECT OrderNumber FROM Objects_Images WHERE ImageId = '{0}'", sImageId)));
                    bool bOldMainImage = Convert.ToBoolean(Entity.DataManager.GetValue(string.Format("SELECT MainImage FROM Objects_Images WHERE ImageId = '{0}'", sImageId)));

                    if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, null))
                    {
                        // Set antoher image as the main one.
                        if (bMainImage != bOldMainImage)
                        {
                            // Making this image main clears the flag on every other image of the
                            // object, so at most one stays main.
                            if (bMainImage == true)
                            {
                                Entity.DataManager.ExecuteSql(string.Format("UPDATE Objects_Images SET MainImage = 0 WHERE ObjectName = '{0}' AND ObjectId = '{1}' AND MainImage = 1 AND ImageId <> '{2}'", sObjectName, sObjectId, sImageId));
                            }
                            else
                            {
                                // When this image stops being main, the method counts the
                                // remaining main images. If there are none, it promotes the other
                                // image with the lowest OrderNumber, and TOP (1) limits that to a
                                // single row when numbers tie.
                                short iMainImagesCount = Convert.ToInt16(Entity.DataManager.GetValue(string.Format("SELECT COUNT(ImageId) AS ImageId FROM Objects_Images WHERE ObjectName = '{0}' AND ObjectId = '{1}' AND MainImage = 1", sObjectName, sObjectId)));

                                if (iMainImagesCount == 0)
                                {
                                    Entity.DataManager.ExecuteSql(string.Format("UPDATE TOP (1) Objects_Images SET MainImage = 1 WHERE ObjectName = '{0}' AND ObjectId = '{1}' AND OrderNumber = (SELECT MIN(OrderNumber) AS OrderNumber FROM Objects_Images WHERE ObjectName = '{0}' AND ObjectId = '{1}' AND ImageId <> '{2}') AND ImageId <> '{2}'", sObjectName, sObjectId, sImageId));
                                }
                            }
                        }
                        
                        // Change the order numbers.
                        if (iOrderNumber != iOldOrderNumber)
                        {
                            string sToSubsBy = "";
                            string sBetweenFirst = "";

                            // Shifts only the images between the old and new positions. For
                            // example, moving from 5 to 2 adds 1 to positions 2 to 4, giving 3 to
                            // 5, while moving from 2 to 5 subtracts 1 from positions 3 to 5,
                            // giving 2 to 4. The image itself is excluded by ImageId.
                            if (iOrderNumber < iOldOrderNumber)
                            {
                                sToSubsBy = "+";
                                sBetweenFirst = iOrderNumber.ToString() + " AND " + iOldOrderNumber.ToString();
                            }
                            else
                            {
                                sToSubsBy = "-";
                                sBetweenFirst = iOldOrderNumber.ToString() + " AND " + iOrderNumber.ToString();
                            }

                            Entity.DataManager.ExecuteSql(string.Format("UPDATE Objects_Images SET OrderNumber = OrderNumber {0} 1 WHERE ObjectName = '{1}' AND ObjectId = '{2}' AND ImageId <> '{3}' AND OrderNumber BETWEEN {4}", sToSubsBy, sObjectName, sObjectId, sImageId, sBetweenFirst));
                        }

                        Ret.Success = true;
                        return true;
                    }
                    else
                    {
                        Ret.Success = false;
                        return false;
                    }
                }
                else
                {
                    Ret.Success = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error is recorded in Ret and then rethrown
                // wrapped, so the caller receives an exception instead of false.
                Ret.Success = false;
                Ret.LastException = ex;
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error updating image.", Exceptions.LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Deletes an image through ImageManager using the ImageId and ObjectName fields. Any
        /// exception is recorded in Ret and rethrown wrapped. Ret is passed by value, not by ref.
        /// </summary>
        public static bool RemoveImage(OBRIVIA.Objects.EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            { 
                UI.ImageManager.RemoveImage(Entity["ImageId"].ToString(), Entity["ObjectName"].ToString());

                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error deleting image.", Exceptions.LocalizedException.SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Deletes a document by DocGuid, ObjectName and ObjectId through DocumentManager. Like
        /// RemoveImage, it records an exception in Ret and then rethrows it wrapped.
        /// </summary>
        public static bool RemoveDocument(OBRIVIA.Objects.EntityObject Entity, ProcessManager.ProcessHelper Ret)
        {
            try
            {
                UI.DocumentManager.RemoveDocument(Entity["DocGuid"].ToString(), Entity["ObjectName"].ToString(), Entity["ObjectId"].ToString());

                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                throw new OBRIVIA.Exceptions.LocalizedException(ex, "Error deleting image.", Exceptions.LocalizedException.SeverityTypes.Error);
            }
        }
        #endregion
        #region "SentDocuments"
        /// <summary>
        /// Hands the listed attachments and mail fields to DocumentManager for sending. CC defaults
        /// to an empty string. Both the success message and the wrapped error text are translated
        /// in the Control area.
        /// </summary>
        public static bool SendSelectedDocuments(ref ProcessManager.ProcessHelper Ret, string ObjectName, string ObjectId, string Attachments, string mailTo, string mailSubject, string mailBody, string CC = "")
        {
            Translator o_trans = new Translator();
            try
            {
                UI.DocumentManager.SendSelectedDocuments(ObjectName, ObjectId, Attachments, mailTo, mailSubject, mailBody, CC);

                Ret.SuccessMessage = o_trans.Translate("Sending documents", eTranslation_Areas.Control);
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                throw new OBRIVIA.Exceptions.LocalizedException(ex, o_trans.Translate("Error sending documents", eTranslation_Areas.Control), Exceptions.LocalizedException.SeverityTypes.Error);
            }
        }
        #endregion

    }
}
