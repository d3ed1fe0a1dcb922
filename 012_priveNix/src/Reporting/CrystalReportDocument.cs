/*
 * Loads a Crystal Reports file, points every table of the report and of each subreport at the SQL
 * Server database named in a connection string, and then applies parameters, an optional filtered
 * join table and an optional extra record selection formula. The constructor does all of this
 * setup, calling AppendFilteredTable when a filter is given. The export methods then map a mode
 * string to an export format and write the report to an HTTP response, a file or a stream. All
 * members share the ReportDoc field. Dispose and GetReportStream both dispose it and set it to
 * null, so no method can use the instance after either call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportAppServer.Controllers;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
namespace priveNix.Reporting
{
    public partial class CrystalReportDocument
    {
        /// <summary>
        /// Crystal document that this instance owns. Dispose and GetReportStream set it to null.
        /// </summary>
        private ReportDocument ReportDoc;
        /// <summary>
        /// The constructor sets this to "report". The export methods take their file description as
        /// a separate argument.
        /// </summary>
        private string _ReportDescrip;
        public string ReportDescrip
        {
            get { return _ReportDescrip; }
            set { _ReportDescrip = value; }
        }

        /// <summary>
        /// Any failure inside the outer try, including the parameter error thrown below, comes out
        /// wrapped in an InvalidOperationException whose message names ReportPath. ReportMode is
        /// accepted but the constructor body does not read it.
        /// </summary>
        public CrystalReportDocument(string ReportPath, string ConnString, eReportModes ReportMode, List<Utils.KeyValuePairs> ReportParams, string ObjectTableName, string ObjSQLFilter, string ReportSelectionFormula, bool FilterReportReplacingSentence, ArrayList KeyCollection, bool UseTLS1_2 = false)
        {
            string Server = "", BD = "", User = "", Pass = "";
            // This is never changed, so every table is logged on with integrated security off.
            bool IntegratedSecurity = false;

            ReportDoc = new ReportDocument();
            _ReportDescrip = "report";
            try
            {
                SqlConnectionStringBuilder NewSqlConnection = new SqlConnectionStringBuilder(ConnString);
                Server = NewSqlConnection.DataSource;
                BD = NewSqlConnection.InitialCatalog;
                // The indexer is used because the builder has no separate properties read here;
                // for a known keyword that is not set, the builder returns an empty string rather
                // than throwing.
                User = NewSqlConnection["User Id"].ToString();
                Pass = NewSqlConnection["Password"].ToString();

                ReportDoc.Load(ReportPath);

                // The credentials must be written onto each table's ConnectionInfo, because a
                // report saved against another server keeps that server in its tables.
                foreach (Table myTable in ReportDoc.Database.Tables)
                {
                    ConnectionInfo myConnInfo = myTable.LogOnInfo.ConnectionInfo;
                    if (UseTLS1_2)
                    {
                        // When UseTLS1_2 is set, the OLE DB provider inside the QE_LogonProperties
                        // attribute bag is switched to MSOLEDBSQL. The cast to dynamic is needed
                        // because the pair's Value is typed as object.
                        foreach (NameValuePair2 myPair in myTable.LogOnInfo.ConnectionInfo.Attributes.Collection)
                        {
                            if (myPair.Name.ToString() == "QE_LogonProperties")
                            {
                                ((dynamic)myPair.Value).Collection.Set("Provider", "MSOLEDBSQL");
                            }
                        }
                    }

                    myConnInfo.DatabaseName = BD;
                    myConnInfo.UserID = User;
                    myConnInfo.Password = Pass;
                    myConnInfo.ServerName = Server;
                    myConnInfo.IntegratedSecurity = IntegratedSecurity;
                }

                // Applies the same logon at document level after the per-table settings.
                ReportDoc.SetDatabaseLogon(User, Pass, Server, BD);

                // Subreports keep their own table list and logon, so the main report's settings do
                // not reach them and the same steps are repeated here.
                foreach (ReportDocument SubReport in ReportDoc.Subreports)
                {
                    foreach (Table myTable in SubReport.Database.Tables)
                    {
                        ConnectionInfo myConnInfo = myTable.LogOnInfo.ConnectionInfo;
                        if (UseTLS1_2)
                        {
                            foreach (NameValuePair2 myPair in myTable.LogOnInfo.ConnectionInfo.Attributes.Collection)
                            {
                                if (myPair.Name.ToString() == "QE_LogonProperties")
                                {
                                    ((dynamic)myPair.Value).Collection.Set("Provider", "MSOLEDBSQL");
                                }
                            }
                        }
                        myConnInfo.DatabaseName = BD;
                        myConnInfo.UserID = User;
                        myConnInfo.Password = Pass;
                        myConnInfo.ServerName = Server;
                        myConnInfo.IntegratedSecurity = IntegratedSecurity;
                    }

                    SubReport.SetDatabaseLogon(User, Pass, Server, BD);
                }

                // The filter is applied here only when FilterReportReplacingSentence is false.
                // When it is true, the constructor does nothing with ObjSQLFilter.
                if (!Utils.IsBlank(ObjSQLFilter) && !FilterReportReplacingSentence)
                {
                    AppendFilteredTable(ObjectTableName, Utils.ProcessStringParams(ObjSQLFilter), ref ReportDoc, Server, BD, User, Pass, KeyCollection);
                }


                try
                {
                    if (ReportParams != null && ReportParams.Count > 0)
                    {
                        foreach (Utils.KeyValuePairs item in ReportParams)
                        {
                            ParameterValues Param = new ParameterValues();
                            ParameterDiscreteValue ParamValue = new ParameterDiscreteValue();
                            // Each value is converted to suit the parameter's declared type. A key
                            // the report does not define fails at this lookup and is reported as a
                            // parameter error.
                            switch (ReportDoc.ParameterFields[item.Key].ParameterValueType)
                            {
                                case ParameterValueKind.BooleanParameter:
                                    ParamValue.Value = Convert.ToBoolean(item.Value);
                                    break;
                                case ParameterValueKind.CurrencyParameter:
                                    ParamValue.Value = item.Value;
                                    break;
                                case ParameterValueKind.DateParameter:
                                    // Date parameters keep only the date part, so "2020-05-01
                                    // 14:30" becomes midnight of that day.
                                    ParamValue.Value = Convert.ToDateTime(item.Value.ToString()).Date;
                                    break;
                                case ParameterValueKind.DateTimeParameter:
                                    // Date-time values are converted from local time to UTC before
                                    // they are passed in.
                                    ParamValue.Value = Convert.ToDateTime(item.Value).ToUniversalTime();
                                    break;
                                case ParameterValueKind.NumberParameter:
                                    ParamValue.Value = item.Value;
                                    break;
                                case ParameterValueKind.StringParameter:
                                    ParamValue.Value = item.Value;
                                    break;
                                case ParameterValueKind.TimeParameter:
                                    ParamValue.Value = item.Value;
                                    break;
                            }
                            Param.Add(ParamValue);
                            // A new ParameterValues holding one discrete value replaces any
                            // current values, so each key ends up with exactly one value.
                            ReportDoc.ParameterFields[item.Key].CurrentValues = Param;
                        }
                    }
                }
                catch (Exception exception)
                {
                    throw new InvalidOperationException("Error setting Crystal reports params", exception);
                }

                // Comment //
                if (ReportDoc.RecordSelectionFormula.Contains("//"))
                {
                    // Multiline makes $ match at every line end, so each "//" comment is cut off
                    // on its own line. For example, "{a} = 1 // note\n{b} = 2" becomes "{a} = 1
                    // \n{b} = 2".
                    ReportDoc.RecordSelectionFormula = Regex.Replace(ReportDoc.RecordSelectionFormula, "//.*$", string.Empty, RegexOptions.Multiline);
                }
                // Record selection formula //
                if (!Utils.IsBlank(ReportSelectionFormula))
                {
                    // A stored formula made only of spaces, tabs and line breaks counts as empty
                    // and is replaced outright.
                    if (Utils.IsBlank(ReportDoc.RecordSelectionFormula.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace(" ", "")))
                    {
                        ReportDoc.RecordSelectionFormula = ReportSelectionFormula;
                    }
                    else
                    {
                        // Both sides are put in parentheses so that an OR in either one cannot
                        // bind across the AND. For example, "{x}=1 OR {y}=2" plus "{z}=3" gives
                        // "({x}=1 OR {y}=2) AND ({z}=3)".
                        ReportDoc.RecordSelectionFormula = "(" + ReportDoc.RecordSelectionFormula + ") AND (" + ReportSelectionFormula + ")";
                    }
                }
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException(string.Format("Error loading report {0}", ReportPath), exception);
            }
        }


        /// <summary>
        /// Reads the report's current SQL through the Report Application Server, passes it through
        /// Utils.AddWhere with Filter, and installs the result as a SQL command table named
        /// TableName. The connection copies the attributes of the report's first table. A blank
        /// TableName skips the install step.
        /// </summary>
        private void ChangeReportSQL(string TableName, string Filter, ref ReportDocument rpt, string server, string bd, string user, string pass, bool IntegratedSecurity)
        {

            ConnectionInfo NewConection = new ConnectionInfo();

            NewConection.Attributes = ReportDoc.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes;
            NewConection.DatabaseName = bd;
            NewConection.UserID = user;
            NewConection.Password = pass;
            NewConection.ServerName = server;
            NewConection.IntegratedSecurity = IntegratedSecurity;

            ISCDReportClientDocument reportClientDoc = ReportDoc.ReportClientDocument;
            reportClientDoc.DatabaseController.LogonEx(server, bd, user, pass);
            CrystalDecisions.ReportAppServer.DataDefModel.GroupPath myGroup = new CrystalDecisions.ReportAppServer.DataDefModel.GroupPath();
            String tableSql = "";
            // An empty GroupPath asks for the SQL statement at report level rather than for a
            // specific group.
            reportClientDoc.RowsetController.GetSQLStatement(myGroup, out tableSql);
            tableSql = Utils.AddWhere(tableSql, Filter, true);
            try
            {
                if (!Utils.IsBlank(TableName))
                {
                    ReportDoc.SetSQLCommandTable(NewConection, TableName, tableSql);
                }
            }
            catch (Exception exception)
            {
                // The generated SQL, with double quotes removed, is added to the message so that a
                // failing statement can be seen.
                throw new InvalidOperationException(exception.Message + "( " + tableSql.Replace("\"", "") + " )", exception);
            }
        }

        /// <summary>
        /// For each report table whose name matches TableName, ignoring case, this adds a filtered
        /// copy of that table and joins it to the original on every column in KeyCollection. The
        /// equal join then drops the original rows that the filter excludes. KeyCollection must
        /// hold at least one key. If it is empty, the table and link are still added, and then
        /// KeyCollection[0] throws.
        /// </summary>
        private void AppendFilteredTable(string TableName, string Filter, ref ReportDocument rpt, string server, string bd, string user, string pass, ArrayList KeyCollection)
        {
            ISCDReportClientDocument reportClientDoc = ReportDoc.ReportClientDocument;
            // Logs on through the Report Application Server before its table list is read or
            // changed.
            reportClientDoc.DatabaseController.LogonEx(server, bd, user, pass);
            foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table myTable in reportClientDoc.Database.Tables)
            {
                if (myTable.Name.ToString().ToLower() == TableName.ToLower())
                {
                    CrystalDecisions.ReportAppServer.DataDefModel.CommandTable newTable = new CrystalDecisions.ReportAppServer.DataDefModel.CommandTable();
                    // Uses a clone of the matched table's connection, so the new command table
                    // runs against the same server and database.
                    newTable.ConnectionInfo = ((CrystalDecisions.ReportAppServer.DataDefModel.ISCRConnectionInfo)myTable.ConnectionInfo).Clone(true);

                    // Doubling "]" escapes the name inside brackets, so "a]b" becomes "[a]]b]".
                    newTable.CommandText = Utils.AddWhere("select * from [" + TableName.Replace("]", "]]") + "]", Filter, true);
                    // add the DataField object of the existing table to the 'Fields.Collection' of the new command table  
                    newTable.DataFields = myTable.DataFields;
                    // The new table's name and alias are TableName plus "_Filter", and the link
                    // and formula below refer to it by that alias. For example, the table "Orders"
                    // gets the alias "Orders_Filter".
                    newTable.Name = TableName + "_Filter";
                    newTable.Alias = TableName + "_Filter";

                    CrystalDecisions.ReportAppServer.DataDefModel.TableLink newLink = new CrystalDecisions.ReportAppServer.DataDefModel.TableLink();
                    newLink.SourceTableAlias = TableName;
                    newLink.TargetTableAlias = TableName + "_Filter";
                    newLink.JoinType = CrystalDecisions.ReportAppServer.DataDefModel.CrTableJoinTypeEnum.crTableJoinTypeEqualJoin;
                    // Each key is joined to the column of the same name on both sides, so that
                    // column must exist in both the original and the filtered table.
                    foreach (String Key in KeyCollection)
                    {
                        newLink.SourceFieldNames.Add(Key);
                        newLink.TargetFieldNames.Add(Key);
                    }

                    reportClientDoc.DatabaseController.AddTable(newTable, System.Type.Missing);
                    reportClientDoc.DatabaseController.AddTableLink(newLink);

                    // The formula compares the first key with itself, so it restricts nothing on
                    // its own. What it does is reference the _Filter table in the selection
                    // formula. With table Orders and key Id, it reads
                    // "{Orders_Filter.Id}={Orders_Filter.Id}".
                    String newFilter = "{" + TableName + "_Filter." + KeyCollection[0].ToString() + "}={" + TableName + "_Filter." + KeyCollection[0].ToString() + "}";
                    if (Utils.IsBlank(ReportDoc.RecordSelectionFormula))
                    {
                        ReportDoc.RecordSelectionFormula = "(" + newFilter + ")";
                    }
                    else
                    {
                        ReportDoc.RecordSelectionFormula = "(" + ReportDoc.RecordSelectionFormula + ") AND (" + newFilter + ")";
                    }
                }
            }
        }


        /// <summary>
        /// The mode is turned into a string with ToString and matched without regard to case, so an
        /// eReportModes value such as EXCELR works as well as text. PDF and any unknown mode fall
        /// through to PDF. A null mode throws before anything is exported.
        /// </summary>
        public void ExportToHttpResponse(Object mode, HttpResponse Response, bool attachment, string descrip)
        {
            ExportFormatType myExportformatType;

            switch (mode.ToString().ToUpper())
            {
                case "CRYSTAL":
                    myExportformatType = ExportFormatType.CrystalReport;
                    break;
                case "WORD":
                    myExportformatType = ExportFormatType.WordForWindows;
                    break;
                case "EXCEL":
                    myExportformatType = ExportFormatType.Excel;
                    break;
                case "EXCELR":
                    myExportformatType = ExportFormatType.ExcelRecord;
                    break;
                case "EXCELW":
                    myExportformatType = ExportFormatType.ExcelWorkbook;
                    break;
                default:
                    myExportformatType = ExportFormatType.PortableDocFormat;
                    break;
            }
            ReportDoc.ExportToHttpResponse(myExportformatType, Response, attachment, descrip);
        }

        /// <summary>
        /// Uses the same mode mapping as ExportToHttpResponse, with PDF as the fallback, and writes
        /// the export to path.
        /// </summary>
        public void ExportToDisk(string mode, string path)
        {
            ExportFormatType myExportformatType;

            switch (mode.ToUpper())
            {
                case "CRYSTAL":
                    myExportformatType = ExportFormatType.CrystalReport;
                    break;
                case "WORD":
                    myExportformatType = ExportFormatType.WordForWindows;
                    break;
                case "EXCEL":
                    myExportformatType = ExportFormatType.Excel;
                    break;
                case "EXCELR":
                    myExportformatType = ExportFormatType.ExcelRecord;
                    break;
                case "EXCELW":
                    myExportformatType = ExportFormatType.ExcelWorkbook;
                    break;
                default:
                    myExportformatType = ExportFormatType.PortableDocFormat;
                    break;
            }
            ReportDoc.ExportToDisk(myExportformatType, path);
        }



        /// <summary>
        /// Can be called more than once, because the null check skips the second disposal. Any
        /// later export call on this instance finds ReportDoc null.
        /// </summary>
        public void Dispose()
        {
            if (ReportDoc != null)
            {
                ReportDoc.Dispose();
            }
            ReportDoc = null;
        }


        /// <summary>
        /// The finally block disposes the document even after a successful export, so each instance
        /// yields one stream and later calls fail. The caller owns the returned stream.
        /// </summary>
        public System.IO.Stream GetReportStream(ExportFormatType formatType)
        {
            try
            {
                return ReportDoc.ExportToStream(formatType);
            }
            catch (Exception Ex)
            {
                throw new InvalidOperationException("Error in GetReportStream", Ex);
            }
            finally
            {
                if (!Utils.IsBlank(ReportDoc))
                {
                    ReportDoc.Dispose();
                    ReportDoc = null;
                }
            }
        }

        /// <summary>
        /// Consumes the report of the reportDocument argument, not this instance, through
        /// GetReportStream. It copies the stream into memory and disposes the stream, then returns
        /// the bytes.
        /// </summary>
        public byte[] ExportReportToByteArray(CrystalReportDocument reportDocument, ExportFormatType formatType)
        {
            using (System.IO.Stream stream = reportDocument.GetReportStream(formatType)) {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }


        /// <summary>
        /// Has one property for each of the constructor's ten parameters, with the same names and
        /// types, plus a public parameterless constructor.
        /// </summary>
        public class JSONCrystalReportDocument
        {
            public string ReportPath { get; set; }
            public string ConnString { get; set; }
            public eReportModes ReportMode { get; set; }
            public List<Utils.KeyValuePairs> ReportParams { get; set; }
            public string ObjectTableName { get; set; }
            public string ObjSQLFilter { get; set; }
            public string ReportSelectionFormula { get; set; }
            public bool FilterReportReplacingSentence { get; set; }
            public ArrayList KeyCollection { get; set; }
            public bool UseTLS1_2 { get; set; }
            public JSONCrystalReportDocument()
            { }
        }


    }

}
