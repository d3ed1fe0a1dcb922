/*
 * Server-side operations for a configuration-driven data application. They create and update
 * object definitions, read database schemas and subquery columns, and edit skin variables held in
 * memory. They also manage searches, filters and views, build SELECT text from chosen properties,
 * review version differences, report application status and available updates, and track which
 * users are viewing a record. Most methods read the caller and object settings from
 * GlobalVars.ConfToken, open a DataManager on a named connection and run a stored procedure or
 * SQL. On failure they log through Sentinel.logControllerErrors and rethrow as LocalizedException,
 * keeping UnauthorizedAccessException as its own type. After writes, MyCache and MySession are
 * cleared or the changed ObjectsConfiguration entry is reloaded, so later reads see the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using OBRIVIA;
using static OBRIVIA.Backend.Models.Entities.SysControllerModel;
using OBRIVIA.Caching;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Filtering;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using OBRIVIA.Utilities.Updater;
using ReportDevExpress = OBRIVIA.UI.ReportDevExpress;
using System.Text.RegularExpressions;
using OBRIVIA.Utilities.Updater.Helpers;
using OBRIVIA.Objects;
using OBRIVIA.Configuration.Tokens;
using System.Text.Json;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Models.Setup;

namespace OBRIVIA.UI
{
	/// <summary>
	/// Every member is static. The identity of the caller is taken from
	/// GlobalVars.ConfToken.UserSecurity rather than from parameters, except in IsObserverModule,
	/// which is given the user id.
	/// </summary>
	public class Sys
	{

		/// <summary>
		/// Process-wide presence list shared by all requests: one entry per user and viewed record.
		/// Inside this class it is read and changed only while observersLock is held.
		/// </summary>
		public static List<moduleObserver> observersUsers { get; set; } = new List<moduleObserver>();

		/// <summary>
		/// Guards observersUsers; IsObserverModule takes it for the whole read, update, prune and
		/// copy sequence.
		/// </summary>
		private static readonly object observersLock = new object();

		/// <summary>
		/// One viewer of one record. Entries are matched on userId, moduleName, objectName and
		/// objectWhere together, so the same user on two records has two entries.
		/// </summary>
		public class moduleObserver
		{
			public string userId { get; set; }

			public string userName { get; set; }

			public string moduleName { get; set; }

			public string objectName { get; set; }

			/// <summary>
			/// Compared by exact string equality, so two texts naming the same record but differing
			/// in spacing or case count as different records.
			/// </summary>
			public string objectWhere { get; set; }

			/// <summary>
			/// Server local time (DateTime.Now) of the latest poll; an entry is pruned once it is
			/// more than 4 seconds older than another caller's poll time.
			/// </summary>
			public DateTime lastView { get; set; }
		}

		/// <summary>
		/// Registers a new object definition through pNet_CreateObject on the configuration
		/// database, first creating a physical table on the target connection when NewOriginName
		/// and ViewKeys are given. Returns the created object's rows as a list of BaseCollection.
		/// The caller must be an administrator with insert rights on the "sysobject" definition.
		/// </summary>
		public static List<BaseCollection> CreateObject(KeyValuePairs[] StoredParams)
		{
			DataManager dm = null;
			DataManager dmConn = null;
			BaseCollection Params = new BaseCollection();
			try
			{
				// Non-administrators are stopped here with UnauthorizedAccessException, which the
				// catch below rethrows with the same type.
				if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator)
				{
					throw new UnauthorizedAccessException("Must be designer to create new objects");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsAdministrator)
				{
					// Per-object permission taken from the loaded configuration; the "sysobject"
					// definition governs who may insert new object definitions.
					if (GlobalVars.ConfToken.ObjectsConfiguration["sysobject"].CanInsert)
					{
						// The license limit is consulted only outside a mock context, and only
						// stops creation when the install is licensed and the object maximum is
						// reached. An unlicensed install skips this check.
						ICurrent svcProvider = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
						if (!svcProvider.IsMockContext)
						{
							var isLicensed = Convert.ToBoolean(svcProvider.LGetValue("islicensed"));
							if (isLicensed && Convert.ToBoolean(svcProvider.LGetValue("MaximumObjectsReached")))
							{
								throw new System.InvalidOperationException("Maximum objects reached. Please delete objects or get new license");
							}
						}

						
						// Null values become DBNull so the stored procedure receives SQL NULL.
						// Because DBNull.ToString() returns an empty string, a null NewOriginName
						// or ViewKeys later reads as "" and counts as blank in the checks below.
						foreach (KeyValuePairs fld in StoredParams)
						{
							if (fld.Value == null)
							{
								Params.Add(fld.Key, DBNull.Value);
							}
							else
							{
								Params.Add(fld.Key, fld.Value);
							}
						}

						// dmConn targets the user data connection named by ConnectionStringId; it
						// is used for table creation and the existence checks, while dm
						// (configuration database) runs the registration procedure.
						dmConn = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[Params["ConnectionStringId"].ToString()]);

						#region Create a NEW table
						// A new table is created only when both NewOriginName and ViewKeys are
						// non-blank. ViewKeys is split on '|', and each part becomes an int key
						// column. For "Id" the argument computed from RealKeys.Length is true; for
						// "OrderId|LineId" it is false for both keys.
						if (!string.IsNullOrWhiteSpace(Params["NewOriginName"].ToString()) && !string.IsNullOrWhiteSpace(Params["ViewKeys"].ToString()))
						{
							string NewOriginName = Params["NewOriginName"].ToString();
							string Schema = Params["Schema"].ToString();
							string ViewKeys = Params["ViewKeys"].ToString();
							FieldSettingsCollection Keys = new FieldSettingsCollection();
							string[] RealKeys = ViewKeys.Split('|');
							foreach (string RealKey in RealKeys)
							{
								FieldSettings tmpKey = new FieldSettings(dmConn, RealKey, Schema, true, (RealKeys.Length == 1), false, typeof(int), false, NewOriginName, -1);
								Keys.Add(tmpKey);
							}
							// On failure the DataManager's stored LastException is rethrown, so
							// the caller sees the database error rather than a generic message.
							if (!dmConn.CreateTable(NewOriginName, Schema, Keys))
							{
								throw dmConn.LastException;
							}
						}
						else
						{
							// Without a new table, an existing OriginName is required; with both
							// NewOriginName and OriginName blank, creation stops here.
							if (string.IsNullOrWhiteSpace(Params["OriginName"].ToString()))
							{
								throw new LocalizedException("Must have view keys to create a new table");
							}
						}
						#endregion


						dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
						// The checks below use OriginName, not NewOriginName, and run on dmConn,
						// the user connection.
						string originName = Params["OriginName"].ToString();
						// Three counts by name: user tables (type 'U'), views (type 'V') and
						// primary-key constraints from INFORMATION_SCHEMA.
						string SQLString = "select count(name) as Count from SYS.OBJECTS where type = 'U' and name=@OriginName";
						string SQLString2 = "select count(name) as Count from SYS.OBJECTS where type = 'V' and name=@OriginName";
						string SQLString3 = "Select count(TABLE_NAME) as Count From INFORMATION_SCHEMA.TABLE_CONSTRAINTS Where constraint_type = 'PRIMARY KEY' and TABLE_NAME = @OriginName";

						// Convert.ToBoolean turns a non-zero count into true. Example: a table
						// named Orders exists (count 1) but has no primary key (count 0), so
						// creation stops. A name that is neither a table nor a view passes both
						// checks.
						if (Convert.ToBoolean(dmConn.GetValue(SQLString, new List<DbParameter> { new SqlParameter("@OriginName", originName) })) && Convert.ToInt16(dmConn.GetValue(SQLString3, new List<DbParameter> { new SqlParameter("@OriginName", originName) })) == 0)
						{
							throw new LocalizedException("Must have Primary Key to create a new object");
						}
						// A view has no primary key of its own, so the caller must name its key
						// columns in ViewKeys instead.
						if (Convert.ToBoolean(dmConn.GetValue(SQLString2, new List<DbParameter> { new SqlParameter("@OriginName", originName) })) && string.IsNullOrWhiteSpace(Params["ViewKeys"].ToString()))
						{
							throw new LocalizedException("Must have view keys to create a new object");
						}
						DataTable newobj = new DataTable(); // Devuelvo el objeto creado
						// pNet_CreateObject receives the whole parameter collection, including the
						// keys used above, and fills newobj with the created definition.
						if (dm.ExecuteStoredResult("pNet_CreateObject", Params, ref newobj))
						{
							// Both caches are cleared so the next request rebuilds configuration
							// and sees the new object.
							MyCache.Clear();
							MySession.Clear();
							return SQLUtilities.DataTableToList(newobj, GlobalVars.ConfToken, false);
						}
						else
						{
							throw dm.LastException;
						}
					}
					else
					{
						throw new LocalizedException("Not enough credentials to create new objects");
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to create new objects");
				}
			}
			catch (Exception ex)
			{
				// Logged at Information severity. The type test compares the exact type name, so
				// subclasses of UnauthorizedAccessException are wrapped as LocalizedException like
				// any other error, including a LocalizedException thrown in the try block.
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Information, "SysController", "", "", "ConfConnectionString", "createObject", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}
			finally
			{
				if (dm != null) dm.Close();
				if (dmConn != null) dmConn.Close();
			}
		}

		/// <summary>
		/// One column of a schema listing. GetDBSchema fills it from the schema query;
		/// GetSubqueriesColumns sets only TableName, ColumnName, DataType and CanBeNull, leaving
		/// both key flags false.
		/// </summary>
		[Serializable()]
		public class DbSchemaColumn
		{
			public string TableName { get; set; }
			public string ColumnName { get; set; }
			public string DataType { get; set; }
			public bool CanBeNull { get; set; }
			public bool IsForeignKey { get; set; }
			public bool IsPrimaryKey { get; set; }
		}

		/// <summary>
		/// Returns connection id → table name → columns for every connection in the user's
		/// ConnectionStrings whose LoadOnMonaco setting allows it. Connections that are excluded
		/// are absent from the result, not present with an empty table map. Designers only.
		/// </summary>
		public static Dictionary<string, Dictionary<string, List<DbSchemaColumn>>> GetDBSchema()
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to access database schemas");
				}
				Dictionary<string, Dictionary<string, List<DbSchemaColumn>>> schemaDict = new Dictionary<string, Dictionary<string, List<DbSchemaColumn>>>();
				DataManager dmCONF = new DataManager("ConfConnectionString");
				foreach (KeyValuePair<string, UserConnection> userCons in GlobalVars.ConfToken.UserSecurity.ConnectionStrings)
				{
					Dictionary<string, List<DbSchemaColumn>> tableDict = new Dictionary<string, List<DbSchemaColumn>>();
					// The schema query text depends on the connection's DBType, so each database
					// kind returns the same column shape.
					string SQLQuery = SqlResources.getDbSchema(userCons.Value.DBType);
					// Defaults to true. If the lookup throws, for example because no row exists
					// and Rows[0] fails, the empty catch leaves it true. If a row exists but its
					// value does not parse (a NULL reads as ""), TryParse sets it to false and the
					// connection is skipped.
					var loadOnMonaco = true;
					try
					{
						// Single quotes in the connection id are doubled before being placed in
						// the literal.
						Boolean.TryParse(dmCONF.DataSet("SELECT LoadOnMonaco FROM DbConnectionStrings WHERE ConnStringId='" + userCons.Key?.Replace("'", "''") + "'").Tables[0].Rows[0]["LoadOnMonaco"].ToString(), out loadOnMonaco);

					}
					catch
					{

					}
					if (loadOnMonaco)
					{
						// The schema query is run on each user connection, with the SQL text
						// varying by that connection's DBType.
						DataManager dmUser = new DataManager(userCons.Value);
						foreach (DbSchemaColumn dt in SQLUtilities.DataTableToTypedList<DbSchemaColumn>(dmUser.DataSet(SQLQuery).Tables[0]))
						{
							// Rows are grouped by TableName, keeping the order in which the schema
							// query returned the columns within each table.
							if (tableDict.ContainsKey(dt.TableName))
							{
								tableDict[dt.TableName].Add(dt);
							}
							else
							{
								List<DbSchemaColumn> colList = new List<DbSchemaColumn>();
								colList.Add(dt);
								tableDict.Add(dt.TableName, colList);
							}
						}
						dmUser.Close();
						// Connection ids are dictionary keys already, so Add cannot meet a
						// duplicate here.
						schemaDict.Add(userCons.Key, tableDict);
					}
				}
				dmCONF.Close();
				return schemaDict;
			}
			catch (Exception ex)
			{
				// Unlike most methods here, this catch rethrows without logging to Sentinel.
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}

			}
		}

		/// <summary>
		/// Deserialized from the caller's JSON with default System.Text.Json options, so property
		/// names must match exactly in case. Each entry must carry a Columns array, which may be
		/// empty, because GetSubqueriesColumns adds into it.
		/// </summary>
		[Serializable()]
		public class SubqueryData
		{
			public string Name { get; set; }
			public string TableAlias { get; set; }
			public string DataConnection { get; set; }
			public List<DbSchemaColumn> Columns { get; set; }
			public string Query { get; set; }
		}

		/// <summary>
		/// For each subquery, runs a one-row version of its SQL on the given connection and appends
		/// the result columns to that entry's Columns. Returns the same list that was received.
		/// Designers only.
		/// </summary>
		public static List<SubqueryData> GetSubqueriesColumns(string subqueries, string connStringId)
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to access table columns info");
				}

				var JsQueries = System.Text.Json.JsonSerializer.Deserialize<List<SubqueryData>>(subqueries);
				// One DataManager serves every subquery; all of them run on connStringId
				// regardless of each entry's DataConnection.
				DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[connStringId]);
				foreach (SubqueryData subquery in JsQueries)
				{
					string sql = subquery.Query;
					
					//Procesar Servidores vinculados
					dm.ProcessLinkedServers(ref sql);

					//Quitar la parte de WHERE y solo cojemos el first row para que no se estén trayendo un montón de datos
					Regex rx2 = new Regex(@"(?im)WHERE.*$");
					// With multiline and ignore-case options, the match runs from each WHERE to
					// the end of its own line. Example: "SELECT a FROM t WHERE x=1\nORDER BY a"
					// becomes "SELECT a FROM t \nORDER BY a".
					sql = rx2.Replace(sql, string.Empty);
					// The ^ anchor lies outside the group that turns on multiline, so only a
					// SELECT at the very start of the text (after optional whitespace) matches; a
					// SELECT beginning a later line is left alone.
					Regex rx3 = new Regex(@"^(?im:\s*SELECT\s*)");
					// Example: "  select a, b from t" becomes "SELECT TOP 1 a, b from t", so only
					// column metadata and at most one row are fetched.
					sql = rx3.Replace(sql, "SELECT TOP 1 ");
					DataTable dataTable = new DataTable();
					//Consultar
					if (dm.TestSql(sql, ref dataTable))
					{
						foreach (DataColumn column in dataTable.Columns)
						{
							// Obtain DataType without the Backend namespaces.
							DbSchemaColumn dbColumn = new DbSchemaColumn()
							{
								CanBeNull = column.AllowDBNull,
								ColumnName = column.ColumnName,
								TableName = subquery.TableAlias,
								DataType = column.DataType.Name
							};
							// DataType holds the short .NET type name, for example "Int32" for an
							// integer column or "String" for text.
							subquery.Columns.Add(dbColumn);
						}
					}
				}

				return JsQueries;
			}
			catch (Exception ex)
			{
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}

			}
		}

		/// <summary>
		/// Updates an object definition through pNet_UpdateObject on the configuration database and
		/// clears both caches. Returns true on success and throws otherwise, never returning false.
		/// Requires a designer with update rights on "sysobject".
		/// </summary>
		public static Boolean UpdateObject(KeyValuePairs[] storedParams)
		{
			DataManager dm = null;
			BaseCollection Params;
			Params = new BaseCollection();

			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to update objects");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					if (GlobalVars.ConfToken.ObjectsConfiguration["sysobject"].CanUpdate)
					{
						dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
						foreach (KeyValuePairs fld in storedParams)
						{
							// Null values are sent as DBNull so the procedure receives SQL NULL.
							Params.Add(fld.Key, (fld.Value == null ? DBNull.Value : fld.Value));
						}

						if (dm.ExecuteStored("pNet_UpdateObject", Params))
						{
							// Caches are cleared only after the procedure succeeds, so a failed
							// update leaves cached settings untouched.
							Caching.MyCache.Clear();
							Caching.MySession.Clear();
							return true;
						}
						else
						{
							throw dm.LastException;
						}
					}
					else
					{
						throw new LocalizedException("Not enough credentials to update objects");
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to update objects");
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Information, "SysController", "", "", "ConfConnectionString", "updateObject", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}
			finally
			{
				if (dm != null) dm.Close();
			}

		}

		/// <summary>
		/// Changes skin variable values in memory only; SaveSkinCacheVars must be called afterwards
		/// to persist them. A blank skinId means the skin of the user's active interface.
		/// </summary>
		public static Boolean SetSkinCacheVars(KeyValuePairs[] varValues, string skinId = "")
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to change skin variables");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					if (string.IsNullOrWhiteSpace(skinId))
					{
						skinId = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Skin;
					}
					var skin = GlobalVars.Skins[skinId];

					// Only variables the skin already defines are updated; unknown keys are
					// skipped without error. A null value sets VarValue to null.
					foreach (KeyValuePairs varv in varValues)
					{
						if (skin.Variables.ContainsKey(varv.Key))
						{
							skin.Variables[varv.Key].VarValue = varv.Value?.ToString();
						}
					}
					return true;
				}
				else
				{
					var ex = new LocalizedException("Must be designer to change skin variables");
					throw ex;
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", "", "", "ConfConnectionString", "setSkinCacheVars", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}
		}

		/// <summary>
		/// Persists the in-memory variables of a skin through its updateCachedVars, using the
		/// configuration connection string and database type. Returns that method's result. A blank
		/// skinId resolves to the active interface's skin, as in SetSkinCacheVars.
		/// </summary>
		public static Boolean SaveSkinCacheVars(string skinId = "")
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to change skin variables");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					if (string.IsNullOrWhiteSpace(skinId))
					{
						skinId = GlobalVars.ConfToken.UserSecurity.Profile.ActiveInterface().Skin;
					}

					return GlobalVars.Skins[skinId].updateCachedVars(GlobalVars.ConfToken.ConfConnString, GlobalVars.ConfToken.ConfDBType);
				}
				else
				{
					var ex = new LocalizedException("Must be designer to change skin variables");
					throw ex;
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", "", "", "ConfConnectionString", "saveSkinCacheVars", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}

		}

		/// <summary>
		/// Clears MyCache, MySession and the report schemas and returns true. It does not itself
		/// touch GlobalVars.Skins. Designers only.
		/// </summary>
		public static Boolean ResetSkinCacheVars()
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to reset skin variables");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					OBRIVIA.Caching.MyCache.Clear();
					OBRIVIA.Caching.MySession.Clear();
					ReportDevExpress.ClearSchemas();
					return true;
				}
				else
				{
					var ex = new LocalizedException("Must be designer to reset skin variables");
					throw ex;
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", "", "", "ConfConnectionString", "resetSkinCacheVars", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}

		}

		/// <summary>
		/// Returns the search criteria for the current user, the search text and an optional
		/// object. A null or empty ObjectName is passed on as "".
		/// </summary>
		public static BaseCollection SearchObjects(string FindString, Boolean EnableCount, string ObjectName)
		{

			try
			{
				if (string.IsNullOrEmpty(ObjectName))
				{
					ObjectName = "";
				}
				BaseCollection searchItems = Search.GetSearchCriterias(GlobalVars.ConfToken.UserSecurity.UserId, FindString, ObjectName);
				// When EnableCount is true, every criterion's Count is set to 0. When false, each
				// Count is left as GetSearchCriterias set it.
				if (EnableCount)
				{
					// Each value is cast to SearchCriteria; a value of another type throws
					// InvalidCastException, which the catch wraps.
					foreach (object sc in searchItems.Values)
					{
						((SearchCriteria)sc).Count = 0;
					}
				}
				return searchItems;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "searchObjects", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "FindString " + FindString);
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Thin wrapper: errors are logged at Warning severity and rethrown as LocalizedException.
		/// </summary>
		public static BaseCollection GetUserSearchSettings()
		{
			try
			{
				return Search.GetUserSearchCriteriaSettings(GlobalVars.ConfToken.UserSecurity.UserId);
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", "", "", "ConfConnectionString", "getUserSearchSettings", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}
		}

		/// <summary>
		/// The ordered pairs are turned into a DataTable by ArrayToDatatable before being handed to
		/// Search.
		/// </summary>
		public static Boolean SaveUserSearchSettingsOrder(KeyValuePairs[] OrderedObjects)
		{
			try
			{
				return Search.SaveUserSearchCriteriaOrder(GlobalVars.ConfToken.UserSecurity.UserId, SQLUtilities.ArrayToDatatable(OrderedObjects));
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", "", "", "ConfConnectionString", "saveUserSearchSettingsOrder", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Stores whether the search criterion SearchId is checked for the current user.
		/// </summary>
		public static Boolean SaveUserSearchSettingsCheck(string SearchId, Boolean Checked)
		{
			try
			{
				return Search.SaveUserSearchCriteriaCheck(GlobalVars.ConfToken.UserSecurity.UserId, SearchId, Checked);
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", "", "", "ConfConnectionString", "saveUserSearchSettingsCheck", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// A blank name on either side returns false without any lookup. Otherwise the answer comes
		/// from ObjectName1's settings, so argument order decides which object is asked.
		/// </summary>
		public static Boolean AreParents(string ObjectName1, string ObjectName2)
		{
			try
			{
				if (string.IsNullOrEmpty(ObjectName1) || string.IsNullOrEmpty(ObjectName2))
				{
					return false;
				}
				return GlobalVars.ConfToken.ObjectsConfiguration[ObjectName1].AreParents(ObjectName2);
			}
			catch (Exception ex)
			{
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}
		}

		/// <summary>
		/// Response pair for getRelatedObjetsAndProps: an object's related objects and its
		/// properties with definitions.
		/// </summary>
		[Serializable()]
		public class ObjRelatedHelper
		{
			public ObjectRelationsSettingsCollection RelatedObjects { get; set; }
			public ObjectPropertyCollection Properties { get; set; }
		}

		/// <summary>
		/// A collection object is replaced by its DefaultChild, so the properties and relations
		/// returned belong to the item object. Only one level is resolved.
		/// </summary>
		public static ObjRelatedHelper getRelatedObjetsAndProps(string ObjectName)
		{
			try
			{
				ObjRelatedHelper r = new ObjRelatedHelper();
				ObjectSettings oSettings = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
				if (oSettings.IsCollection)
				{
					oSettings = GlobalVars.ConfToken.ObjectsConfiguration[oSettings.DefaultChild];
				}
				r.Properties = oSettings.PropertiesWithDefinition;
				r.RelatedObjects = oSettings.RelatedObjects;
				return r;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "getRelatedObjetsAndProps", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}


		}

		/// <summary>
		/// Returns an ObjectDataViewSettings when found, and otherwise the boolean false rather
		/// than null. Callers must check which type came back.
		/// </summary>
		public static Object GetView(string ObjectName, string ViewName)
		{
			try
			{
				var foundview = (ObjectDataViewSettings)null;
				if (string.IsNullOrWhiteSpace(ViewName))
				{
					// With no ViewName, the first view flagged IsDefault in DataViews.Values order
					// is used; if none is flagged, the result is false.
					foreach (ObjectDataViewSettings view in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DataViews.Values)
					{
						if (view.IsDefault)
						{
							foundview = view;
							break;
						}
					}
				}
				else
				{
					// A named view that does not exist also yields false instead of an error.
					if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DataViews.Contains(ViewName))
					{
						foundview = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DataViews[ViewName];
					}
				}
				if (foundview != null)
				{
					return foundview;
				}
				return false;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "getView", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "ViewName " + ViewName);
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Response for GetFilters: the object's saved filters and the two type lists loaded from
		/// the configuration database.
		/// </summary>
		[Serializable()]
		public class FilterManagerHelper
		{
			public SearchSettingsCollection Filters { get; set; }
			public List<BaseCollection> Types { get; set; }
			public List<BaseCollection> FilterTypes { get; set; }
		}

		/// <summary>
		/// Loads the search type definitions and, when an object is named, its saved filters. An
		/// empty ObjectName gives an empty filter collection with the type lists still filled.
		/// </summary>
		public static FilterManagerHelper GetFilters(string ObjectName)
		{

			try
			{
				FilterManagerHelper r = new FilterManagerHelper();
				DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
				DataSet ds = new DataSet();
				// The comma-separated list names the result tables in order; they are read back
				// below as ds.Tables["Types"] and ds.Tables["PropertyTypes"].
				dm.ExecuteStoredResult("pNet_LoadSearchTypesDefinition", new BaseCollection(), ref ds, "Types,PropertyTypes");
				if (string.IsNullOrEmpty(ObjectName))
				{
					r.Filters = new SearchSettingsCollection();
				}
				else
				{
					r.Filters = List.LoadFilters(ObjectName);
				}
				r.Types = SQLUtilities.DataTableToList(ds.Tables["Types"], GlobalVars.ConfToken, false);
				r.FilterTypes = SQLUtilities.DataTableToList(ds.Tables["PropertyTypes"], GlobalVars.ConfToken, false);
				return r;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "getFilters", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Creates or updates a saved filter through pNet_SaveObjects_Search and then reloads the
		/// affected object's filters. Returns the SearchId entry of Params as it stands after the
		/// procedure ran.
		/// </summary>
		public static string saveFilter(string SearchId, string FilterName, string ObjectName, string Type, Boolean Generic, FilterSaveHelper[] Properties)
		{

			try
			{
				DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
				BaseCollection Params = new BaseCollection();

				string ObjectModifying = ObjectName;

				// Any SearchId containing "newvalue" in any case, for example "NewValue_3", is
				// sent as NULL, which asks for a new filter instead of updating an existing one.
				if (SearchId.ToLower().Contains("newvalue"))
				{
					Params.Add("SearchId", DBNull.Value);
				}
				else
				{
					Params.Add("SearchId", SearchId);
				}

				Params.Add("FilterDescrip", FilterName);
				Params.Add("ObjectName", ObjectName);
				Params.Add("Type", Type);
				Params.Add("Generic", Generic);
				Params.Add("UserId", GlobalVars.ConfToken.UserSecurity.UserId);
				Params.Add("FilterFields", SQLUtilities.ArrayToDatatable(Properties));

				// Filters on a collection are reloaded on its DefaultChild. This lookup also runs
				// before the procedure, so an unknown ObjectName fails before anything is written.
				if (GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].IsCollection)
				{
					ObjectModifying = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DefaultChild;
				}

				if (dm.ExecuteStored("pNet_SaveObjects_Search", Params))
				{
					GlobalVars.ConfToken.ObjectsConfiguration.Reload(ObjectModifying, Objects.Settings.ObjectSettings.eReloadType.Filters);
					GlobalVars.ConfToken.ObjectsConfiguration[ObjectModifying].SearchSettings(); //Forzar la recarga del objectsettings aqui o de lo contrario quedará en cache viejo.
					return Params["SearchId"].ToString();
				}
				else
				{
					throw dm.LastException;
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "saveFilter", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "FilterName " + FilterName);
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Validates a view's SQL and, in the default, "wizard" or "templateManager" mode, saves it
		/// through pNet_SaveView and returns the reloaded view settings. Any other Mode returns the
		/// SQL text without saving. Designers only.
		/// </summary>
		public static object saveView(string ObjectName, string ViewName, string Mode, FilterSaveHelper[] Properties, string SQL)
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new UnauthorizedAccessException("Must be designer to create new views");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
					BaseCollection Params = new BaseCollection();
					// With no SQL given, the SELECT is generated from Properties; a null
					// Properties is treated as an empty array, giving a query of only the key
					// fields.
					if (string.IsNullOrWhiteSpace(SQL))
					{
						SQL = getSqlFromProps(ObjectName, Properties ?? []);
					}

					//Validar vista
					if (testView(ObjectName, SQL))
					{
						//Guardar vista
						if (string.IsNullOrWhiteSpace(Mode) || Mode == "wizard" || Mode == "templateManager")
						{
							Params.Add("ObjectName", ObjectName);
							// ViewName is used both as the view's name and as its description.
							Params.Add("ViewName", ViewName);
							Params.Add("Descrip", ViewName);
							Params.Add("ViewSQL", SQL);
							// ViewFields is sent only when there are properties, so a view saved
							// from hand-written SQL carries no field list.
							if (Properties != null && Properties.Length > 0)
							{
								Params.Add("ViewFields", SQLUtilities.ArrayToDatatable(Properties));
							}
							if (dm.ExecuteStored("pNet_SaveView", Params))
							{
								GlobalVars.ConfToken.ObjectsConfiguration.Reload(ObjectName, Objects.Settings.ObjectSettings.eReloadType.Views); //Forzar la recarga del objectsettings aqui o de lo contrario quedará en cache viejo.
								// The view is read back after Reload, so the returned settings are
								// the ones now stored, not the values sent.
								return GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].DataViews[ViewName];
							}
							else
							{
								throw dm.LastException;
							}
						}
						else
						{
							return SQL;
						}
					}
				}
				else
				{
					throw new LocalizedException("Must be designer to create new views");
				}

			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Warning, "SysController", ObjectName, "", "ConfConnectionString", "saveView", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "ViewName " + ViewName);
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true when testView succeeds. Any failure is logged at Debug severity with the
		/// SQL text and rethrown as LocalizedException, so false is never returned.
		/// </summary>
		public static Boolean validateView(string ObjectName, string SQL)
		{

			try
			{
				testView(ObjectName, SQL);
				return true;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", ObjectName, "", "ConfConnectionString", "validateView", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "SQL " + SQL);
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}

		}

		/// <summary>
		/// Runs SQL on the object's own connection and checks that every key field of the object
		/// appears among the result columns. Returns true or throws; it has no catch of its own, so
		/// callers wrap its errors. Example: with key OrderId, "SELECT Name FROM Orders" fails
		/// naming OrderId.
		/// </summary>
		public static Boolean testView(string ObjectName, string SQL)
		{

			DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings[GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].ConnStringId]);
			// Text containing "{{" has its default-variable placeholders resolved for the current
			// user before being run.
			if (SQL.Contains("{{"))
			{
				SQL = GlobalVars.ConfToken.UserSecurity.ParseDefaultVars(SQL);
			}
			DataTable testTable = new DataTable();
			if (dm.TestSql(SQL, ref testTable))
			{
				foreach (FieldSettings field in GlobalVars.ConfToken.ObjectsConfiguration[ObjectName].Keys.Values)
				{
					if (!testTable.Columns.Contains(field.FieldName))
					{
						throw new LocalizedException("Can't find primary key field {0} in this SQL Sentence", field.FieldName);
					}
				}
				return true;
			}
			else
			{
				throw dm.LastException;
			}

		}


		/// <summary>
		/// Builds a SELECT for ObjectName: its key fields first, then each chosen property under
		/// its label, FROM the object's table. Joins follow: the table's additional joins, then
		/// relation joins for property paths, then lookup joins for combo properties, in the order
		/// they were appended. With bracket quotes, key Id and property Total labelled Amount, the
		/// result is roughly " SELECT [Orders].[Id], [Orders].[Total] as [Amount] FROM ...".
		/// </summary>
		public static string getSqlFromProps(string ObjectName, FilterSaveHelper[] Properties)
		{
			try
			{
				string Query = "";
				StringBuilder sbJoin = new StringBuilder();
				StringBuilder sbFields = new StringBuilder();
				string PrefixAlias = "FlxCmb";
				ObjectSettings objectSettings = GlobalVars.ConfToken.ObjectsConfiguration[ObjectName];
				ArrayList AddedObjects = new ArrayList();
				int joinToAdd = 1;
				// Holds key field names and every label added so far; a later property whose Label
				// equals one of them stops the build.
				List<string> addedFields = new List<string>();

				DataManager dm = new DataManager(objectSettings.ConnStringId);
				// AddedObjects records "parent|child" pairs already joined, so a relation shared
				// by several property paths is joined only once.
				AddedObjects.Add(ObjectName);
				foreach (FieldSettings field in objectSettings.Keys.Values)
				{
					if (!string.IsNullOrEmpty(sbFields.ToString()))
					{
						sbFields.Append(", ");
					}
					sbFields.Append(string.Format("{0}.{1}", dm.OpenQuote + field.TableName + dm.CloseQuote, dm.OpenQuote + field.FieldName + dm.CloseQuote));
					addedFields.Add(field.FieldName);
				}
				foreach (FilterSaveHelper fld in Properties)
				{

					if (addedFields.Contains(fld.Label))
					{
						throw new LocalizedException("Field {0} can't be more than once in field list.", fld.Label);
					}
					//Parse de los campos que estamos creando AQUI!!
					if (fld.ObjectPath.Contains("|"))
					{
						string[] Objects = fld.ObjectPath.ToString().Split('|');
						for (int x = 0; x < Objects.Length - 1; x++)
						{
							string parentObj = Objects[x];
							string childObj = Objects[x + 1];
							string parentChildObj = parentObj + "|" + childObj;
							if (!AddedObjects.Contains(parentChildObj))
							{
								ObjectSettings childSettings = GlobalVars.ConfToken.ObjectsConfiguration[childObj];
								ObjectSettings parentSettings = GlobalVars.ConfToken.ObjectsConfiguration[parentObj];
								StringBuilder sbJoinRelation = new StringBuilder();
								string joinObjectTable = "";
								// The relation text is '|'-separated "parentColumn=childColumn"
								// pairs, joined with AND. A parent side starting with a quote is
								// used as a literal; the child side is always passed through
								// QuoteName with the child property's table.
								foreach (string r in parentSettings.RelatedObjects[childSettings.ParentName].Relation.Split('|'))
								{
									if (!string.IsNullOrEmpty(sbJoinRelation.ToString()))
									{
										sbJoinRelation.Append(" AND ");
									}
									string parentKey = (r.Split('=')[0].StartsWith("'")) ? r.Split('=')[0] : dm.QuoteName(parentSettings.TableName, r.Split('=')[0], parentSettings.Schema, parentSettings.ConnStringId);
									string childKey = (r.Split('=')[1].StartsWith("'")) ? r.Split('=')[1] : childSettings.Properties[r.Split('=')[1]].TableName;
									childKey = dm.QuoteName(childSettings.Properties[r.Split('=')[1]].TableName, r.Split('=')[1], childSettings.Schema, childSettings.ConnStringId);
									sbJoinRelation.Append(" " + parentKey + "=" + childKey);
								}
								sbJoin.Append(string.Format(" LEFT JOIN {0} ON {1} ", dm.QuoteName(string.IsNullOrEmpty(joinObjectTable) ? childSettings.TableName : joinObjectTable, childSettings.Schema, childSettings.ConnStringId), sbJoinRelation.ToString()) + "\n");
								sbJoin.Append(Search.getAditionalJoins(string.IsNullOrEmpty(joinObjectTable) ? childSettings.TableName : joinObjectTable, childSettings, dm));
								AddedObjects.Add(parentChildObj);
							}
						}
					}

					ObjectProperty tableField = GlobalVars.ConfToken.ObjectsConfiguration[fld.ObjectName].Properties[fld.PropertyName];
					string tableName = GlobalVars.ConfToken.ObjectsConfiguration[fld.ObjectName].TableName;
					string fldName = fld.PropertyName;

					// A combo whose display field differs from its value field shows the display
					// text. Its own SQL sentence is joined as a derived table under an alias
					// FlxCmb1, FlxCmb2 and so on, numbered by joinToAdd.
					if (tableField.ControlType == "combo" || tableField.ControlType == "dbcombo")
					{
						if (tableField.SQLDisplayField != tableField.SQLValueField)
						{
							tableName = PrefixAlias + joinToAdd.ToString();
							string displayTableName = tableField.SQLDisplayField;

							//Creo un left join por que los valores que no estén en la tabla de combos que usamos tmb aparezcan
							string lookupJoin = string.Format("  LEFT JOIN ({0}) " + dm.QuoteName("{1}") + " ON " + dm.QuoteName("{1}") + "." + dm.QuoteName("{2}") + "=" + dm.QuoteName("{3}") + "." + dm.QuoteName("{4}") + " ", SQLUtilities.RemoveOrderBy(tableField._SQlSentence), tableName, tableField.SQLValueField, tableField.TableName, tableField.Name);
							sbJoin.Append(lookupJoin);

							if (!string.IsNullOrEmpty(tableField.WhereSentence))
							{
								// Each "a=b" part of WhereSentence adds " and
								// alias.a=PropertyTable.b" to that lookup join. For example
								// "CompanyId=CompanyId" also matches the lookup on company.
								foreach (string whereSentence in tableField.WhereSentence.Split('|'))
								{
									sbJoin.Append(string.Format(" and {0}.{1}={2}.{3} ", dm.OpenQuote + tableName + dm.CloseQuote, dm.OpenQuote + whereSentence.Split('=')[0] + dm.CloseQuote, dm.OpenQuote + tableField.TableName + dm.CloseQuote, dm.OpenQuote + whereSentence.Split('=')[1] + dm.CloseQuote));
								}
							}
							sbJoin.Append("\n");

							if (!string.IsNullOrEmpty(sbFields.ToString()))
							{
								sbFields.Append(", ");
							}
							sbFields.Append(string.Format(dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " as " + dm.OpenQuote + "{2}" + dm.CloseQuote, tableName, tableField.SQLDisplayField, fld.Label));
							joinToAdd++;
							addedFields.Add(fld.Label);
							// The lookup column replaces the raw value column, so the plain field
							// append below is skipped for this property.
							continue;
						} //Termina el if!=
					}
					if (!Util.IsBlank(sbFields.ToString()))
					{
						sbFields.Append(", ");
					}
					// Non-combo properties, and combos whose display and value fields match,
					// select the raw column from the property's table under the caller's label.
					sbFields.Append(string.Format(dm.OpenQuote + "{0}" + dm.CloseQuote + "." + dm.OpenQuote + "{1}" + dm.CloseQuote + " as " + dm.OpenQuote + "{2}" + dm.CloseQuote, GlobalVars.ConfToken.ObjectsConfiguration[fld.ObjectName].Properties[fld.PropertyName].TableName, fld.PropertyName, fld.Label));
					addedFields.Add(fld.Label);
				} //Termina el foreach de los campos
				Query += string.Format(" SELECT {0} FROM {1} ", sbFields.ToString(), dm.QuoteName(objectSettings.TableName, objectSettings.Schema, "")) + "\n" + "";
				Query += Search.getAditionalJoins(objectSettings.TableName, objectSettings, dm);

				//AQUI HAY QUE PONER LOS JOIN QUE CREAMOS ANTES
				Query += sbJoin.ToString() + "\n";

				return Query;
			}
			catch (Exception ex)
			{
				// Errors are wrapped with the object name and rethrown without logging.
				throw new LocalizedException(ex, "Error in GetSqlFilter ObjectName {0} ", ObjectName);
			}
		}

		/// <summary>
		/// Writes the reviewed decisions for a version's differences, then applies them through
		/// pNet_UpdateDatabase_ApplyUserChanges with OnlyUser false. Returns true or throws.
		/// Designers only.
		/// </summary>
		public static Boolean UpdateChanges(string version, List<VersionPendingChangeHelper> changes)
		{
			try
			{
				if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					throw new System.UnauthorizedAccessException("Must be designer");
				}
				else if (GlobalVars.ConfToken.UserSecurity.IsDesigner)
				{
					DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);

					//Actualizamos los cambios pendientes que se han revisado
					foreach (VersionPendingChangeHelper value in changes)
					{
						// Only revised differences are written. The stored ManualValue is non-null
						// only when the action is ApplyManualValue.
						if (value.Revised)
						{
							string SQL = "UPDATE Versions_Differences SET Revised=1,Action=@Action,ManualValue=@Value WHERE DifferenceId=@DifId";
							List<DbParameter> Params = new List<DbParameter>();
							Params.Add(new SqlParameter("@Action", SqlDbType.Int) { Value = value.ActionId });
							object vValue = DBNull.Value;
							if (value.ActionId == eDifferenceActionType.ApplyManualValue)
							{
								vValue = value.ManualValue;
							}
							// A size of -1 maps to nvarchar(max), so manual values of any length
							// fit.
							Params.Add(new SqlParameter("@Value", SqlDbType.NVarChar, -1) { Value = vValue });
							Params.Add(new SqlParameter("@DifId", SqlDbType.NVarChar, 50) { Value = value.DifId });
							// An update that affects no row, for example an unknown DifferenceId,
							// stops the method before the apply procedure runs.
							if (dm.ExecuteSql(SQL, Params) <= 0)
							{
								throw new InvalidOperationException("Error updating difference." + dm.LastException.ToString());
							}
						}
					}

					//Ejecutar el procedimiento para aplicar los cambios
					BaseCollection Params2 = new BaseCollection();
					Params2.Add("Version", version);
					Params2.Add("OnlyUser", false);
					if (dm.ExecuteStored("pNet_UpdateDatabase_ApplyUserChanges", Params2))
					{
						return true;
					}
					else
					{
						throw dm.LastException;
					}
				}
				else
				{
					throw new LocalizedException("Must be designer");
				}
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", "", "", "ConfConnectionString", "updateChanges", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "Version " + version);
				if (ex.GetType().ToString() == "System.UnauthorizedAccessException")
				{
					throw new UnauthorizedAccessException(ex.Message);
				}
				else
				{
					throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
				}
			}
		}

		/// <summary>
		/// Returns the pending differences of a version, or null (not an empty list) when there are
		/// none, so callers must test for null.
		/// </summary>
		public static List<VersionPendingChangeHelper> GetPendingReviewChanges(string version)
		{
			try
			{
				DataManager dm = new DataManager(GlobalVars.ConfToken.UserSecurity.ConnectionStrings["ConfConnectionString"]);
				BaseCollection Params = new BaseCollection();
				Params.Add("version", version);
				DataSet data = new DataSet();
				dm.ExecuteStoredResult("pNet_LoadPendingDifferences", Params, ref data, "Differences");
				// Checking Tables.Count first avoids reading the named table when the procedure
				// returned no result set.
				if (data.Tables.Count == 0 || data.Tables["Differences"].Rows.Count == 0)
				{
					return null;
				}
				else
				{
					List<VersionPendingChangeHelper> pendingChanges = SQLUtilities.DataTableToTypedList<VersionPendingChangeHelper>(data.Tables["Differences"]);
					return pendingChanges;
				}
			}
			catch (Exception ex)
			{
				// Only the original message is kept; the original exception is not attached as an
				// inner exception.
				throw new InvalidOperationException("Error in GetPendingReviewChanges:" + ex.Message);
			}
		}

		/// <summary>
		/// maintenanceMode holds the raw MaintenanceMode setting and stays null when that setting
		/// is absent.
		/// </summary>
		public class ConnectionHelper
		{
			public string maintenanceMode;
		}

		/// <summary>
		/// Does no database work. Answering at all shows the server is up, and the reply carries
		/// the maintenance-mode setting for the client to act on.
		/// </summary>
		public static ConnectionHelper IsConnectionAlive()
		{
			try
			{
				var maintenanceMode = new ConnectionHelper();

				if (Config.AppSettings.ContainsKey("MaintenanceMode")) maintenanceMode.maintenanceMode = Config.AppSettings["MaintenanceMode"].Value;

				return maintenanceMode;
			}
			catch (Exception ex)
			{
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}
		}

		/// <summary>
		/// Collects backend and database status in two independent try blocks, so a failure in the
		/// first still lets the second run. It never throws; problems appear in each part's
		/// ErrorMessages.
		/// </summary>
		public static ApplicationStatusInfo ApplicationStatus()
		{

			var result = new ApplicationStatusInfo();
			IApplicationInfoProvider infoProvider = null;

			try
			{
				var svcProvider = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
				infoProvider = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));
				infoProvider.RefreshVersion = true;
				// IsReachable is set as soon as the services resolve; a later failure in this
				// block adds a message but leaves it true.
				result.Backend.IsReachable = true;
				result.Backend.Version = infoProvider.CurrentProductVersion;

				// The updater version is read from the Backup updater folder under the
				// application's physical path.
				var updaterFolderPath = OBRIVIA.Utilities.Updater.Utils.PathUtils.BuildUpdaterFolderPath(
					UpdaterDirectoryType.Backup,
					infoProvider.PhysicalPath,
					projectName: null,
					context: UpdaterRequestContext.NONE);
				result.Backend.UpdaterVersion = UpdateHelper.GetUpdaterVersion(updaterFolderPath, out string updaterError);
				result.Backend.ErrorMessages.Add(updaterError);
			}
			catch (Exception ex)
			{
				result.Backend.ErrorMessages.Add(ex.Message);
			}

			try
			{
				var configuration = (Microsoft.Extensions.Configuration.IConfiguration)ServiceProvider.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));

				// Database reachability starts true and is set false by any connection that fails
				// the test. The version comes from infoProvider set in the first block, so if that
				// block failed before assigning it, this read fails and its message is recorded
				// here.
				result.Database.IsReachable = true;
				result.Database.Version = infoProvider.CurrentVersion;

				// Every entry under ConnectionStrings is tested, even after one fails, so each
				// unreachable database is named in its own message.
				foreach (var pair in configuration.GetSection("ConnectionStrings").GetChildren())
				{
					var testResult = Util.TestDatabaseConnection(pair.Value);
					if (!testResult)
					{
						result.Database.ErrorMessages.Add($"The database '{pair.Key}' is not accessible.");
						result.Database.IsReachable = false;
					}
				}
			}
			catch (Exception ex)
			{
				result.Database.ErrorMessages.Add(ex.Message);
			}

			return result;

		}

		/// <summary>
		/// Presence tracking for a record being viewed. Records or refreshes the caller's entry,
		/// drops entries idle for more than 4 seconds and returns a snapshot of all observers. The
		/// user name is read from the database before the lock is taken, so no query runs while the
		/// lock is held.
		/// </summary>
		public static List<moduleObserver> IsObserverModule(string UserId, string ModuleName, string ObjectName, string ObjectWhere) 
		{
			DataManager dm = new DataManager("ConfConnectionString");
			try
			{
				DateTime lastView = DateTime.Now;
				List<moduleObserver> lObserversUsers = new List<moduleObserver> { };

				//Obtenemos el nombre del usuario (correo electronico)
				string userName = dm.GetValue("SELECT Username FROM AspNetUsers WHERE Id=@UserId", new List<DbParameter> { new SqlParameter("@UserId", (object)UserId ?? DBNull.Value) }).ToString();

				lock (observersLock)
				{
				// A first poll for this user and record only adds the entry; pruning happens only
				// when the caller is already listed.
				if (!observersUsers.Exists(x => x.userId == UserId && x.moduleName == ModuleName && x.objectName == ObjectName && x.objectWhere == ObjectWhere))
				{
					observersUsers.Add(new moduleObserver
					{
						userId = UserId,
						userName = userName,
						moduleName = ModuleName,
						objectName = ObjectName,
						objectWhere = ObjectWhere,
						lastView = lastView
					});

				}
				else
				{
					//Actualizamos la hora del usuario que intenta acceder.
					if(observersUsers.Find(x => x.moduleName == ModuleName && x.objectName == ObjectName && x.objectWhere == ObjectWhere && x.userId == UserId) != null)
					{
						observersUsers.Find(x => x.moduleName == ModuleName && x.objectName == ObjectName && x.objectWhere == ObjectWhere && x.userId == UserId).lastView = lastView;
					}

					//Recorremos la lista de observadores y comprobamos si alguno tiene más de x segundos sin mirar el registro (se ha ido)
					lObserversUsers = observersUsers.FindAll(x => x.lastView.AddSeconds(4) < lastView);
					if (lObserversUsers.Count > 0)
					{
						foreach (var ou in lObserversUsers)
						{
							observersUsers.Remove(ou);
						}
					}
				}

				// A copy of the whole static list is returned, covering every module and record,
				// not only the observers of the requested one.
				return new List<moduleObserver>(observersUsers);
				}

			}
			catch (Exception ex)
			{
				throw new LocalizedException(ex, LocalizedException.SeverityTypes.Warning);
			}
			finally
			{
				if (dm != null) dm.Close();
			}
		}

		/// <summary>
		/// Reports the current and latest versions and whether an update is available. Errors go
		/// into ErrorMessage instead of being thrown. The remote source is contacted only when
		/// forced, when nothing is stored, or when the interval has passed.
		/// </summary>
		public static async Task<VersionHelper> GetVersion(bool force)
		{
			VersionHelper result = new VersionHelper();
			try
			{
				var infoProvider = (IApplicationInfoProvider)ServiceProvider.GetService(typeof(IApplicationInfoProvider));
				var metadata = infoProvider.GetMetadata(MetadataRetrievalScenario.UpdateApplication);

				result.CurrentVersion = metadata.CurrentVersion;
				// LatestVersion starts equal to CurrentVersion, so an early return with checking
				// disabled reports no newer version.
				result.LatestVersion = metadata.CurrentVersion;

				// Check if update check is enabled
				if (!bool.TryParse(Config.AppSettings["AutoUpdateEnable"]?.Value, out bool enable) || !enable)
				{
					result.UpdateAvailable = false;
					return result;
				}

				// Retrieve check interval
				if (!int.TryParse(Config.AppSettings["AutoUpdateCheckInterval"]?.Value, out int interval))
				{
					throw new ArgumentException("Failed to retrieve AutoUpdateCheckInterval setting.");
				}

				// Retrieve last known check time
				DateTime lastCheck = DateTime.FromOADate(0);
				if (long.TryParse(Config.AppSettings["AutoUpdateLastCheckTimeStamp"]?.Value, out long stamp))
				{
					// The stamp is the DateTime.ToBinary form written after a successful save
					// below.
					lastCheck = DateTime.FromBinary(stamp);
				}

				DataManager dmConn = new DataManager("ConfConnectionString");
				try
				{
					// The cached latest version is the Versions row whose status is Available; no
					// row gives "".
					result.LatestVersion = dmConn.GetValue($@"SELECT VersionNumber FROM Versions WHERE VersionStatus = {(int)VersionStates.Available}")?.ToString() ?? "";
				}
				catch (Exception ex)
				{
					result.ErrorMessage = "Error retrieving cached latest version from DB: " + ex.Message;
					return result;
				}

				// Determine whether to refresh from remote
				bool shouldCheckRemote = force || string.IsNullOrEmpty(result.LatestVersion) || (DateTime.Now - lastCheck).TotalSeconds > interval;
				if (shouldCheckRemote)
				{
					result.LatestVersion = await UpdateHelper.ObtainLatestAvailableVersion(metadata);
					result.LastCheck = DateTime.Now;

					BaseCollection Params = new BaseCollection();
					Params.Add("VersionNumber", result.LatestVersion);
					Params.Add("RecordDate", result.LastCheck);

					if (dmConn.ExecuteStored("pNet_SaveAvailableVersion", Params))
					{
						//Store it in memory and DB after successful save
						Config.AppSettings["AutoUpdateLastCheckTimeStamp"].Value = result.LastCheck.ToBinary().ToString();
					}
					else
					{
						result.ErrorMessage = "Unable to store latest available version. Error: " + dmConn.LastException?.Message;
						return result;
					}
					
				}

				// Compare new and current version
				result.UpdateAvailable = NugetHelper.CompareVersions(result.LatestVersion, result.CurrentVersion) == 1;
			}
			catch (Exception e)
			{
				result.ErrorMessage = "Unable to obtain lastest available version. " + e.Message;
			}

			return result;
		}

		/// <summary>
		/// Lists the versions stored in the configuration database. When none has status Available,
		/// GetVersion(false) supplies the latest known version, which is placed first. Errors are
		/// logged and rethrown unchanged with throw.
		/// </summary>
		public static async Task<List<VersionRecord>> GetApplicationVersions()
		{
			var versions = new List<VersionRecord>();

			try
			{
				DataManager dm = new DataManager("ConfConnectionString");
				DataTable versionDt = new DataTable();
				if (!dm.ExecuteStoredResult("pNet_GetApplicationVersions", new BaseCollection(), ref versionDt))
					throw new InvalidOperationException("Error executing stored 'pNet_GetApplicationVersions'", dm.LastException);

				foreach (DataRow row in versionDt.Rows)
				{
					var id = row["VersionNumber"].ToString();
					// A status that does not parse as VersionStates is treated as Installed.
					var status = Enum.TryParse<VersionStates>(row["VersionStatus"].ToString(), out var s) ? s : VersionStates.Installed;
					// A NULL LastCheck reads as "" and fails to parse, giving null.
					DateTime? lastCheck = DateTime.TryParse(row["LastCheck"].ToString(), out var dt) ? dt : (DateTime?)null;

					var version = new VersionRecord
					{
						Id = id,
						Status = status,
						LastCheck = lastCheck
					};

					versions.Add(version);
				}

				// We need to ensure a latest available version exists
				if (!versions.Any(v => v.Status == VersionStates.Available))
				{
					// An error reported by GetVersion is turned into an exception here, which the
					// catch logs and rethrows.
					var latestInfo = await GetVersion(false);
					if (!string.IsNullOrEmpty(latestInfo.ErrorMessage))
						throw new InvalidOperationException(latestInfo.ErrorMessage);

					// Only add if it's actually newer than current and not already listed
					if (NugetHelper.CompareVersions(latestInfo.CurrentVersion, latestInfo.LatestVersion) != 0 &&
						!versions.Any(v => v.Id == latestInfo.LatestVersion))
					{
						// We insert it at the beginning, since it's the latest
						versions.Insert(0, new VersionRecord
						{
							Id = latestInfo.LatestVersion,
							Status = VersionStates.Available,
							LastCheck = latestInfo.LastCheck
						});
					}
				}

				return versions;
			}
			catch (Exception ex)
			{
				Sentinel.logControllerErrors(ex, Sentinel.eErrorSeverity.Debug, "SysController", "", "", "ConfConnectionString", "GetApplicationVersions", GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, "");
				throw;
			}
		}

		/// <summary>
		/// Returns the identifier, friendly URL and table name of an object. The top-level lookup
		/// uses freshly generated system object settings, while a collection's DefaultChild is read
		/// from GlobalVars.ConfToken.ObjectsConfiguration. No catch is present, so errors reach the
		/// caller as thrown.
		/// </summary>
		public static FriendlyObjectInfo GetFriendlyObjectInformation(string objectName)
		{
			// We get the master object configuration first
			var systemObjectSettings = ConfToken.GenerateSystemObjectSettings();
			var objectSettings = systemObjectSettings[objectName];
			objectSettings = objectSettings.IsCollection ? GlobalVars.ConfToken.ObjectsConfiguration[objectSettings.DefaultChild] : objectSettings;
			string objectIdentifier = objectSettings.UniqueIdentifier;
			// Without a UniqueIdentifier, the identifier falls back to the name of the only key.
			// An object with two or more keys and no UniqueIdentifier returns a blank identifier.
			if (string.IsNullOrWhiteSpace(objectIdentifier) && objectSettings.Keys.Count == 1)
			{
				objectIdentifier = objectSettings.Keys.First().Key;
			}
			return new FriendlyObjectInfo()
			{
				Identifier = objectIdentifier,
				FriendlyURL = objectSettings.FriendlyURL,
				TableName = objectSettings.TableName,
			};
		}

	}
}
