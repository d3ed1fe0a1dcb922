/*
 * Implements IDataManagerConnector for MySQL with the MySql.Data client. DataManager calls it for
 * commands, adapters, connections, parameters, quoting characters and dialect-specific SQL, and
 * several methods call back into DataManager's QuoteName, buildSentence, doGetConnection,
 * DataTable, GetValue and ExecuteSql to run their queries. The SQL-analysis methods throw
 * NotImplementedException.
 */
using OBRIVIA.Utilities.General;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace OBRIVIA.Data
{
	internal class MySqlConnector : IDataManagerConnector
	{
		/// <summary>
		/// This property is used in the query to indicate the prefix for parameters.
		/// </summary>
		public string ParameterNamePrefix
		{
			get => "@";
		}
		/// <summary>
		/// This property is used in the query to indicate the prefix for parameters when is included in the query.
		/// </summary>
		public string ParameterBindPrefix
		{
			get => "";
		}
		public string OpenQuote
		{
			// MySQL quotes identifiers with a backtick on both sides.
			get => "`";
		}
		public string CloseQuote
		{
			get => "`";
		}
		public void DeriveParameters(DbCommand cmd)
		{
			// The cast requires a MySqlCommand; any other DbCommand throws InvalidCastException.
			MySqlCommandBuilder.DeriveParameters((MySqlCommand)cmd);
		}

		public DbCommand GetDbCommand()
		{
			return new MySqlCommand();
		}

		public DbCommand GetDbCommand(string sentence, DbConnection connection)
		{
			try
			{
				var cmd = GetDbCommand();
				cmd.CommandText = sentence;
				cmd.Connection = connection;
				return cmd;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.GetDbCommand:" + ex.Message, ex);
			}
		}

		public DbDataAdapter GetDbDataAdapter(string sentence, DbConnection connection)
		{
			try
			{
				return new MySqlDataAdapter(sentence, (MySqlConnection)connection);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.GetDbDataAdapter:" + ex.Message, ex);
			}
		}

		public DbConnection GetDbConnection(string connectionString)
		{
			try
			{
				return new MySqlConnection(connectionString);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.GetDbConnection:" + ex.Message, ex);
			}
		}

		public DbType GetStandardDbType(int customParamType)
		{
			// MySqlParameter does the translation: setting MySqlDbType from the integer updates
			// its DbType, which is returned.
			MySqlParameter param = new MySqlParameter();
			param.MySqlDbType = (MySqlDbType)customParamType;
			return param.DbType;
		}

		public int InsertRowAndReturnIdentity(DataManager dm, string tableName, string schema, string sql)
		{
			try
			{
				// Appending SELECT LAST_INSERT_ID() makes the same batch end with the
				// auto-increment value generated on that connection. A value beyond int range
				// makes Convert.ToInt32 throw, and that exception is rethrown wrapped.
				return Convert.ToInt32(dm.GetValue(sql + ";SELECT LAST_INSERT_ID()"));
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.InsertRowAndReturnIdentity:" + ex.Message, ex);
			}
		}
		public DataTable GetTableDefaults(DataManager dm, string TableName)
		{
			// Rows whose default is null, or the literal text 'NULL', are excluded, so only real
			// defaults come back.
			return dm.DataTable("Select COLUMN_NAME, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@TableName AND COLUMN_DEFAULT is not null AND COLUMN_DEFAULT <> 'NULL'", GetTableNameParameters(TableName));
		}

		/// <summary>
		/// Each call builds a new parameter and list, so the two queries in GetObjectSchema each
		/// get their own.
		/// </summary>
		private List<DbParameter> GetTableNameParameters(string name)
		{
			var nameParam = GetDbParameter();
			nameParam.ParameterName = "@TableName";
			nameParam.Value = name;
			return new List<DbParameter> { nameParam };
		}

		public DataTable GetObjectSchema(DataManager dm, string tableName, string schema)
		{
			try
			{
				DataTable dtSchema = null;
				string sql = "";
				DbDataReader objSchemaReader;

				// SchemaOnly with KeyInfo reads column metadata, including key details, without
				// fetching any rows.
				sql = string.Format("SELECT * FROM {0}", dm.QuoteName(tableName, schema, "")); 
				sql = dm.buildSentence(sql);
				using (objSchemaReader = this.GetDbCommand(sql, dm.doGetConnection(true)).ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
				{
					// Get the schema
					dtSchema = objSchemaReader.GetSchemaTable();
					objSchemaReader.Close();
				}
				// The name compared with TABLE_NAME here is the bare table name, which is how
				// information_schema stores it.
				var computedColumns = new DataView(dm.DataTable("select column_name as `name` from information_schema.columns where table_name=@TableName AND length(generation_expression)>0", GetTableNameParameters(tableName)));
				var autoincrementColumns = new DataView(dm.DataTable("select column_name as `name` from information_schema.columns where table_name=@TableName AND EXTRA like '%auto_increment%'", GetTableNameParameters(tableName)));
				// IsComputed is added only when the reader's schema lacks it. A row is flagged
				// when its ColumnName matches, ignoring case, a column whose generation_expression
				// is non-empty; all other rows get false.
				if (!dtSchema.Columns.Contains("IsComputed"))
				{
					dtSchema.Columns.Add("IsComputed", typeof(bool));
					foreach (DataRow oRow in dtSchema.Rows)
					{
						oRow["IsComputed"] = false;
						foreach (DataRowView oTR in computedColumns)
						{
							if (oTR["name"].ToString().ToLower().Equals(oRow["ColumnName"].ToString().ToLower()))
							{ 
								oRow["IsComputed"] = true;
								break;
							}
						}
					}
				}
				// The same matching fills IsAutoIncrement, using columns whose EXTRA contains
				// auto_increment.
				if (!dtSchema.Columns.Contains("IsAutoIncrement"))
				{
					dtSchema.Columns.Add("IsAutoIncrement", typeof(bool));
					foreach (DataRow oRow in dtSchema.Rows)
					{
						oRow["IsAutoIncrement"] = false;
						foreach (DataRowView oTR in autoincrementColumns)
						{
							if (oTR["name"].ToString().ToLower().Equals(oRow["ColumnName"].ToString().ToLower()))
							{
								oRow["IsAutoIncrement"] = true;
								break;
							}
						}
					}
				}
				return dtSchema;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlServerConnector.GetObjectSchema:" + ex.Message, ex);
			}
		}

		public string ConvertFunctionString(DbType datatype, string datafield)
		{
			// For example, DbType.String with "price" gives "CAST(price AS CHAR)"; types other
			// than DateTime, Date and String return the field text unchanged.
			switch (datatype)
			{
				case DbType.DateTime:
					return "CAST(" + datafield + " AS DATETIME)";
				case DbType.Date:
					return "CAST(" + datafield + " AS DATE)";
				case DbType.String:
					return "CAST(" + datafield + " AS CHAR)";
				default:
					return datafield;
			}
		}
		public bool IsSelect(string sentence, ref string lerror)
		{
			throw new NotImplementedException("MySqlConnector.IsSelect is Not implemented");
		}

		public bool IsMultiSelect(string sentence, ref string lerror)
		{
			throw new NotImplementedException("MySqlConnector.IsMultiSelect is Not implemented");
		}

		public bool IsInsert(string sentence, ref string lerror)
		{
			throw new NotImplementedException("MySqlConnector.IsInsert is Not implemented");
		}

		public bool IsUpdate(string sentence, ref string lerror)
		{
			throw new NotImplementedException("MySqlConnector.IsUpdate is Not implemented");
		}

		public bool IsDelete(string sentence, ref string lerror)
		{
			throw new NotImplementedException("MySqlConnector.IsDelete is Not implemented");
		}

		public bool IsStored(string sentence, ref string lerror, ref string procedureName, ref int parameters)
		{
			throw new NotImplementedException("MySqlConnector.IsStored is Not implemented");
		}

		public object AnalizeSQL(string sentence)
		{
			throw new NotImplementedException("MySqlConnector.AnalizeSQL is Not implemented");
		}

		public bool TestSql(DataManager dm, string SqlSentence, ref DataTable dt, List<DbParameter> @params = null)
		{
			try
			{
                // Wrapping the query as a derived table with WHERE FALSE makes MySQL parse it and
                // report its columns while returning no rows. For example, "select a from t"
                // becomes "SELECT * FROM (select a from t) X WHERE FALSE;".
                SqlSentence = "SELECT * FROM (" + SqlSentence + ") X WHERE FALSE;";
				SqlSentence = dm.buildSentence(SqlSentence);
				DbCommand cmd = GetDbCommand(SqlSentence, dm.doGetConnection(true));
				if (@params != null)
					cmd.Parameters.AddRange(@params.ToArray());

				using (DbDataReader reader = cmd.ExecuteReader())
				{
					dt = new DataTable();
					// dt receives the result's columns with zero rows. The method either returns
					// true or throws; it never returns false.
					dt.Load(reader);
					reader.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.TestSql:" + ex.Message, ex);
			}
		}

		public bool GetStoredResult(DbCommand cmd)
		{
			// Reads the first parameter's value: any text other than "0" counts as success.
			return cmd.Parameters[0].Value.ToString() != "0";
		}


		/// <summary>
		/// A missing "order by" anywhere in the lower-cased text adds "order by 1". ToRowNumber
		/// then becomes the LIMIT, which MySQL treats as a row count, and FromRowNumber the number
		/// of rows skipped. For example, "select a from t" with 20 and 10 gives "select a from t
		/// order by 1  LIMIT 10 OFFSET 20".
		/// </summary>
		public string GetPaginatedSql(string SQLSentence, int FromRowNumber, int ToRowNumber)
		{
			string psql = SQLSentence;
			if (!psql.ToLower().Contains("order by"))
			{
				psql = psql + " order by 1 ";
			}

			psql = psql + " LIMIT " + ToRowNumber.ToString() + " OFFSET " + FromRowNumber.ToString();

			return psql;
		}

		public bool DropTable(DataManager dm, string tableName)
		{
			try
			{
				// IF EXISTS keeps a missing table from raising an error.
				string sql = "DROP TABLE IF EXISTS {0}";
				sql = string.Format(sql, dm.QuoteName(tableName));
				sql = dm.buildSentence(sql);
				dm.ExecuteSql(sql);
				return true;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.DropTable:" + ex.Message, ex);
			}
		}
		public DbParameter GetDbParameter()
		{
			return new MySqlParameter();
		}
		public DbParameter GetDbParameter(string paramName, DbType paramType, int size)
		{
			try
			{
				var param = GetDbParameter();
				param.ParameterName = paramName;
				param.DbType = paramType;
				param.Size = size;
				return param;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("MySqlConnector.GetDbParameter:" + ex.Message, ex);
			}
		}
		public object ConvertValue(object Value, DbType dbType)
		{
			// Numbers may come with either decimal separator.
			if (dbType == DbType.Single || dbType == DbType.Double || dbType == DbType.Currency || dbType == DbType.Decimal)
				return Convert.ToDouble(Value.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
			return Value;
		}

		/// <summary>
		/// With a message, the result keeps the original message at the top level and nests the
		/// given message, with the original exception inside it, as the inner exception; without
		/// one, e is returned as is.
		/// </summary>
		public Exception ProcessError(Exception e, string ErrorMessage = null)
		{
			if (!Util.IsBlank(ErrorMessage))
			{
				return new Exception(e.Message, new Exception(ErrorMessage, e)); ;
			}

			return e;
		}

		public string GetSqlFilter(string SqlFilter, string SQLDisplayField)
		{
			// Without a filter of its own, the display field is searched with @FindString, in the
			// SearchDBCollation setting's collation when there is one.
			if (Util.IsBlank(SqlFilter) && !Util.IsBlank(SQLDisplayField))
			{
				string sCollation = "";
				if (Config.AppSettings.Contains("SearchDBCollation") && !Util.IsBlank(Config.AppSettings["SearchDBCollation"].Value))
				{
					sCollation = " COLLATE " + Config.AppSettings["SearchDBCollation"].Value;
				}
				SqlFilter = SQLDisplayField + sCollation + " like @FindString";
			}
			return SqlFilter;
		}
		/// <summary>
		/// Does nothing for MySQL; it exists to satisfy the connector interface.
		/// </summary>
		public void ClearParamsCache(string cnnstring, string stored = null)
		{
		}

		/// <summary>
		/// bool.TryParse accepts only "true" or "false", ignoring case and surrounding white space;
		/// anything else, including "1", gives false.
		/// </summary>
		public object parseBoolean(string value)
		{
			bool returnvalue = false;
			bool.TryParse(value, out returnvalue);
			return returnvalue;
		}
	}

	
}
