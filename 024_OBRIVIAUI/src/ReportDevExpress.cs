/*
 * Loads, prepares and stores DevExpress XtraReport layouts kept as sysReport rows, either as XML
 * text in the row (type "devexpress") or as a file at a mapped path. GetReportDocument builds a
 * printable report in a fixed order: it loads the layout, checks the entity's rights, merges the
 * selection formula with the report's AdditionalWhere, points the report's SQL query at the
 * entity's table, connection and where, turns the formula into a FilterString and finally fills
 * parameters from query values. The designer methods load and save layouts as bytes, list reports
 * and expose connections and database schemas. Connections and schemas are read through MyCache
 * under fixed keys. CreateReportsParameters keeps the sysReportParam rows in step with the
 * parameters declared in a stored layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Linq;
using DevExpress.DataAccess;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Sql;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Caching;
using static OBRIVIA.Config;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.priveNix;
using OBRIVIA.galriTia;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities.General;
using OBRIVIA.Processing;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Web;
using static OBRIVIA.priveNix.ReportMode;
using System.Security.Cryptography;
using DevExpressDesignerModel = OBRIVIA.Backend.Models.ui.ReportControllerModel.DevExpressDesignerModel;
using DevExpressConnection = OBRIVIA.Backend.Models.ui.ReportControllerModel.DevExpressConnection;
using DevExpressReport = OBRIVIA.Backend.Models.ui.ReportControllerModel.DevExpressReport;

namespace OBRIVIA.UI
{
    public static partial class ReportDevExpress
    {

        /// <summary>
        /// Static map of DevExpress schemas keyed by string, shared by every caller for the life of
        /// the process; ClearSchemas is the only member here that touches it.
        /// </summary>
        private static Dictionary<string, DevExpress.DataAccess.Sql.DBSchema> schemas = new Dictionary<string, DevExpress.DataAccess.Sql.DBSchema>();

        public static void ClearSchemas()
        {
           schemas.Clear();
        }
        

        /// <param name="Entity">This should have the data we want to select from</param>
        public static XtraReport GetReportDocument(IEntity Entity, string ReportName, string ReportSelectionFormula, priveNix.ReportMode.eReportModes ReportMode, List<KeyValuePairs> queryParams)
        {

            // LOAD THE REPORT DEFINITION 
            var oRptDef = new EntityObject("sysReport", "Reports.ReportName='" + ReportName?.Replace("'", "''") + "'",
                GlobalVars.ConfToken);

            ReportSettings reportConfig;
            // A non-empty formula must contain at least one brace, because ParseWhereSentence
            // expects fields written as {Table.field}: "Orders.Id = 5" is rejected while
            // "{Orders.Id} = 5" passes. The AdditionalWhere merged in later is not put through
            // this check.
            if (!string.IsNullOrEmpty(ReportSelectionFormula) && !ReportSelectionFormula.Contains("{"))
            {
                throw new LocalizedException("Wrong Additional filter format {0}", ReportName);
            }
            // Rights are checked only for a single entity object, and it needs both CanView and
            // CanPrint; collections skip this check entirely.
            if (!Entity.IsCollection && (!((EntityObject)Entity).CanView || !((EntityObject)Entity).CanPrint))
            {
                throw new LocalizedException("Not enought credentials to print this report.",LocalizedException.SeverityTypes.Warning);
            }

            XtraReport report = null;

            // The row's typeid picks the layout source: "devexpress" means the XML is stored in
            // the xmlLayout column, and any other value means the layout is read from ReportPath,
            // mapped to a front-end path.
            if (oRptDef["typeid"].ToString() == "devexpress")
            {
                var strXmlLayout = oRptDef["xmlLayout"].ToString() ?? "";
                using (MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(strXmlLayout)))
                {
                    report = DevExpress.XtraReports.UI.XtraReport.FromStream(xmlStream, true); ;
                }
            }
            else
            {
                var reportPath = GlobalVars.ConfToken.MapFrontPath((oRptDef["ReportPath"])?.ToString() ?? "");

                // Intenta cargar el archivo como un documento XML
                try
                {
                    // The parsed document is discarded; loading it only proves that the file
                    // exists and is well-formed XML, so a missing or malformed file becomes a
                    // localized "content is invalid" error before DevExpress opens it.
                    XDocument.Load(reportPath);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException("The report content is invalid", new[]
                   { "Error in {0} ", ReportName});
                }

                report = DevExpress.XtraReports.UI.XtraReport.FromFile(reportPath, true);
            }

            try
            {

                // ReportSettings is built from the report name, and any failure is rethrown as a
                // localized error with the original exception kept inside.
                reportConfig = new ReportSettings(ReportName);

            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Report Id {0} could not be loaded", new[]{ ReportName});
            }

            try
            {
                // Merging rule: a blank formula takes AdditionalWhere alone, otherwise the two are
                // joined with AND, e.g. "{T.A} = 1" and "{T.B} = 2" become "{T.A} = 1 AND {T.B} =
                // 2".
                if (Util.IsBlank(reportConfig.AdditionalWhere) == false)
                {
                    if (Util.IsBlank(ReportSelectionFormula))
                        ReportSelectionFormula = reportConfig.AdditionalWhere;
                    else
                        ReportSelectionFormula = ReportSelectionFormula + " AND " + reportConfig.AdditionalWhere;
                }

                // With NoFilter set, the report keeps its own query and FilterString untouched,
                // and the merged formula is not applied.
                if (!reportConfig.NoFilter)
                {

                    // A new object has no saved row to filter on, so printing it with filtering is
                    // refused.
                    if (!Entity.IsCollection && ((EntityObject)Entity).IsNew)
                    {
                        throw new LocalizedException("Can not filter new objects. Please save object before printing or check No Filter option in report config.", LocalizedException.SeverityTypes.Warning);

                    }

                    string strTableName = Entity.IsCollection ? ((EntityCollection)Entity).TableName : ((EntityObject)Entity).TableName;

                    // These property names become the only fields that ParseWhereSentence turns
                    // into bracketed column references.
                    var arrPropList = (Entity.IsCollection ? ((EntityCollection)Entity).Properties().Keys : ((EntityObject)Entity).Properties().Keys).ToArray();

                    var strWhere = Entity.Where;
                    // ProcessLinkedServers receives the where clause by reference, and the
                    // possibly rewritten text, not Entity.Where itself, is what goes into the
                    // report SQL.
                    Entity.DataManager.ProcessLinkedServers(ref strWhere);

                    replaceSqlSentence(report, strWhere, strTableName, Entity.Configuration.ConnStringId);

                    if (Util.IsBlank(ReportSelectionFormula) == false)
                        report.FilterString = ParseWhereSentence(ReportSelectionFormula, strTableName, arrPropList);

                }

            }
            catch (Exception ex)
            {
                // The warnings thrown inside this try, such as the new-object refusal, are caught
                // here too and rewrapped as a generic error for the report, with the original kept
                // as inner exception.
                throw new LocalizedException(ex, "Error in {0} ", ReportName);
            }

            // Parameters are filled after filtering and also when NoFilter is set, so query values
            // reach the report in both cases.
            FillReportParams(queryParams, report);

           

            return report;
        }

        /// <summary>
        /// Set report parameters based on the query parameters provided.
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="report"></param>
        public static void FillReportParams(List<KeyValuePairs> queryParams, XtraReport report)
        {
            // Nothing is changed when no query parameters are given.
            if (queryParams == null || queryParams.Count == 0) return;

            // For each report parameter, the first query pair with an exactly equal name
            // (case-sensitive) and a non-empty value wins, and break ignores later duplicates.
            // When parsing fails, parsedValue stays null and the parameter is set to null.
            foreach (Parameter p in report.Parameters)
            {
                foreach (KeyValuePairs kvp in queryParams)
                {
                    string val = kvp.Value?.ToString();
                    if (kvp.Key != p.Name || string.IsNullOrEmpty(val))
                    {
                        continue;
                    }

                    TryParseDynamic(val, p.Type, out object parsedValue);

                    p.Value = parsedValue;
                    break;
                }
            }
        }

        /// <summary>
        /// String targets get the input unchanged; any other type is parsed through its public
        /// TryParse(string, out T) found by reflection. Example: Int32 with "42" returns true and
        /// boxed 42, Int32 with "abc" returns false and null, and a type without such an overload
        /// returns false at once.
        /// </summary>
        private static bool TryParseDynamic(string input, Type targetType, out object result)
        {
            result = null;

            //  Caso string directo
            if (targetType == typeof(string))
            {
                result = input.ToString();
                return true;
            }

            //  Intento con TryParse
            MethodInfo tryParseMethod = targetType.GetMethod(
                "TryParse",
                new Type[] { typeof(string), targetType.MakeByRefType() });

            if (tryParseMethod == null) return false;

            object[] parameters = new object[] { input, null };
            // Invoke writes the out argument back into the array, which is why the result is read
            // from parameters[1] rather than from the return value; the null check on the return
            // covers a missing boolean.
            var success = (bool)(tryParseMethod.Invoke(null, parameters) ?? false);

            if (success)
                result = parameters[1];

            return success;
        }

        /// <summary>
        /// Builds the designer settings from the current session; any exception is swallowed, so
        /// callers always get a model, possibly with some fields left at their defaults.
        /// </summary>
        public static DevExpressDesignerModel GetDesignerModel()
        {
            var ufd = new DevExpressDesignerModel();
            try
            {
                // The module list is cast to List<string>; HasLicense becomes true only when the
                // list is non-null, non-empty and contains "ReportDesigner".
                dynamic activeModules = ((ICurrent)ServiceProvider.GetService(typeof(ICurrent))).LGetValue("activemodules");

                if (activeModules != null && ((List<string>)activeModules).Count > 0 && ((List<string>)activeModules).Contains("ReportDesigner"))
                    ufd.HasLicense = true;

                // The language is the first two characters of the culture, e.g. "es-ES" gives
                // "es". A culture shorter than two characters throws here, and the empty catch
                // then leaves Language and Mode unset. A blank Mode falls back to "light".
                ufd.Language = GlobalVars.ConfToken.UserSecurity.CultureId.Substring(0, 2);
                ufd.Mode = Util.IsBlank(GlobalVars.ConfToken.UserSecurity.Mode) == true ? "light" : GlobalVars.ConfToken.UserSecurity.Mode;

            }
            catch { }
            return ufd;


        }

        /// <summary>
        /// Get Dictionary Connections
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, DevExpressConnection> GetAvailableConnections()
        {
            // A cached dictionary is returned as is; only when the cache has none is it built from
            // the active rows of DbConnectionStrings.
            var arrConnections = (Dictionary<string, DevExpressConnection>)MyCache.GetItem("DevExpress_Connections");

            if (arrConnections == null)
            {
                arrConnections = new Dictionary<string, DevExpressConnection>();
                var context = new DataManager("ConfConnectionString", false, null, null, null);

                var rows = context.DataTable(@"select ConnStringId,Descrip from DbConnectionStrings where Active = 1");
                UserConnectionCollection cons = GlobalVars.ConfToken.UserSecurity.ConnectionStrings;

                foreach (DataRow row in rows.Rows)
                {
                    var key = row["ConnStringId"].ToString();
                    var desc = row["Descrip"].ToString();
                    // Only connections that also appear in the current user's ConnectionStrings
                    // are kept, so two users can see different lists.
                    if (key != null && cons.ContainsKey(key))
                    {
                        // The database type is mapped to a DevExpress provider name, and types
                        // mapped to "Not Supported" are left out, compared in lower case.
                        var dbProvider = GetProvider(cons[key].DBType);
                        
                        if (dbProvider.ToLower().ToString() == "not supported")
                            continue;

                        // The provider is prepended to the user's connection string, e.g. SQL
                        // Server with "Data Source=x;..." gives "XpoProvider=MSSqlServer;Data
                        // Source=x;...". Add throws if the query returns the same ConnStringId
                        // twice.
                        arrConnections.Add(key, new DevExpressConnection
                        {
                            Connection = "XpoProvider=" + dbProvider + ";" + cons[key].ConnString,
                        });
                        if (desc != null)
                            arrConnections[key].Description = desc;

                    }

                }
            }
            return arrConnections;
        }

        /// <summary>
        /// SchemaControllerModel Dictionary
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetConnectionSchemas()
        {
            // On a cache miss, every available connection is opened and its full schema is read.
            // Tables, views and procedures are stored under the connection name in a nested
            // dictionary, and that dictionary is written to the cache.
            var myCacheSchemas = (Dictionary<string, object>)MyCache.GetItem("DevExpress_Connections_Schemas");

            if (myCacheSchemas == null)
            {
                myCacheSchemas = new Dictionary<string, object>();
                var connections = GetAvailableConnections();
                foreach (KeyValuePair<string, DevExpressConnection> entry in connections)
                {
                    Dictionary<string, object> schemasDict = new Dictionary<string, object>();

                    var dataConnectionParameters = new CustomStringConnectionParameters(entry.Value.Connection);
                    var dataConnection = new SqlDataConnection(entry.Key, dataConnectionParameters);

                    // There is no catch around this call, so one unreachable database makes the
                    // whole method throw.
                    var dbSchema = dataConnection.GetDBSchema(true, SchemaLoadingMode.Complete);

                    schemasDict.Add("tables", dbSchema.Tables);
                    schemasDict.Add("views", dbSchema.Views);
                    schemasDict.Add("procedures", dbSchema.StoredProcedures);
                    myCacheSchemas.Add(dataConnection.Name, schemasDict);
                    MyCache.AddItem("DevExpress_Connections_Schemas", myCacheSchemas, -1);
                }
            }
            return myCacheSchemas;
        }

        /// <summary>
        /// Returns the report's metadata with its layout as XML bytes. An empty xmlLayout, or a
        /// file that fails to load, yields a blank XtraReport, so the designer always receives a
        /// layout.
        /// </summary>
        public static DevExpressReport LoadReportLayout(string reportName)
        {

            // LOAD THE REPORT DEFINITION 
            var rptDefine = new EntityObject("sysReport", "Reports.ReportName='" + reportName?.Replace("'", "''") + "'", GlobalVars.ConfToken);

            XtraReport resultReport = new XtraReport { Name = reportName };
            DevExpressReport report = new DevExpressReport()
            {
                AuditableErrors = rptDefine.Configuration.AuditableErrors,
                ReportName = reportName,
                ConnectionStringId = rptDefine.Configuration.ConnStringId,
                WhereKeys = rptDefine.GetWhereKeys(),
                UserName = GlobalVars.ConfToken.UserSecurity.UserName,
                UserId = GlobalVars.ConfToken.UserSecurity.UserId,
            };

            if (rptDefine["TypeId"].ToString() == "devexpress")
            {
                resultReport = LoadReportFromXml(Convert.ToString(rptDefine["xmlLayout"]) ?? "");
            }
            else
            {
                resultReport = LoadReportFromFilePath(GlobalVars.ConfToken.MapFrontPath((rptDefine["ReportPath"]).ToString() ?? ""));
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // The layout is serialized into the memory stream and copied out with ToArray, so
                // the byte array stays valid after the stream is disposed.
                resultReport.SaveLayoutToXml(stream);
                report.Layout = stream.ToArray();

                return report;
            }
        }

        /// <summary>
        /// A new report becomes "devexpressfile" with its layout written to disk when a path is
        /// given, or "devexpress" with the layout stored as UTF-8 text when it is not. An existing
        /// report keeps its stored type. Returns true or throws.
        /// </summary>
        public static bool SaveReportLayout(string reportName, byte[] reportLayout, string reportPath)
        {
            var rptDefine = new EntityObject("sysReport", string.Format("Reports.ReportName='{0}'", reportName?.Replace("'", "''")), GlobalVars.ConfToken);
            if (rptDefine.IsNew)
            {
                rptDefine["ReportName"] = reportName;
                rptDefine["ReportDescrip"] = reportName;

                if (reportPath != null)
                {
                    rptDefine["TypeId"] = "devexpressfile";
                    rptDefine["ReportPath"] = reportPath;
                    SaveReportLayoutInFile(reportLayout, reportPath);

                }
                else
                {
                    rptDefine["TypeId"] = "devexpress";
                    rptDefine["xmlLayout"] = Encoding.UTF8.GetString(reportLayout);
                }

                // A failed insert or update is reported through the entity's LastException message
                // as a warning.
                if (rptDefine.Insert(true) == false)
                {
                    throw new LocalizedException(rptDefine.LastException.Message, LocalizedException.SeverityTypes.Warning);
                }
            }
            else
            {
                if (rptDefine["TypeId"].ToString() == "devexpress")
                {
                    rptDefine["xmlLayout"] = Encoding.UTF8.GetString(reportLayout);

                    if (rptDefine.Update(true) == false)
                    {
                        throw new LocalizedException(rptDefine.LastException.Message, LocalizedException.SeverityTypes.Warning);
                    }
                }
                else
                {
                    // For an existing file-based report, the stored ReportPath wins and the
                    // reportPath argument is ignored.
                    reportPath = (rptDefine["ReportPath"]).ToString();
                    if (reportPath != null)
                        SaveReportLayoutInFile(reportLayout, reportPath);
                    else
                        throw new Exception("The report location is not defined");
                }
            }
            return true;
        }

        /// <summary>
        /// Maps each report name to itself for both DevExpress types; rows with a null name are
        /// skipped, and a repeated name makes Add throw.
        /// </summary>
        public static Dictionary<string, string> GetReportsInfo()
        {
            var collectionReports = new EntityCollection("sysReports", string.Format("Reports.TypeId in ('devexpress','devexpressfile')"), GlobalVars.ConfToken);
            Dictionary<string, string> list = new Dictionary<string, string>();
            foreach (var entity in collectionReports)
            {
                string key = ((EntityObject)entity)["ReportName"]?.ToString();
                if (key != null)
                    list.Add(key, key);
            }

            return list;
        }

        /// <summary>
        /// Any exception while querying also yields false, so a query error cannot be told apart
        /// from a missing report.
        /// </summary>
        public static bool ReportExists(string reportName)
        {
            try
            {
                var collectionReports = new EntityCollection("sysReports", string.Format("Reports.TypeId in ('devexpress','devexpressfile') and Reports.ReportName='{0}'", reportName?.Replace("'", "''")), GlobalVars.ConfToken);
                if (collectionReports.Count > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Copies a report SQL query into a new CustomSqlQuery.
        /// </summary>
        /// <param name="originalQuery">
        /// The original report query object.
        /// </param>
        /// <returns>
        /// A cloned CustomSQlQuery
        /// </returns>
        public static CustomSqlQuery cloneSqlQuery(SqlQuery originalQuery)
        {
            // Get metadata for the source class
            Type originalType = typeof(SqlQuery);
            // The loop copies every public property of SqlQuery that CustomSqlQuery also exposes
            // with a setter. Properties such as the query name carry over, which matters because
            // replaceSqlSentence matches queries by name.
            Type targetType = typeof(CustomSqlQuery);


            //Create a new Object
            CustomSqlQuery cloneCustomQuery = new CustomSqlQuery();

            // Properties of the source class
            var originalProperties = originalType.GetProperties();

            foreach (var property in originalProperties)
            {
                // Choose the property by Name
                var targetProperty = targetType.GetProperty(property.Name);

                if (targetProperty != null && targetProperty.CanWrite)
                {
                    // The getter comes from SqlQuery, so it reads the value from whatever SqlQuery
                    // subclass is passed in.
                    var targetValue = property.GetValue(originalQuery);

                    targetProperty.SetValue(cloneCustomQuery, targetValue);
                }
            }


            //Handle List of parameters
            foreach (var origParam in originalQuery.Parameters)
            {
                // Parameters are rebuilt as new QueryParameter objects with the same name, type
                // and value, so the clone's list shares no entries with the original.
                cloneCustomQuery.Parameters.Add(new QueryParameter(origParam.Name, origParam.Type, origParam.Value));
            }

            return cloneCustomQuery;
        }


        /// <summary>
        /// For each layout parameter, a sysReportParam row is inserted with default layout or
        /// updated, stacked in rows 0, 1, 2 and so on. Rows for names no longer in the layout are
        /// then deleted unless DetachedFromProcess is set. Every error is rethrown as a warning.
        /// </summary>
        public static bool CreateReportsParameters(EntityObject Entity, ProcessHelper Ret)
        {

            try
            {
                
                XtraReport report;
                // A blank layout gives an empty report with no parameters, so the loop does
                // nothing and the deletion below removes every non-detached row whose name is not
                // empty.
                if (Util.IsBlank(Entity["xmlLayout"]))
                {
                    report = new XtraReport { Name = Entity["ReportName"].ToString() };
                }
                else
                {
                    var strXmlLayout = (Entity["xmlLayout"])?.ToString() ?? string.Empty;
                    using (MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(strXmlLayout)))
                    {
                        report = DevExpress.XtraReports.UI.XtraReport.FromStream(xmlStream, true); ;
                    }
                }

                var reportParameters = report.Parameters;

                List<string> currentParams = new List<string>();

                int index = 0;
                bool isLastItem = false;
                string type = "";

                foreach (Parameter param in reportParameters)
                {
                    // isLastItem is true only for the final parameter and is passed to Insert or
                    // Update; every earlier save passes false.
                    if (reportParameters.IndexOf(param) == (reportParameters.Count - 1))
                    {
                        isLastItem = true;
                    }

                    // Maps the CLR type name to a UI field type, e.g. Int32 gives "number",
                    // Decimal gives "decimal" and Boolean gives "switch".
                    switch (param.Type.Name)
                    {
                        case "String":
                        case "Guid":
                            type = "text";
                            break;
                        case "DateTime":
                            type = "datetime";
                            break;
                        case "Int16":
                        case "Int32":
                        case "Int64":
                            type = "number";
                            break;
                        case "Single":
                        case "Double":
                        case "Decimal":
                            type = "decimal";
                            break;
                        case "Boolean":
                            type = "switch";
                            break;
                        default:
                           
                            break;
                    }

                    // The existing row is looked up by report and parameter name, with single
                    // quotes doubled in both.
                    EntityObject Param = new EntityObject("sysReportParam", string.Format("ReportName='{0}' and ParamName='{1}'", Convert.ToString(Entity["ReportName"])?.Replace("'", "''"), param.Name?.Replace("'", "''")), Entity.ConfToken);

                    currentParams.Add(param.Name);
                    // New rows get column 0, the current row index, width 4, height 1, the
                    // parameter description as label, and are shown and required. Existing rows
                    // only get type and geometry overwritten, so their Label, Hide and IsRequired
                    // stay as they were.
                    if (Param.IsNew)
                    {
                        Param["ReportName"] = Entity["ReportName"];
                        Param["ParamName"] = param.Name;
                        Param["TypeId"] = type;
                        Param["PositionX"] = 0;
                        Param["PositionY"] = index;
                        Param["Width"] = 4;
                        Param["Height"] = 1;
                        Param["Label"] = param.Description;
                        Param["Hide"] = false;
                        Param["IsRequired"] = true;

                        if (Param.Insert(isLastItem) == true)
                        {
                            // The index advances only after a successful save, and a failed save
                            // throws, so positions are consecutive from 0.
                            index++;
                        }
                        else
                        {
                            throw new LocalizedException(Param.LastException, "Error in insert process parameter Name {0}", [param.Name.ToUpper()]);
                        }
                    }
                    else
                    {
                        Param["TypeId"] = type;
                        Param["PositionX"] = 0;
                        Param["PositionY"] = index;
                        Param["Width"] = 4;
                        Param["Height"] = 1;

                        if (Param.Update(isLastItem))
                        {
                            index++;
                        }
                        else
                        {
                            throw new LocalizedException(Param.LastException, "Error in insert process parameter Name {0}", [param.Name.ToUpper()]);
                        }
                    }

                }

                //borro params que quite
                var collectionReportParams = new EntityCollection("sysReportParams", string.Format("ReportName='{0}' and ParamName not in('{1}') and DetachedFromProcess=0", Convert.ToString(Entity["ReportName"])?.Replace("'", "''"), string.Join("','", currentParams.Select(name => name?.Replace("'", "''")))), Entity.ConfToken);

                // The collection holds rows whose names are not among the current ones, e.g.
                // layout parameters A and B give ParamName not in('A','B'); detached rows are
                // excluded from the query.
                foreach (EntityObject param in collectionReportParams)
                {
                    if (param.Delete(true) == false)
                    {
                        string paramObj = (param["ParamName"]).ToString()?.ToUpper() ?? "";
                        throw new LocalizedException(param.LastException, "Error in insert process parameter Name {0}", [paramObj]);
                    }
                }

                Ret.Success = true;
                // The count is the number of layout parameters, not the number of rows inserted or
                // deleted.
                Ret.SuccessMessage = String.Format("{0} Params generated", reportParameters.Count);
                return true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error saving Process param list", LocalizedException.SeverityTypes.Warning);
            }
        }

        /// <summary>
        /// Maps the database type to the XpoProvider name used in connection strings; anything else
        /// returns "Not Supported", which GetAvailableConnections filters out.
        /// </summary>
        private static string GetProvider(eDBType type)
        {

            switch (type)
            {
                case eDBType.eDBType_ORACLE:
                    return "ODPManaged";

                case eDBType.eDBType_SQLSERVER:
                    return "MSSqlServer";
                case eDBType.eDBType_MYSQL:
                    return "MySql";
                default:
                    return "Not Supported";
            }

        }

        /// <summary>
        /// The bytes are loaded into a fresh XtraReport and saved again as XML at the mapped path,
        /// so bytes that are not a valid layout fail in LoadLayout before any file is written. A
        /// missing directory is created first.
        /// </summary>
        private static void SaveReportLayoutInFile(byte[] reportLayout, string reportPath)
        {
            XtraReport reportLayoutFile = new DevExpress.XtraReports.UI.XtraReport();

            using (var memoryStream = new MemoryStream(reportLayout))
            {
                reportLayoutFile.LoadLayout(memoryStream);
                string savePath = GlobalVars.ConfToken.MapFrontPath(reportPath);
                // verify if folder
                string directoryPath = Path.GetDirectoryName(savePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                try
                {
                    reportLayoutFile.SaveLayoutToXml(savePath);
                }

                catch (Exception ex)
                {
                    // Only save errors become warnings carrying just the message; errors from
                    // LoadLayout or directory creation propagate unchanged.
                    throw new LocalizedException(ex.Message, LocalizedException.SeverityTypes.Warning);
                }
            };
        }
        /// <summary>
        /// A null or empty layout gives a blank report instead of an error.
        /// </summary>
        private static XtraReport LoadReportFromXml(string xmlLayout)
        {
            if (string.IsNullOrEmpty(xmlLayout))
            {
                return new XtraReport();
            }

            using (var xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlLayout)))
            {
                return DevExpress.XtraReports.UI.XtraReport.FromStream(xmlStream, true);
            }
        }
        /// <summary>
        /// Creates the target directory if it is missing. Any load error is written to the console
        /// and a blank report is returned, unlike GetReportDocument, which rejects an invalid file.
        /// </summary>
        private static XtraReport LoadReportFromFilePath(string filePath)
        {
            // Verifica si existe el directorio para el archivo
            var directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath ?? "");
            }

            try
            {
                // Carga el archivo y lo convierte a XtraReport
                return DevExpress.XtraReports.UI.XtraReport.FromXmlFile(filePath, true);
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException)
                {
                    Console.WriteLine($"The file not found in {filePath}: {ex.Message}");
                }
                else
                {
                    Console.WriteLine($"Error loading report file: {ex.Message}");
                }
                return new XtraReport();
            }
        }

        /// <summary>
        /// Narrows the report to the entity's rows: the query that feeds the report (its DataMember
        /// in its SQL data source) becomes a custom query, its own SQL or else the entity's table,
        /// with the entity's where added, read through the entity's connection.
        /// </summary>
        private static void replaceSqlSentence(XtraReport report, string where, string tableName, string connStringId)
        {
            // Only reports backed by an SqlDataSource are rewritten; any other data source is left
            // as it is, so its data is not narrowed by the entity's where.
            SqlDataSource dataSource = report.DataSource as SqlDataSource;
            if (dataSource == null)
                return;

            dataSource.ConnectionName = connStringId;
            for (int i = 0; i < dataSource.Queries.Count; i++)
            {
                SqlQuery query = dataSource.Queries[i];
                // With a blank DataMember every query is rewritten; otherwise only the query whose
                // name equals DataMember is rewritten.
                if (!Util.IsBlank(report.DataMember) && query.Name != report.DataMember)
                    continue;

                CustomSqlQuery newQuery = cloneSqlQuery(query);
                // A custom query keeps its own SQL; any other query kind is replaced by "SELECT *
                // FROM " plus the entity table, e.g. "SELECT * FROM Orders", before the where is
                // added. The new query is stored at the same index as the old one.
                newQuery.Sql = (query is CustomSqlQuery customQuery ? customQuery.Sql : "SELECT * FROM " + tableName).AddWhere(where, true);
                dataSource.Queries[i] = newQuery;
            }
        }

        /// <summary>
        /// Turns a brace formula into a DevExpress filter string. With table Orders and properties
        /// Status and Id, "{Orders.Status} = 'A' and {Orders.Id} in(1,2)" loses its braces, then
        /// gets matching fields bracketed, then has and/or recased, giving "[Status] = 'A' And [Id]
        /// In(1,2)". Fields of other tables, or names not in properties, keep their dotted form.
        /// </summary>
        private static string ParseWhereSentence(string where, string EntityTable, string[] properties)
        {
            // Eliminar las llaves de los campos ({Tabla.campo}); se conservan los paréntesis.
            var cleanWhere = Regex.Replace(where, @"[{}]", "");

            // Expresión regular que captura Entity.prop y lo reemplaza por [prop].
            var pattern = $@"\b{Regex.Escape(EntityTable)}\.({string.Join("|", properties.Select(Regex.Escape))})\b";

            // Reemplazo de prop con [prop]
            var strReturn = Regex.Replace(cleanWhere, pattern, "[$1]", RegexOptions.IgnoreCase);

            // Reemplazo de or por Or y and por And (evitando cambiar "operator")
            strReturn = Regex.Replace(strReturn, @"\b(?:and|or)\b", match =>
                match.Value.ToLower() == "and" ? "And" : "Or", RegexOptions.IgnoreCase);

            // Reemplazo de IN( por In(
            return Regex.Replace(strReturn, @"in\(", "In(", RegexOptions.IgnoreCase);
        }
    }
}
