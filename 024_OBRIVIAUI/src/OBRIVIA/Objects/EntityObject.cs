using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using static OBRIVIA.Backend.Models.ui.ListControllerModel;
using static OBRIVIA.User.Interface.UserNavigateNodes;

namespace OBRIVIA.Objects
{
    /// <summary>
    /// One row of an object's table, as the object's settings (ConfToken.ObjectsConfiguration)
    /// describe it. The row is read on creation from the object's SQL and the where given; with
    /// no where, or no row, the object is new and holds its properties' defaults. Values are
    /// written back through the object's DataManager as parameters, after the user's security
    /// and the object's before/after processes.
    /// </summary>
    [Serializable]
    public class EntityObject : IEntity
    {
        internal string _Name;
        internal string _Where;
        internal ConfToken _ConfToken;
        internal ObjectSettings _Configuration;
        internal DataManager _DataManager;
        internal BaseCollection _Values = new BaseCollection();
        internal bool _IsNew = true;
        internal Exception _LastException;
        internal ProcessManager.ProcessHelper _LastReturnvalues = new ProcessManager.ProcessHelper();

        #region Constructors
        public EntityObject()
        {
        }

        /// <summary>
        /// A new object of the given type, with its properties' default values.
        /// </summary>
        public EntityObject(string ObjectName, ConfToken ConfToken) : this(ObjectName, "", ConfToken, null)
        {
        }

        public EntityObject(string ObjectName, ConfToken ConfToken, DataManager DataManager) : this(ObjectName, "", ConfToken, DataManager)
        {
        }

        /// <summary>
        /// The object for the current user's token.
        /// </summary>
        public EntityObject(string ObjectName, string Where) : this(ObjectName, Where, OBRIVIA.Web.GlobalVars.ConfToken, null)
        {
        }

        /// <summary>
        /// Loads the row of the object's table that Where selects. A DataManager given is used for
        /// every read and write, so the object can take part in its transaction.
        /// </summary>
        public EntityObject(string ObjectName, string Where, ConfToken ConfToken, DataManager DataManager = null)
        {
            try
            {
                _Name = ObjectName;
                _Where = Where ?? "";
                _ConfToken = ConfToken ?? OBRIVIA.Web.GlobalVars.ConfToken;
                _Configuration = _ConfToken.ObjectsConfiguration[ObjectName];
                if (_Configuration == null)
                {
                    throw new LocalizedException("Object {0} is not defined", ObjectName);
                }
                _DataManager = DataManager ?? new DataManager(_ConfToken.UserSecurity.ConnectionStrings[_Configuration.ConnStringId]);
                Load();
            }
            catch (LocalizedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading object {0} where {1}", ObjectName, Where);
            }
        }
        #endregion

        #region Properties
        public string Name => _Name;
        public string Where => _Where;
        public bool IsNew => _IsNew;
        public bool IsCollection => false;
        public Exception LastException => _LastException;
        public ProcessManager.ProcessHelper LastReturnvalues => _LastReturnvalues;
        public ObjectSettings Configuration => _Configuration;
        public ConfToken ConfToken => _ConfToken;
        public DataManager DataManager => _DataManager;
        public string TableName => _Configuration.TableName;
        public string ParentName => _Configuration.ParentName;
        public string DeleteConfirm => ParseString(_Configuration.DeleteConfirm ?? "");

        /// <summary>
        /// Names of the object's key fields, separated by commas.
        /// </summary>
        public string KeyFields => string.Join(",", _Configuration.KeyFields.ToArray());

        /// <summary>
        /// The object's description with its values in place of the {Property} markers.
        /// </summary>
        public string Description => ParseString(Util.IsBlank(_Configuration.ParsedDescription) ? (_Configuration.Description ?? "") : _Configuration.ParsedDescription);

        public string AIDescription => ParseString(_Configuration.AIDescription ?? "");

        /// <summary>
        /// The object's key properties and their values.
        /// </summary>
        public BaseCollection KeyCollection
        {
            get
            {
                BaseCollection keys = new BaseCollection();
                foreach (string key in _Configuration.KeyFields)
                {
                    keys.Add(key, this[key]);
                }
                return keys;
            }
        }

        /// <summary>
        /// Where that selects this object by its keys, with the table's name before each field.
        /// </summary>
        public string KeyWhereString => GetWhereKeys();

        /// <summary>
        /// Encrypted token of the object's name and its keys' where.
        /// </summary>
        public string GetObjectToken => ObjectToken.Generate(_Name, KeyWhereString);

        /// <summary>
        /// The row as read, as a DataSet whose first table holds it.
        /// </summary>
        public DataSet GetData
        {
            get
            {
                DataSet ds = new DataSet();
                DataTable dt = new DataTable(TableName);
                foreach (KeyValuePair<string, object> v in _Values)
                {
                    dt.Columns.Add(v.Key, v.Value == null || v.Value == DBNull.Value ? typeof(object) : v.Value.GetType());
                }
                DataRow row = dt.NewRow();
                foreach (KeyValuePair<string, object> v in _Values)
                {
                    row[v.Key] = v.Value ?? DBNull.Value;
                }
                dt.Rows.Add(row);
                ds.Tables.Add(dt);
                return ds;
            }
        }

        /// <summary>
        /// Value of a property. A property the object does not have raises an error; a property
        /// whose value is null in the row reads as DBNull.
        /// </summary>
        public object this[string PropertyName]
        {
            get
            {
                if (!_Values.ContainsKey(PropertyName))
                {
                    throw new LocalizedException("Property {0} not found in object {1}", PropertyName, _Name);
                }
                return _Values[PropertyName] ?? DBNull.Value;
            }
            set
            {
                _Values[PropertyName] = value ?? DBNull.Value;
            }
        }
        #endregion

        #region Security
        public bool CanView => _ConfToken.UserSecurity.CanViewObject(_Configuration, _Where, _DataManager);
        public bool CanViewCollection => _ConfToken.UserSecurity.CanViewCollection(_Name);
        public bool CanInsert => _Configuration.CanInsert && _ConfToken.UserSecurity.CanInsertObject(_Configuration, _Where, _DataManager);
        public bool CanUpdate => _Configuration.CanUpdate && !_IsNew && _ConfToken.UserSecurity.CanUpdateObject(_Configuration, _Where, _DataManager);
        public bool CanDelete => _Configuration.CanDelete && !_IsNew && _ConfToken.UserSecurity.CanDeleteObject(_Configuration, _Where, _DataManager);
        public bool CanPrint => _Configuration.CanPrint && _ConfToken.UserSecurity.CanPrintObject(_Configuration);
        #endregion

        #region Load
        /// <summary>
        /// Reads the row: the object's SQL with Where added. With no row the object is new and
        /// its properties take their default values.
        /// </summary>
        private void Load()
        {
            _Values.Clear();
            _IsNew = true;
            DataTable dt = null;
            if (!Util.IsBlank(_Where))
            {
                dt = _DataManager.DataTable(SQLUtilities.AddWhere(_Configuration.SQL, _Where, true));
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                _IsNew = false;
                foreach (DataColumn dc in dt.Columns)
                {
                    _Values[dc.ColumnName] = dt.Rows[0][dc];
                }
            }
            else
            {
                foreach (FieldSettings fld in _Configuration.Fields.Values)
                {
                    _Values[fld.FieldName] = DBNull.Value;
                }
            }
            // Properties that are not table fields (and, for a new object, every property with a
            // default) take the property's default value.
            foreach (ObjectProperty prop in _Configuration.Properties.Values)
            {
                if (!_Values.ContainsKey(prop.Name) || (_IsNew && !Util.IsBlank(prop.DefaultValue)))
                {
                    _Values[prop.Name] = Util.IsBlank(prop.DefaultValue) ? DBNull.Value : ParseDefaultValues(prop.DefaultValue);
                }
            }
        }

        /// <summary>
        /// Value of a property's configured default: the user's context variables and the
        /// object's values in place of their markers. (Column defaults of the database are left
        /// to the database: a new object's blank columns are not written.)
        /// </summary>
        public object ParseDefaultValues(string DefaultValue)
        {
            if (Util.IsBlank(DefaultValue))
                return DBNull.Value;
            string value = ParseString(DefaultValue, true);
            return Util.IsBlank(value) ? DBNull.Value : value;
        }

        public string Parsevalue(string Value)
        {
            object v = ParseDefaultValues(Value);
            return v == DBNull.Value ? "" : v.ToString();
        }

        /// <summary>
        /// Replaces the user's context variables ({{var}}) and the object's property values
        /// ({Property}) in a string.
        /// </summary>
        public string ParseString(string str, bool onlyIfNotBlank = false)
        {
            if (str == null)
                return null;
            string retVal = _ConfToken.UserSecurity.ParseDefaultVars(str);
            return Util.ParseString(retVal, _Values, onlyIfNotBlank);
        }
        #endregion

        #region Keys
        /// <summary>
        /// Where on the object's keys with their current values, each field preceded by the
        /// table's name.
        /// </summary>
        public string GetWhereKeys()
        {
            return GetWhere(eWhereType.Table);
        }

        private string GetWhere(eWhereType WhereType)
        {
            List<string> conds = new List<string>();
            foreach (string key in _Configuration.KeyFields)
            {
                string field = WhereType == eWhereType.ForNavigation ? "[" + TableName + "].[" + key + "]" : TableName + "." + key;
                FieldSettings fs = _Configuration.Fields.ContainsKey(key) ? _Configuration.Fields[key] : null;
                object value = this[key];
                if (Util.IsBlank(value))
                    conds.Add(field + " is null");
                else
                    conds.Add(field + "=" + SQLUtilities.FormatField(fs != null ? fs.FieldType : value.GetType(), value, _DataManager.Type));
            }
            return string.Join(" AND ", conds);
        }

        private DbParameter _Parameter(string Name, FieldSettings Field, object Value)
        {
            DbParameter p = _DataManager._connector.GetDbParameter(_DataManager.ParameterNamePrefix + Name, Field.DataTypeSQL, Field.Length);
            p.Value = Value ?? DBNull.Value;
            return p;
        }

        /// <summary>
        /// Where on the object's keys as parameters, for the statements this object writes.
        /// </summary>
        private string _KeyWhereParams(List<DbParameter> Params)
        {
            List<string> conds = new List<string>();
            int i = 0;
            foreach (string key in _Configuration.KeyFields)
            {
                FieldSettings fs = _Configuration.Fields[key];
                string pName = "k" + i++;
                Params.Add(_Parameter(pName, fs, this[key]));
                conds.Add(_DataManager.QuoteName(key) + "=" + _DataManager.ParameterNamePrefix + pName);
            }
            if (conds.Count == 0)
            {
                throw new LocalizedException("Object {0} has no keys", _Name);
            }
            return string.Join(" AND ", conds);
        }

        private string _QuotedTable(string aTableName)
        {
            string schema = _Configuration.Schema;
            return Util.IsBlank(schema) ? _DataManager.QuoteName(aTableName) : _DataManager.QuoteName(schema) + "." + _DataManager.QuoteName(aTableName);
        }

        /// <summary>
        /// The fields of aTableName that are written: neither identity nor calculated.
        /// </summary>
        private IEnumerable<FieldSettings> _WritableFields(string aTableName)
        {
            return _Configuration.Fields.Values.Where(f => f.TableName == aTableName && !f.Identity && !f.Calculated && _Values.ContainsKey(f.FieldName));
        }
        #endregion

        #region Write
        /// <summary>
        /// Inserts the row with the standard statement, or runs the stored procedure that
        /// UpdateType names with the values as its parameters.
        /// </summary>
        public bool InsertProcess(string aTableName, ObjectSettings.eUpdateType UpdateType = null, string StoredProcName = "")
        {
            try
            {
                _LastException = null;
                if (UpdateType is not null && UpdateType != ObjectSettings.eUpdateType.Standard)
                {
                    _ExecuteStored(Util.IsBlank(StoredProcName) ? _Configuration.InsertProcessName : StoredProcName, UpdateType);
                    _IsNew = false;
                    return true;
                }
                List<string> cols = new List<string>();
                List<string> vals = new List<string>();
                List<DbParameter> prms = new List<DbParameter>();
                int i = 0;
                foreach (FieldSettings fs in _WritableFields(aTableName))
                {
                    object value = _Values[fs.FieldName];
                    if (value == null || value == DBNull.Value)
                        continue;
                    string pName = "p" + i++;
                    cols.Add(_DataManager.QuoteName(fs.FieldName));
                    prms.Add(_Parameter(pName, fs, value));
                    vals.Add(_DataManager.ParameterNamePrefix + pName);
                }
                string sql = "INSERT INTO " + _QuotedTable(aTableName) + " (" + string.Join(",", cols) + ") VALUES (" + string.Join(",", vals) + ")";
                FieldSettings identity = _Configuration.Fields.Values.FirstOrDefault(f => f.TableName == aTableName && f.Identity);
                if (identity != null && _DataManager.Type == OBRIVIA.galriTia.eDBType.eDBType_MYSQL)
                {
                    // As MySqlConnector.InsertRowAndReturnIdentity does, the insert and
                    // LAST_INSERT_ID() go out as one batch on one connection; here with the
                    // values as parameters (the MySQL connector converts no in-sentence ones).
                    object id = _DataManager.GetValue(sql + ";SELECT LAST_INSERT_ID()", prms);
                    if (id == null || _DataManager.LastException != null)
                    {
                        throw _DataManager.LastException ?? new LocalizedException("Error inserting object {0}", _Name);
                    }
                    _Values[identity.FieldName] = Convert.ToInt32(id);
                }
                else if (identity != null)
                {
                    // The insert and the identity read go out through the connector
                    // (SCOPE_IDENTITY, the Oracle identity column); the values travel as
                    // DataManager's in-sentence parameters, which it turns into DbParameters.
                    string tokenSql = sql;
                    foreach (DbParameter p in prms.OrderByDescending(p => p.ParameterName.Length))
                    {
                        tokenSql = tokenSql.Replace(p.ParameterName, "{~@" + p.ParameterName.Substring(_DataManager.ParameterNamePrefix.Length) + "|" + ((int)p.DbType).ToString() + "|" + p.Size.ToString() + "|" + _TokenValue(p.Value) + "~}");
                    }
                    int id = _DataManager.InsertRowAndReturnIdentity(aTableName, _Configuration.Schema, tokenSql);
                    if (id < 0)
                    {
                        throw _DataManager.LastException ?? new LocalizedException("Error inserting object {0}", _Name);
                    }
                    _Values[identity.FieldName] = id;
                }
                else
                {
                    _Execute(sql, prms);
                }
                _IsNew = false;
                return true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// ExecuteSql keeps its error in LastException instead of throwing; here it is thrown.
        /// </summary>
        private void _Execute(string sql, List<DbParameter> prms)
        {
            _DataManager.ExecuteSql(sql, prms);
            if (_DataManager.LastException != null)
            {
                throw _DataManager.LastException;
            }
        }

        private static string _TokenValue(object Value)
        {
            if (Value is DateTime d)
                return d.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            if (Value is bool b)
                return b ? "1" : "0";
            return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool UpdateProcess(ObjectSettings.eUpdateType UpdateType = null, string StoredProcName = "")
        {
            try
            {
                _LastException = null;
                if (UpdateType is not null && UpdateType != ObjectSettings.eUpdateType.Standard)
                {
                    return _ExecuteStored(Util.IsBlank(StoredProcName) ? _Configuration.UpdateProcessName : StoredProcName, UpdateType);
                }
                List<string> sets = new List<string>();
                List<DbParameter> prms = new List<DbParameter>();
                int i = 0;
                foreach (FieldSettings fs in _WritableFields(TableName))
                {
                    if (fs.Key)
                        continue;
                    string pName = "p" + i++;
                    prms.Add(_Parameter(pName, fs, _Values[fs.FieldName]));
                    sets.Add(_DataManager.QuoteName(fs.FieldName) + "=" + _DataManager.ParameterNamePrefix + pName);
                }
                if (sets.Count == 0)
                    return true;
                string sql = "UPDATE " + _QuotedTable(TableName) + " SET " + string.Join(",", sets) + " WHERE " + _KeyWhereParams(prms);
                _Execute(sql, prms);
                return true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return false;
            }
        }

        public bool DeleteProcess(string aTableName, ObjectSettings.eUpdateType UpdateType = null, string StoredProcName = "")
        {
            try
            {
                _LastException = null;
                if (UpdateType is not null && UpdateType != ObjectSettings.eUpdateType.Standard)
                {
                    _ExecuteStored(Util.IsBlank(StoredProcName) ? _Configuration.DeleteProcessName : StoredProcName, UpdateType);
                    _IsNew = true;
                    return true;
                }
                List<DbParameter> prms = new List<DbParameter>();
                string sql = "DELETE FROM " + _QuotedTable(aTableName) + " WHERE " + _KeyWhereParams(prms);
                _Execute(sql, prms);
                _IsNew = true;
                return true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Runs a stored procedure with the object's values as its parameters: by name, or by
        /// position for an ERP stored procedure.
        /// </summary>
        private bool _ExecuteStored(string StoredName, ObjectSettings.eUpdateType UpdateType)
        {
            if (Util.IsBlank(StoredName))
                throw new LocalizedException("Object {0} has no stored procedure for this action", _Name);
            BaseCollection parameters = new BaseCollection(_Values);
            bool exists = true;
            bool ok = UpdateType == ObjectSettings.eUpdateType.ERPStoredProcedure
                ? _DataManager.ExecuteERPStored(StoredName, parameters, ref exists)
                : _DataManager.ExecuteStored(StoredName, parameters);
            if (!ok)
            {
                throw _DataManager.LastException ?? new LocalizedException("Error executing {0}", StoredName);
            }
            return true;
        }

        public bool Insert(bool doAudits = true, string lastProcessName = null, string lastAfterProcessName = null, bool checkSecurity = true)
        {
            return _Write(Data.eDBAction.INSERT, doAudits, lastProcessName, lastAfterProcessName, checkSecurity);
        }

        /// <summary>
        /// Writes the object: a new one (no row read) is inserted, an existing one updated.
        /// </summary>
        public bool Update(bool doAudits = true, string lastProcessName = null, string lastAfterProcessName = null, bool checkSecurity = true)
        {
            return _Write(_IsNew ? Data.eDBAction.INSERT : Data.eDBAction.UPDATE, doAudits, lastProcessName, lastAfterProcessName, checkSecurity);
        }

        public bool Delete(bool doAudits = true, string lastProcessName = null, string lastAfterProcessName = null, bool checkSecurity = true)
        {
            return _Write(Data.eDBAction.DELETE, doAudits, lastProcessName, lastAfterProcessName, checkSecurity);
        }

        /// <summary>
        /// The object's write: the user's right to it, the before process (or the part of the
        /// action's own process chain up to the action), the write itself by the object's update
        /// type, then the after process (or the rest of the chain). A process that answers with
        /// JSCode stops the write there; LastReturnvalues keeps its answer, and a new call with
        /// its LastProcessName (before) or LastAfterProcessName (after) goes on from it.
        /// </summary>
        private bool _Write(Data.eDBAction Action, bool doAudits, string lastProcessName, string lastAfterProcessName, bool checkSecurity)
        {
            _LastException = null;
            _LastReturnvalues = new ProcessManager.ProcessHelper { Success = true, ConfToken = _ConfToken };
            try
            {
                ObjectSettings.eUpdateType updateType;
                string processName, before, after;
                bool allowed;
                switch (Action)
                {
                    case Data.eDBAction.INSERT:
                        updateType = _Configuration.InsertType; processName = _Configuration.InsertProcessName;
                        before = _Configuration.BeforeInsert; after = _Configuration.AfterInsert;
                        allowed = !checkSecurity || CanInsert;
                        break;
                    case Data.eDBAction.UPDATE:
                        updateType = _Configuration.UpdateType; processName = _Configuration.UpdateProcessName;
                        before = _Configuration.BeforeUpdate; after = _Configuration.AfterUpdate;
                        allowed = !checkSecurity || CanUpdate;
                        break;
                    default:
                        updateType = _Configuration.DeleteType; processName = _Configuration.DeleteProcessName;
                        before = _Configuration.BeforeDelete; after = _Configuration.AfterDelete;
                        allowed = !checkSecurity || CanDelete;
                        break;
                }
                if (!allowed)
                {
                    throw new UnauthorizedAccessException(string.Format("Access denied to {0} {1}", Action.ToString().ToLower(), _Name));
                }
                if (updateType is null) updateType = ObjectSettings.eUpdateType.Standard;
                bool standard = updateType == ObjectSettings.eUpdateType.Standard || updateType == ObjectSettings.eUpdateType.ERPStoredProcedure;
                bool dllProcess = updateType == ObjectSettings.eUpdateType.DllProcess || updateType == ObjectSettings.eUpdateType.CSEmbedded;

                // Before
                if (Util.IsBlank(lastAfterProcessName))
                {
                    ProcessManager.ProcessHelper ph = null;
                    if (dllProcess && !Util.IsBlank(processName))
                    {
                        ProcessManager pm = new ProcessManager(processName, _ConfToken);
                        ph = pm.runProcessChainFromUntil(this, null, Util.IsBlank(lastProcessName) ? null : pm.getNextProcess(lastProcessName), processName);
                        if (ph.Success && Util.IsBlank(ph.JSCode))
                        {
                            // The object's own process is the write; the chain after it goes on
                            // from it.
                            ph = pm.run(this, true);
                            if (!Util.IsBlank(ph.JSCode)) ph.LastAfterProcessName = processName;
                        }
                    }
                    else if (standard && !Util.IsBlank(before))
                    {
                        ph = new ProcessManager(before, _ConfToken).runProcessChain(this, null, lastProcessName, true, true);
                    }
                    if (ph != null)
                    {
                        _LastReturnvalues = ph;
                        if (!ph.Success)
                        {
                            throw ph.LastException ?? new LocalizedException("Process {0} failed", processName ?? before);
                        }
                        if (!Util.IsBlank(ph.JSCode))
                        {
                            return true;
                        }
                    }

                    // The write itself; a DLL process did it above, and "nothing"
                    // writes nothing.
                    if (!dllProcess && updateType != ObjectSettings.eUpdateType.DoNothing)
                    {
                        bool ok;
                        switch (Action)
                        {
                            case Data.eDBAction.INSERT: ok = InsertProcess(TableName, updateType, processName); break;
                            case Data.eDBAction.UPDATE: ok = UpdateProcess(updateType, processName); break;
                            default: ok = DeleteProcess(TableName, updateType, processName); break;
                        }
                        if (!ok)
                        {
                            throw _LastException;
                        }
                    }
                }

                // After
                ProcessManager.ProcessHelper aph = null;
                if (dllProcess && !Util.IsBlank(processName))
                {
                    ProcessManager pm = new ProcessManager(processName, _ConfToken);
                    string next = pm.getNextProcess(Util.IsBlank(lastAfterProcessName) ? processName : lastAfterProcessName);
                    if (!Util.IsBlank(next))
                        aph = pm.runProcessChainFromUntil(this, null, next);
                }
                else if (standard && !Util.IsBlank(after))
                {
                    aph = new ProcessManager(after, _ConfToken).runProcessChain(this, null, lastAfterProcessName, true, true);
                }
                if (aph != null)
                {
                    _LastReturnvalues = aph;
                    if (!aph.Success)
                    {
                        throw aph.LastException ?? new LocalizedException("Process {0} failed", processName ?? after);
                    }
                    if (!Util.IsBlank(aph.JSCode))
                    {
                        // The write is done; the chain waits for the user from this process on.
                        _LastReturnvalues.LastAfterProcessName = aph.LastProcessName;
                        _LastReturnvalues.LastProcessName = null;
                    }
                }
                if (Action != Data.eDBAction.DELETE)
                {
                    _Reload();
                }
                // A configuration object's row reaches the running configuration of its object.
                if (_Values.ContainsKey("ObjectName"))
                {
                    _ConfToken.ObjectsConfiguration.Reload(_Name, Convert.ToString(_Values["ObjectName"]));
                }
                return true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                _LastReturnvalues.Success = false;
                _LastReturnvalues.LastException = ex;
                if (doAudits)
                {
                    Sentinel.logObjectErrors(ex, Sentinel.eErrorSeverity.Error, _Configuration.AuditableErrors, Action, _Name, _Where, _Configuration.ConnStringId, "", _ConfToken.UserSecurity.UserName, _ConfToken.UserSecurity.UserId);
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the row again by its keys, so calculated and default columns show what the
        /// database holds.
        /// </summary>
        private void _Reload()
        {
            BaseCollection written = new BaseCollection(_Values);
            bool isNew = _IsNew;
            try
            {
                if (_Configuration.KeyFields.Count > 0)
                {
                    _Where = GetWhereKeys();
                }
                Load();
            }
            catch (Exception)
            {
                // The write succeeded; the values kept are the ones written.
                _Values = written;
                _IsNew = isNew;
            }
        }

        /// <summary>
        /// Records that the user viewed the object, when the object is audited.
        /// </summary>
        public void LogView()
        {
            if (_Configuration.Auditable > 0)
            {
                ProcessManager.LogExternalAction(_ConfToken, DateTime.Now, DateTime.Now, "View", "", _Name, _Where);
            }
        }
        #endregion

        #region Properties and relations
        public ObjectPropertyCollection Properties()
        {
            return _Configuration.Properties;
        }

        /// <summary>
        /// The properties with their values, for the UI. With Properties null, all of the
        /// object's; with checkSecurity, only those the user may view.
        /// </summary>
        public BasicPropertyCollection BasicProperties(ObjectPropertyCollection Properties = null, bool checkSecurity = false)
        {
            BasicPropertyCollection ret = new BasicPropertyCollection();
            foreach (ObjectProperty p in (Properties ?? _Configuration.Properties).Values)
            {
                if (checkSecurity && !_ConfToken.UserSecurity.CanViewProperty(_Name, p.Name))
                    continue;
                BasicProperty bp = new BasicProperty
                {
                    Name = p.Name,
                    Value = _Values.ContainsKey(p.Name) ? _Values[p.Name] : null,
                    Label = p.Label,
                    PositionX = p.PositionX,
                    PositionY = p.PositionY,
                    Width = p.Width,
                    Height = p.Height,
                    WebComponent = p.WebComponent,
                    OfflineWebComponent = p.OfflineWebComponent,
                    IconClass = p.IconClass
                };
                if (bp.Value == DBNull.Value) bp.Value = null;
                bp.Text = bp.Value;
                ret.Add(p.Name, bp);
            }
            return ret;
        }

        /// <summary>
        /// The object's processes that the user may run; with a process name, only that one.
        /// </summary>
        public ObjectProcessCollection ProcessCollection(string ProcessName = null)
        {
            return ProcessCollection(_Configuration, _ConfToken, ProcessName);
        }

        internal static ObjectProcessCollection ProcessCollection(ObjectSettings Configuration, ConfToken ConfToken, string ProcessName)
        {
            ObjectProcessCollection ret = new ObjectProcessCollection();
            foreach (KeyValuePair<string, ObjectProcess> p in Configuration.ProcessCollection)
            {
                if ((ProcessName == null || string.Equals(p.Value.ProcessName, ProcessName, StringComparison.OrdinalIgnoreCase))
                    && ConfToken.UserSecurity.CanRunProcess(Configuration, p.Value.ProcessName))
                    ret.Add(p.Key, p.Value);
            }
            return ret;
        }

        /// <summary>
        /// The object's reports that the user may print; with a report name, only that one.
        /// </summary>
        public ObjectReportCollection Reports(string ReportName = null)
        {
            return Reports(_Configuration, _ConfToken, ReportName);
        }

        internal static ObjectReportCollection Reports(ObjectSettings Configuration, ConfToken ConfToken, string ReportName)
        {
            ObjectReportCollection ret = new ObjectReportCollection();
            foreach (KeyValuePair<string, ObjectReport> r in Configuration.ReportCollection)
            {
                if ((ReportName == null || string.Equals(r.Value.ReportName, ReportName, StringComparison.OrdinalIgnoreCase))
                    && ConfToken.UserSecurity.CanPrintReport(r.Value.ReportName))
                    ret.Add(r.Key, r.Value);
            }
            return ret;
        }

        /// <summary>
        /// The object's child collections, by collection name, each with the relation's where
        /// and defaults filled from this object's values.
        /// </summary>
        public ClassCollection<EntityCollection> RelatedObjects()
        {
            ClassCollection<EntityCollection> ret = new ClassCollection<EntityCollection>();
            foreach (ObjectRelationsSettings rel in _Configuration.RelatedObjects.Values)
            {
                ret[rel.ChildCollection] = _Related(rel);
            }
            return ret;
        }

        public EntityCollection RelatedObjects(string ChildCollection)
        {
            if (!_Configuration.RelatedObjects.ContainsKey(ChildCollection))
            {
                throw new LocalizedException("Object {0} has no related collection {1}", _Name, ChildCollection);
            }
            return _Related(_Configuration.RelatedObjects[ChildCollection]);
        }

        /// <summary>
        /// The related collections shown in the object's menu that the user may view, and whose
        /// SQLEnabled (if any) holds for this object.
        /// </summary>
        public ClassCollection<EntityCollection> RelatedMenuVisibleObjects()
        {
            ClassCollection<EntityCollection> ret = new ClassCollection<EntityCollection>();
            foreach (ObjectRelationsSettings rel in _Configuration.RelatedObjects.Values)
            {
                if (!rel.ShowInMenu || !_ConfToken.UserSecurity.CanViewCollection(rel.ChildCollection))
                    continue;
                if (!Util.IsBlank(rel.SQLEnabled))
                {
                    object enabled = _DataManager.GetValue(ParseString(rel.SQLEnabled));
                    if (!Util.IsBlank(enabled) && (enabled.ToString() == "0" || enabled.ToString().ToLower() == "false"))
                        continue;
                }
                ret[rel.ChildCollection] = _Related(rel);
            }
            return ret;
        }

        private EntityCollection _Related(ObjectRelationsSettings rel)
        {
            EntityCollection c = new EntityCollection(rel.ChildCollection, ParseString(rel.Relation ?? ""), _ConfToken);
            c._ParentDefaults = _ParseDefaults(rel.Defaults);
            return c;
        }

        /// <summary>
        /// Defaults are kept as a JSON list of Key/Value pairs with {Property} markers.
        /// </summary>
        internal BaseCollection _ParseDefaults(string Defaults)
        {
            BaseCollection ret = new BaseCollection();
            if (Util.IsBlank(Defaults))
                return ret;
            KeyValuePairs[] pairs = JsonConvert.DeserializeObject<KeyValuePairs[]>(ParseString(Defaults));
            if (pairs != null)
            {
                foreach (KeyValuePairs kv in pairs)
                {
                    ret[kv.Key] = kv.Value;
                }
            }
            return ret;
        }
        #endregion

        #region Views
        /// <summary>
        /// Rows of one of the object's data views: its SQL with this object's values and the
        /// user's variables in place, limited to this object (unless the view has NoFilter) by
        /// the view's properties mapped to the object's keys, and by where and manualFilter.
        /// </summary>
        public DataTable GetDataView(string ViewName, int off = 0, int lim = 0, string where = "", string order = "", string ConnStringId = "", string manualFilter = null, KeyValuePairs[] Defaults = null, bool retrieveCount = false)
        {
            string sql = buildSQLViewSentence(ViewName, where, order, manualFilter, Defaults);
            DataManager dm = _ViewDataManager(ViewName, ConnStringId);
            DataTable dt = dm.DataTable(sql, off, lim);
            if (retrieveCount && dt != null)
            {
                dt.ExtendedProperties["Count"] = dm.RecordCount(SQLUtilities.RemoveOrderBy(sql));
            }
            return dt;
        }

        public int GetDataViewCount(string ViewName, string where = "")
        {
            return _ViewDataManager(ViewName, "").RecordCount(SQLUtilities.RemoveOrderBy(buildSQLViewSentence(ViewName, where, "", null, null)));
        }

        /// <summary>
        /// Column names of a data view, one BaseCollection per column with the name under
        /// KeyName.
        /// </summary>
        public List<BaseCollection> GetViewColumnsNames(string ViewName, string KeyName)
        {
            List<BaseCollection> ret = new List<BaseCollection>();
            DataTable dt = _ViewDataManager(ViewName, "").DataTable(buildSQLViewSentence(ViewName, "1=0", "", null, null));
            foreach (DataColumn dc in dt.Columns)
            {
                ret.Add(new BaseCollection { { KeyName, dc.ColumnName } });
            }
            return ret;
        }

        internal ObjectDataViewSettings _View(string ViewName)
        {
            if (!_Configuration.DataViews.ContainsKey(ViewName))
            {
                throw new LocalizedException("View {0} not found in object {1}", ViewName, _Name);
            }
            return _Configuration.DataViews[ViewName];
        }

        internal DataManager _ViewDataManager(string ViewName, string ConnStringId)
        {
            string cnn = !Util.IsBlank(ConnStringId) ? ConnStringId : _View(ViewName).ConnStringId;
            if (Util.IsBlank(cnn) || cnn == _Configuration.ConnStringId)
                return _DataManager;
            return new DataManager(_ConfToken.UserSecurity.ConnectionStrings[cnn]);
        }

        private string buildSQLViewSentence(string ViewName, string where, string order = "", string manualFilter = null, KeyValuePairs[] Defaults = null)
        {
            ObjectDataViewSettings view = _View(ViewName);
            string sql = ParseString(view.SQL);
            if (Defaults != null)
                sql = _ConfToken.UserSecurity.ParseKeyPairsValues(sql, Defaults);
            if (!view.NoFilter)
            {
                foreach (ViewProperty vp in view.Properties.Values)
                {
                    if (_Configuration.KeyFields.Contains(vp.ObjectPropertyName))
                    {
                        FieldSettings fs = _Configuration.Fields[vp.ObjectPropertyName];
                        sql = SQLUtilities.AddWhere(sql, vp.PropertyName + "=" + SQLUtilities.FormatField(fs.FieldType, this[vp.ObjectPropertyName], _DataManager.Type), true);
                    }
                }
            }
            if (!Util.IsBlank(where))
                sql = SQLUtilities.AddWhere(sql, where, true);
            if (!Util.IsBlank(manualFilter))
                sql = SQLUtilities.AddWhere(sql, manualFilter, true);
            string orderBy = !Util.IsBlank(order) ? order : view.OrderBy;
            if (!Util.IsBlank(orderBy))
                sql = SQLUtilities.addOrderBy(sql, orderBy);
            return sql;
        }
        #endregion

        #region Templates and toolbars
        /// <summary>
        /// The object's templates of a type (edit, view, list...).
        /// </summary>
        public TemplatesCollection GetTemplateList(string TemplateType)
        {
            return TemplateList(_Configuration, _ConfToken, TemplateType);
        }

        internal static TemplatesCollection TemplateList(ObjectSettings Configuration, ConfToken ConfToken, string TemplateType)
        {
            TemplatesCollection ret = new TemplatesCollection();
            foreach (Template t in Configuration.Templates.Values)
            {
                if (string.Equals(t.TemplateType, TemplateType, StringComparison.OrdinalIgnoreCase) && ConfToken.UserSecurity.CanViewTemplate(t.Id))
                    ret.Add(t);
            }
            return ret;
        }

        /// <summary>
        /// Id and description of the object's templates of a type.
        /// </summary>
        public BaseCollection GetBasicTemplateList(string TemplateType)
        {
            return BasicTemplateList(GetTemplateList(TemplateType));
        }

        internal static BaseCollection BasicTemplateList(TemplatesCollection Templates)
        {
            BaseCollection ret = new BaseCollection();
            foreach (Template t in Templates.Values)
            {
                ret[t.Id] = t.Description;
            }
            return ret;
        }

        /// <summary>
        /// A template of the object with this object's data in it.
        /// </summary>
        public Template GetTemplate(string TemplateId, KeyValuePairs[] Defaults = null)
        {
            if (!_Configuration.Templates.ContainsKey(TemplateId))
            {
                throw new LocalizedException("Template {0} not found in object {1}", TemplateId, _Name);
            }
            return _WithData(_Configuration.Templates[TemplateId], Defaults);
        }

        /// <summary>
        /// The object's template of a type marked default (else the first of the type); with
        /// none of the type, the generated default template.
        /// </summary>
        public Template GetTemplateType(string TemplateType, KeyValuePairs[] Defaults = null)
        {
            Template t = _DefaultOfType(GetTemplateList(TemplateType), TemplateType);
            return t == null ? _WithData(_GeneratedTemplate(TemplateType), Defaults) : _WithData(t, Defaults);
        }

        /// <summary>
        /// The generated template of a type ("defedit", "defview"): no markup of its own, every
        /// property the user may view in Data.
        /// </summary>
        public Template GetDefaultTemplate(string TemplateType)
        {
            return _WithData(_GeneratedTemplate(TemplateType), null);
        }

        private Template _GeneratedTemplate(string TemplateType)
        {
            return new Template { Id = "def" + TemplateType, ObjectName = _Name, TemplateType = TemplateType, IsDefault = true, Description = Description };
        }

        internal static Template _DefaultOfType(TemplatesCollection list, string TemplateType)
        {
            return list.Values.FirstOrDefault(x => x.IsDefault) ?? list.Values.FirstOrDefault();
        }

        private Template _WithData(Template source, KeyValuePairs[] Defaults)
        {
            Template t = source.Clone();
            if (_IsNew && Defaults != null)
            {
                foreach (KeyValuePairs kv in Defaults)
                {
                    if (_Values.ContainsKey(kv.Key))
                        _Values[kv.Key] = kv.Value;
                }
            }
            t.Data = BasicProperties(null, true);
            return t;
        }

        /// <summary>
        /// A copy of a toolbar for this object: each button aimed at this object, and disabled
        /// where its SQLEnabled, with this object's values in place, does not hold.
        /// </summary>
        public ModuleToolbar GetToolBar(ModuleToolbar Toolbar, KeyValuePairs[] Defaults = null)
        {
            return ToolBar(this, () => _IsNew ? "" : GetWhereKeys(), _Configuration.ConnStringId, Toolbar, Defaults);
        }

        /// <summary>
        /// A copy of a toolbar for an object or a collection: a button with no object of its own is
        /// aimed at the entity (its where is only worked out for such a button), and a button with
        /// an SQLEnabled is disabled where that SQL, with the entity's values in place, does not hold.
        /// </summary>
        internal static ModuleToolbar ToolBar(IEntity Entity, Func<string> Where, string ConnStringId, ModuleToolbar Toolbar, KeyValuePairs[] Defaults)
        {
            ModuleToolbar ret = new ModuleToolbar();
            if (Toolbar == null)
                return ret;
            foreach (ToolBarButton b in Toolbar.Values)
            {
                ToolBarButton nb = JsonConvert.DeserializeObject<ToolBarButton>(JsonConvert.SerializeObject(b));
                if (Util.IsBlank(nb.ObjectName))
                {
                    nb.ObjectName = Entity.Name;
                    nb.ObjectWhere = Where();
                }
                if (!Util.IsBlank(nb.SQLEnabled))
                {
                    nb.SQLEnabled = Entity.ParseString(nb.SQLEnabled);
                    if (Util.IsBlank(nb.ConnStringId))
                        nb.ConnStringId = ConnStringId;
                    nb.Disabled = nb.Disabled || ModuleToolbar._checkToolbarButtonSqlDisable(nb, Entity.ConfToken.UserSecurity, Defaults);
                }
                ret.Add(nb);
            }
            return ret;
        }
        #endregion

        #region Navigation and reports
        /// <summary>
        /// Navigation node that opens one of the object's screens.
        /// </summary>
        public NavigationNode NavigationNode(eNodeType NodeType, KeyValuePairs[] Defaults = null)
        {
            return new NavigationNode
            {
                NodeId = _Name + "-" + NodeType.ToString(),
                Title = Description,
                Descrip = Description,
                IconClass = _Configuration.IconClass,
                Type = NodeType,
                ObjectName = _Name,
                ObjectWhere = _IsNew ? _Where : GetWhereKeys(),
                Defaults = Defaults == null ? "" : JsonConvert.SerializeObject(Defaults),
                HelpId = _Configuration.HelpId
            };
        }

        /// <summary>
        /// Settings of a report of the object, for the report service, filtered to this object.
        /// </summary>
        public OBRIVIA.priveNix.JSONCrystalReportDocument GetCrystalReportDocument(string ReportName, string Filter, OBRIVIA.priveNix.ReportMode.eReportModes ReportMode, List<KeyValuePairs> Params = null)
        {
            return _ReportDocument(this, ReportName, Util.IsBlank(Filter) ? GetWhereKeys() : Filter, ReportMode, Params);
        }

        /// <summary>
        /// A report of the object, filtered to this object, as the report service renders it.
        /// ConnStringId names the user connection the report reads; blank, or a name the user has
        /// no connection for, leaves the object's own.
        /// </summary>
        public System.IO.Stream GetCrystalReportDocumentStream(string ReportName, string ConnStringId, OBRIVIA.priveNix.ReportMode.eReportModes ReportMode)
        {
            OBRIVIA.priveNix.JSONCrystalReportDocument document = GetCrystalReportDocument(ReportName, GetWhereKeys(), ReportMode);
            if (!Util.IsBlank(ConnStringId) && _ConfToken.UserSecurity.ConnectionStrings.Contains(ConnStringId))
            {
                document.ConnString = _ConfToken.UserSecurity.ConnectionStrings[ConnStringId].ConnString;
            }
            return OBRIVIA.UI.Report.GetReportStream(document);
        }

        internal static OBRIVIA.priveNix.JSONCrystalReportDocument _ReportDocument(IEntity Entity, string ReportName, string Filter, OBRIVIA.priveNix.ReportMode.eReportModes ReportMode, List<KeyValuePairs> Params)
        {
            if (!Entity.ConfToken.UserSecurity.CanPrintReport(ReportName))
            {
                throw new UnauthorizedAccessException("Access denied to report " + ReportName);
            }
            ReportSettings report = new ReportSettings(ReportName);
            UserConnection cnn = Entity.ConfToken.UserSecurity.ConnectionStrings[Entity.Configuration.ConnStringId];
            return new OBRIVIA.priveNix.JSONCrystalReportDocument
            {
                ReportPath = report.ReportPath,
                ConnString = cnn.ConnString,
                ReportMode = ReportMode,
                ReportParams = Params ?? new List<KeyValuePairs>(),
                ObjectTableName = Entity.Configuration.TableName,
                ObjSQLFilter = report.NoFilter ? "" : Filter,
                FilterReportReplacingSentence = report.FilterReportReplacingSentence,
                KeyCollection = Entity.Configuration.KeyFields,
                UseTLS1_2 = report.UseTLS1_2,
                ReportDescrip = report.ReportDescrip
            };
        }
        #endregion
    }
}
