/*
 * Handles designer and session administration. EditStoredProcedure replaces a stored procedure
 * inside one transaction, then brings the process definition's name and parameters in line with
 * the new procedure. The AfterLogin methods call AfterLoginERP, which runs
 * pCRM_CreaRenraviaSesion, and store the returned pre, main and post SQL lists on the user's
 * "DataConnectionString" entry; AfterLogoffERPRenraviaFreeware runs pCRM_EliminaRenraviaSesion.
 * ScriptDatabase exports data scripts to files or a ZIP, and can also script schema objects with
 * SQL Server Management Objects into a folder found from the front-end path. Each public method
 * that takes the ProcessHelper catches its own exceptions and reports through Success and
 * LastException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using OBRIVIA.Data;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;


namespace OBRIVIA
{
    public partial class SysProcess
    {
        /// <summary>
        /// Edits the stored procedure.
        /// </summary>
        /// <param name="Entity">The entity.</param>
        /// <param name="ProcedureText">The procedure text.</param>
        /// <param name="Ret">The reten.</param>
        /// <returns>System.Boolean.</returns>
        public static bool EditStoredProcedure(EntityObject Entity, string ProcedureText, ref ProcessManager.ProcessHelper Ret)
        {
            // Declared outside the try so the finally block can roll back a transaction that is
            // still open, whichever way the method exits.
            DataManager databaseHelper = null;

            try
            {

                // Only designers may replace procedures. Everyone else falls through to the
                // access-denied result after this block.
                if (Entity.ConfToken.UserSecurity.IsDesigner)
                {
                    // Success is set early because CreateProcessParameters may later change it,
                    // and the success path returns whatever value Ret.Success ends up with.
                    Ret.Success = true;
                    // The entity's ConnStringID field is the key into the user's connection
                    // strings, so the procedure is replaced on whichever database that entry
                    // points to.
                    databaseHelper = new DataManager(Entity.ConfToken.UserSecurity.ConnectionStrings[Entity["ConnStringID"].ToString()]);
                    // The drop and the create share one transaction. The RollbackTrans calls in
                    // the failure branches therefore undo the drop as well, and the old procedure
                    // survives a failed create.
                    databaseHelper.BeginTrans();

                    // To edit we first delete.
                    databaseHelper.ExecuteSql(SqlResources.dropStoredProcedure(databaseHelper.Type, Entity["StoredName"].ToString()));
                    // ExecuteSql reports failure through LastException rather than by throwing, so
                    // each SQL step is followed by this check.
                    if (databaseHelper.LastException == null)
                    {
                        int nParams = 0;
                        string strStoredName = "";

                        string message = null;
                        // IsStored checks the new text and fills message, the declared procedure
                        // name and its parameter count through the ref arguments. The thrown error
                        // is caught below, and the finally block rolls back the drop.
                        if (!databaseHelper.IsStored(ProcedureText, ref message, ref strStoredName, ref nParams))
                        {
                            throw new Exceptions.LocalizedException(message, Exceptions.LocalizedException.SeverityTypes.Error);
                        }

                        // Next we write the new one.
                        databaseHelper.ExecuteSql(ProcedureText);
                        if (databaseHelper.LastException == null)
                        {
                            // The commit comes before the entity update. If the rename in the
                            // process definition then fails, the new procedure stays in the
                            // database.
                            databaseHelper.CommitTrans();

                            // The comparison ignores case. If StoredName is "pOld" but the text
                            // creates "pNew", the entity is updated to "pNew"; "pOld" has already
                            // been dropped.
                            if (strStoredName.ToLower() != Entity["StoredName"].ToString().ToLower())
                            {
                                Entity["StoredName"] = strStoredName;
                                if (!Entity.Update())
                                {
                                    Ret.LastException = new Exceptions.LocalizedException(databaseHelper.LastException, "Stored updated but can't change name in process definition");
                                    Ret.Success = false;
                                    return false;
                                }
                            }


                            // The process definition is loaded by ProcessName so its declared
                            // parameters can be compared with the new procedure's parameter count.
                            ProcessConfig processDef = new ProcessConfig(Entity["ProcessName"].ToString());
                            int iCountNoGIPE = 0;

                            // Parameters marked DetachedFromDB do not map to procedure parameters,
                            // so only the rest are counted. For example, four parameters with one
                            // detached give a count of 3, which matches a procedure with three
                            // parameters.
                            foreach (KeyValuePair<string, ObjectProperty> pars in processDef.Params)
                            {
                                if (!pars.Value.DetachedFromDB)
                                    iCountNoGIPE++;
                            }

                            // When GipeParams is off and the counts differ, a definition that
                            // already has parameters only gets a warning, and Success is left
                            // unchanged.
                            if ((!processDef.GipeParams) && (iCountNoGIPE != nParams) && (processDef.Params).Count > 0)

                            {
                                Localization.Translator translator = new Localization.Translator();
                                Ret.WarningMessage = translator.Translate("This stored has different parameters count.", Localization.eTranslation_Areas.Settings);
                            }

                            // A definition with no parameters at all gets them from
                            // CreateProcessParameters instead, which works on the same Ret.
                            if ((!processDef.GipeParams) && (iCountNoGIPE != nParams) && (processDef.Params).Count == 0)
                                CreateProcessParameters(Entity, ref Ret);


                            return Ret.Success;
                        }
                        else
                        {
                            // Rolling back here undoes the earlier drop too, so the old procedure
                            // is kept.
                            databaseHelper.RollbackTrans();
                            Ret.LastException = new Exceptions.LocalizedException(databaseHelper.LastException, "Error creating new stored.", Exceptions.LocalizedException.SeverityTypes.Error);
                            Ret.Success = false;
                            return false;
                        }

                    }
                    else
                    {
                        // The drop failed, so nothing has changed yet; the transaction is closed
                        // and the error is reported.
                        databaseHelper.RollbackTrans();
                        Ret.LastException =  new Exceptions.LocalizedException(databaseHelper.LastException, "Error deleting old stored.", Exceptions.LocalizedException.SeverityTypes.Error);
                        Ret.Success = false;
                        return false;
                    }


                }

                // Reached only when the user is not a designer.
                Ret.Success = false;
                Ret.LastException = new Exceptions.LocalizedException("Access denied. User must be designer", Exceptions.LocalizedException.SeverityTypes.Error);
                return false;

            }
            catch (Exception ex)
            {
                // This also catches the IsStored error. The finally block then rolls back whatever
                // the transaction still holds.
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
            finally
            {
                // InTrans is still true only when neither a commit nor a rollback ran, for example
                // after an exception.
                if (databaseHelper != null)
                {
                    if (databaseHelper.InTrans)
                        databaseHelper.RollbackTrans();
                }
            }
        }

        #region RenraviaFreeware

        /// <summary>
        /// Ejecutar tras login exitoso del usuario para el proceso de RenraviaFreeware
        /// </summary>
        /// <param name="Entity">Instancia.</param>
        /// <param name="Ret">Helper de resultado del proceso.</param>
        /// <returns>True o false</returns>
        public static bool AfterLoginERPRenraviaFreeware(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                Localization.Translator translator = new Localization.Translator();
                // A guest login skips session setup entirely and still reports success.
                if (Entity.ConfToken.UserSecurity.DefaultVars["currentUserLogin"].ToString().ToLower() != "guest")
                {
                    // Reference and subreference must both be non-blank, because they are passed
                    // to pCRM_CreaRenraviaSesion as its Reference and Subreference parameters.
                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentReference"]))
                    {
                        throw new ArgumentException(translator.Translate("Error creating Renravia Sesion. The field reference must include IdEmpleado", Localization.eTranslation_Areas.Settings));
                    }

                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"]))
                    {
                        throw new ArgumentException(translator.Translate("Error creating Renravia Sesion. The field Subreference must include IdDelegacion", Localization.eTranslation_Areas.Settings));
                    }

                    // The ProjectName application setting identifies the project to the procedure.
                    // The connection name tells AfterLoginERP which database to call.
                    Dictionary<string, ArrayList> renraviaSessionInstructions = AfterLoginERP(((IDictionary<string, ISetting>)Config.AppSettings)["ProjectName"].Value.ToString(), Entity.ConfToken.UserSecurity.DefaultVars["currentReference"].ToString(), Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"].ToString(), "DataConnectionString");

                    // All three lists are assigned exactly as returned, null included, so a list
                    // the procedure did not supply clears any earlier value on the connection
                    // entry.
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PreSQLContext = renraviaSessionInstructions["PreSQLInstructions"];
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].SQLContext = renraviaSessionInstructions["SQLInstructions"];
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PostSQLContext = renraviaSessionInstructions["PostSQLInstructions"];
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

        /// <summary>
        /// Like AfterLoginERPRenraviaFreeware, but when no Pre/Post instructions come back it
        /// impersonates the employee's database login for each command, using EXECUTE AS and then
        /// REVERT.
        /// </summary>
        public static bool AfterLoginERPRenraviaFreewareUser(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            // This DataManager is opened by connection name only to look up the employee's login,
            // and the finally block closes it.
            DataManager dataManager = new DataManager("DataConnectionString", false, null, null, null);
            try
            {
                Localization.Translator translator = new Localization.Translator();
                if (Entity.ConfToken.UserSecurity.DefaultVars["currentUserLogin"].ToString().ToLower() != "guest")
                {
                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentReference"]))
                    {
                        throw new ArgumentException(translator.Translate("Error creating Renravia Sesion. The field reference must include IdEmpleado", Localization.eTranslation_Areas.Settings));
                    }

                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"]))
                    {
                        throw new ArgumentException(translator.Translate("Error creating Renravia Sesion. The field Subreference must include IdDelegacion", Localization.eTranslation_Areas.Settings));
                    }
                    
                    // Single quotes in the reference are doubled so the value stays inside the SQL
                    // string literal.
                    string sql = $"Select [Login] from empleados_datos where IdEmpleado='{Entity.ConfToken.UserSecurity.DefaultVars["currentReference"].ToString().Replace("'", "''")}'";

                    string login = (string)dataManager.GetValue(sql);
                    Dictionary<string, ArrayList> renraviaSessionInstructions = AfterLoginERP(((IDictionary<string, ISetting>)Config.AppSettings)["ProjectName"].Value.ToString(), Entity.ConfToken.UserSecurity.DefaultVars["currentReference"].ToString(), Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"].ToString(), "DataConnectionString");
                    // SQLContext is always taken from the procedure. The pre and post contexts are
                    // set only after the login check, so for a blank login or NOLOGIN they keep
                    // their previous values.
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].SQLContext = renraviaSessionInstructions["SQLInstructions"];

                    // A blank login, or "NOLOGIN" in any case, means no impersonation, and session
                    // setup ends with success.
                    if (Utilities.General.Util.IsBlank(login) || login.ToUpper() == "NOLOGIN")
                    {
                        Ret.Success = true;
                        return true;
                    }

                    // Pre instructions supplied by the procedure take priority. Otherwise a single
                    // EXECUTE AS USER is used, with quotes doubled; a login ab'c becomes EXECUTE
                    // AS USER = 'ab''c';.
                    if (!Utilities.General.Util.IsBlank(renraviaSessionInstructions["PreSQLInstructions"]))
                    {
                        Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PreSQLContext = renraviaSessionInstructions["PreSQLInstructions"];
                    }
                    else
                    {
                        Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PreSQLContext = new ArrayList() { $"EXECUTE AS USER = '{login.Replace("'", "''")}';" };
                    }

                    // With no post instructions from the procedure, REVERT is used. It undoes the
                    // EXECUTE AS and restores the connection's own identity.
                    if (!Utilities.General.Util.IsBlank(renraviaSessionInstructions["PostSQLInstructions"]))
                    {
                        Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PostSQLContext = renraviaSessionInstructions["PostSQLInstructions"];
                    }
                    else
                    {
                        Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PostSQLContext = new ArrayList() { "REVERT;" };
                    }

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
            finally
            {
                if (dataManager != null)
                {
                    dataManager.Close();
                }
            }
        }

        /// <summary>
        /// Ejecutar tras login exitoso del usuario para el proceso de RenraviaFreewarePortal
        /// </summary>
        /// <param name="Entity">Instancia.</param>
        /// <param name="Ret">Helper de resultado del proceso.</param>
        /// <returns>True o false</returns>
        public static bool AfterLoginERPRenraviaFreewarePortal(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // Guests skip session setup, the same as in the other after-login methods.
                if (Entity.ConfToken.UserSecurity.DefaultVars["currentUserLogin"].ToString().ToLower() != "guest")
                {
                    // Unlike the other after-login methods, no reference check is made, and "0" is
                    // passed for both Reference and Subreference.
                    Dictionary<string, ArrayList> renraviaSessionInstructions = AfterLoginERP(((IDictionary<string, ISetting>)Config.AppSettings)["ProjectName"].Value.ToString(), "0", "0", "DataConnectionString");

                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PreSQLContext = renraviaSessionInstructions["PreSQLInstructions"];
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].SQLContext = renraviaSessionInstructions["SQLInstructions"];
                    Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].PostSQLContext = renraviaSessionInstructions["PostSQLInstructions"];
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



        /// <summary>
        /// Runs pCRM_CreaRenraviaSesion and groups the non-blank values of its PreSQLInstruction,
        /// SQLInstruction and PostSQLInstruction columns into three lists, keeping row order. A
        /// list stays null when no row has a value for it, and a missing column simply leaves its
        /// list null.
        /// </summary>
        public static Dictionary<string, ArrayList> AfterLoginERP(string ProjectName, string Reference, string Subreference, string cnnString = "DataConnectionString")
        {
            Localization.Translator translator = new Localization.Translator();
            // All three keys exist from the start, so callers can index them directly. Each value
            // stays null until some row supplies an instruction for it.
            Dictionary<string, ArrayList> retValues = new Dictionary<string, ArrayList>() {
                { "PreSQLInstructions", null },
                { "SQLInstructions", null },
                { "PostSQLInstructions", null }
            };
            DataManager dataManager = new DataManager(cnnString, false, null, null, null);
            DataTable dataTable = new DataTable();
            // These parameter names must match those declared by pCRM_CreaRenraviaSesion.
            BaseCollection storedParameters = new BaseCollection
            {
                { "ProjectName", ProjectName },
                { "Reference", Reference},
                { "Subreference", Subreference},
            };

            // The flag starts true and the call can clear it. The check after the loop treats
            // false as "procedure not found", as opposed to a general execution error.
            bool exstential = true;
            if (dataManager.ExecuteStoredResult("pCRM_CreaRenraviaSesion", storedParameters, ref dataTable, ref exstential))
            {
                // For example, rows (Pre "A", SQL null) and (Pre "B", SQL "X") give
                // PreSQLInstructions [A, B], SQLInstructions [X], and PostSQLInstructions null.
                foreach (DataRow row in dataTable.Rows)
                {
                    // The column is checked before it is read, so a result set that lacks a column
                    // is skipped instead of throwing.
                    if ((dataTable.Columns.Contains("PreSQLInstruction") && !Utilities.General.Util.IsBlank(row["PreSQLInstruction"])))
                    {
                        if (retValues["PreSQLInstructions"] != null)
                        {
                            retValues["PreSQLInstructions"].Add(row["PreSQLInstruction"]);
                        }
                        else
                        {
                            retValues["PreSQLInstructions"] = new ArrayList() { row["PreSQLInstruction"] };
                        }
                    }

                    if ((dataTable.Columns.Contains("SQLInstruction") && !Utilities.General.Util.IsBlank(row["SQLInstruction"])))
                    {
                        if (retValues["SQLInstructions"] != null)
                        {
                            retValues["SQLInstructions"].Add(row["SQLInstruction"]);
                        }
                        else
                        {
                            retValues["SQLInstructions"] = new ArrayList() { row["SQLInstruction"] };
                        }
                    }

                    if ((dataTable.Columns.Contains("PostSQLInstruction") && !Utilities.General.Util.IsBlank(row["PostSQLInstruction"])))
                    {
                        if (retValues["PostSQLInstructions"] != null)
                        {
                            retValues["PostSQLInstructions"].Add(row["PostSQLInstruction"]);
                        }
                        else
                        {
                            retValues["PostSQLInstructions"] = new ArrayList() { row["PostSQLInstruction"] };
                        }
                    }
                }

                return retValues;
            }


            // Reached only when ExecuteStoredResult failed. A cleared flag gives the "not found"
            // message; any other failure wraps the DataManager's LastException.
            if (!exstential)
                throw new InvalidOperationException(translator.Translate("Stored not found pCRM_CreaRenraviaSesion and/or pCRM_EliminaRenraviaSesion.", Localization.eTranslation_Areas.Settings));

            throw new InvalidOperationException(translator.Translate("Error creating Renravia Sesion.", Localization.eTranslation_Areas.Settings), dataManager.LastException);

        }

        /// <summary>
        /// Ejecutar tras el logoff del usuario para el proceso de RenraviaFreeware
        /// </summary>
        /// <param name="Entity">Instancia.</param>
        /// <param name="Ret">Helper de resultado del proceso.</param>
        /// <returns>True o false</returns>
        public static bool AfterLogoffERPRenraviaFreeware(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                if (Entity.ConfToken.UserSecurity.DefaultVars["currentUserLogin"].ToString().ToLower() != "guest")
                {
                    // This uses the same connection entry object whose SQL contexts were set at
                    // login.
                    DataManager dataManager = new DataManager(Entity.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"]);
                    DataTable dataTable = new DataTable();
                    BaseCollection storedParameters = new BaseCollection();
                    // The same reference and subreference rules as login apply here, but failures
                    // are raised as InvalidOperationException with untranslated text.
                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentReference"]))
                    {
                        throw new InvalidOperationException("Error eliminado Renravia Sesion. El campo reference debe incluir el IdEmpleado");
                    }
                    if (Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"]))
                    {
                        throw new InvalidOperationException("Error eliminando Renravia Sesion. El campo Subreference debe incluir el IdDelegacion");
                    }

                    // The parameters mirror the login call, so the procedure receives the same
                    // ProjectName, Reference and Subreference that created the session.
                    storedParameters.Add("ProjectName", ((IDictionary<string, ISetting>)Config.AppSettings)["ProjectName"].Value.ToString());

                    if (!Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentReference"]))
                    {
                        storedParameters.Add("Reference", Entity.ConfToken.UserSecurity.DefaultVars["currentReference"]);
                    }
                    if (!Utilities.General.Util.IsBlank(Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"]))
                    {
                        storedParameters.Add("Subreference", Entity.ConfToken.UserSecurity.DefaultVars["currentSubreference"]);
                    }

                    bool exstential = true;
                    // Same missing-procedure and failure distinction as in AfterLoginERP, but for
                    // pCRM_EliminaRenraviaSesion.
                    if (!dataManager.ExecuteStoredResult("pCRM_EliminaRenraviaSesion", storedParameters, ref dataTable, ref exstential))
                    {
                        if (!exstential)
                            throw new InvalidOperationException("No se encuentra la stored pCRM_CreaRenraviaSesion y/o pCRM_EliminaRenraviaSesion.");

                        throw new InvalidOperationException("Error creando Renravia Sesion.", dataManager.LastException);
                    }

                }

                // Guests, and logoffs where the procedure succeeded, both end here with success.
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

        #region scripting
        /// <summary>
        /// Scriptings the database.
        /// </summary>
        /// <param name="Entity">The entity.</param>
        /// <param name="OriginId">The origin id.</param>
        /// <param name="Mode">The mode.</param>
        /// <param name="DownloadZip">if set to <c>true</c> [download zip].</param>
        /// <param name="Structure">if set to <c>true</c> the database structure is scripted too.</param>
        /// <param name="Ret">The reten.</param>
        /// <returns>System.Boolean.</returns>
        public static bool ScriptDatabase(IEntity Entity, object OriginId, string Mode, bool DownloadZip, bool Structure, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                Localization.Translator translator = new Localization.Translator();
                DataManager dataManager = Entity.DataManager;
                dataManager.Timeout = 600;
                string stored = "zScript";
                string sMessage = "";
                // The mode is compared without regard to case. "sql" selects zScript, "json"
                // selects zScriptJSON, and any other value keeps the default zScript.
                switch (Mode.ToLower())
                {
                    case "sql":
                        stored = "zScript";
                        break;
                    case "json":
                        stored = "zScriptJSON";
                        break;
                }

                // Only an int OriginId is appended, as an argument in the command text. For
                // example, 5 gives "zScript 5", while the string "5" is ignored.
                if (OriginId != null && OriginId is int)
                    stored += " " + OriginId?.ToString();

                // Each table in the returned DataSet holds script content, which is handed to
                // GenerateZIP or GenerateFiles.
                DataSet dsScript = dataManager.DataSet(stored);

                // DataManager reports errors through LastException rather than by throwing, so
                // failure is checked here before the results are used.
                if (dataManager.LastException != null)
                {
                    Ret.Success = false;
                    Ret.LastException = dataManager.LastException;
                    return false;
                }

                // An empty result only adds a message. The structure step below still runs when it
                // is requested.
                if (dsScript.Tables.Count == 0)
                {
                    sMessage += translator.Translate("<b>Data:</b> No results for scripting.", Localization.eTranslation_Areas.Scripting) + "\r\n";

                }
                else
                {
                    if (DownloadZip)
                    {
                        // GenerateZIP gets no message reference, so only the file path and the
                        // structure step add text to sMessage.
                        GenerateZIP(Entity, dsScript, Ret);
                    }
                    else
                    {
                        GenerateFiles(Entity, dsScript, Ret, ref sMessage);
                    }
                }

                // Structure scripting is independent of the data result and runs whenever it is
                // requested.
                if (Structure)
                {
                    GenerateStructure(Ret, ref sMessage);
                }


                // The messages collected so far, separated by \r\n, are shown as one client-side
                // alert. String.raw keeps backslashes in folder paths from being read as escapes.
                if (!Utilities.General.Util.IsBlank(sMessage))
                {
                    Ret.JSCode += "obrivia.msg.alert(String.raw`" + sMessage + " `);";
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

        /// <summary>
        /// Finds the database project folder and scripts the schema into it. Every outcome, errors
        /// included, is appended to Message instead of being thrown.
        /// </summary>
        private static void GenerateStructure(ProcessManager.ProcessHelper Ret, ref string Message)
        {
            bool bCanWrite = true;
            bool bConf = false;
            var localizer = new Localization.Translator();
            // Outside the development environment, only a notice is added and nothing is written.
            if (!Utilities.General.Util.IsRunningInVisualStudio())
            {
                Message += localizer.Translate("<b>Structure:</b> Only available from the visual studio project", Localization.eTranslation_Areas.Scripting) + "\r\n";
                return;
            }

            // The application root "~" is mapped to a physical path. The trailing backslash is
            // removed so GetFileName returns the folder name and not an empty string; "C:\w\Site\"
            // becomes "C:\w\Site", giving "Site".
            string stDestination = Ret.ConfToken.MapFrontPath("~");
            if (stDestination.EndsWith("\\"))
            {
                stDestination = stDestination.Remove(stDestination.Length - 1);
            }

            string stProjectName = Path.GetFileName(stDestination);

            // The first candidate is a sibling folder named after the project, such as
            // "C:\w\Site_DataBD". It is scripted from DataConnectionString.
            var parentDir = Directory.GetParent(stDestination);
            if (!Utilities.General.Util.IsBlank(parentDir))
            {
                stDestination = parentDir.FullName + "\\" + stProjectName + "_DataBD";

                if (!Directory.Exists(stDestination))
                {
                    // The fallback climbs two more levels. For D:\a\b\c\Site the parent is
                    // D:\a\b\c, so the candidate is D:\a\BBDD\FLEXIGOBD\FLEXIGOBD, scripted from
                    // ConfConnectionString. A missing level or folder stops the write.
                    parentDir = parentDir.Parent;
                    if (!Utilities.General.Util.IsBlank(parentDir))
                    {
                        parentDir = parentDir.Parent;

                        if (!Utilities.General.Util.IsBlank(parentDir))
                        {

                            stDestination = parentDir.FullName + "\\BBDD\\FLEXIGOBD\\FLEXIGOBD";
                            bConf = true;
                            if (!Directory.Exists(stDestination))
                            {
                                bCanWrite = false;
                            }
                        }
                        else
                            bCanWrite = false;
                    }
                    else
                        bCanWrite = false;
                }

            }
            else
                bCanWrite = false;

            if (bCanWrite)
            {
                // The trailing separator is added so "dbo" is appended as a subfolder and not
                // joined onto the last folder name.
                if (!stDestination.EndsWith("\\"))
                    stDestination += "\\";

                try
                {
                    string connectionString;
                    if (bConf)
                    {
                        connectionString = Ret.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"].ConnString;
                    }
                    else
                    {
                        connectionString = Ret.ConfToken.UserSecurity.ConnectionStrings["DataConnectionString"].ConnString;
                    }
                    // Schema scripts go into a "dbo" subfolder of the chosen destination.
                    GenerateStructureScripts(connectionString, stDestination + "dbo");

                    Message += localizer.Translate("<b>Structure:</b> Files were properly generated into: ", Localization.eTranslation_Areas.Scripting) + stDestination + "dbo" + "\r\n";
                }
                catch (Exception ex)
                {
                    // Scripting errors are reported in the alert text, not through Ret, so
                    // ScriptDatabase still reports success.
                    Message += localizer.Translate("<b>Structure error:</b> ", Localization.eTranslation_Areas.Scripting) + ex.Message + "\r\n";
                }
            }
            else
            {
                Message += localizer.Translate("<b>Structure:</b> Database project folder not found", Localization.eTranslation_Areas.Scripting) + "\r\n";
            }
        }

        /// <summary>
        /// Scripts each user schema object of the database named in the connection string into type
        /// subfolders under outputDirectory, one file per object through the two writer methods.
        /// </summary>
        private static void GenerateStructureScripts(string connectionString, string outputDirectory)
        {
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            var serverConnection = new ServerConnection(sqlConnection);
            var server = new Server(serverConnection);

            // The database to script is taken from the connection string's catalog, not from a
            // separate parameter.
            string databaseName = sqlConnection.Database;

            var db = server.Databases[databaseName];

            // CreateDirectory also creates any missing parent folders, such as the "dbo" level.
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // These options script keys, defaults, indexes, constraints and triggers together with
            // each table, and leave collation out so the scripts do not fix a collation.
            var ops = new ScriptingOptions
            {
                NoCollation = true,
                AnsiFile = false,
                AnsiPadding = false,
                DriForeignKeys = true,
                DriDefaults = true,
                DriPrimaryKey = true,
                DriIndexes = true,
                DriNonClustered = true,
                DriUniqueKeys = true,
                DriAllConstraints = true,
                Triggers = true,
                ScriptSchema = true,
                EnforceScriptingOptions = true,
                Indexes = true
            };

            // Procesar Tablas
            if (db.Tables.Count > 0)
            {
                var tablesDir = Path.Combine(outputDirectory, "Tables");
                if (!Directory.Exists(tablesDir)) Directory.CreateDirectory(tablesDir);
                foreach (Table table in db.Tables)
                {
                    // System tables are skipped, and so is any table whose name contains
                    // "zversion" in any case.
                    if (!table.IsSystemObject && !table.Name.ToLower().Contains("zversion"))
                    {
                        // Table scripts are passed as a string list, unlike the other object
                        // types, which pass the SMO script collection directly.
                        WriteEstructureTableScripts(table.Script(ops).Cast<string>().ToList(), table.Name, tablesDir);
                    }
                }
            }

            // Procesar Stored Procedures
            if (db.StoredProcedures.Count > 0)
            {
                var storedProceduresDir = Path.Combine(outputDirectory, "Stored Procedures");
                if (!Directory.Exists(storedProceduresDir)) Directory.CreateDirectory(storedProceduresDir);
                foreach (StoredProcedure storedProcedure in db.StoredProcedures.Cast<StoredProcedure>())
                {
                    if (!storedProcedure.IsSystemObject)
                    {
                        WriteEstructureGenericScripts(storedProcedure.Script(ops), storedProcedure.Name, storedProceduresDir);
                    }
                }
            }

            // Procesar Vistas
            if (db.Views.Count > 0)
            {
                var viewsDir = Path.Combine(outputDirectory, "Views");
                if (!Directory.Exists(viewsDir)) Directory.CreateDirectory(viewsDir);
                foreach (View view in db.Views.Cast<View>())
                {
                    if (!view.IsSystemObject)
                    {
                        WriteEstructureGenericScripts(view.Script(ops), view.Name, viewsDir);
                    }
                }
            }

            // Procesar Funciones Escalares
            if (db.UserDefinedFunctions.Count > 0)
            {
                var scalarFunctionsDir = Path.Combine(outputDirectory, "Functions");
                if (!Directory.Exists(scalarFunctionsDir)) Directory.CreateDirectory(scalarFunctionsDir);
                // UserDefinedFunctions includes table-valued functions as well as scalar ones, so
                // all of them are written to Functions.
                foreach (UserDefinedFunction scalarFunction in db.UserDefinedFunctions.Cast<UserDefinedFunction>())
                {
                    if (!scalarFunction.IsSystemObject)
                    {
                        WriteEstructureGenericScripts(scalarFunction.Script(ops), scalarFunction.Name, scalarFunctionsDir);
                    }
                }
            }

            // Procesar Tipos Definidos por el Usuario
            if (db.UserDefinedDataTypes.Count > 0)
            {
                var userDefinedTypesDir = Path.Combine(outputDirectory, "User Defined Types");
                if (!Directory.Exists(userDefinedTypesDir)) Directory.CreateDirectory(userDefinedTypesDir);
                foreach (UserDefinedDataType userDefinedType in db.UserDefinedDataTypes.Cast<UserDefinedDataType>())
                {
                    // User-defined data types are not filtered by IsSystemObject; every entry is
                    // written.
                    WriteEstructureGenericScripts(userDefinedType.Script(ops), userDefinedType.Name, userDefinedTypesDir);
                }
            }

            // Procesar Tipos de Datos Definidos por el Usuario de Tabla
            if (db.UserDefinedTableTypes.Count > 0)
            {
                // Table types share the User Defined Types folder with the data types above.
                var userDefinedTableTypesDir = Path.Combine(outputDirectory, "User Defined Types");
                if (!Directory.Exists(userDefinedTableTypesDir)) Directory.CreateDirectory(userDefinedTableTypesDir);
                foreach (UserDefinedTableType userDefinedTableType in db.UserDefinedTableTypes.Cast<UserDefinedTableType>())
                {
                    WriteEstructureGenericScripts(userDefinedTableType.Script(ops), userDefinedTableType.Name, userDefinedTableTypesDir);
                }
            }

            // Procesar Triggers de Base de Datos
            if (db.Triggers.Count > 0)
            {
                var triggersDir = Path.Combine(outputDirectory, "Database Triggers");
                if (!Directory.Exists(triggersDir)) Directory.CreateDirectory(triggersDir);
                // Database-level DDL triggers go in their own folder. Table triggers are already
                // included in the table scripts because Triggers is set in the options.
                foreach (DatabaseDdlTrigger trigger in db.Triggers.Cast<DatabaseDdlTrigger>())
                {
                    if (!trigger.IsSystemObject)
                    {
                        WriteEstructureGenericScripts(trigger.Script(ops), trigger.Name, triggersDir);
                    }
                }
            }
        }
        #endregion
    }
}
