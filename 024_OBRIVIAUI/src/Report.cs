/*
 * Produces report files and Excel exports for configured objects. GetReportPDFBase64 packs its
 * arguments into a URL-encoded query string, Base64-encodes it as a report id and passes it to
 * GetReport. GetReport decodes the id, builds an EntityCollection or EntityObject, and then takes
 * one of two paths: it renders a DevExpress XtraReport into memory, or it sends a JSON report
 * document over a named pipe to a separately started Obrivia.Crystal process and reads the
 * rendered bytes back. StreamString and StreamByteArray carry that pipe exchange, and both frame
 * each message with a four-byte little-endian length prefix. GetReportExcel and GetExcelExport
 * fill a DataSet from a view or module SQL, write it to an .xlsx file under ~/custom/, and return
 * a window.open script that points at a delete-after-download link.
 */
using DevExpress.DataAccess.Sql;
using DevExpress.XtraReports.UI;
using OBRIVIA.Data;
using OBRIVIA.priveNix;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using DevExpress.XtraReports.Services;
using System.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Holds only static members and nested helper types; most methods read configuration and open
    /// entities through GlobalVars.ConfToken, so it must be initialised before any call.
    /// </summary>
    public static class Report
    {
        #region GetFiles

        /// <summary>
        /// Runs pNet_getReportConfig on the ConfConnectionString database and returns the first
        /// result row as a BaseCollection. When the row's MaxRows is positive and ObjectName names
        /// a collection object, it adds CurrentRows so the caller can compare the live row count
        /// with the limit.
        /// </summary>
        public static BaseCollection GetReportConfig(string ReportName, string ObjectName, string ObjectWhere)
        {
            OBRIVIA.Data.DataManager lDataManager = new OBRIVIA.Data.DataManager("ConfConnectionString");
            BaseCollection lParams = new BaseCollection();
            // ReportName must not be null, because calling ToString on null throws
            // NullReferenceException before the procedure runs.
            lParams.Add("ReportName", ReportName.ToString());


            // ObjectName is added as a procedure parameter only when it is non-blank, so a blank
            // name reaches the procedure as an absent parameter rather than an empty one.
            if (!Util.IsBlank(ObjectName))
            {
                lParams.Add("ObjectName", ObjectName);
            }


            System.Data.DataTable lReportConfig = new System.Data.DataTable();

            lDataManager.ExecuteStoredResult("pNet_getReportConfig", lParams, ref lReportConfig);
            if (lReportConfig.Rows.Count > 0)
            {
                // Every row is converted, but only the first one is used; any further rows the
                // procedure returns are ignored.
                var lResult = OBRIVIA.Utilities.SQL.SQLUtilities.DataTableToList(lReportConfig, GlobalVars.ConfToken, false);
                BaseCollection lNewParam = lResult[0];
                // The cast requires MaxRows to arrive as a boxed int. Because && short-circuits,
                // the ObjectsConfiguration lookup happens only for a non-blank ObjectName.
                // Example: MaxRows 500 with a collection that holds 320 rows under ObjectWhere
                // adds CurrentRows = 320.
                if ((int)lNewParam["MaxRows"] > 0 && !Util.IsBlank(ObjectName) && GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                {
                    EntityCollection lCollection = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                    lNewParam.Add("CurrentRows", lCollection.Count);
                }

                return lNewParam;
            }
            else
            {
                // An empty result means no report with this name is configured; the caller gets an
                // ArgumentException instead of a null collection.
                throw new ArgumentException("Can't find a report with this name");
            }
        }

        /// <summary>
        /// Builds a report id in the same format GetReport decodes, always asks for PDF, and
        /// returns the rendered bytes as a Base64 string. It returns null when GetReport produces
        /// no file or an empty one.
        /// </summary>
        public static string GetReportPDFBase64(string ObjectName, string ObjectWhere, string ReportName, string ReportWhere, string ReportTypeId, string Params, string Defaults, bool HasParams)
        {
            try
            {
                if (String.IsNullOrEmpty(ReportName))
                    throw new OBRIVIA.Exceptions.LocalizedException("Report must have a Report Name");

                if (String.IsNullOrEmpty(ObjectName))
                    throw new OBRIVIA.Exceptions.LocalizedException("Report must have an Object Name");

                // ParseQueryString on an empty string returns a writable collection whose ToString
                // emits URL-encoded key=value pairs joined by '&'. That is the format GetReport
                // parses back.
                NameValueCollection ReportParams = HttpUtility.ParseQueryString(String.Empty);
                ReportParams["ObjectName"] = ObjectName;
                // A null ObjectWhere becomes an empty string so the key is always present in the
                // encoded id.
                ReportParams["ObjectWhere"] = ObjectWhere ?? String.Empty;
                ReportParams["ReportName"] = ReportName;
                // This value must exactly match an eReportModes member name, because GetReport
                // turns it back into the enum with Enum.Parse.
                ReportParams["ReportMode"] = "PDF";

                // Optional keys are written only when they have content. For filter, GetReport
                // then reads null.
                if (!String.IsNullOrEmpty(ReportWhere))
                {
                    ReportParams["filter"] = ReportWhere;
                }

                if (!String.IsNullOrEmpty(Params))
                {
                    ReportParams["Params"] = Params;
                }

                if (!String.IsNullOrEmpty(Defaults))
                {
                    ReportParams["Defaults"] = Defaults;
                }

                if (HasParams)
                {

                    // GetReport only tests HasParams for non-blankness, and only when no Params
                    // value was given, so the literal "true" is just a marker.
                    ReportParams["HasParams"] = "true";
                }

                // Example: ObjectName "Customer", ReportName "Invoice" and no other options
                // produce "ObjectName=Customer&ObjectWhere=&ReportName=Invoice&ReportMode=PDF".
                // That string is UTF-8 encoded and then Base64 encoded.
                string reportId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ReportParams.ToString()));

                // A fresh DI scope is created for each call, and the services resolved from it are
                // disposed with the scope at the end of the using block; ServiceProvider.Provider
                // must already be set.
                using (IServiceScope scope = ServiceProvider.Provider.CreateScope())
                {
                    IServiceProvider provider = scope.ServiceProvider;
                    IReportProvider reportProvider = provider.GetRequiredService<IReportProvider>();
                    IApplicationInfoProvider appInfoProvider = provider.GetRequiredService<IApplicationInfoProvider>();

                    // The application's ProcessId becomes BackendPID, which selects the pipe name
                    // and is passed to the started helper process on the non-DevExpress path.
                    var reportFile = GetReport(reportProvider, reportId, appInfoProvider.ProcessId);

                    // GetReport returns null when a DevExpress report yields nothing or hits its
                    // swallowed exception, and zero-length data arises for modes the export switch
                    // does not handle.
                    if (reportFile == null || reportFile.Data == null || reportFile.Data.Length == 0)
                    {
                        return null;
                    }

                    return Convert.ToBase64String(reportFile.Data);
                }
            }
            catch (Exception lEx)
            {
                // The argument checks above sit inside the try block, so their LocalizedExceptions
                // are wrapped a second time here along with any rendering failure.
                throw new OBRIVIA.Exceptions.LocalizedException(lEx, "Error generating Base64 PDF for report " + ReportName);
            }
        }

        /// <summary>
        /// Extension method that returns Stream.Null: reading it yields no bytes and anything
        /// written to it is discarded.
        /// </summary>
        public static Stream GetReportStream(this JSONCrystalReportDocument document)
        {
            return Stream.Null;
        }

        /// <summary>
        /// Serializable result of the Excel exports. Success stays false and Link stays null when
        /// the workbook could not be written.
        /// </summary>
        [Serializable]
        public class ReportExcelHelper
        {
            public bool Success;
            /// <summary>
            /// Holds a JavaScript window.open call, not a bare URL, so the client must run it as
            /// script.
            /// </summary>
            public string Link;
        }

        /// <summary>
        /// Exports a configured report's view data to an .xlsx file. Params and Defaults are JSON
        /// arrays of KeyValuePairs. The data read and the file write run inside an impersonation
        /// block.
        /// </summary>
        public static ReportExcelHelper GetReportExcel(string ObjectName, string ObjectWhere, string ReportName, string AdditionalWhere = null, string Params = null, string Defaults = null)
        {
            Report.ReportExcelHelper ReportExcel = new ReportExcelHelper();
            OBRIVIA.Security.Impersonate Impersonater = new OBRIVIA.Security.Impersonate();
            try
            {
                // A blank string and the JSON literal null both end up as an empty array, so the
                // Concat below never sees null. Malformed JSON throws and is wrapped by the catch.
                var _params = !Util.IsBlank(Params) ? JsonConvert.DeserializeObject<OBRIVIA.Utilities.General.KeyValuePairs[]>(Params) ?? Array.Empty<OBRIVIA.Utilities.General.KeyValuePairs>() : Array.Empty<OBRIVIA.Utilities.General.KeyValuePairs>();
                var _defaults = !Util.IsBlank(Defaults) ? JsonConvert.DeserializeObject<OBRIVIA.Utilities.General.KeyValuePairs[]>(Defaults) ?? Array.Empty<OBRIVIA.Utilities.General.KeyValuePairs>() : Array.Empty<OBRIVIA.Utilities.General.KeyValuePairs>();
                // Explicit params come before defaults in the combined array passed to
                // GetDataView.
                var params_view = _params.Concat(_defaults).ToArray();
                // Within the try block, Report names this sysreport row rather than the enclosing
                // class; its ViewName and ReportDescrip columns drive the export.
                EntityObject Report = new EntityObject("Sysreport", "Reports.ReportName='" + EscapeSqlLiteral(ReportName) + "'", GlobalVars.ConfToken);
                // startImpersonation returns object, so the lambda's ReportExcelHelper is cast
                // back.
                return (ReportExcelHelper)Impersonater.startImpersonation(() =>
                {
                    DataSet ds;
                    // Collection objects and single objects expose GetDataView with different
                    // parameter lists. Both calls ask for rows starting at 0 with a limit of
                    // 1000000.
                    if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
                    {
                        EntityCollection list = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        ds = list.GetDataView(Report["ViewName"].ToString(), 0, 1000000, AdditionalWhere, null, params_view).DataSet;
                    }
                    else
                    {
                        EntityObject entityObject = new EntityObject(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                        ds = entityObject.GetDataView(Report["ViewName"].ToString(), 0, 1000000, AdditionalWhere, "", "", null, params_view).DataSet;
                    }
                    // The 32-hex-digit "N" GUID suffix keeps concurrent exports of the same report
                    // from sharing a path, e.g. ReportDescrip "Sales" gives "Sales_" plus 32 hex
                    // digits plus ".xlsx".
                    string lExcelPath = GlobalVars.ConfToken.MapFrontPath("~/custom/" + Report["ReportDescrip"].ToString() + "_" + Guid.NewGuid().ToString("N") + ".xlsx");
                    // When DataSetToExcel returns false, the helper is returned unchanged with
                    // Success false.
                    if (Util.DataSetToExcel(lExcelPath, ds))
                    {
                        Download d = new Download();
                        d.Path = lExcelPath;
                        // The generated file is removed once downloaded, so each export link
                        // serves one download.
                        d.DeleteAfterDownload = true;
                        ReportExcel.Success = true;
                        // ResolveUrl turns the application-relative download link into a client
                        // URL before it is embedded in the script string.
                        ReportExcel.Link = string.Format("window.open('{0}')", GlobalVars.ConfToken.ResolveUrl(d.GetLink(false)));
                    }
                    return ReportExcel;
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a missing object configuration or sysreport row, reaches
                // the caller as a LocalizedException.
                throw new OBRIVIA.Exceptions.LocalizedException(ex);
            }
        }

        /// <summary>
        /// Exports the data behind a list module to .xlsx. getExcelDataSet picks the SQL from the
        /// module type, InactiveFields columns are removed from the first table, and the file is
        /// named after the module title.
        /// </summary>
        public static ReportExcelHelper GetExcelExport(string ObjectName, string ObjectWhere, string ModuleName, string AdditionalWhere, string[] InactiveFields, List<OBRIVIA.galtaVex.PropertyOrder> OrderInfo, string ViewId, OBRIVIA.Utilities.General.KeyValuePairs[] Defaults = null)
        {
            ReportExcelHelper ReportExcel = new ReportExcelHelper();
            try
            {
                // This collection feeds only the Description fallback for the file name; it is
                // built on every call.
                EntityCollection list = new EntityCollection(ObjectName, ObjectWhere, GlobalVars.ConfToken);
                EntityObject module = new EntityObject("Sysmodule", "ModuleName='" + EscapeSqlLiteral(ModuleName) + "'", GlobalVars.ConfToken);
                DataSet ds = getExcelDataSet(module, ObjectName, ObjectWhere, AdditionalWhere, OrderInfo, ViewId, Defaults);
                // DataColumnCollection.Remove(string) throws ArgumentException for a name the
                // table does not have. Such a field aborts the export through the catch below.
                if (!Util.IsBlank(InactiveFields))
                {
                    foreach (string lInactiveField in InactiveFields)
                    {
                        ds.Tables[0].Columns.Remove(lInactiveField);
                    }
                }


                string FileName = module["Title"].ToString();

                // The literal title "{{ObjectDescrip}}" is replaced by the collection's
                // description, and a still-blank result falls back to ModuleName. Example: that
                // title with an empty description gives a file named after the module.
                if (FileName == "{{ObjectDescrip}}")
                {
                    FileName = list.Description;
                }

                if (Util.IsBlank(FileName))
                {
                    FileName = ModuleName;
                }

                // Same unique-name and download-link pattern as GetReportExcel; on failure Success
                // stays false.
                string lExcelPath = GlobalVars.ConfToken.MapFrontPath("~/custom/" + FileName + "_" + Guid.NewGuid().ToString("N") + ".xlsx");
                if (Util.DataSetToExcel(lExcelPath, ds))
                {
                    Download d = new Download();
                    d.Path = lExcelPath;
                    d.DeleteAfterDownload = true;
                    ReportExcel.Success = true;
                    ReportExcel.Link = string.Format("window.open('{0}')", GlobalVars.ConfToken.ResolveUrl(d.GetLink(false)));
                }
                return ReportExcel;
            }
            catch (Exception ex)
            {
                throw new OBRIVIA.Exceptions.LocalizedException(ex);
            }
        }

        /// <summary>
        /// Chooses where the export SQL and connection id come from, based on the module's TypeId.
        /// "flx-sqllist" uses the module's own SQLSentence and ConnStringId. "flx-editlist" uses
        /// the decrypted TableSQL of the collection's default edit-list template. Any other type
        /// uses the sysObjectView row named by viewId for the collection's child object.
        /// Placeholders are resolved before the statement is run.
        /// </summary>
        private static DataSet getExcelDataSet(EntityObject module, string object_name, string object_where, string additionalWhere, List<OBRIVIA.galtaVex.PropertyOrder> orderInfo, string viewId, OBRIVIA.Utilities.General.KeyValuePairs[] defaults)
        {
            string sql_sentence;
            string connection_string;

            if (!Util.IsBlank(additionalWhere))
            {
                // Example: object_where "Id>5" and additionalWhere "Active=1" become "(Id>5) and
                // (Active=1)". The collections below are built with this combined filter.
                object_where = "(" + object_where + ") and (" + additionalWhere + ")";
            }

            if (module["TypeId"].ToString() == "flx-sqllist")
            {
                connection_string = module["ConnStringId"].ToString();
                sql_sentence = module["SQLSentence"].ToString();
            }
            else if (module["TypeId"].ToString() == "flx-editlist")
            {
                EntityCollection collection = new EntityCollection(object_name, object_where, GlobalVars.ConfToken);
                // The template is requested for the full row range (0 to int.MaxValue), with the
                // same additional filter and ordering used for the export.
                Template editListTemplate = collection.GetDefaultEditListTemplate(0, int.MaxValue, additionalWhere, orderInfo, "");
                // TableSQL is held encrypted on the template; DeCrypt yields the runnable
                // statement.
                sql_sentence = new Encryption().DeCrypt(editListTemplate.TableSQL);
                connection_string = collection.Configuration.ConnStringId;
                // From here on the collection's own Where replaces the combined filter built
                // above.
                object_where = collection.Where;
            }
            else
            {
                EntityCollection collection = new EntityCollection(object_name, object_where, GlobalVars.ConfToken);
                // The view is matched by both viewId and the child configuration's object name, so
                // the same view name can exist for different objects.
                EntityObject view = new EntityObject("sysObjectView", "ViewName='" + EscapeSqlLiteral(viewId) + "' and ObjectName='" + EscapeSqlLiteral(collection.ChildConfiguration.ObjectName) + "'", GlobalVars.ConfToken);
                sql_sentence = view["SQLSentence"].ToString();
                connection_string = view["ConnStringId"].ToString();
                object_where = collection.Where;
            }

            // Placeholders are resolved before the filter and ORDER BY are added, so tokens inside
            // the stored SQL see the final object_where.
            sql_sentence = parseSQLSentence(sql_sentence, object_name, object_where, defaults);
            return GenerateDataSetBySQL(connection_string, sql_sentence, object_where, orderInfo);
        }

        /// <summary>
        /// Opens a DataManager on the user's connection named by connection_string, adds the
        /// filter, adds a positional ORDER BY when order_info matches result columns, and returns
        /// the filled DataSet.
        /// </summary>
        private static DataSet GenerateDataSetBySQL(string connection_string, string sql_sentence, string module_where, List<OBRIVIA.galtaVex.PropertyOrder> order_info)
        {
            // The key comes from the module or view row; the user's security profile must contain
            // a connection under that id.
            UserConnection lDataConnection = GlobalVars.ConfToken.UserSecurity.ConnectionStrings[connection_string];
            OBRIVIA.Data.DataManager lDataManager;
            // Connections with an SQLContext get the extended DataManager constructor, which also
            // receives the pre- and post-context SQL.
            if (lDataConnection.SQLContext == null)
            {
                lDataManager = new OBRIVIA.Data.DataManager(
                    lDataConnection.ConnString,
                    lDataConnection.DBType);
            }
            else
            {
                lDataManager = new OBRIVIA.Data.DataManager(
                    lDataConnection.ConnString,
                    lDataConnection.DBType,
                    true,
                    lDataConnection.SQLContext,
                    lDataConnection.PreSQLContext,
                    lDataConnection.PostSQLContext);
            }

            sql_sentence = OBRIVIA.Utilities.SQL.SQLUtilities.AddWhere(sql_sentence, module_where, true);

            // The ordering is worked out against the statement that already carries its WHERE
            // clause, so TestSql runs the filtered query.
            string orderByString = getOrderByString(sql_sentence, order_info, lDataManager);
            if (!Util.IsBlank(orderByString))
            {
                sql_sentence = OBRIVIA.Utilities.SQL.SQLUtilities.addOrderBy(sql_sentence, orderByString);
            }

            return lDataManager.DataSet(sql_sentence);
        }

        /// <summary>
        /// Resolves "{{...}}" tokens in stages, and each stage runs only while a "{{" remains: user
        /// default variables first, then the supplied defaults, then the entity's own ParseString,
        /// then the literal {{objectname}} and {{objectwhere}} tokens. Because earlier stages run
        /// first, a token replaced by an earlier stage never reaches a later one.
        /// </summary>
        private static string parseSQLSentence(string sql_sentence, string object_name, string object_where, OBRIVIA.Utilities.General.KeyValuePairs[] defaults)
        {
            if (Util.IsBlank(sql_sentence))
            {
                // A blank sentence, including null, is returned as is, so the Contains checks
                // below never run on null.
                return sql_sentence;
            }

            if (sql_sentence.Contains("{{"))
            {
                sql_sentence = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(sql_sentence);
            }

            if (!Util.IsBlank(defaults) && sql_sentence.Contains("{{"))
            {
                sql_sentence = Utils.ParseTextWithDefaults(sql_sentence, defaults);
            }

            // An EntityCollection is opened only when both the name and the filter are non-blank,
            // so a blank filter skips entity-based substitution.
            if (!Util.IsBlank(object_name) && !Util.IsBlank(object_where) && sql_sentence.Contains("{{"))
            {
                EntityCollection module = new EntityCollection(object_name, object_where, GlobalVars.ConfToken);
                sql_sentence = module.ParseString(sql_sentence, false);
            }

            if (sql_sentence.Contains("{{"))
            {
                sql_sentence = Util.ReplaceStr(sql_sentence, "{{objectname}}", object_name);
                sql_sentence = Util.ReplaceStr(sql_sentence, "{{objectwhere}}", object_where);
            }
            return sql_sentence;
        }

        /// <summary>
        /// Returns a positional ORDER BY list such as "3 DESC, 2 ASC", or null when order_info is
        /// blank or empty. Example: result columns [Id, Name, Date] with order [Date descending,
        /// Name ascending] give "3 DESC, 2 ASC".
        /// </summary>
        private static string getOrderByString(string sql_sentence, List<OBRIVIA.galtaVex.PropertyOrder> order_info, OBRIVIA.Data.DataManager lDataManager)
        {
            if (Util.IsBlank(order_info))
                return null;

            if (order_info.Count == 0)
                return null;

            System.Data.DataTable dtResult = new System.Data.DataTable();

            // TestSql runs the statement to learn its result columns; when it fails, the
            // DataManager's last exception is rethrown, which aborts the export.
            if (!lDataManager.TestSql(sql_sentence, ref dtResult))
                throw lDataManager.LastException;

            System.Text.StringBuilder orderInfoString = new System.Text.StringBuilder();

            foreach (OBRIVIA.galtaVex.PropertyOrder item in order_info)
            {
                for (int count = 0; count <= dtResult.Columns.Count - 1; count++)
                {
                    // Matching ignores case, and a property with no matching column is skipped
                    // silently.
                    if (item.PropertyName.ToLower() == dtResult.Columns[count].ColumnName.ToLower())
                    {
                        if (!Util.IsBlank(orderInfoString.ToString()))
                            orderInfoString.Append(", ");

                        // Positions are 1-based select-list ordinals. They are only correct while
                        // the column order TestSql reports matches the statement the ORDER BY is
                        // appended to.
                        orderInfoString.Append((count + 1).ToString() + ((item.Asc) ? " ASC" : " DESC").ToString());
                    }
                }
            }

            return orderInfoString.ToString();
        }
        #endregion

        /// <summary>
        /// Starts the helper process when no process named Obrivia.Crystal exists. The 5000 ms
        /// sleep runs on every call, even when the process is already running, and always comes
        /// before GetReport's pipe connection attempt.
        /// </summary>
        private static void OpenCrystalConnection(int BackendPID)
        {
            // The check is by process name across the machine, not per BackendPID, so any running
            // instance stops a new one from being started.
            if (System.Diagnostics.Process.GetProcessesByName("Obrivia.Crystal").Length == 0)
            {
                initCrystalConnection(BackendPID);
            }
            System.Threading.Thread.Sleep(5000);
        }

        /// <summary>
        /// Process.Start runs on a Task that is not awaited, so a launch failure is not reported to
        /// the caller; it shows up later as a pipe connection failure.
        /// </summary>
        private static void initCrystalConnection(int BackendPID)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                string crystalPath;
                string backPath = GlobalVars.ConfToken.MapBackPath("~");
                // A bin folder under the back path selects the build-output location (two levels
                // up, then Crystal/Obrivia.Crystal/bin/Debug). Otherwise the executable is
                // expected in the crystal subfolder of the back path.
                if (Directory.Exists(Path.Combine(backPath, "bin")))
                {
                    crystalPath = Path.GetFullPath(Path.Combine(backPath, "..", "..", "Crystal", "Obrivia.Crystal", "bin", "Debug", "Obrivia.Crystal.exe"));
                }
                else
                {
                    crystalPath = Path.Combine(backPath, "crystal", "Obrivia.Crystal.exe");
                }
                // BackendPID is the only argument passed to the helper; GetReport derives the pipe
                // name from the same number.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = crystalPath,
                    CreateNoWindow = true,
                    Arguments = BackendPID.ToString()
                });
            });
        }

        /// <summary>
        /// Decodes a report id, opens the entity, and renders the report. sysReport TypeId
        /// "devexpress" or "devexpressfile" renders in-process with DevExpress; any other type goes
        /// through the Obrivia.Crystal pipe. For a non-blank id, the id must be Base64 of a UTF-8
        /// query string as built by GetReportPDFBase64.
        /// </summary>
        public static ReportFile GetReport(IReportProvider reportProvider, string id, int BackendPID)
        {
            string ObjectName;
            string WhereCondition;
            string ReportName;
            List<OBRIVIA.Utilities.General.KeyValuePairs> Params = null;
            OBRIVIA.Utilities.General.KeyValuePairs[] Defaults = null;
            OBRIVIA.priveNix.ReportMode.eReportModes ReportMode;
            string Filter = "";
            string ReportType = "";
            if (!Util.IsBlank(id))
            {
                try
                {
                    // Invalid Base64 throws FormatException here; like every other failure in this
                    // block, it is rewrapped below with the id.
                    var InRep = HttpUtility.ParseQueryString(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(id)));
                    ObjectName = InRep.Get("ObjectName");
                    WhereCondition = InRep.Get("ObjectWhere");
                    ReportName = InRep.Get("ReportName");
                    // Without a ReportMode key, the report's configured mode is used. With one,
                    // Enum.Parse requires an exact member name and throws ArgumentException
                    // otherwise.
                    ReportMode = Util.IsBlank(InRep.Get("ReportMode")) ? getReportMode(ReportName) : (OBRIVIA.priveNix.ReportMode.eReportModes)Enum.Parse(typeof(OBRIVIA.priveNix.ReportMode.eReportModes), InRep.Get("ReportMode"));
                    Filter = InRep.Get("filter");
                    EntityObject lReport = new EntityObject("sysReport", string.Format("ReportName='{0}'", EscapeSqlLiteral(ReportName)), GlobalVars.ConfToken);
                    // TypeId selects the rendering path further down.
                    ReportType = lReport["TypeId"].ToString();

                    bool ClearEmptyRows = !lReport.Configuration.Properties.Contains("ClearEmptyRows") ? false : Convert.ToBoolean((lReport["ClearEmptyRows"]));
                    bool ClearEmptyColumns = !lReport.Configuration.Properties.Contains("ClearEmptyColumns") ? false : Convert.ToBoolean((lReport["ClearEmptyColumns"]));
                    // Malformed Defaults JSON is tolerated and treated as no defaults.
                    try
                    {
                        if (!Util.IsBlank(InRep.Get("Defaults")))
                        {
                            Defaults = JsonConvert.DeserializeObject<OBRIVIA.Utilities.General.KeyValuePairs[]>(InRep.Get("Defaults"));
                        }
                    }
                    catch (Exception)
                    {
                        Defaults = null;
                    }

                    // An explicit Params array takes precedence; HasParams is consulted only when
                    // Params is absent. Unlike Defaults, a JSON error here fails the whole decode.
                    if (!Util.IsBlank(InRep.Get("Params")))
                    {
                        Params = JsonConvert.DeserializeObject<List<OBRIVIA.Utilities.General.KeyValuePairs>>(InRep.Get("Params"));
                    }
                    else
                    {
                        if (!Util.IsBlank(InRep.Get("HasParams")))
                        {

                            ObjectReportsParamCollection lParam;
                            // Collection objects get parameter defaults with no entity, while a
                            // single object is loaded first so its values can feed
                            // ReportParamsDefaults.
                            if (GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName].IsCollection)
                            {
                                lParam = Edit.ReportParamsDefaults((new ReportSettings(ReportName)).Params, null, Defaults);
                            }
                            else
                            {
                                EntityObject lEntity = new EntityObject(ObjectName, WhereCondition, GlobalVars.ConfToken);
                                lParam = Edit.ReportParamsDefaults((new ReportSettings(ReportName)).Params, lEntity, Defaults);
                            }

                            Params = new List<OBRIVIA.Utilities.General.KeyValuePairs>();

                            // Each parameter property becomes a pair with Key = Name and Value =
                            // DefaultValue.
                            foreach (ObjectProperty param in lParam.Values)
                            {
                                OBRIVIA.Utilities.General.KeyValuePairs lPair = new OBRIVIA.Utilities.General.KeyValuePairs();
                                lPair.Key = param.Name;
                                lPair.Value = param.DefaultValue;
                                Params.Add(lPair);
                            }
                        }
                    }


                }
                catch (System.Exception Ex)
                {
                    throw new OBRIVIA.Exceptions.LocalizedException(Ex, "Error in encoded string {0}", id);
                }
            }
            else
            {
                // Here id is blank. For an empty id the parsed collection has no keys, ReportName
                // stays null, and the check below throws; a null id makes ParseQueryString throw
                // ArgumentNullException first.
                System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(id);
                ObjectName = query.Get("ObjectName");
                WhereCondition = query.Get("ObjectWhere");
                ReportName = query.Get("ReportName");
                ReportMode = Util.IsBlank(query.Get("ReportMode")) ? getReportMode(ReportName) : (OBRIVIA.priveNix.ReportMode.eReportModes)Enum.Parse(typeof(OBRIVIA.priveNix.ReportMode.eReportModes), query.Get("ReportMode"));
                Filter = query.Get("filter");
            }

            if (Util.IsBlank(ReportName))
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Report must have a Report Name");
            }

            if (Util.IsBlank(ObjectName))
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Report must have an Object Name");
            }

            IEntity lEntity1 = null;

            // The IsCollection flag decides whether the report gets a collection or a single
            // entity filtered by WhereCondition.
            if (GlobalVars.ConfToken.ObjectsConfiguration.AllObjects()[ObjectName].IsCollection)
            {
                lEntity1 = new EntityCollection(ObjectName, WhereCondition, GlobalVars.ConfToken);
            }
            else
            {
                lEntity1 = new EntityObject(ObjectName, WhereCondition, GlobalVars.ConfToken);
            }

            bool lIsMobile = isMobile();


            if (ReportType == "devexpress" || ReportType == "devexpressfile")
            {
                XtraReport report = null;

                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        report = ReportDevExpress.GetReportDocument(lEntity1, ReportName, Filter, ReportMode, Params);
                        // The report's own IReportProvider service is swapped for the one passed
                        // in before export.
                        if (!Util.IsBlank(report))
                        {
                            ((IServiceContainer)report).RemoveService(typeof(IReportProvider));
                            ((IServiceContainer)report).AddService(typeof(IReportProvider), reportProvider);
                            // Only PDF, EXCEL and WORD are exported. Any other mode leaves the
                            // stream empty, producing a file with zero-length Data that
                            // GetReportPDFBase64 turns into null.
                            switch (ReportMode)
                            {
                                case OBRIVIA.priveNix.ReportMode.eReportModes.PDF:
                                    report.ExportToPdf(stream);
                                    break;
                                case OBRIVIA.priveNix.ReportMode.eReportModes.EXCEL:
                                    report.ExportToXlsx(stream);
                                    break;
                                case OBRIVIA.priveNix.ReportMode.eReportModes.WORD:
                                    report.ExportToDocx(stream);
                                    break;
                            }

                            OBRIVIA.priveNix.ReportFile crystalReport = new OBRIVIA.priveNix.ReportFile()
                            {
                                Name = ReportName,
                                Inline = !lIsMobile,
                                ContentType = ReportMode,
                                Data = stream.ToArray()
                            };

                            return crystalReport;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // On failure the report is disposed. Exceptions with HResult -2146233040
                        // are swallowed and the method returns null; all others are wrapped with
                        // the filter text.
                        if (!Util.IsBlank(report))
                        {
                            report.Dispose();
                            report = null;
                        }
                        if (Ex.HResult != -2146233040)
                        {
                            throw new OBRIVIA.Exceptions.LocalizedException(Ex, "Report formula {0}", Filter);
                        }
                    }
                    finally
                    {
                        // This also runs after the successful return above; that is harmless
                        // because Data was already copied out with ToArray.
                        if (!Util.IsBlank(report))
                        {
                            report.Dispose();
                            report = null;
                        }
                        stream.Close();
                    }
                }

                // Reached when GetReportDocument returns a blank report or the swallowed exception
                // occurred.
                return null;
            }
            else
            {
                OBRIVIA.priveNix.ReportFile crystalReport = new OBRIVIA.priveNix.ReportFile();

                // Includes the fixed five-second wait, so every non-DevExpress report takes at
                // least that long.
                OpenCrystalConnection(BackendPID);

                // Example: BackendPID 4120 gives pipe name "Obrivia4120" on the local machine
                // (".").
                string ConfigString = $"Obrivia{BackendPID}";
                using NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", ConfigString, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.None, System.Security.Principal.TokenImpersonationLevel.None);
                try
                {
                    // timeout 5 seconds
                    pipeClient.Connect(5 * 1000);
                }
                catch (Exception ex)
                {
                    throw new Exception("No se pudo conectar con el servicio '" + ConfigString + "'. Compruebe que tiene correctamente instalado y configurado el servício", ex);
                }
                try
                {
                    // The exchange is framed entirely by length prefixes, so byte mode is used.
                    pipeClient.ReadMode = PipeTransmissionMode.Byte;
                    StreamString ss = new StreamString(pipeClient);

                    // Handshake: the server must first send its pipe name, compared ignoring case,
                    // before any report data is sent.
                    if (ss.ReadString().ToLower() != ConfigString.ToLower())
                    {
                        throw new Exception("Error validando token conexión con servicio de impresión. Compruebe la configuración");
                    }

                    JSONCrystalReportDocument lReportDoc = lEntity1.GetCrystalReportDocument(ReportName, Filter, ReportMode, Params);

                    // The document is serialized with System.Text.Json rather than Newtonsoft, so
                    // its shape follows System.Text.Json defaults.
                    string data = System.Text.Json.JsonSerializer.Serialize(lReportDoc);
                    ss.WriteString(data);

                    String Data = "";
                    try
                    {
                        // The reply is one framed string. A reply starting with "ERROR" is the
                        // server's error text; exactly "OK" is followed by one framed byte array
                        // holding the file; anything else is treated as unexpected.
                        Data = ss.ReadString();
                    }
                    catch (Exception readEx)
                    {
                        throw new Exception("El servicio de Crystal cerró la conexión sin responder: " + readEx.Message, readEx);
                    }

                    if (!String.IsNullOrEmpty(Data) && Data.StartsWith("ERROR"))
                    {
                        throw new Exception("Servicio Crystal devolvió error: " + Data);
                    }

                    byte[] Buffer = null;
                    if (Data == "OK")
                    {
                        StreamByteArray sba = new StreamByteArray(pipeClient);
                        Buffer = sba.ReadByteArray();
                    }
                    else
                    {
                        throw new Exception("Respuesta inesperada del servicio Crystal: " + Data);
                    }

                    pipeClient.Close();
                    crystalReport.Data = Buffer;
                    // ContentType comes from the document the entity built, not from the locally
                    // parsed ReportMode.
                    crystalReport.ContentType = lReportDoc.ReportMode;
                    crystalReport.Name = ReportName;
                    crystalReport.Inline = !lIsMobile;

                }
                catch (Exception ex)
                {
                    // Every exception in the exchange is rewrapped with this generic message,
                    // including the specific ones thrown above; their text stays in
                    // InnerException.
                    throw new Exception("Error al conectar con el servicio '" + ConfigString + "'. Compruebe que tiene correctamente instalado y configurado el servício", ex);
                }
                return crystalReport;
            }
        }

        /// <summary>
        /// Reads and writes strings framed as a 4-byte little-endian byte count followed by
        /// UTF-16LE text without a BOM. Example: "OK" is sent as prefix 4 followed by 4 bytes, so
        /// WriteString returns 8.
        /// </summary>
        public class StreamString
        {
            /// <summary>
            /// UnicodeEncoding(false, false) means little-endian with no byte order mark; both ends
            /// of the pipe must use the same encoding.
            /// </summary>
            private static readonly System.Text.UnicodeEncoding Enc = new System.Text.UnicodeEncoding(false, false);
            private readonly Stream _stream;

            public StreamString(Stream stream)
            {
                this._stream = stream;
            }

            public string ReadString()
            {
                try
                {
                    byte[] len = new byte[4];
                    ReadExact(this._stream, len, 0, 4);

                    // Reversing on big-endian hosts keeps the prefix little-endian on the wire
                    // whatever the machine order.
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(len);
                    }

                    int sharedlen = BitConverter.ToInt32(len, 0);
                    // Lengths are byte counts, capped at 32 MiB (33,554,432 bytes); a negative
                    // value or a larger one is rejected before any buffer is allocated.
                    if (sharedlen < 0 || sharedlen > 32 * 1024 * 1024)
                    {
                        throw new InvalidDataException("Longitud inválida: " + sharedlen.ToString());
                    }

                    byte[] buffer = new byte[sharedlen];
                    ReadExact(this._stream, buffer, 0, sharedlen);
                    return Enc.GetString(buffer);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error leyendo cadena: " + ex.Message, ex);
                }
            }

            public int WriteString(string value)
            {
                try
                {
                    // A null value is written as an empty string: a zero prefix with no payload.
                    byte[] outBuffer = Enc.GetBytes(value ?? string.Empty);
                    byte[] prefix = BitConverter.GetBytes(outBuffer.Length);

                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(prefix);
                    }

                    this._stream.Write(prefix, 0, 4);
                    if (outBuffer.Length != 0)
                    {
                        this._stream.Write(outBuffer, 0, outBuffer.Length);
                    }
                    this._stream.Flush();

                    // The return value counts the bytes written, prefix included.
                    return outBuffer.Length + 4;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error escribiendo cadena: " + ex.Message, ex);
                }
            }

            /// <summary>
            /// Stream.Read on a pipe can return fewer bytes than requested, so this loops until
            /// count bytes arrive. A zero-byte read means the other end closed, and it throws
            /// EndOfStreamException instead of returning a short buffer.
            /// </summary>
            private static void ReadExact(Stream stream, byte[] buffer, int offset, int count)
            {
                int read = 0;
                while (read < count)
                {
                    int chunk = stream.Read(buffer, offset + read, count - read);
                    if (chunk == 0)
                    {
                        throw new EndOfStreamException("Pipe cerrado antes de completar la lectura.");
                    }
                    read += chunk;
                }
            }
        }

        /// <summary>
        /// Same framing as StreamString, but it carries raw bytes and allows much larger payloads,
        /// up to 512 MiB (536,870,912 bytes).
        /// </summary>
        public class StreamByteArray
        {
            private readonly Stream _stream;

            public StreamByteArray(Stream ioStream)
            {
                this._stream = ioStream;
            }

            public byte[] ReadByteArray()
            {
                try
                {
                    byte[] len = new byte[4];
                    ReadExact(this._stream, len, 0, 4);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(len);
                    }

                    int sharedlen = BitConverter.ToInt32(len, 0);
                    if (sharedlen < 0 || sharedlen > 512 * 1024 * 1024)
                    {
                        throw new InvalidDataException("Longitud inválida: " + sharedlen.ToString());
                    }

                    byte[] buffer = new byte[sharedlen];
                    ReadExact(this._stream, buffer, 0, sharedlen);
                    return buffer;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error leyendo ByteArray: " + ex.Message, ex);
                }
            }

            public int WriteByteArray(byte[] outBuffer)
            {
                try
                {
                    // A null array is written as a zero-length frame.
                    int len = outBuffer != null ? outBuffer.Length : 0;
                    byte[] prefix = BitConverter.GetBytes(len);

                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(prefix);
                    }

                    this._stream.Write(prefix, 0, 4);
                    if (len > 0)
                    {
                        this._stream.Write(outBuffer, 0, len);
                    }
                    this._stream.Flush();

                    return len + 4;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error escribiendo ByteArray: " + ex.Message, ex);
                }
            }

            private static void ReadExact(Stream stream, byte[] buffer, int offset, int count)
            {
                int read = 0;
                while (read < count)
                {
                    int chunk = stream.Read(buffer, offset + read, count - read);
                    if (chunk == 0)
                    {
                        throw new EndOfStreamException("Pipe cerrado antes de completar la lectura.");
                    }
                    read += chunk;
                }
            }
        }

        #region private functions
        /// <summary>
        /// Always returns false, so every ReportFile built in GetReport gets Inline = true.
        /// </summary>
        public static bool isMobile()
        {
            return false;
        }

        /// <summary>
        /// Reads the sysReport row's ReportMode column and converts it through
        /// ReportMode.getReportMode. Any exception, such as a missing row or an unrecognised value,
        /// yields PDF.
        /// </summary>
        public static ReportMode.eReportModes getReportMode(string ReportName)
        {
            try
            {
                return ReportMode.getReportMode(new EntityObject("sysReport", string.Format("ReportName='{0}'", EscapeSqlLiteral(ReportName)), GlobalVars.ConfToken)["ReportMode"].ToString());
            }
            catch (Exception)
            {

                return OBRIVIA.priveNix.ReportMode.eReportModes.PDF;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. "it's"
        /// becomes "it''s"; null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
        #endregion

        #region security checks

        public static void CheckSecurityReport()
        {

        }

        #endregion
    }
}
