/*
 * Supplies the SQL Server specifics that DataManager asks of a connector. These are provider
 * objects (SqlConnection, SqlCommand, SqlDataAdapter, SqlParameter), bracket quoting with the @
 * parameter prefix, and SQL text for paging, type conversion, table drops and identity reads.
 * Statement checks parse the text with ScriptDom in AnalizeSQL, then test the parsed script's
 * batches and statements in CheckType or CheckMultiType. Methods that run SQL take the
 * DataManager, pass their text through its buildSentence and run it on the connection from
 * doGetConnection. Stored procedure parameters derived from the server are kept in a static cache
 * shared by all instances, and ProcessError turns server errors into shorter messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;    
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Text;
using System.IO;
using OBRIVIA.Utilities.General;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Data
{
    /// <summary>
    /// Has no instance fields, so every instance behaves alike; its only state is the static
    /// parameter cache.
    /// </summary>
    class SqlServerConnector : IDataManagerConnector
    {
        /// <summary>
        /// Maps a connection string to procedure text to the derived parameters; both levels
        /// compare keys ignoring case. Because it is static it outlives every instance, and entries
        /// leave it only through ClearParamsCache.
        /// </summary>
        static private readonly Dictionary<string, Dictionary<string, List<SqlParameter>>> pParamsCache = new Dictionary<string, Dictionary<string, List<SqlParameter>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parameter names carry '@', while the bind prefix is empty.
        /// </summary>
        public string ParameterNamePrefix => "@";

        public string ParameterBindPrefix => "";

        public string OpenQuote => "[";

        public string CloseQuote => "]";
        /// <summary>
        /// Returns a command with no text or connection; the overload below fills both.
        /// </summary>
        public DbCommand GetDbCommand()
        {
            return new SqlCommand();
        }

        /// <summary>
        /// Any failure is rethrown as an InvalidOperationException whose message starts with the
        /// class and method name, the same pattern the other wrappers here use.
        /// </summary>
        public DbCommand GetDbCommand(string sentence, DbConnection connection)
        {
            try
            {
                var sqlCmd = GetDbCommand();
                sqlCmd.CommandText = sentence;
                sqlCmd.Connection = connection;
                return sqlCmd;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.GetDbCommand:" + e.Message, e);
            }
        }

        public DbDataAdapter GetDbDataAdapter(string sentence, DbConnection connection)
        {
            try
            {
                return new SqlDataAdapter(sentence, (SqlConnection)connection);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.GetDbDataAdapter:" + e.Message, e);
            }
        }

        public DbConnection GetDbConnection(string connectionString)
        {
            try
            {
                return new SqlConnection(connectionString);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.GetDbConnection:" + e.Message, e);
            }
        }

        /// <summary>
        /// Treats customParamType as a SqlDbType value. It sets that value on a throwaway
        /// SqlParameter and returns the DbType the provider maps it to, e.g. SqlDbType.NVarChar
        /// gives DbType.String.
        /// </summary>
        public DbType GetStandardDbType(int customParamType)
        {
            var param = new SqlParameter();
            param.SqlDbType = (SqlDbType)customParamType;
            return param.DbType;
        }

        public int InsertRowAndReturnIdentity(DataManager dm, string tableName, string schema, string sql)
        {
            try
            {
                // SCOPE_IDENTITY runs in the same batch and scope as the insert, so it returns the
                // identity that insert produced; the numeric result is converted to int.
                return Convert.ToInt32(dm.GetValue(sql + ";SELECT SCOPE_IDENTITY()"));
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.InsertRowAndReturnIdentity:" + e.Message, e);
            }
        }

        public DataTable GetTableDefaults(DataManager dm, string TableName)
        {
            // Lists only columns that have a default, matched on table name alone with no schema
            // filter.
            return dm.DataTable("Select COLUMN_NAME, COLUMN_DEFAULT from INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@TableName AND COLUMN_DEFAULT is not null", new List<DbParameter> { GetStringParameter("@TableName", TableName) });
        }

        /// <summary>
        /// Builds a string parameter of size 4000; a null value is sent as an empty string.
        /// </summary>
        private DbParameter GetStringParameter(string paramName, string value)
        {
            DbParameter param = this.GetDbParameter(paramName, DbType.String, 4000);
            param.Value = value ?? "";
            return param;
        }

        public DbParameter GetDbParameter()
        {
            return new SqlParameter();
        }
        /// <summary>
        /// Returns the provider's schema table for the object, one row per column, and makes sure
        /// it has IsComputed and IsAutoIncrement columns.
        /// </summary>
        public DataTable GetObjectSchema(DataManager dm, string tableName, string schema)
        {
            try
            {
                DataTable dt = null;
                string sql = string.Format("SELECT * FROM {0}", dm.QuoteName(tableName, schema, ""));
                sql = dm.buildSentence(sql);
                // SchemaOnly returns no data rows, and KeyInfo adds key and base-table details to
                // the schema table.
                using (DbDataReader reader = this.GetDbCommand(sql, dm.doGetConnection(true)).ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    dt = reader.GetSchemaTable();
                    reader.Close();
                }
                // When the first read yields no schema table, a query that can return no rows is
                // run normally to get one.
                if (dt == null)
                {
                    sql = string.Format("SELECT * FROM {0} WHERE 1=0", dm.QuoteName(tableName, schema, ""));
                    sql = dm.buildSentence(sql);
                    using (DbDataReader reader = this.GetDbCommand(sql, dm.doGetConnection(true)).ExecuteReader())
                    {
                        dt = reader.GetSchemaTable();
                        reader.Close();
                    }
                }
                // Names of computed and identity columns come from sys.columns, with the object
                // looked up by its quoted name.
                DataView computedfieldsview = new DataView(dm.DataTable("select name from sys.columns where object_id=object_id(@ObjectName) and is_computed=1", new List<DbParameter> { GetStringParameter("@ObjectName", dm.QuoteName(tableName, schema, "")) }));
                DataView isIdentityfieldsview = new DataView(dm.DataTable("select name from sys.columns where object_id=object_id(@ObjectName) and is_identity=1", new List<DbParameter> { GetStringParameter("@ObjectName", dm.QuoteName(tableName, schema, "")) }));
                // Filled only when the provider's schema lacks this column. Names match ignoring
                // case, so a computed column 'Total' marks the row whose ColumnName is 'TOTAL';
                // every other row gets false.
                if (!dt.Columns.Contains("IsComputed"))
                {
                    dt.Columns.Add("IsComputed", typeof(bool));
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["IsComputed"] = false;
                        foreach (DataRowView drv in computedfieldsview)
                        {
                            if (drv["name"].ToString().ToLower().Equals(dr["ColumnName"].ToString().ToLower()))
                            {
                                dr["IsComputed"] = true;
                                break;
                            }
                        }
                    }
                }
                // Same approach for identity columns: a column listed by the identity query gets
                // true and every other row gets false.
                if (!dt.Columns.Contains("IsAutoIncrement"))
                {
                    dt.Columns.Add("IsAutoIncrement", typeof(bool));
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["IsAutoIncrement"] = false;
                        foreach (DataRowView drv in isIdentityfieldsview)
                        {
                            if (drv["name"].ToString().ToLower().Equals(dr["ColumnName"].ToString().ToLower()))
                            {
                                dr["IsAutoIncrement"] = true;
                                break;
                            }
                        }
                    }
                }
                return dt;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.GetObjectSchema:" + e.Message, e);
            }
        }

        public DbParameter GetDbParameter(string paramName, DbType paramType, int size)
        {
            try
            {
                SqlParameter param = (SqlParameter)this.GetDbParameter();
                param.ParameterName = paramName;
                param.DbType = paramType;
                // For DbType.Date the SqlDbType is also set to Date explicitly, after DbType, so
                // the later assignment is the one that stands.
                if (paramType == DbType.Date)
                {
                    param.SqlDbType = SqlDbType.Date;
                }
                param.Size = size;
                return param;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.GetDbParameter:" + e.Message, e);
            }
        }

        /// <summary>
        /// Wraps the field in a CONVERT to the SQL type, e.g. (DbType.Date, 'F1') gives
        /// 'CONVERT(date,F1)'; other types return the field unchanged.
        /// </summary>
        public string ConvertFunctionString(DbType datatype, string datafield)
        {
            switch (datatype)
            {
                case DbType.DateTime:
                    return "CONVERT(datetime," + datafield + ")";
                case DbType.Date:
                    return "CONVERT(date," + datafield + ")";
                case DbType.String:
                    return "CONVERT(varchar," + datafield + ")";
                default:
                    return datafield;
            }

        }

        /// <summary>
        /// A parse error thrown by AnalizeSQL is caught and reported through lerror with a false
        /// result; the Is methods below follow the same pattern.
        /// </summary>
        public bool IsSelect(string sentence, ref string lerror)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                return CheckType(fragment, "SelectStatement", ref lerror);
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike IsSelect, several statements are allowed in the one batch, as long as every one
        /// passes the select test.
        /// </summary>
        public bool IsMultiSelect(string sentence, ref string lerror)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                return CheckMultiType(fragment, "SelectStatement", ref lerror);
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }
        
        public bool IsInsert(string sentence, ref string lerror)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                return CheckType(fragment, "InsertStatement", ref lerror);
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        public bool IsUpdate(string sentence, ref string lerror)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                return CheckType(fragment, "UpdateStatement", ref lerror);
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Same as the other checks, except that an exception message is prefixed with 'Security
        /// exception: '.
        /// </summary>
        public bool IsDelete(string sentence, ref string lerror)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                return CheckType(fragment, "DeleteStatement", ref lerror);
            }
            catch (Exception e)
            {
                lerror = "Security exception: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the sentence is a single EXEC of a stored procedure; gives its name and the
        /// number of parameters it is called with.
        /// </summary>
        public bool IsStored(string sentence, ref string lerror, ref string procedureName, ref int parameters)
        {
            try
            {
                lerror = "";
                var fragment = AnalizeSQL(sentence);
                if (!CheckType(fragment, "ExecuteStatement", ref lerror))
                    return false;
                // CheckType has confirmed one batch holding one ExecuteStatement, so this cast
                // holds.
                var execute = (ExecuteStatement)fragment.Batches[0].Statements[0];
                // An EXEC that runs a string rather than a named procedure has a different entity
                // type and is rejected here.
                if (!(execute.ExecuteSpecification.ExecutableEntity is ExecutableProcedureReference procedure))
                {
                    lerror = "Not a stored procedure call";
                    return false;
                }
                // Only the base name is kept and the arguments are counted, so "EXEC dbo.GetOrders
                // 5, 'A'" gives GetOrders and 2.
                procedureName = procedure.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
                parameters = procedure.Parameters.Count;
                return true;
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Accepts exactly one batch holding exactly one statement whose ScriptDom class name
        /// is SQLType. For example, "SELECT 1; SELECT 2" fails with "Too many SQL
        /// statements".
        /// </summary>
        public bool CheckType(TSqlScript fragment, String SQLType, ref string lerror)
        {
            try
            {
                lerror = "";
                // In ScriptDom, batches are the parts of the script separated by GO.
                if (fragment.Batches.Count == 0)
                {
                    lerror = "Can't find any sentence";
                    return false;
                }
                if (fragment.Batches.Count > 1)
                {
                    lerror = "Too many SQL sentences";
                    return false;
                }
                if (fragment.Batches[0].Statements.Count == 0)
                {
                    lerror = "Can't find any statement";
                    return false;
                }
                if (fragment.Batches[0].Statements.Count > 1)
                {
                    lerror = "Too many SQL statements";
                    return false;
                }
                // The statement class name must equal SQLType, so BulkInsertStatement or
                // SetIdentityInsertStatement is not taken for an InsertStatement.
                if (!fragment.Batches[0].Statements[0].GetType().Name.Equals(SQLType))
                {
                    lerror = "SQL Sentence is not " + SQLType;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        public bool CheckMultiType(TSqlScript fragment, String SQLType, ref string lerror)
        {
            try
            {
                lerror = "";
                if (fragment.Batches.Count == 0)
                {
                    lerror = "Can't find any select sentence";
                    return false;
                }
                if (fragment.Batches.Count > 1)
                {
                    lerror = "Too many SQL sentences";
                    return false;
                }
                if (fragment.Batches[0].Statements.Count == 0)
                {
                    lerror = "Can't find any statement";
                    return false;
                }
                // Each statement's full type name must contain SQLType; this is a containment
                // test, not the exact name match that CheckType uses.
                foreach (TSqlStatement statement in fragment.Batches[0].Statements)
                {
                    if (!statement.GetType().ToString().Contains(SQLType))
                    {
                        lerror = "SQL Sentence is not " + SQLType;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                lerror = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Parses with quoted identifiers on and returns the whole script. On failure it throws a
        /// LocalizedException carrying the line and text of the first parse error only.
        /// </summary>
        public TSqlScript AnalizeSQL(string sentence)
        {
            TSql130Parser parser = new TSql130Parser(true);
            StreamReader sr = new StreamReader(SQLUtilities.GenerateStreamFromString(sentence));
            IList<ParseError> errors = null;
            TSqlScript fragment = (TSqlScript)parser.Parse(sr, out errors);
            if (errors.Count > 0)
                throw new LocalizedException(string.Format("Syntax error on line {0}: {1}", errors[0].Line, errors[0].Message), LocalizedException.SeverityTypes.Error);
            return fragment;
        }

        /// <summary>
        /// Runs the sentence with FMTONLY ON, so the server returns result metadata but no rows. dt
        /// receives the column layout of the result and holds no data; the method returns true or
        /// throws.
        /// </summary>
        public bool TestSql(DataManager dm, string SqlSentence, ref DataTable dt, List<DbParameter> @params = null)
        {
            DbCommand sqlCmd = null;

            try
            {
                // Both SET statements travel in one batch with the sentence, so FMTONLY is
                // switched off again after a successful run.
                SqlSentence = "SET FMTONLY ON;" + SqlSentence + ";SET FMTONLY OFF;";
                SqlSentence = dm.buildSentence(SqlSentence);
                sqlCmd = this.GetDbCommand(SqlSentence, dm.doGetConnection(true));
                if (@params != null)
                {
                    sqlCmd.Parameters.AddRange(@params.ToArray());
                }

                using (var reader = sqlCmd.ExecuteReader())
                {
                    dt = new DataTable();
                    dt.Load(reader);
                    reader.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                // A failing statement stops the batch before its SET FMTONLY OFF, so a session
                // that stays open is reset here.
                if (sqlCmd != null && dm.KeepOpen)
                {
                    sqlCmd.Parameters.Clear();
                    sqlCmd.CommandText = "SET FMTONLY OFF;";
                    sqlCmd.ExecuteNonQuery();
                }
                throw new InvalidOperationException("SqlServerConnector.TestSql:" + e.Message, e);
            }
            finally
            {
                // The connection is disposed only when DataManager does not keep it open; the
                // command is always disposed.
                if (sqlCmd != null)
                {
                    if (!dm.KeepOpen)
                    {
                        sqlCmd.Connection.Dispose();
                    }
                    sqlCmd.Dispose();
                }
            }
        }

        #region Stored procedures
        /// <summary>
        /// Reads from the server the parameters definition for a SQL Stored Procedure and
        /// loads this information into the actual given Command object
        /// This method stores in a cache the current parameters definition and
        /// on future requests the parameters are not read from database again, but from memory
        /// </summary>
        /// <param name="cmd">Command object with the SQL stored procedure to be read</param>
        public void DeriveParameters(DbCommand cmd)
        {
            // Locks on the cache itself so concurrent derivations never add the same key twice.
            lock (pParamsCache)
            {
                if (!pParamsCache.ContainsKey(cmd.Connection.ConnectionString))
                {
                    pParamsCache[cmd.Connection.ConnectionString] = new Dictionary<string, List<SqlParameter>>(StringComparer.OrdinalIgnoreCase);
                }
                if (!pParamsCache[cmd.Connection.ConnectionString].ContainsKey(cmd.CommandText))
                {
                    // First request for this procedure on this connection string: the server is
                    // asked, and it fills cmd.Parameters.
                    SqlCommandBuilder.DeriveParameters((SqlCommand)cmd);
                    //Saves the configuration for the future
                    List<SqlParameter> lparams = new List<SqlParameter>();
                    for (int nParam = 0; nParam < cmd.Parameters.Count; nParam++)
                    {
                        // Clones are cached, so values later set on cmd's own parameters do not
                        // reach the cache.
                        SqlParameter zParam = (SqlParameter)(cmd.Parameters[nParam] as ICloneable).Clone();
                        lparams.Add(zParam);
                    }
                    pParamsCache[cmd.Connection.ConnectionString].Add(cmd.CommandText, lparams);
                }
                else
                {
                    //Loads the parameters configuration from memory
                    cmd.Parameters.Clear();
                    // Existing parameters are cleared before fresh clones are added, so each call
                    // receives its own parameter objects.
                    for (int nParam = 0; nParam < pParamsCache[cmd.Connection.ConnectionString][cmd.CommandText].Count; nParam++)
                    {
                        SqlParameter zParam = (SqlParameter)(pParamsCache[cmd.Connection.ConnectionString][cmd.CommandText][nParam] as ICloneable).Clone();
                        cmd.Parameters.Add(zParam);
                    }
                }
            }
        }

        /// <summary>
        /// With no procedure name, the whole entry for the connection string is dropped; otherwise
        /// only that procedure is removed. Unknown keys are ignored.
        /// </summary>
        public void ClearParamsCache(string cnnstring, string stored = null)
        {
            if (stored == null && pParamsCache.ContainsKey(cnnstring))
            {
                pParamsCache.Remove(cnnstring);
                return;
            }
            if (stored != null && pParamsCache.ContainsKey(cnnstring) && pParamsCache[cnnstring].ContainsKey(stored))
            {
                pParamsCache[cnnstring].Remove(stored);
            }
        }
        public bool GetStoredResult(DbCommand cmd)
        {
            // Reads the first parameter, which for a command filled by DeriveParameters is the
            // procedure's return value; any value whose text is not '0' counts as success.
            return cmd.Parameters[0].Value.ToString() != "0";
        }
        #endregion

        public string GetPaginatedSql(string SQLSentence, int FromRowNumber, int ToRowNumber)
        {
            String sqlResult = SQLSentence;

            // OFFSET/FETCH requires an ORDER BY, so 'order by 1' is appended when the lower-cased
            // text contains no 'order by' anywhere.
            if (!sqlResult.ToLower().Contains("order by"))
            {
                sqlResult += " order by 1 ";
            }

            // ToRowNumber is used as the row count: From 20 and To 10 yield 'OFFSET 20 ROWS FETCH
            // NEXT 10 ROWS ONLY'.
            sqlResult +=" OFFSET "+FromRowNumber.ToString() + " ROWS FETCH NEXT " + ToRowNumber.ToString() + " ROWS ONLY ";

            return sqlResult;
        }

        public bool DropTable(DataManager dm, string tableName)
        {
            try
            {
                // The name goes into a string literal with single quotes doubled, e.g. O'Neil
                // becomes O''Neil, while the DROP uses the bracket-quoted name. A table that does
                // not exist is not an error.
                string sql = "IF EXISTS(SELECT 1 FROM sys.tables WHERE name='{0}') DROP TABLE {1}";
                sql = string.Format(sql, (tableName ?? "").Replace("'", "''"), dm.QuoteName(tableName));
                sql = dm.buildSentence(sql);
                dm.ExecuteSql(sql);
                return true;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("SqlServerConnector.DropTable:" + e.Message, e);
            }
        }

        public object ConvertValue(object Value, DbType dbType)
        {
            // For floating and money types, the text's '.' is swapped for the current culture's
            // decimal separator before parsing. So '3.5' under a ',' culture becomes '3,5' and
            // parses to 3.5, and the result is always a double; other types are returned as given.
            if (dbType == DbType.Single || dbType == DbType.Double || dbType == DbType.Currency || dbType == DbType.Decimal)
                return Convert.ToDouble(Value.ToString().Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            return Value;

        }

        /// <summary>
        /// A non-SQL exception is returned as it is, or wrapped with ErrorMessage as the inner
        /// message when one is given.
        /// </summary>
        public Exception ProcessError(Exception e, string ErrorMessage = null)
        {
            if (!e.GetType().Name.Contains("SqlException"))
            {
                if (!Util.IsBlank(ErrorMessage))
                    return new Exception(e.Message, new Exception(ErrorMessage, e));
                else
                    return e;
            }
            SqlException sqlex = (SqlException)e;
            StringBuilder sErrors = new StringBuilder();
            // Each SqlError gives one line of the result. Known error numbers get a fixed message,
            // 3621 and 3609 give an empty line, and any other number keeps the server's message.
            foreach (SqlError Item in sqlex.Errors)
            {
                String SErr = "";
                switch (Item.Number)
                {
                    case 547://"The DELETE statement conflicted with the REFERENCE constraint "

                        // The statement kind is taken from the text of the whole exception
                        // message.
                        if (e.Message.ToLower().Contains("delete"))
                        {
                            SErr = "Can Not remove register. There are existing relationships.";
                        }
                        else if (e.Message.ToLower().Contains("update"))
                        {
                            SErr = "Can Not update register. It would generate duplicates";
                        }
                        else if (e.Message.ToLower().Contains("insert"))
                        {
                            SErr = "Can Not update register. It would generate duplicates";
                        }

                        break;
                    case 8152:
                        SErr = "One Of the fields values Is too big";
                        break;
                    case 2627:
                        SErr = "Can Not insert register. All ready existing With the same key";
                        break;
                    case 515:
                        SErr = "Can Not insert register. Some Of the required fields are missing";
                        break;
                    case 3621:
                        SErr = "";
                        break;
                    case 3609:
                        SErr = "";
                        break;
                    default:
                        SErr = Item.Message;
                        break;
                }

                sErrors.Append(SErr + System.Environment.NewLine);
            }
            return new Exception(sErrors.ToString(), e);
        }

        public string GetSqlFilter(string SqlFilter, string SQLDisplayField)
        {
            if (Util.IsBlank(SqlFilter) && !Util.IsBlank(SQLDisplayField))
            {
                string sCollation = "";
                if (Config.AppSettings.Contains("SearchDBCollation") &&  !Util.IsBlank(Config.AppSettings["SearchDBCollation"].Value))
                {
                    sCollation = " COLLATE " + Config.AppSettings["SearchDBCollation"].Value;
                }
                SqlFilter = SQLDisplayField + " " + sCollation + " like @FindString";
            }
            return SqlFilter;
        }

        /// <summary>
        /// Returns a boxed false for any text that bool.TryParse rejects, including null.
        /// </summary>
        public object parseBoolean(string value)
        {
            bool lresult = false;
            bool.TryParse(value, out lresult);
            return lresult;
        }        
    }
}
