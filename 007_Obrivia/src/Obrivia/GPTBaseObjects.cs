/*
 * Builds JSON tool definitions for a chat model and a text prompt that describes database tables.
 * GPTFunction creates its nested JObject schema on the first Get call, and AddProperty then fills
 * that schema's property map and required-name array. GPTFunctionCalls is a list of such
 * functions. It filters them by Type and by a pipe-separated name list; for one special type it
 * loads definitions and their properties from two stored procedures instead. GPTPrompt joins the
 * user prompt with a database description, cached per key for 30 minutes. The description is built
 * from table structure read on one connection and field types and related columns read on another,
 * and fields whose type lookup fails are reported through a SignalR error event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBRIVIA.Utilities.General;
using static OBRIVIA.Web.GlobalVars;
using Newtonsoft.Json.Linq;
using OBRIVIA.Data;
using OBRIVIA.Caching;
using OBRIVIA.Localization;
using OBRIVIA.Interfaces.SignalR.Events;
using App.Resources;

namespace Obrivia
{
    public class GPTFunction
    {
        /// <summary>
        /// Stays null until the first Get call; after that Get returns this same JObject and
        /// AddProperty edits it in place.
        /// </summary>
        JObject schema;
        
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Precondition: Get must have run first, otherwise schema is null and the indexing below
        /// throws. Each call adds one entry to the property map and, when required is true, appends
        /// the name to the required array; a duplicate name makes JObject.Add throw.
        /// </summary>
        public void AddProperty(string name, string description, string type, bool required)
        {
            var b = (JObject)schema[StringTable.CachedText431()][StringTable.CachedText662()][StringTable.CachedText663()];
            b.Add(name, new JObject { { StringTable.CachedText665(), type }, { StringTable.CachedText666(), description } });

            var r = (JArray)schema[StringTable.CachedText431()][StringTable.CachedText662()][StringTable.CachedText664()];
            if (required)
                r.Add(name);

            schema[StringTable.CachedText431()][StringTable.CachedText662()][StringTable.CachedText663()] = b;
            schema[StringTable.CachedText431()][StringTable.CachedText662()][StringTable.CachedText664()] = r;
        }
        /// <summary>
        /// Name and Description are read only when the schema is first built, so later changes to
        /// those properties do not reach the returned JObject.
        /// </summary>
        public JObject Get()
        {
            if (schema == null)
            {
                schema = new JObject
                {
                    { StringTable.CachedText665(), StringTable.CachedText431() },
                    { StringTable.CachedText431(),
                        new JObject {
                            { StringTable.GetString3(), Name },
                            { StringTable.CachedText666(), Description },
                            { StringTable.CachedText662(), new JObject {
                                    { StringTable.CachedText665(), StringTable.CachedText582() },
                                    { StringTable.CachedText663(), new JObject() },
                                    { StringTable.CachedText664(), new JArray() } }
                            }
                        }
                    }
                };
            }
            return schema;
        }
    }

    /// <summary>
    /// Required and Type on each item drive the filtering; Name is matched exactly against the
    /// caller's name list.
    /// </summary>
    public class GPTFunctionCalls : List<GPTFunction>
    {
        /// <summary>
        /// Serializes every function regardless of Type, calling Get on each so their schemas are
        /// created if needed.
        /// </summary>
        public JArray Get()
        {
            return JArray.FromObject(this.Select(d => d.Get()));
        }
        
        /// <summary>
        /// For any type other than the CachedText648 value this is an in-memory filter; only that
        /// type reads definitions from the database by settingId. The finally block closes the
        /// DataManager on every path, including the early returns.
        /// </summary>
        private JArray Get(string toolType, string settingId)
        {
            DataManager rDataManager = new DataManager(StringTable.GetString9());
            try
            {
                if (toolType != StringTable.CachedText648())
                {
                    return JArray.FromObject(this.Where(d => d.Type == toolType).Select(d => d.Get()));
                }

                //Read from Governance
                var parameters = new BaseCollection { { StringTable.GetString103(), settingId } };
                var dsResult = new DataSet();
                // If the first stored procedure fails, the result is an empty array rather than an
                // exception.
                if (!rDataManager.ExecuteStoredResult(StringTable.GetString104(), parameters, ref dsResult, StringTable.GetString105()))
                    return new JArray();

                var result = new List<GPTFunction>();
                // foreach captured this row collection once, so reassigning dsResult inside the
                // loop does not change which rows are visited.
                foreach (DataRow row in dsResult.Tables[StringTable.GetString105()].Rows)
                {
                    parameters = new BaseCollection { { StringTable.GetString107(), row[StringTable.GetString106()].ToString() } };
                    dsResult = new DataSet();

                    // A tool whose property query fails is skipped entirely, not added without
                    // properties.
                    if (rDataManager.ExecuteStoredResult(StringTable.GetString109(), parameters, ref dsResult, StringTable.GetString110()))
                    {
                        GPTFunction tool = new GPTFunction { Name = row[StringTable.GetString106()].ToString(), Description = row[StringTable.CachedText580()].ToString(), Type = toolType };
                        // Called only to create the schema, which AddProperty needs.
                        tool.Get();
                        foreach (DataRow ptool in dsResult.Tables[StringTable.GetString110()].Rows)
                        {
                            // The type text is lower-cased, and the required column is cast
                            // straight to bool, so a DBNull value there throws.
                            tool.AddProperty(ptool[StringTable.GetString114()].ToString(),
                                                ptool[StringTable.CachedText581()].ToString(),
                                                ptool[StringTable.GetString117()].ToString().ToLowerInvariant(),
                                                (bool)ptool[StringTable.GetString43()]);
                        }
                        result.Add(tool);
                    }
                }
                
                return JArray.FromObject(result.Where(d => d.Type == toolType).Select(d => d.Get()));

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (rDataManager != null)
                    rDataManager.Close();
            }
        }

        /// <summary>
        /// toolChoice starts at CachedText667 and becomes CachedText664, the same key string used
        /// for the required array, only when every matched in-memory tool has Required set. With
        /// onlyImplementedTools, a non-null names list that matches nothing gives tools as null.
        /// </summary>
        public void Get(string functionType, string settingId, string names, out JArray tools, out string toolChoice, bool onlyImplementedTools = true)
        {
            toolChoice = StringTable.CachedText667();
            
            if (onlyImplementedTools)
            {
                // With no names, the result comes from the typed lookup, which may read the
                // database, and toolChoice keeps its default.
                if (Util.IsNull(names))
                {
                    tools = Get(functionType, settingId);
                    return;
                }

                // Names are split on '|' and trimmed, so "a | b" becomes ["a","b"]; matching
                // against Name is case-sensitive.
                var namelist = names.Split('|').Select(d => d.Trim()).ToList();
                var mytoolsAPI = this.Where(d => d.Type == functionType && namelist.Contains(d.Name)).ToList();

                if (mytoolsAPI.Count == 0)
                {
                    tools = null;
                    return;
                }

                //all of the tools are required
                if (!mytoolsAPI.Any(d => !d.Required))
                    toolChoice = StringTable.CachedText664();

                tools = JArray.FromObject(mytoolsAPI.Select(d => d.Get()));
            }
            else
            {
                // In this branch the database or typed list is always loaded first, and named
                // in-memory tools of the same type are merged on top.
                tools = Get(functionType, settingId);
                if (string.IsNullOrEmpty(names)) return;

                var namelist = names.Split('|').Select(d => d.Trim()).ToList();
                var mytoolsAPI = this.Where(d => d.Type == functionType && namelist.Contains(d.Name)).ToList();

                // With no matches, tools stays as returned by the typed lookup.
                if (mytoolsAPI.Count > 0)
                    tools.Merge(JArray.FromObject(mytoolsAPI.Select(d=> d.Get())));
            }
        }
    }

    public class GPTPrompt
    {
        private string _Prompt;
        private string ExceptionTranslations = StringTable.GetString14();


        /// <summary>
        /// The database description is appended only when canAccessDB is true and connectionString
        /// is not null; otherwise GetString14 is appended after the parsed user prompt.
        /// </summary>
        public GPTPrompt(bool canAccessDB, bool canExecuteProcesses, string userPrompt, DataRowCollection tables, string connectionString, string claveCachePrompt)
        {
            _Prompt = ConfToken.UserSecurity.ParseDefaultVars(userPrompt) + ((canAccessDB && (connectionString != null)) ? GetDataBasePrompt(userPrompt, tables, connectionString, claveCachePrompt) : StringTable.GetString14());
        }
        public string GetPrompt() => _Prompt;

        /// <summary>
        /// The whole description is cached under claveCachePrompt for 30 minutes, so table or field
        /// changes appear only after the entry expires or the key changes.
        /// </summary>
        private static string GetDataBasePrompt(string userPrompt, DataRowCollection tables, string cs, string claveCachePrompt)
        {
            try
            {

                // A cached entry is returned as its ToString text; a miss builds and stores a
                // fresh description.
                string result = MyCache.GetItem(claveCachePrompt) != null ? MyCache.GetItem(claveCachePrompt).ToString() : null;
                if (result == null)
                {
                    string dbPrompt = StringTable.CachedText668();                    

                    // rDataManager works on the supplied connection string, and lDataManager on
                    // the same GetString9 connection that GPTFunctionCalls uses; GenerateDBPrompt
                    // reads table structure from the second and field types from the first.
                    DataManager rDataManager = new DataManager(cs);
                    DataManager lDataManager = new DataManager(StringTable.GetString9());
                    result = dbPrompt + GenerateDBPrompt(tables, lDataManager, rDataManager);
                    MyCache.AddItem(claveCachePrompt, result, TimeSpan.FromMinutes(30));
                    if (rDataManager != null)
                        rDataManager.Close();
                    if (lDataManager != null)
                        lDataManager.Close();
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For each table row, the local store returns its field list. Each field's type comes from
        /// the remote store, and related columns are then appended. Field failures are gathered and
        /// sent to the current user as one error event after the loop.
        /// </summary>
        public static string GenerateDBPrompt(DataRowCollection tables, DataManager lDataManager, DataManager rDataManager)
        {
            //"l" general table vars
            DataSet tableStructure = new DataSet();
            var _Prompt = StringTable.GetString14();
            var ExceptionTranslations = StringTable.GetString14();
            

            var tr = new Translator();
            foreach (DataRow tableRow in tables)
            {
                // Both parameters take their values from the table row's own columns of the same
                // names.
                var parameters = new BaseCollection { { StringTable.GetString12(), tableRow[StringTable.GetString12()].ToString() }, { StringTable.CachedText473(), tableRow[StringTable.CachedText473()].ToString() } };
                string querystring_relations = StringTable.GetString14();

                // tableStructure is reused across tables and refilled by reference on each call.
                if (lDataManager.ExecuteStoredResult(StringTable.CachedText500(), parameters, ref tableStructure, StringTable.CachedText501()))
                {
                    String tableName = tableRow[StringTable.CachedText473()].ToString();
                    // Table and field names are cached under the GetString12 value plus a
                    // separator, added only when absent so an existing entry keeps its expiry.
                    string keyCacheTable = tableRow[StringTable.GetString12()].ToString() + StringTable.GetString220() + tableName;
                    if (MyCache.GetItem(keyCacheTable) == null)
                    {
                        MyCache.AddItem(keyCacheTable, tableName, TimeSpan.FromMinutes(30));
                    }

                    _Prompt = _Prompt + StringTable.CachedText502() + tableName + StringTable.CachedText503();
                    // Reads row 0 without a count check, so an empty structure result throws. A
                    // first-row value equal to CachedText505 means the table contributes only its
                    // header line.
                    if (tableStructure.Tables[StringTable.CachedText501()].Rows[0][StringTable.CachedText504()].ToString() != StringTable.CachedText505())
                    {
                        foreach (DataRow rel in tableStructure.Tables[StringTable.CachedText501()].Rows)
                        {
                            String relName = rel[StringTable.CachedText504()].ToString();
                            try
                            {
                                // GenerateDBPrompt_Type runs a query per field; any exception from
                                // it lands in the catch below.
                                _Prompt = _Prompt + StringTable.CachedText506() + relName + StringTable.CachedText507() + GenerateDBPrompt_Type(rDataManager, tableName, relName) + StringTable.GetString269();
                            }
                            catch (Exception)
                            {
                                // A failed field is recorded and skipped, so it is neither cached
                                // nor included in the related-column query.
                                ExceptionTranslations = ExceptionTranslations + StringTable.GetString15() + tableName + StringTable.CachedText508() + relName + StringTable.CachedText509();
                                continue;
                            }

                            String keyCacheRel = tableRow[StringTable.GetString12()].ToString() + StringTable.GetString220() + relName;
                            if (MyCache.GetItem(keyCacheRel) == null)
                            {
                                MyCache.AddItem(keyCacheRel, relName, TimeSpan.FromMinutes(30));
                            }

                            // Each field is wrapped as GetString15 + name + GetString16.
                            // GenerateDBPrompt_Relations later drops the last character of the
                            // joined text.
                            querystring_relations = querystring_relations + StringTable.GetString15() + rel[StringTable.CachedText504()].ToString() + StringTable.GetString16();
                        }
                        // Skipped when every field failed, so GenerateDBPrompt_Relations always
                        // receives a non-empty column list to trim.
                        if (!string.IsNullOrEmpty(querystring_relations))
                            _Prompt = _Prompt + GenerateDBPrompt_Relations(tableRow[StringTable.CachedText473()].ToString(), querystring_relations, rDataManager);
                    }
                }
            }
            // ExceptionTranslations gains text only inside the catch above, which runs inside the
            // loop over tables, so tables[0] exists whenever this block runs.
            if (!string.IsNullOrEmpty(ExceptionTranslations))
            {
                // Drops the final character of the gathered failure text before the translated
                // message is appended.
                ExceptionTranslations = ExceptionTranslations.Remove(ExceptionTranslations.Length - 1);
                ExceptionTranslations += StringTable.GetString176() + tr.Translate(StringTable.CachedText510(), eTranslation_Areas.Ai) + StringTable.GetString17();
                ((ISignalRProvider)OBRIVIA.ServiceProvider.Provider.GetService(typeof(ISignalRProvider))).FireGenericUserEvent(new EventHelper(eEventClass.Process, eEventType.Error)
                {
                    sender = null,
                    masterIdentity = tables[0][StringTable.GetString12()].ToString(),
                    detailIdentity = ExceptionTranslations
                }, ConfToken.UserSecurity.UserName);
            }
            return _Prompt;
        }

        /// <summary>
        /// Runs one query on the remote connection that joins a fixed prefix, the table name, the
        /// wrapped column list and a suffix. Each returned row adds one line built from three of
        /// its columns plus that column's type. Exceptions here are not caught, unlike the
        /// per-field catch in GenerateDBPrompt.
        /// </summary>
        public static string GenerateDBPrompt_Relations(string tableName, string relColumns, DataManager rDataManager)
        {
            String relationsPrompt = StringTable.GetString14();
            string QueryString = StringTable.CachedText669() + tableName + StringTable.CachedText670();
            QueryString += relColumns;
            // Removes the last character of the column list, the tail of the final entry's
            // GetString16 wrapper, before the suffix is added.
            QueryString = QueryString.Substring(0, QueryString.Length - 1);
            QueryString += StringTable.CachedText513();

            System.Data.DataTable tableRelColumn = rDataManager.DataTable(QueryString);

            // When the query returns no rows, this method contributes GetString14 and no header.
            if (tableRelColumn.Rows.Count > 0)
            {

                relationsPrompt = relationsPrompt + StringTable.CachedText514();
                foreach (DataRow relColumn in tableRelColumn.Rows)
                    relationsPrompt = relationsPrompt + StringTable.CachedText506() + relColumn[StringTable.CachedText515()].ToString() + StringTable.CachedText516() + relColumn[StringTable.CachedText517()].ToString() + StringTable.CachedText518() + relColumn[StringTable.CachedText519()].ToString() + StringTable.CachedText507() + GenerateDBPrompt_Type(rDataManager, tableName, relColumn[StringTable.CachedText515()].ToString()) + StringTable.GetString269();
            }
            return relationsPrompt;
        }

        /// <summary>
        /// Passes the table and field names as two string parameters of size 128. Calling ToString
        /// on a null result throws, which GenerateDBPrompt treats as a failed field.
        /// </summary>
        public static string GenerateDBPrompt_Type(DataManager rDataManager, string tableName, string fieldName)
        {
            System.Collections.Generic.List<System.Data.Common.DbParameter> param = new System.Collections.Generic.List<System.Data.Common.DbParameter>();
            param.Add(rDataManager._connector.GetDbParameter(StringTable.GetString140(), DbType.String, 128));
            param.Add(rDataManager._connector.GetDbParameter(StringTable.CachedText520(), DbType.String, 128));
            param[0].Value = tableName;
            param[1].Value = fieldName;
            return rDataManager.GetValue(StringTable.CachedText521(), StringTable.GetString46(), param).ToString();
        }
    }
}
