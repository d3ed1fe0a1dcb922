/*
 * Wraps one registered database table so callers can read, page, filter, insert, update and delete
 * its rows under one user's permissions. The constructor reads the table's connection string id
 * from the Master_Tables catalog. The column schema is loaded lazily the first time a
 * schema-dependent property is read, and then cached in _TableFields. Write methods build SQL text
 * from MasterTableProperties collections of name/value pairs, formatting each value by the
 * column's recorded data type. Each write then re-reads the affected row through GetData, so
 * callers get back what the database stored.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace OBRIVIA.Environment
{
    /// <summary>
    /// An instance stays bound to one table name and one user's security settings. Schema state is
    /// filled by _loadSchema, and _SchemaLoaded is set only once that whole load succeeds, so a
    /// load that throws leaves the flag false and the next access calls _loadSchema again.
    /// </summary>
    public class MasterTable
    {
        private string _TableName;
        private string _ConnStringId;
        /// <summary>
        /// Checked by every lazy property below before it returns cached schema data.
        /// </summary>
        private bool _SchemaLoaded;
        private UserSecurityConfig _UserSecurity;
        private MasterTableFields _TableFields = new MasterTableFields();
        /// <summary>
        /// _hasIdentity and _IdentityKeyName are set only when a primary-key column is
        /// auto-increment. Insert uses them to choose between reading SCOPE_IDENTITY() and
        /// re-reading by the key values the caller supplied.
        /// </summary>
        private bool _hasIdentity;
        private string _IdentityKeyName;

        /// <summary>
        /// Builds a new settings object on each read, but passes the cached _TableFields reference
        /// rather than a copy, so every settings instance shares the same field objects.
        /// </summary>
        public MasterTableSettings GetSettings
        {
            get
            {
                if (!_SchemaLoaded)
                {
                    _loadSchema();
                }
                return new MasterTableSettings(_TableName, _TableFields, _UserSecurity);
            }
        }
        /// <summary>
        /// Returns the cached collection itself, so changes a caller makes to these fields also
        /// affect how later inserts and updates look up and format columns.
        /// </summary>
        public MasterTableFields GetSchema
        {
            get
            {
                if (!_SchemaLoaded)
                {
                    _loadSchema();
                }
                return _TableFields;
            }
        }
        /// <summary>
        /// Used by the SQL builders and by Insert and Update so that name lookups trigger the
        /// schema load even if no public property was read first.
        /// </summary>
        private MasterTableFields TableFields
        {
            get
            {
                if (!_SchemaLoaded)
                {
                    _loadSchema();
                }
                return _TableFields;
            }
        }
        private bool HasIdentityKey
        {
            get
            {
                if (!_SchemaLoaded)
                {
                    _loadSchema();
                }
                return _hasIdentity;
            }
        }
        private string IdentityKeyName
        {
            get
            {
                if (!_SchemaLoaded)
                {
                    _loadSchema();
                }
                return _IdentityKeyName;
            }
        }

        /// <summary>
        /// Holds one column's metadata as read from the ADO.NET schema. DataType stores the .NET
        /// type's full name, which the builders turn back into a Type with Type.GetType before
        /// formatting values.
        /// </summary>
        [Serializable]
        public class MasterTableField
        {
            public bool IsKeyField;
            public string ColumnName;
            public string ColumnDescrip;
            public bool AutoIncrement;
            public string DataType;
            public object DefaultValue;
            /// <summary>
            /// -1 is also DataColumn's value for "no limit", and the constructor always overwrites
            /// it from the column.
            /// </summary>
            public int MaxLength = -1;
            public bool ReadOnly;
            /// <summary>
            /// Holds one dictionary per row of the column's lookup query, keyed by that query's
            /// column names. It stays empty when Master_Tables_Properties has no entry for the
            /// column.
            /// </summary>
            public List<Dictionary<string, object>> ListValues = new List<Dictionary<string, object>>();

            public MasterTableField(DataColumn dc)
            {
                try
                {
                    ColumnName = dc.ColumnName;
                    AutoIncrement = dc.AutoIncrement;
                    DataType = dc.DataType.ToString();
                    DefaultValue = dc.DefaultValue;
                    MaxLength = dc.MaxLength;
                    ReadOnly = dc.ReadOnly;
                    // Starts as the column name; _loadSchema replaces it with the MS_Description
                    // extended property when one exists.
                    ColumnDescrip = dc.ColumnName;
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error creating New Master Table derived from DataColumn", LocalizedException.SeverityTypes.Critical);
                }
            }
        }

        /// <summary>
        /// _loadSchema keys entries by column name, and every builder indexes this collection by
        /// MasterTableProperty.name.
        /// </summary>
        [Serializable]
        public class MasterTableFields : ClassCollection<MasterTableField>
        {
            public MasterTableFields() { }
        }


        /// <summary>
        /// A name/value pair from the caller. name must match a key in TableFields, because Insert,
        /// Update and every builder look it up there.
        /// </summary>
        [Serializable]
        public class MasterTableProperty
        {
            public string name;
            public object Value;

            public MasterTableProperty()
            {
            }
        }
        /// <summary>
        /// Update relies on entries being keyed by column name when it calls ContainsKey and the
        /// indexer on values.
        /// </summary>
        [Serializable]
        public class MasterTableProperties : ClassCollection<MasterTableProperty>
        {
            public MasterTableProperties()
            {
            }
        }
        /// <summary>
        /// Permission flags start as true and are overwritten only when the table appears in the
        /// user's MasterTablesSecurity, so a table with no entry there is reported as fully
        /// permitted.
        /// </summary>
        [Serializable]
        public class MasterTableSettings
        {
            public MasterTableFields TableFields;
            public bool canInsert = true;
            public bool canUpdate = true;
            public bool canDelete = true;
            public bool canPrint = true;
            public MasterTableSettings(string TableName, MasterTableFields aTableFields, UserSecurityConfig userSec)
            {
                TableFields = aTableFields;
                if (userSec.MasterTablesSecurity.Contains(TableName))
                {
                    canInsert = userSec.CanInsertMasterTable(TableName);
                    canUpdate = userSec.CanEditMasterTable(TableName);
                    canDelete = userSec.CanDeleteMasterTable(TableName);
                    canPrint = userSec.CanPrintMasterTable(TableName);
                }
            }
        }
        /// <summary>
        /// Resolves the connection string id right away, so constructing an instance queries the
        /// configuration database and throws a LocalizedException if that lookup fails.
        /// </summary>
        public MasterTable(string TableName, UserSecurityConfig UserSecurity)
        {
            _UserSecurity = UserSecurity;
            _TableName = TableName;
            _ConnStringId = GetConnStringId();
        }

        /// <summary>
        /// Reads ConnStringId from Master_Tables over the configuration connection held in the
        /// user's settings. Single quotes in the table name are doubled for the string literal,
        /// e.g. O'Hara becomes 'O''Hara'.
        /// </summary>
        public string GetConnStringId()
        {
            DataManager DM = new DataManager(_UserSecurity.ConnectionStrings.ConfConnString, _UserSecurity.ConnectionStrings.ConfConnDbType);
            try
            {
                return DM.GetValue($"select ConnStringId from Master_Tables where TableName='{_TableName?.Replace("'", "''")}'").ToString();
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting connection string for Master Table {0} ", _TableName);
            }
            finally
            {
                DM.Close();
            }
        }

        /// <summary>
        /// Each read and write path checks its own permission and also refuses non-designers any
        /// table whose name contains Master_Tables. This is a substring match, so
        /// Master_Tables_Properties is blocked as well.
        /// </summary>
        public List<BaseCollection> GetData()
        {
            if (!_UserSecurity.CanViewMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to load Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                DataTable tblData = DM.DataTable("select * from " + _TableName);
                // OriginId is removed from results, just as _loadSchema leaves it out of
                // TableFields, so returned rows and the schema list the same columns.
                if (tblData.Columns.Contains("OriginId")) tblData.Columns.Remove("OriginId");
                return SQLUtilities.DataTableToList(tblData);
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error GetData from Master Table {0} ", _TableName);
            }
            finally
            {
                DM.Close();
            }

        }
        /// <summary>
        /// Applies the same checks and OriginId removal as GetData(), and passes StartPage and
        /// PageSize through to DataManager.DataTable for paging.
        /// </summary>
        public List<BaseCollection> GetData(int StartPage, int PageSize)
        {
            if (!_UserSecurity.CanViewMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to load Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                DataTable tblData = DM.DataTable("select * from " + _TableName, StartPage, PageSize);
                if (tblData.Columns.Contains("OriginId")) tblData.Columns.Remove("OriginId");
                return SQLUtilities.DataTableToList(tblData);
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error GetData from Master Table {0} ", _TableName);
            }
            finally
            {
                DM.Close();
            }
        }
        /// <summary>
        /// Where is raw SQL text that SQLUtilities.AddWhere combines with the select. Insert and
        /// Update call this overload to re-read the affected row, using either an identity filter
        /// or _buildWhereFields output.
        /// </summary>
        public List<BaseCollection> GetData(string Where)
        {
            if (!_UserSecurity.CanViewMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to load Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                DataTable tblData = DM.DataTable(SQLUtilities.AddWhere("select * from " + _TableName, Where, true));
                if (tblData.Columns.Contains("OriginId")) tblData.Columns.Remove("OriginId");
                return SQLUtilities.DataTableToList(tblData);
            }
            catch (Exception)
            {
                throw new LocalizedException("Error GetData from Master Table {0} where:{1} ", _TableName, Where);
            }
            finally
            {
                DM.Close();
            }
        }
        /// <summary>
        /// Returns true or throws. returnRow receives the row as re-read from the database after
        /// the insert.
        /// </summary>
        public bool Insert(MasterTableProperties values, ref BaseCollection returnRow)
        {
            if (!_UserSecurity.CanInsertMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to Insert into Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                string Values = _buildInsertSentence(values);
                string Insert = $"Insert into {_TableName} {Values} ";
                // Reading HasIdentityKey loads the schema if needed. For identity tables, the
                // insert and a SCOPE_IDENTITY() select are sent as one batch, so the generated key
                // is read in the same scope.
                if (HasIdentityKey)
                {
                    object newKey;
                    using (var DRT = DM.DataReader(Insert + System.Environment.NewLine + "Select SCOPE_IDENTITY()"))
                    {
                        // A null reader is treated as a failed batch and reported with
                        // DM.LastException's message.
                        if (DRT == null)
                        {
                            throw new LocalizedException("Could not Insert into Master Table {0} {1}. SQL:{2} ", _TableName, DM.LastException.Message, Insert);
                        }
                        if (DRT.Read()) { newKey = DRT[0]; DRT.Close(); }
                        else
                        {
                            throw new LocalizedException("Could not read from Master Table {0} {1}. SQL:{2} ", _TableName, DM.LastException.Message, Insert);
                        }
                    }
                    // Filters by the identity column with the raw key. For example,
                    // IdentityKeyName Id and new key 42 give Id=42; [0] takes the first returned
                    // row.
                    returnRow = GetData($"{IdentityKeyName}={newKey}")[0];
                }
                else
                {
                    // Without an identity, a zero or negative affected-row count counts as a
                    // failure.
                    if (DM.ExecuteSql(Insert) <= 0)
                    {
                        throw new LocalizedException("Could not Insert into Master Table {0} {1}. SQL:{2} ", _TableName, DM.LastException.Message, Insert);
                    }
                    // Keeps only the supplied values whose columns are primary-key fields and uses
                    // them to re-read the new row. Each prop.name is looked up in TableFields, so
                    // every supplied name must be a real column.
                    MasterTableProperties keys = new MasterTableProperties();
                    foreach (MasterTableProperty prop in values.Values)
                    {
                        if (TableFields[prop.name].IsKeyField)
                        {
                            keys.Add(prop.name, prop);
                        }
                    }
                    returnRow = GetData(_buildWhereFields(keys))[0];
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure above, including the LocalizedExceptions thrown inside the try, is
                // wrapped once more with the table name.
                throw new LocalizedException(ex, "Could not Insert into  Master Table {0} ", _TableName);
            }
            finally
            {
                DM.Close();
            }
        }
        /// <summary>
        /// keys identify the row as it was before the update, and values carry the new contents.
        /// Because the two collections are separate, a key column can itself be changed.
        /// </summary>
        public bool Update(MasterTableProperties keys, MasterTableProperties values, ref BaseCollection returnRow)
        {
            if (!_UserSecurity.CanEditMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to Update in Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                string UpdateFields = _buildUpdateFields(values);
                string WhereFields = _buildWhereFields(keys);
                string Update = $"Update {_TableName} set {UpdateFields} where {WhereFields}";
                if (DM.ExecuteSql(Update) <= 0)
                {
                    throw new LocalizedException("Could not update Master Table {0} {1}. SQL:{2} ", _TableName, DM.LastException.Message, Update);
                }
                // Builds the key set for re-reading the row. A writable key column that also
                // appears in values takes the new value; otherwise the old key value is kept. For
                // example, keys Code='A' and values Code='B' re-read with Code='B', but a
                // read-only Code keeps 'A', because _buildUpdateFields left it out of the SET
                // list.
                MasterTableProperties ret = new MasterTableProperties();
                foreach (MasterTableProperty key in keys.Values)
                {
                    MasterTableField mtf = TableFields[key.name];
                    MasterTableProperty newProp = new MasterTableProperty();
                    newProp.name = key.name;
                    if (mtf.ReadOnly == false)
                    {
                        if (values.ContainsKey(key.name))
                        {
                            newProp.Value = values[key.name].Value;
                        }
                        else
                        {
                            newProp.Value = key.Value;
                        }
                    }
                    else
                    {
                        newProp.Value = key.Value;
                    }
                    ret.Add(key.name, newProp);
                }
                returnRow = GetData(_buildWhereFields(ret))[0];
                return true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could not Update  Master Table {0}.", _TableName);
            }
            finally
            {
                DM.Close();
            }
        }
        /// <summary>
        /// A non-positive row count fails only when DM.LastException is not blank, so deleting a
        /// row that matches nothing still returns true.
        /// </summary>
        public bool Delete(MasterTableProperties keys)
        {
            if (!_UserSecurity.CanDeleteMasterTable(_TableName) || (!_UserSecurity.IsDesigner && _TableName.Contains("Master_Tables")))
            {
                throw new LocalizedException("No credentials to delete Master Table {0}", _TableName);
            }
            DataManager DM = new DataManager(_ConnStringId);
            try
            {
                string WhereFields = _buildWhereFields(keys);
                string Delete = $"delete from {_TableName} where {WhereFields}";
                if (DM.ExecuteSql(Delete) <= 0 && !Util.IsBlank(DM.LastException))
                {
                    throw new LocalizedException("Could not delete from Master Table {0} {1}. SQL:{2} ", _TableName, DM.LastException.Message, Delete);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Could not delete from Master Table {0} ", _TableName);
            }
            finally
            {
                DM.Close();
            }
        }
        /// <summary>
        /// Fills _TableFields, the identity flags and descriptions once per instance. The where 1=0
        /// select returns no rows, and with FillSchema set, the table's column metadata and
        /// PrimaryKey are what the loop reads.
        /// </summary>
        private void _loadSchema()
        {
            DataManager DM = new DataManager(_ConnStringId);
            DM.FillSchema = true;
            try
            {

                DataTable tblSchema = DM.DataTable("select * from " + _TableName + " where 1=0");
                // Reads column descriptions from the MS_Description extended property. A null
                // result leaves every description equal to its column name.
                DataTable PropertiesValues = DM.DataTableColumnsExtendedProperties(_TableName, "MS_Description");
                foreach (DataColumn dc in tblSchema.Columns)
                {
                    MasterTableField mf = new MasterTableField(dc);
                    // A primary-key column that auto-increments becomes the identity key; if more
                    // than one did, the last one seen would win.
                    if (tblSchema.PrimaryKey.Contains(dc))
                    {
                        mf.IsKeyField = true;
                        if (dc.AutoIncrement)
                        {
                            _hasIdentity = true;
                            _IdentityKeyName = dc.ColumnName;
                        }
                    }
                    // OriginId gets no TableFields entry and no lookup list, which matches its
                    // removal in GetData.
                    if (dc.ColumnName != "OriginId")
                    {
                        // Runs one configuration query per column, plus that column's list query
                        // when one is defined, so loading cost grows with the column count.
                        _LoadListValues(mf);
                        _TableFields.Add(dc.ColumnName, mf);
                    }
                }
                if (PropertiesValues != null)
                {
                    foreach (DataRow property in PropertiesValues.Rows)
                    {
                        _TableFields[property["ColumnName"].ToString()].ColumnDescrip = property["ExtendedProperty"].ToString();
                    }
                }
                // Set last, so only a complete load stops later accesses from reloading.
                _SchemaLoaded = true;

            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading Master Table {0} Schema", _TableName);
            }
            finally
            {
                DM.Close();
            }
            return;
        }
        /// <summary>
        /// Joins one term per key with " and ". Each term is the column name wrapped in the
        /// connection's OpenQuote and CloseQuote, then " = " and the value as formatted by
        /// FormatField for the column's type with the eDBType_SQLSERVER setting. An empty keys
        /// collection yields an empty string.
        /// </summary>
        private string _buildWhereFields(MasterTableProperties keys)
        {
            System.Text.StringBuilder ret = new StringBuilder();
            MasterTableField mfd;
            DataManager DM = new DataManager(_ConnStringId);
            foreach (MasterTableProperty prop in keys.Values)
            {
                if (ret.ToString() != "")
                {
                    ret.Append(" and ");
                }
                mfd = TableFields[prop.name];
                ret.Append(string.Format(DM.OpenQuote + "{0}" + DM.CloseQuote + " = {1}", prop.name, SQLUtilities.FormatField(Type.GetType(mfd.DataType), prop.Value, galriTia.eDBType.eDBType_SQLSERVER, true, true)));
            }
            DM.Close();
            return ret.ToString();
        }
        /// <summary>
        /// Read-only columns are dropped, and commas go only between emitted terms, so supplying
        /// only read-only columns yields an empty SET list.
        /// </summary>
        private string _buildUpdateFields(MasterTableProperties values)
        {
            System.Text.StringBuilder ret = new StringBuilder();
            MasterTableField mfd;
            DataManager DM = new DataManager(_ConnStringId);
            foreach (MasterTableProperty prop in values.Values)
            {
                mfd = TableFields[prop.name];
                if (mfd.ReadOnly == false)
                {
                    if (!Util.IsBlank(ret.ToString()))
                    {
                        ret.Append(",");
                    }
                    ret.Append(string.Format(DM.OpenQuote + "{0}" + DM.CloseQuote + " = {1}", prop.name, SQLUtilities.FormatField(Type.GetType(mfd.DataType), prop.Value, galriTia.eDBType.eDBType_SQLSERVER, true, true)));
                }
            }
            DM.Close();
            return ret.ToString();
        }
        /// <summary>
        /// Entries whose Value is null are left out of both lists, so the database supplies those
        /// columns. For example, {Name='A', Note=null} gives (quoted Name) Values(formatted 'A').
        /// The DataManager is only used here for its quote characters.
        /// </summary>
        private string _buildInsertSentence(MasterTableProperties values)
        {
            StringBuilder sqlFields = new StringBuilder();
            StringBuilder sqlValues = new StringBuilder();
            MasterTableField mfd;
            DataManager DM = new DataManager(_ConnStringId);
            foreach (MasterTableProperty prop in values.Values)
            {
                if (prop.Value != null)
                {
                    mfd = TableFields[prop.name];
                    if (sqlFields.ToString().Length > 0)
                    { sqlFields.Append(","); }

                    if (sqlValues.ToString().Length > 0)
                    { sqlValues.Append(","); }

                    sqlFields.Append(string.Format(DM.OpenQuote + "{0}" + DM.CloseQuote, prop.name));
                    sqlValues.Append(string.Format("{1}", prop.name, SQLUtilities.FormatField(Type.GetType(mfd.DataType), prop.Value, galriTia.eDBType.eDBType_SQLSERVER, true, true)));
                }
            }
            DM.Close();
            return $"({sqlFields.ToString()}) Values({sqlValues.ToString()})";
        }
        /// <summary>
        /// Takes the first lookup definition for this table and column from
        /// Master_Tables_Properties, runs its SqlSentence on the definition's own connection after
        /// _UserSecurity.ParseDefaultVars processes it, and stores each result row as a dictionary
        /// in mf.ListValues.
        /// </summary>
        private void _LoadListValues(MasterTableField mf)
        {
            DataManager DM = new DataManager("ConfConnectionString");
            try
            {
                DataTable tbl = DM.DataTable($"select Top 1 [SqlSentence],[ConnStringId] from Master_Tables_Properties where TableName='{_TableName?.Replace("'", "''")}' and FieldName='{mf.ColumnName?.Replace("'", "''")}'");
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    // The configuration DataManager is closed and replaced, so the single finally
                    // block closes the list connection instead.
                    DataManager listDM = new DataManager(tbl.Rows[0]["ConnStringID"].ToString());
                    DM.Close();
                    DM = listDM;
                    tbl = DM.DataTable(_UserSecurity.ParseDefaultVars(tbl.Rows[0]["SqlSentence"].ToString()));
                    Dictionary<string, object> row;
                    foreach (DataRow dr in tbl.Rows)
                    {
                        row = new Dictionary<string, object>();
                        foreach (DataColumn dc in tbl.Columns)
                        {
                            row.Add(dc.ColumnName, dr[dc]);
                        }
                        mf.ListValues.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error loading Master Table {0} Property {1} Values", _TableName, mf.ColumnName);
            }
            finally
            {
                DM.Close();
            }
        }
    }
}
