/*
 * Implements the Oracle side of IDataManagerConnector by creating ODP.NET commands, adapters,
 * connections and parameters, and by building the Oracle SQL that a DataManager runs for identity
 * lookups, schema metadata, test queries, paging and drops. Command objects come from one
 * parameterless factory, so every command it builds prefetches whole LOB and LONG values. The
 * metadata methods run dictionary queries against ALL_TAB_COLS and ALL_TABLES through the
 * passed-in DataManager, then merge the results into the provider's schema table. Value, error and
 * filter helpers turn .NET strings, culture-dependent numbers and @-style names into Oracle's
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using OBRIVIA.Utilities.General;
using Oracle.ManagedDataAccess.Client;

namespace OBRIVIA.Data
{
    internal class OracleConnector:IDataManagerConnector
    {
        /// <summary>
        /// Oracle uses a colon both in the parameter name and where it is bound in SQL, so the two
        /// prefixes are the same.
        /// </summary>
        public string ParameterNamePrefix { get => ":"; }
        public string ParameterBindPrefix { get => ":"; }
        /// <summary>
        /// Double quotes delimit Oracle identifiers, which keeps mixed-case or reserved names
        /// exact.
        /// </summary>
        public string OpenQuote { get => "\""; }
        public string CloseQuote { get => "\""; }

        /// <summary>
        /// The cast throws InvalidCastException for any command that is not an OracleCommand, so
        /// only commands from this connector should be passed in.
        /// </summary>
        public void DeriveParameters(DbCommand cmd)
        {
            OracleCommandBuilder.DeriveParameters((OracleCommand)cmd);
        }

        public DbCommand GetDbCommand()
        {
            try
            {
                var cmd = new OracleCommand();
                // A fetch size of -1 makes ODP.NET fetch the entire LOB and LONG value with each
                // row instead of a prefix.
                cmd.InitialLOBFetchSize = -1;
                cmd.InitialLONGFetchSize = -1;
                return cmd;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetDbCommand:" + ex.Message, ex);
            }
        }

        public DbCommand GetDbCommand(string sentence, DbConnection connection)
        {
            try
            {
                // Goes through the parameterless overload so that the fetch sizes set there also
                // apply here; a non-Oracle connection fails the cast and is wrapped below.
                OracleCommand cmd =(OracleCommand) GetDbCommand();
                cmd.CommandText = sentence;
                cmd.Connection = (OracleConnection)connection;
                return cmd;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetDbCommand:" + ex.Message, ex);
            }
        }

        public DbDataAdapter GetDbDataAdapter(string sentence, DbConnection connection)
        {
            try
            {
                var adapter = new OracleDataAdapter(sentence, (OracleConnection)connection);
                // The constructor given select text creates a SelectCommand; the check guards the
                // fetch-size settings in case none exists.
                if (adapter.SelectCommand != null)
                {
                    adapter.SelectCommand.InitialLONGFetchSize = -1;
                    adapter.SelectCommand.InitialLOBFetchSize = -1;
                }

                return adapter;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetDbCommand:" + ex.Message, ex);
            }
        }

        public DbConnection GetDbConnection(string connectionString)
        {
            try
            {
                return new OracleConnection(connectionString);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetDbConnection:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps a raw OracleDbType value to a DbType by setting it on a throwaway OracleParameter
        /// and reading back the DbType that ODP.NET derives from it.
        /// </summary>
        public DbType GetStandardDbType(int customParamType)
        {
            OracleParameter param = new OracleParameter();
            param.OracleDbType =(OracleDbType) customParamType;
            return param.DbType;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal; for example O'NEIL
        /// becomes O''NEIL.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the insert, reads the identity column's DATA_DEFAULT (a sequence reference ending
        /// in .nextval), removes the .nextval suffix and selects currval from DUAL. currval is the
        /// value the current session last drew, so the insert and this lookup must use the same
        /// session. Values above Int32.MaxValue fail in Convert.ToInt32 and are wrapped.
        /// </summary>
        public int InsertRowAndReturnIdentity(DataManager dm, string tableName, string schema, string sql)
        {
            try
            {
                dm.ExecuteSqlWithError(sql);
                // Excludes system owners and tablespaces; the names are compared exactly, so they
                // must match the dictionary's stored case.
                string sqlIdentity = $@"SELECT SC.DATA_DEFAULT
                                    FROM ALL_TAB_COLS SC INNER JOIN ALL_TABLES ""AT"" ON SC.TABLE_NAME = AT.TABLE_NAME
                                    WHERE AT.OWNER NOT IN ('SYS','SYSTEM','ORDSYS','ORDDATA') AND 
                                    AT.TABLESPACE_NAME NOT IN ('SYSTEM','SYSAUX') AND 
                                    SC.TABLE_NAME = '{EscapeLiteral(tableName)}' and SC.OWNER = '{EscapeLiteral(schema)}' and SC.IDENTITY_COLUMN = 'YES'";
                String sequencename =Convert.ToString(dm.GetValue(sqlIdentity, null)).Replace(".nextval", "");
                return Convert.ToInt32(dm.GetValue("SELECT " + sequencename+".currval FROM DUAL", null));
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.InsertRowAndReturnIdentity:" + ex.Message, ex);
            }
        }

        public DataTable GetTableDefaults(DataManager dm, string TableName)
        {
            // Uses USER_TAB_COLS, so only tables owned by the connected user are covered; the
            // quoted alias keeps the result column named COLUMN_DEFAULT in exactly that case.
            return dm.DataTable("Select COLUMN_NAME, DATA_DEFAULT AS \"COLUMN_DEFAULT\" from USER_TAB_COLS where TABLE_NAME = '" + EscapeLiteral(TableName) + "' and DATA_DEFAULT is not null", null);
        }

        /// <summary>
        /// Takes column metadata from a schema-only reader, then adds IsComputed, IsAutoIncrement
        /// and CustomDataType from dictionary queries whenever the provider's schema table lacks
        /// them.
        /// </summary>
        public DataTable GetObjectSchema(DataManager dm, string tableName, string schema)
        {
            try
            {
                DataTable schemaTable = null;
                // The timestamp alias has 17 digits, and it is quoted because Oracle rejects an
                // unquoted alias that starts with a digit.
                string tableAlias = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                var strSQL = $"SELECT * FROM {dm.QuoteName(tableName, schema, "")} \"{tableAlias}\"";
                strSQL = dm.buildSentence(strSQL);
                // SchemaOnly returns column metadata without fetching rows, and KeyInfo adds key
                // and base-column details to that metadata.
                using (OracleDataReader reader = (OracleDataReader)GetDbCommand(strSQL, dm.doGetConnection(true)).ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    schemaTable = reader.GetSchemaTable();
                    reader.Close();
                }
                // This query selects virtual columns, and they are what marks a column IsComputed
                // below.
                string sqlComputed =$@"SELECT SC.COLUMN_NAME as ""name"" 
                                    FROM ALL_TAB_COLS SC INNER JOIN ALL_TABLES ""AT"" ON SC.TABLE_NAME = AT.TABLE_NAME
                                    WHERE AT.OWNER NOT IN ('SYS','SYSTEM','ORDSYS','ORDDATA') AND 
                                    AT.TABLESPACE_NAME NOT IN ('SYSTEM','SYSAUX') AND 
                                    SC.TABLE_NAME = '{EscapeLiteral(tableName)}' and SC.OWNER = '{EscapeLiteral(schema)}' and SC.VIRTUAL_COLUMN = 'YES'";
                var identityTable = $@"SELECT SC.COLUMN_NAME as ""name"" 
                                    FROM ALL_TAB_COLS SC INNER JOIN ALL_TABLES ""AT"" ON SC.TABLE_NAME = AT.TABLE_NAME
                                    WHERE AT.OWNER NOT IN ('SYS','SYSTEM','ORDSYS','ORDDATA') AND 
                                    AT.TABLESPACE_NAME NOT IN ('SYSTEM','SYSAUX') AND 
                                    SC.TABLE_NAME = '{EscapeLiteral(tableName)}' and SC.OWNER = '{EscapeLiteral(schema)}' and SC.IDENTITY_COLUMN = 'YES'";

                // Each result is wrapped in a DataView so it can be scanned by row for every
                // schema column below.
                DataView viewComputed = new DataView(dm.DataTable(sqlComputed, null));
                DataView viewIdentity = new DataView(dm.DataTable(identityTable, null));

                // If the provider already reports IsComputed, its values are kept and the
                // virtual-column list is not applied.
                if (!schemaTable.Columns.Contains("IsComputed"))
                {
                    schemaTable.Columns.Add("IsComputed", typeof(bool));
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        row["IsComputed"] = false;
                        foreach (DataRowView rowviewComputed in viewComputed)
                        {
                            // Lowercasing both sides makes the name match case-insensitive; each
                            // schema row scans the whole list and stops at the first hit.
                            if (rowviewComputed["name"].ToString().ToLower().Equals(row["ColumnName"].ToString().ToLower()))
                            {
                                row["IsComputed"] = true;
                                break;
                            }
                        }
                    }
                }
                // Identity columns become IsAutoIncrement = true, with the same case-insensitive
                // matching as the computed pass.
                if (!schemaTable.Columns.Contains("IsAutoIncrement"))
                {
                    schemaTable.Columns.Add("IsAutoIncrement", typeof(bool));
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        row["IsAutoIncrement"] = false;
                        foreach (DataRowView rowviewIdentity in viewIdentity)
                        {
                            if (rowviewIdentity["name"].ToString().ToLower().Equals(row["ColumnName"].ToString().ToLower()))
                            {
                                row["IsAutoIncrement"] = true;
                                break;
                            }
                        }
                    }
                }
                if (!schemaTable.Columns.Contains("CustomDataType"))
                {
                    schemaTable.Columns.Add("CustomDataType", typeof(Type));
                    // For example, a NUMBER(1,0) column reported as Int16 with precision 1 and
                    // scale 0 gets System.Boolean, while NUMBER(5,0) keeps the provider's
                    // DataType.
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        //Get NUMBER(1,0) as Boolean
                        if (Convert.ToInt32(row["ProviderType"]) == (int)OracleDbType.Int16 && Convert.ToInt16(row["NumericScale"]) == 0 && Convert.ToInt16(row["NumericPrecision"]) == 1)
                        {
                            row["CustomDataType"] = Type.GetType("System.Boolean");
                        }
                        else
                        {
                            row["CustomDataType"] = row["DataType"];
                        }
                    }
                }
                return schemaTable;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetObjectSchema:" + ex.Message, ex);
            }            
        }

        /// <summary>
        /// A Date field is wrapped in TRUNC so its time of day is dropped, a String field is cast
        /// to varchar(200), and every other type is returned unchanged.
        /// </summary>
        public string ConvertFunctionString(DbType datatype, string datafield)
        {
            switch (datatype)
            {
                case DbType.Date:
                    return "TRUNC(" + datafield + ")";
                case DbType.String:
                    return "CAST(" + datafield + " AS varchar(200))";
                default:
                    return datafield;
            }
        }

        /// <summary>
        /// This check and the four below return true without reading the sentence, and they leave
        /// the ref arguments as they were passed in.
        /// </summary>
        public bool IsSelect(string sentence, ref string lerror)
        {
            return true;
        }

        public bool IsMultiSelect(string sentence, ref string lerror)
        {
            return true;
        }

        public bool IsInsert(string sentence, ref string lerror)
        {
            return true;
        }

        public bool IsUpdate(string sentence, ref string lerror)
        {
            return true;
        }

        public bool IsDelete(string sentence, ref string lerror)
        {
            return true;
        }

        /// <summary>
        /// Returns true and leaves procedureName and parameters unchanged.
        /// </summary>
        public bool IsStored(string sentence, ref string lerror, ref string procedureName, ref int parameters)
        {
            return true;
        }

        public object AnalizeSQL(string sentence)
        {
            // Always throws, so callers cannot use SQL analysis with this connector.
            throw new NotImplementedException("MySqlConnector.AnalizeSQL is Not implemented");
        }

        /// <summary>
        /// Wraps the query so that Oracle parses and describes it but returns no rows. For example,
        /// SELECT ID FROM T becomes SELECT * FROM (SELECT ID FROM T) WHERE rownum&lt;=0, and dt
        /// gets only the column structure. Failures are rethrown, so true is the only value this
        /// method returns.
        /// </summary>
        public bool TestSql(DataManager dm, string SqlSentence, ref DataTable dt, List<DbParameter> @params = null)
        {
            try
            {
                SqlSentence = "SELECT * FROM (" + SqlSentence + ") WHERE rownum<=0";
                SqlSentence = dm.buildSentence(SqlSentence);
                var cmd = GetDbCommand(SqlSentence, dm.doGetConnection(true)) as OracleCommand;

                if (@params != null)
                {
                    // The caller's parameter objects are attached directly to this command.
                    cmd.Parameters.AddRange(@params.ToArray());
                }

                using (OracleDataReader reader = (OracleDataReader)cmd.ExecuteReader())
                {
                    dt = new DataTable();
                    dt.Load(reader);
                    reader.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.TestSql:" + ex.Message, ex);
            }
        }

        public bool GetStoredResult(DbCommand cmd)
        {
            // Returns true without inspecting the command.
            return true;
        }

        public string GetPaginatedSql(string SQLSentence, int FromRowNumber, int ToRowNumber)
        {

            string sql = SQLSentence;
            // The search is case-insensitive and covers the whole text, so an ORDER BY inside a
            // subquery also stops order by 1 from being appended.
            if (!sql.ToLower().Contains("order by"))
            {
                sql += " order by 1 ";
            }
            // OFFSET skips FromRowNumber rows and FETCH NEXT takes ToRowNumber rows as a count.
            // For example, (20, 10) returns rows 21 to 30.
            sql = sql + " OFFSET " + FromRowNumber.ToString() + " ROWS FETCH NEXT " + ToRowNumber.ToString() + " ROWS ONLY ";
            return sql;
        }

        public bool DropTable(DataManager dm, string tableName)
        {
            try
            {
                // Looks the table up in ALL_TABLES by its exact name without filtering on owner.
                string sql = "SELECT table_name FROM ALL_TABLES WHERE table_name='{0}'";
                sql = String.Format(sql, EscapeLiteral(tableName));
                object result = dm.GetValue(sql, null);
                // A null, DBNull or empty result counts as the table not existing.
                if (result != null && !result.Equals(DBNull.Value) && result.ToString().Length > 0)
                {
                    // QuoteName gets no schema here, so the DROP targets the name as resolved for
                    // the connected user.
                    sql = String.Format("DROP TABLE {0}", dm.QuoteName(tableName));
                    sql = dm.buildSentence(sql);
                    dm.ExecuteSql(sql);
                    return true;
                }
                else
                {
                    // Runs the lookup statement through dm.ExecuteSql rather than a DROP, and
                    // still returns true.
                    sql = dm.buildSentence(sql);
                    dm.ExecuteSql(sql);
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.DropTable:" + ex.Message, ex);
            }
        }

        public DbParameter GetDbParameter()
        {
            return new OracleParameter();
        }

        public DbParameter GetDbParameter(string paramName, DbType paramType, int size)
        {
            try
            {
                OracleParameter par = (OracleParameter)GetDbParameter();
                par.ParameterName = paramName;
                par.DbType = paramType;
                // Setting OracleDbType after DbType overrides the default mapping, so Date
                // parameters bind as Oracle DATE.
                if (paramType == DbType.Date)
                {
                    par.OracleDbType = OracleDbType.Date;
                }
                par.Size = size;
                return par;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("OracleConnector.GetDbParameter:" + ex.Message, ex);
            }
        }

        public object ConvertValue(object Value, DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                    return Convert.ToDouble(Value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                case DbType.Date:
                case DbType.DateTime:
                    // Date strings are parsed with the current culture.
                    return Convert.ToDateTime(Value.ToString());
                default:
                    return Value;
            }
        }

        public Exception ProcessError(Exception e, string ErrorMessage = null)
        {
            // Removes each ORA-nnnnn: code and then title-cases the text. For example, "ORA-00942:
            // table or view does not exist" becomes " Table Or View Does Not Exist", keeping its
            // leading space.
            var textOracleMessage = System.Text.RegularExpressions.Regex.Replace(e.Message, @"ORA-\d{5}:", "");
            textOracleMessage = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(textOracleMessage);
            if (!ErrorMessage.IsBlank())
            {
                // A caller message becomes an inner exception that wraps the original, so the
                // Oracle text stays outermost.
                return new Exception(textOracleMessage, new Exception(ErrorMessage, e));
            }
            return new Exception(textOracleMessage, e);
        }

        public string GetSqlFilter(string SqlFilter, string SQLDisplayField)
        {
            if (SqlFilter.IsBlank() && !SQLDisplayField.IsBlank())
            {
                // LOWER on both sides makes LIKE case-insensitive, and the value is bound to
                // :FindString.
                SqlFilter= "LOWER(" + SQLDisplayField + ") LIKE LOWER(:FindString)";
            }
            else
            { 
                // Rewrites @findstring in any letter case to the colon form; for example, NAME =
                // @FindString becomes NAME = :FindString.
                var regex = new System.Text.RegularExpressions.Regex(@"@findstring", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                SqlFilter= regex.Replace(SqlFilter, ":FindString");
            }
            return SqlFilter;

        }

      

        /// <summary>
        /// No parameter cache is kept, so there is nothing to clear.
        /// </summary>
        public void ClearParamsCache(string cnnstring, string stored = null)
        {
          
        }

        public Object parseBoolean(string value)
        {
            bool boolval = false;
            // TryParse accepts only "true" or "false" in any case. Anything else, including "1" or
            // null, leaves boolval false and gives 0, which is the 1/0 form used for NUMBER(1,0)
            // flags.
            Boolean.TryParse(value, out boolval);
            if (boolval)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
