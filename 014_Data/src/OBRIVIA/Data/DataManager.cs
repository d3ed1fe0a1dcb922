/*
 * Runs SQL against SQL Server, MySQL or Oracle through one API, handing dialect-specific work
 * (commands, adapters, parameters, quoting, error translation, parameter derivation) to a
 * connector that SetConnector picks from the database type. Query paths first rewrite {~...~}
 * tokens: ProcessLinkedServers swaps connection-string names for bracketed catalogs, and
 * ProcessStringParams turns other tokens into typed parameters. doGetConnection shares one
 * connection while a transaction is open or KeepOpen is set, and replaces it on each call
 * otherwise, so BeginTrans must precede CommitTrans or RollbackTrans. Pre-, post- and on-open
 * instruction lists run around commands, and most failures land in LastException instead of
 * propagating.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.galriTia;
using OBRIVIA.Interfaces.Datamanager;
using OBRIVIA.Utilities.Cryptography;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace OBRIVIA.Data;

/// <summary>
/// Instance state such as _Con, _Trans, ErrorMessage and LastException is shared by every call
/// without synchronization, so one instance serves one caller at a time.
/// </summary>
public class DataManager : MarshalByRefObject, IDisposable
{
    /// <summary>Name of the configuration database's connection string.</summary>
    public const string ConfConnectionString = "ConfConnectionString";

    private readonly IConfiguration _configuration;
    /// <summary>
    /// Set once by each constructor. SetConnector reads it to create the connector, and
    /// InnerSchema, CreateTable and _dataset branch on it. Changing it later through Type does not
    /// replace the connector.
    /// </summary>
    private eDBType _DBType;
    /// <summary>
    /// Cache for InnerSchema, filled on first read for SQL Server and Oracle. For other types it
    /// stays blank and is recomputed on every read.
    /// </summary>
    private string _innerSchema;
    /// <summary>
    /// _connection uses this verbatim when it contains "data source", "database" or "server"; any
    /// other value is first passed through Encryption.DeCrypt. It is also compared
    /// case-insensitively with the application's registered connection strings to find this
    /// connection's registered name.
    /// </summary>
    private string _ConnectString;
    /// <summary>
    /// Holds the adapter built by the latest DataAdapter call, exposed as CurrentDataAdapter.
    /// _dataset disposes its last adapter after filling, so this can reference a disposed adapter.
    /// </summary>
    private DataAdapter _DataAdapter = null;
    /// <summary>
    /// When true, _dataset calls FillSchema after loading so the table gets source keys and
    /// constraints. A failure there is recorded, but the data is still returned.
    /// </summary>
    private bool _FillSchema = false;
    /// <summary>
    /// True between a successful BeginTrans and the end of CommitTrans or RollbackTrans. While it
    /// is set, doGetConnection returns the shared connection and every command built enlists
    /// _Trans.
    /// </summary>
    private bool _InTrans;
    private DbTransaction _Trans = null;
    /// <summary>
    /// The connection that doGetConnection hands out. It persists across calls only while _InTrans
    /// or _KeepOpen is set; otherwise each doGetConnection call disposes it and creates a new one.
    /// </summary>
    private DbConnection _Con = null;
    /// <summary>
    /// Command timeout in seconds, applied to commands and adapter commands. A value of 0 leaves
    /// the provider's default in place.
    /// </summary>
    private int _Timeout = 0;
    /// <summary>
    /// When true, the shared connection survives between calls. Readers are then opened without
    /// CommandBehavior.CloseConnection, and the execute paths skip disposing the connection in
    /// their finally blocks.
    /// </summary>
    private bool _KeepOpen = false;
    /// <summary>
    /// Defaults to true. When false, {~name~} connection tokens are left in the SQL by every path
    /// that checks this flag.
    /// </summary>
    private bool _ParseLinkedServers = true;

    /// <summary>
    /// OnStateChange runs these statements, one command per item, each time a connection created by
    /// _connection goes from Closed to Open.
    /// </summary>
    private ArrayList _SQLInstructions;
    /// <summary>
    /// buildSentence and EnsureSafeOpenConnection join these items with no separator, so each item
    /// must carry its own statement terminator. The stored-procedure paths instead run them as one
    /// command per item.
    /// </summary>
    private ArrayList _PreSQLInstructions;
    /// <summary>
    /// Handled like the pre list but placed after the main statement. ExecuteSql and the
    /// stored-procedure paths run it from finally blocks, so it still runs when the main statement
    /// fails.
    /// </summary>
    private ArrayList _PostSQLInstructions;

    /// <summary>
    /// Most methods set this on failure, and many clear it at the start. After a call that returns
    /// false, null, 0 or -1, it holds the cause.
    /// </summary>
    internal Exception _LastException;
    /// <summary>
    /// Filled by the info-message handlers when the server sends a qualifying message. The
    /// stored-procedure paths reset it before running and turn a non-blank value into LastException
    /// afterwards; doGetDataReader prefers it as the error text.
    /// </summary>
    public string ErrorMessage;
    /// <summary>
    /// Provider-specific helper set by SetConnector. Almost every dialect-dependent operation
    /// delegates to it: quotes, parameter prefixes, command and adapter creation, error translation
    /// and parameter derivation.
    /// </summary>
    public IDataManagerConnector _connector = null ;
    private static IDictionary<string, object> _cacheParameters;

    /// <summary>
    /// The current connection string: the configuration database's (ConfConnectionString).
    /// </summary>
    public DataManager() : this("ConfConnectionString")
    {
        
    }

    /// <summary>
    /// Resolves the database type from a provider name through GetDBType. A blank name therefore
    /// means SQL Server, and an unrecognized one means OLE DB, which makes SetConnector throw.
    /// </summary>
    public DataManager(string aConnectString, string aDBType, bool aKeepOpen = false, ArrayList SqlSentenceInstructions = null, ArrayList beforeSqlSentenceInstructions = null, ArrayList afterSqlSentenceInstructions = null)
    {
        _ConnectString = aConnectString;
        _DBType = DataManager.GetDBType(aDBType);
        _KeepOpen = aKeepOpen;
        _PreSQLInstructions = beforeSqlSentenceInstructions;
        _SQLInstructions = SqlSentenceInstructions;
        _PostSQLInstructions = afterSqlSentenceInstructions;
        // Runs after _DBType is set because it reads that field. Every constructor ends with this
        // call, so _connector is available to all other members.
        this.SetConnector();
    }

    /// <summary>
    /// Reads both the connection string and the provider name from the application's registered
    /// connection strings under ConnectionName. The parameterless constructor supplies the
    /// configuration database's name here.
    /// </summary>
    public DataManager(string ConnectionName, bool aKeepOpen = false, ArrayList SqlSentenceInstructions = null, ArrayList beforeSqlSentenceInstructions = null, ArrayList afterSqlSentenceInstructions = null)
    {
        IApplication application = (IApplication) ServiceProvider.GetService(typeof(IApplication));
        _ConnectString = application.ConnectionStrings[ConnectionName].ConnectionString;
        _DBType = DataManager.GetDBType(application.ConnectionStrings[ConnectionName].ProviderName);
        _KeepOpen = aKeepOpen;
        _PreSQLInstructions = beforeSqlSentenceInstructions;
        _SQLInstructions = SqlSentenceInstructions;
        _PostSQLInstructions = afterSqlSentenceInstructions;
        this.SetConnector();
    }

    /// <summary>
    /// Copies the string, the type and the three instruction lists from UserConnection. KeepOpen
    /// stays false and Timeout stays 0.
    /// </summary>
    public DataManager(UserConnection UserConnection)
    {
        _ConnectString = UserConnection.ConnString;
        _DBType = UserConnection.DBType;
        _PreSQLInstructions = UserConnection.PreSQLContext;
        _SQLInstructions = UserConnection.SQLContext;
        _PostSQLInstructions = UserConnection.PostSQLContext;
        this.SetConnector();
    }

    /// <summary>
    /// Same as the overload taking a provider name, but the database type is given directly and no
    /// argument has a default.
    /// </summary>
    public DataManager(string aConnectString, eDBType aDBType, bool aKeepOpen, ArrayList SqlSentenceInstructions, ArrayList beforeSqlSentenceInstructions, ArrayList afterSqlSentenceInstructions)
    {
        _ConnectString = aConnectString;
        _DBType = aDBType;
        _KeepOpen = aKeepOpen;
        _PreSQLInstructions = beforeSqlSentenceInstructions;
        _SQLInstructions = SqlSentenceInstructions;
        _PostSQLInstructions = afterSqlSentenceInstructions;
        this.SetConnector();
    }
        
    /// <summary>
    /// Builds an instance with no instruction lists, KeepOpen false and Timeout 0.
    /// </summary>
    public DataManager(string aConnectString, eDBType aDBType)
    {
        _ConnectString = aConnectString;
        _DBType = aDBType;
        this.SetConnector();
    }

    /// <summary>
    /// Like the two-argument overload, but every command built afterwards gets aTimeout seconds
    /// when that value is nonzero.
    /// </summary>
    public DataManager(string aConnectString, eDBType aDBType, int aTimeout)
    {
        _ConnectString = aConnectString;
        _DBType = aDBType;
        _Timeout = aTimeout;
        this.SetConnector();
    }

    public string ConnectString
    {
        get { return _ConnectString; }
        set { _ConnectString = value; }
    }

    public eDBType Type
    {
        get { return _DBType; }
        set { _DBType = value; }
    }

    /// <summary>
    /// Default schema that QuoteName leaves out of qualified names. SQL Server gives "dbo". Oracle
    /// takes the text after '=' in the first ';'-separated part containing "user id", so "Data
    /// Source=db;User Id=app;Password=p" gives "app". MySQL leaves it blank.
    /// </summary>
    public string InnerSchema
    {
        get
        {
            if (Util.IsBlank(_innerSchema))
            {
                switch (_DBType)
                {
                    case eDBType.eDBType_SQLSERVER:
                        _innerSchema = "dbo";
                        break;
                    case eDBType.eDBType_ORACLE:
                        _innerSchema = _ConnectString.Split(';').FirstOrDefault(item => item.ToLower().Contains("user id")).Split('=')[1];
                        break;
                }

            }

            return _innerSchema;
        }
    }

    public bool KeepOpen
    {
        get { return _KeepOpen; }
        set { _KeepOpen = value; }
    }

    public bool ParseLinkedServers
    {
        get { return _ParseLinkedServers; }
        set { _ParseLinkedServers = value; }
    }

    public int Timeout
    {
        get { return _Timeout; }
        set { _Timeout = value; }
    }

    public DataAdapter CurrentDataAdapter
    {
        get { return _DataAdapter; }
    }

    public Exception LastException
    {
        get { return _LastException; }
    }

    public bool FillSchema
    {
        get { return _FillSchema; }
        set { _FillSchema = value; }
    }

    public ArrayList SQLInstructions
    {
        get { return _SQLInstructions; }
        set { _SQLInstructions = value; }
    }

    public ArrayList PreSQLInstructions
    {
        get { return _PreSQLInstructions; }
        set { _PreSQLInstructions = value; }
    }

    public ArrayList PostSQLInstructions
    {
        get { return _PostSQLInstructions; }
        set { _PostSQLInstructions = value; }
    }


    public bool InTrans
    {
        get { return _InTrans; }
    }

    public DbTransaction Trans
    {
        get { return _Trans; }
    }




    /// <summary>
    /// Assembles CREATE TABLE from each field's Description text in the order of fields.Values,
    /// appends a primary key constraint over the Key fields and runs the statement with ExecuteSql.
    /// ExecuteSql reports failure only through LastException, which is why success is judged by
    /// LastException being null.
    /// </summary>
    public bool CreateTable
    (string tableName, string schema, FieldSettingsCollection fields)
    {
        try
        {

            // A null or empty collection raises ArgumentException. The catch below turns it into a
            // false result with LastException set.
            if( fields == null || fields.Count == 0 )
            {
                throw new  ArgumentException("No fields to create" ) ;
            }

            StringBuilder sqlSentence = new StringBuilder();
            StringBuilder keysField = new StringBuilder();
            // With a blank connection id, the three-argument QuoteName adds the schema only when
            // it is non-blank and differs from InnerSchema.
            sqlSentence.Append("CREATE TABLE " + QuoteName(tableName, schema, "") + "(");
            for( int i=0; i <= fields.Count - 1; i ++ )
            {
                FieldSettings field = fields.Values.ElementAt(i);

                String encapsulate = field.Description();

                // Keys are collected before the comma decision below, so the current field already
                // counts as a key in that check.
                if(field.Key)
                {
                    keysField.Append(QuoteName(field.FieldName) + "," );
                }

                // Every definition except the last gets a comma. The last also gets one once any
                // key exists, because the CONSTRAINT clause follows it. With fields Id (key) and
                // Name, both definitions end in ","; with no keys, the last definition has no
                // comma.
                if( i < fields.Count -1 || keysField.Length > 0 )
                {
                    encapsulate += ",";
                }

                sqlSentence.Append(encapsulate);

            }

            if( keysField.Length > 0 )
            {
                String clustered = "";
                // The CLUSTERED keyword is omitted only for Oracle.
                if (this._DBType != eDBType.eDBType_ORACLE)
                {
                    clustered = "CLUSTERED";
                }

                // Substring drops the trailing comma of the key list. With bracket quotes, table
                // Orders and keys Id and Code give "CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED
                // ([Id],[Code])".
                sqlSentence.Append("CONSTRAINT " + this.OpenQuote + "PK_" + tableName + this.CloseQuote + " PRIMARY KEY " + clustered + " (" + keysField.ToString().Substring(0, keysField.Length - 1) + ")");
            }
            

            sqlSentence.Append(")");

            // ExecuteSql clears LastException first and fills it on failure instead of throwing.
            ExecuteSql(sqlSentence.ToString());

            return LastException == null;
        }
        catch (Exception ex)
        {
            this._LastException = new Exception("DataManager.CreateTable:" + ex.Message, ex);
            return false;
        }
            
    }

    /// <summary>
    /// Delegates to the connector, passing this instance, after clearing LastException. Any
    /// exception becomes a false result with LastException set.
    /// </summary>
    public bool DropTable(string tableName)
    {
        try
        {
            _LastException = null;
            return _connector.DropTable(this, tableName);
        }
        catch (Exception ex)
        {
            this._LastException = new Exception("DataManager.DropTable:" + ex.Message, ex);
            return false;
        }
            
    }

    /// <summary>
    /// The connector receives this instance and may record a failure in LastException without
    /// throwing. The check after the call turns either kind of failure into a -1 result.
    /// </summary>
    public int InsertRowAndReturnIdentity(string tableName, string schema, string sql)
    {
        try
        {
            _LastException = null;
            int identity = _connector.InsertRowAndReturnIdentity(this, tableName, schema, sql);
            if (_LastException != null)
            {
                throw _LastException;
            }
            return identity;
        }
        catch (Exception ex)
        {
            this._LastException = new Exception(ex.Message, ex);
            return -1 ;
        }
    }

    /// <summary>
    /// Issues ALTER TABLE ... ADD with the field's Description text, qualifying the table with the
    /// field's own TableName and Schema. As in CreateTable, success is judged by LastException.
    /// </summary>
    public bool AddColumnToTable
    (FieldSettings field)
    {
        try
        {
            string sqlSentence = "";
            sqlSentence += "ALTER TABLE " + QuoteName(field.TableName, field.Schema, "") + " ADD " + field.Description();
           
            ExecuteSql(sqlSentence);

            return LastException == null;
        }
        catch (Exception ex)
        {
            this._LastException = new Exception("DataManager.CreateTable:" + ex.Message, ex);
            return false;
        }

    }



    /// <summary>
    /// Runs case-insensitive substring tests in a fixed order: blank or containing
    /// "system.data.sqlclient" gives SQL Server, then MySQL, then Oracle. Anything else, such as
    /// "System.Data.OleDb", falls through to OLE DB.
    /// </summary>
    public static eDBType GetDBType(string ProviderName)
    {
        if (Util.IsBlank(ProviderName) || ProviderName.ToLower().Contains("system.data.sqlclient"))
                return eDBType.eDBType_SQLSERVER;
            else
            {
                if (ProviderName.ToLower().Contains("mysql.data.mysqlclient"))
                    return eDBType.eDBType_MYSQL;
                else
                {
                    if (ProviderName.ToLower().Contains("oracle.manageddataaccess.client"))
                        return eDBType.eDBType_ORACLE;
                    else
                        return eDBType.eDBType_OLEDB;
                }
            }
    }

    /// <summary>
    /// Prefix for parameter names that this class builds in ProcessStringParams and
    /// _dataTableExtendedProperties. doStored_SetParams trims it from derived parameter names.
    /// </summary>
    public string ParameterNamePrefix
    {
        get{ return _connector.ParameterNamePrefix; }
    }

    public string ParameterBindPrefix
    {
        get { return _connector.ParameterBindPrefix; }
    }

    /// <summary>
    /// The quote characters come from the connector. Every QuoteName overload and the constraint
    /// name in CreateTable use them.
    /// </summary>
    public string OpenQuote
    {
       get{ return _connector.OpenQuote; }
    }

    public string CloseQuote
    {
        get { return _connector.CloseQuote; }
    }

    /// <summary>
    /// The name is only wrapped in quotes; quote characters inside it are not escaped.
    /// </summary>
    public string QuoteName(string fieldName)
    {
        return this.OpenQuote + fieldName + CloseQuote ; 
    }

    /// <summary>
    /// Produces a quoted table.field pair, for example [T].[F] when the connector quotes with
    /// brackets.
    /// </summary>
    public string QuoteName(string tableName, string fieldName)
    {
        return this.OpenQuote + tableName + CloseQuote + "." + OpenQuote + fieldName + CloseQuote; 
    }

    /// <summary>
    /// Finds this connection's registered name by comparing connection strings case-insensitively;
    /// the last match wins. A {~ConnectionStringId~}. prefix, later resolved by
    /// ProcessLinkedServers, is added only when that name and ConnectionStringId are both non-blank
    /// and differ. With bracket quotes, table Orders with schema sales gives [sales].[Orders].
    /// Schema dbo on SQL Server gives [Orders]. Id Other on a connection registered as Main gives
    /// {~Other~}.[sales].[Orders].
    /// </summary>
    public string QuoteName(string tableName, string schema, string ConnectionStringId)
    {
        object connectionStringName = null;
        foreach (IConnectionString cnnstring in ((IApplication)ServiceProvider.GetService(typeof(IApplication))).ConnectionStrings.Values)
        {
            if ( cnnstring.ConnectionString.ToLower() == this.ConnectString.ToLower() )
            {
                connectionStringName = cnnstring.Name;
            }
        }

        string connstringid = "";
        if (!Util.IsBlank(connectionStringName) && !Util.IsBlank(ConnectionStringId) && connectionStringName.ToString() != ConnectionStringId)
        {
            connstringid = "{~" + ConnectionStringId + "~}.";
        }

        // The schema is kept when it differs from InnerSchema, or whenever ConnectionStringId is
        // non-blank even if no prefix was emitted. Only the schema argument is lowercased for the
        // comparison.
        if (!Util.IsBlank(schema) && (schema.ToLower() != this.InnerSchema || !Util.IsBlank(ConnectionStringId)) )
        {
            connstringid += OpenQuote + schema + CloseQuote + ".";
        }

        return connstringid + OpenQuote + tableName + CloseQuote;
    }
 
    /// <summary>
    /// Uses the same lookup and prefix rule as the table overload. Here the schema is forced only
    /// when a {~...~} prefix was actually produced, and the result ends with the quoted field name.
    /// </summary>
    public string QuoteName(string tableName, string fieldName, string schema, string ConnectionStringId)
    {
        object connectionStringName = null;
        foreach (IConnectionString cnnstring in ((IApplication)ServiceProvider.GetService(typeof(IApplication))).ConnectionStrings.Values)
        {
            if (cnnstring.ConnectionString.ToLower() == this.ConnectString.ToLower())
            {
                connectionStringName = cnnstring.Name;
            }
        }

        string connstringid = "";
        if (!Util.IsBlank(connectionStringName) && !Util.IsBlank(ConnectionStringId) && connectionStringName.ToString() != ConnectionStringId)
        {
            connstringid = "{~" + ConnectionStringId + "~}.";
        }

        if (!Util.IsBlank(schema) )
        {
            if (schema.ToLower() != this.InnerSchema || !Util.IsBlank(connstringid))
            {
                connstringid += OpenQuote + schema + CloseQuote + ".";
            }
        }

        return connstringid + OpenQuote + tableName + CloseQuote + "." + OpenQuote + fieldName + CloseQuote ; 
    }

    public string ConvertFunctionString(DbType datatype, String datafield)
    {
        return _connector.ConvertFunctionString(datatype, datafield);
    }

    /// <summary>Closes the shared connection, as Close does.</summary>
    public void Dispose()
    {
        Close();
    }

    /// <summary>
    /// Only closes the shared connection; it stays assigned, so with KeepOpen or a transaction
    /// doGetConnection can reopen the same object. A close failure is stored in LastException, not
    /// thrown.
    /// </summary>
    public void Close()
    {
        try
        {
            if (this._Con == null)
            {
                return;
            }

            this._Con.Close();
        }
        catch (Exception e)
        {
            this._LastException = e;
        }
    }

    public DataTable GetTableDefaults(string TableName)
    {
        return _connector.GetTableDefaults(this, TableName);
    }

    /// <summary>
    /// The mapping from the connector-specific numeric type code to a DbType belongs entirely to
    /// the connector.
    /// </summary>
    public DbType GetStandardDbType(int customParamType)
    {
        return _connector.GetStandardDbType(customParamType);
    }

    /// <summary>
    /// The schema lookup is delegated to the connector. A failure yields null, with the raw
    /// exception in LastException; it is not translated through doProcessError.
    /// </summary>
    public DataTable GetObjectSchema(string objectName, string schema = null)
    {
        try
        {
            return this._connector.GetObjectSchema(this, objectName, schema);
        }
        catch (Exception ex)
        {
            this._LastException = ex;
            return null;
        }
    }

    /// <summary>
    /// Tests connectivity by opening a connection from doGetConnection(false), which replaces the
    /// shared connection outside a transaction or KeepOpen. The connection is closed again in
    /// finally, whatever the outcome.
    /// </summary>
    public bool canConnect()
    {
        System.Data.Common.DbCommand command = this._connector.GetDbCommand();
        try
        {
            command.Connection = this.doGetConnection(false);
            command.Connection.Open();
            return true;
        }
        catch (Exception ex)
        {
            this._LastException = ex;
            return false;
        }
        finally
        {
            command.Connection.Close();
            command.Dispose();
        }
    }

    /// <summary>
    /// Uses the SQL Server client's static SqlConnection.ChangePassword on the raw connection
    /// string, whatever the configured database type. A failure returns false with LastException
    /// set.
    /// </summary>
    public bool ChangePassword(string newPassword)
    {
        try
        {
            SqlConnection.ChangePassword(_ConnectString, newPassword);
            return true;
        }
        catch (Exception e )
        {
            this._LastException = e;
        }

        return false ;
    }


    /// <summary>
    /// Starts the single transaction this instance can hold; a second call while one is open
    /// throws. Every command built afterwards gets _Trans until CommitTrans or RollbackTrans.
    /// </summary>
    public void BeginTrans()
    {
        try
        {
            if (_InTrans)
            {
                throw new LocalizedException("Error there Is all ready an open transaction.", LocalizedException.SeverityTypes.Important);
            }
            // _InTrans is still false here. Unless KeepOpen is set, doGetConnection disposes any
            // previous connection and opens a new one, which becomes _Con.
            doGetConnection(true );
            _Trans = _Con.BeginTransaction();
            // From now on, doGetConnection returns this same open connection, which is what lets
            // every later command enlist _Trans.
            _InTrans = true;
        }
        catch (Exception e)
        {
            // A transaction that is already open stays tracked, so it can still be committed or
            // rolled back.
            _InTrans = _Trans != null;
            throw new LocalizedException(e, "Error opening the transaction.", LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Requires an open transaction. The finally block clears the transaction state even when
    /// Rollback throws, and disposes the connection unless KeepOpen is set.
    /// </summary>
    public void RollbackTrans()
    {

        try
        {
            if (!_InTrans)
            {
                throw new LocalizedException("Error there Is no open transaction.", LocalizedException.SeverityTypes.Important);
            }

            _Trans.Rollback();
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error aborting transaction.", LocalizedException.SeverityTypes.Important);
        }
        finally
        {
            _Trans = null;
            _InTrans = false;
            if (!_KeepOpen)
            {
                _Con.Dispose();
            }
        }
    }

    /// <summary>
    /// Unlike RollbackTrans, the state is cleared only after Commit succeeds. A failed Commit
    /// leaves _InTrans set, so RollbackTrans can still be called.
    /// </summary>
    public void CommitTrans()
    {
        try
        {
            if (!_InTrans)
            {
                throw new LocalizedException("Error there Is no open transaction.", LocalizedException.SeverityTypes.Important);
            }

            _Trans.Commit();
            _Trans = null;
            _InTrans = false;
            if (!_KeepOpen)
            {
                _Con.Dispose();
            }
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error finishing transaction.", LocalizedException.SeverityTypes.Important);
        }
    }



    /// <summary>
    /// Resolves connection tokens, turns encoded parameter tokens into parameters, then builds the
    /// adapter, which is also kept as CurrentDataAdapter. Errors are translated by the connector,
    /// stored and rethrown.
    /// </summary>
    public DbDataAdapter DataAdapter(string SqlSentence, List<DbParameter> @params)
    {
        try
        {
            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            // Runs even when ParseLinkedServers is false. In that case connection-name tokens are
            // still recognised but left in place, and only parameter tokens are rewritten.
            ProcessStringParams(ref SqlSentence, ref @params);

            _DataAdapter = doGetDataAdapter(SqlSentence, @params);

            return (DbDataAdapter) _DataAdapter;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Parameters may be null; ProcessStringParams creates the list when the SQL holds parameter
    /// tokens. Outside a transaction and without KeepOpen, the returned reader closes its
    /// connection when it is closed.
    /// </summary>
    public DbDataReader DataReader(string SqlSentence, List<DbParameter> @params = null)
    {
        try
        {
            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            ProcessStringParams(ref SqlSentence, ref @params);

            return doGetDataReader(SqlSentence, @params);
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// This overload skips ProcessStringParams, so encoded parameter tokens stay in the SQL. The
    /// caller's CommandBehavior decides whether closing the reader also closes the connection.
    /// </summary>
    public DbDataReader DataReader(string SqlSentence, CommandBehavior aBehavior)
    {
        try
        {
            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            return doGetDataReader(SqlSentence, aBehavior);
        }
        catch (Exception e)
        {
            this._LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Only SQL Server supports ExecuteXmlReader. Outside transactions and without KeepOpen the
    /// connection is disposed only when creating the reader fails.
    /// </summary>
    public XmlReader XmlReader(String SqlSentence)
    {
        try
        {
            DbCommand mCommand = null;

            try
            {

                if (ParseLinkedServers)
                {
                    ProcessLinkedServers(ref SqlSentence);
                }

                // Outside a transaction, doGetConnection(false) may replace the shared connection.
                // The connection is opened below only when no transaction is active.
                mCommand = _connector.GetDbCommand(SqlSentence, doGetConnection(false));

                if (_Timeout != 0)
                {
                    mCommand.CommandTimeout = _Timeout;
                }

                if (_InTrans)
                {
                    mCommand.Transaction = _Trans;
                }
                else if (mCommand.Connection.State == ConnectionState.Closed)
                {
                    mCommand.Connection.Open();
                }

                // The cast to SqlCommand holds only with the SQL Server connector. Other types
                // throw here, and the catch below releases the connection.
                if (Type == eDBType.eDBType_SQLSERVER)
                {
                    return ((SqlCommand)mCommand).ExecuteXmlReader();
                }
                else
                {
                    throw new InvalidOperationException("not implemented");
                }
            }
            catch (Exception e)
            {
                // The connection is released only on failure; the returned reader reads through
                // it, and the next command or Close releases it.
                if (mCommand != null && !InTrans && !KeepOpen)
                {
                    mCommand.Connection.Dispose();
                    mCommand.Dispose();
                }
                throw new LocalizedException(e, "Error creating DataReader.", LocalizedException.SeverityTypes.Important);
            }
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Returns a prepared command without opening its connection. In a transaction it already
    /// carries _Trans; otherwise the caller must open the connection.
    /// </summary>
    public DbCommand Command(string SqlSentence)
    {
        try
        {
            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            return doGetCommand(SqlSentence, null);
        }
        catch (Exception e)
        {
            this._LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Every DataSet overload funnels into _dataset. A null DataSet means a new one, a blank table
    /// name means default naming, and a page size of 0 loads every row.
    /// </summary>
    public DataSet DataSet(string SqlSentence)
    {
        return _dataset(null, SqlSentence, "");
    }

    public DataSet DataSet(string SqlSentence, string aTableName)
    {
        return _dataset(null, SqlSentence, aTableName);
    }

    /// <summary>
    /// Adds a table to the caller's DataSet. The default table name depends on how many tables the
    /// DataSet already holds (see _dataset).
    /// </summary>
    public DataSet DataSet(DataSet aDataSet, string SqlSentence, List<DbParameter> @params = null)
    {
        return _dataset(aDataSet, SqlSentence, "", 0, 0, @params);
    }

    public DataSet DataSet(DataSet aDataSet, string SqlSentence, string aTableName, List<DbParameter> @params = null)
    {
        return _dataset(aDataSet, SqlSentence, aTableName, 0, 0, @params);
    }

    /// <summary>
    /// aStartPage is zero-based, so page 2 with a page size of 10 starts after row 20.
    /// </summary>
    public DataSet DataSet(string SqlSentence, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataset(null, SqlSentence, "", aStartPage, aPageSize, @params);
    }

    public DataSet DataSet(string SqlSentence, string aTableName, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataset(null, SqlSentence, aTableName, aStartPage, aPageSize, @params);
    }

    public DataSet DataSet(DataSet aDataSet, string SqlSentence, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataset(aDataSet, SqlSentence, "", aStartPage, aPageSize, @params);
    }

    public DataSet DataSet(DataSet aDataSet, string SqlSentence, string aTableName, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataset(aDataSet, SqlSentence, aTableName, aStartPage, aPageSize, @params);
    }

    /// <summary>
    /// Returns the first table of a fresh DataSet built by _dataset, or null when no table was
    /// produced.
    /// </summary>
    public DataTable DataTable(string SqlSentence, List<DbParameter> @params = null)
    {
        return _dataTable(SqlSentence, "", 0, 0, @params);
    }

    public DataTable DataTable(string SqlSentence, string aTableName, List<DbParameter> @params = null)
    {
        return _dataTable(SqlSentence, aTableName, 0, 0, @params);
    }

    public DataTable DataTable(string SqlSentence, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataTable(SqlSentence, "", aStartPage, aPageSize, @params);
    }

    public DataTable DataTable(string SqlSentence, string aTableName, int aStartPage, int aPageSize, List<DbParameter> @params = null)
    {
        return _dataTable(SqlSentence, aTableName, aStartPage, aPageSize, @params);
    }

    /// <summary>
    /// Runs a SQL Server catalog query; see _dataTableExtendedProperties.
    /// </summary>
    public DataTable DataTableColumnsExtendedProperties(string TableName, string ExtendedProperty = "")
    {
        return _dataTableExtendedProperties(TableName, ExtendedProperty);
    }

    /// <summary>
    /// Returns a stored-procedure command carrying derived parameters. This overload does not
    /// report whether the procedure exists.
    /// </summary>
    public DbCommand Stored(string aStored)
    {
        try
        {
            bool aExists = true;
            return doGetStored(aStored, ref aExists);
        }
        catch (Exception e)
        {
            this._LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// aExists is set to false when parameter derivation reports the procedure missing; the
    /// exception still propagates.
    /// </summary>
    public DbCommand Stored(string aStored, ref bool aExists)
    {
        try
        {
            return doGetStored(aStored, ref aExists);
        }
        catch (Exception e)
        {
            this._LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Returns the named column of the first row, or null when there are no rows or anything fails.
    /// Errors are stored in LastException instead of being thrown.
    /// </summary>
    public object GetValue(string SqlSentence, string aFieldName, List<DbParameter> @params = null )
    {
        try
        {
            // Disposing the reader closes its connection when the reader was opened with
            // CommandBehavior.CloseConnection, which is the case outside transactions and
            // KeepOpen.
            using (DbDataReader dr = DataReader(SqlSentence, @params ))
            {
                if (dr == null)
                    return null;

                if (dr.Read())
                {
                    var aRes = dr[aFieldName];
                    dr.Close();
                    return aRes;
                }

                return null;
            }
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return null;
        }
    }



    /// <summary>
    /// Same as the named overload, but reads the column at aFieldOrder.
    /// </summary>
    public object GetValue(string SqlSentence, int aFieldOrder, List<DbParameter> @params = null )
    {
        try
        {
            using (DbDataReader dr = DataReader(SqlSentence, @params))
            {
                if (dr == null)
                    return null;

                if (dr.Read())
                {
                    var res = dr[aFieldOrder];
                    dr.Close();
                    return res;
                }

                return null;
            }
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return null;
        }
    }

    /// <summary>
    /// Reads column 0 of the first row after wrapping the sentence with the pre and post
    /// instruction text.
    /// </summary>
    public object GetValue( string SqlSentence, List<DbParameter> @params = null )
    {

        SqlSentence = buildSentence(SqlSentence);
        return GetValue(SqlSentence, 0, @params );
    }

    /// <summary>
    /// Wraps the sentence with the pre and post instruction text and executes it with no parameter
    /// list, so encoded parameter tokens are not rewritten.
    /// </summary>
    public void ExecuteSQLInstruction(string SqlSentence)
    {
        SqlSentence = buildSentence(SqlSentence);

        ExecuteSQLInstruction(SqlSentence, null );
    }

    /// <summary>
    /// A failure is stored in LastException and thrown to the caller.
    /// </summary>
    public void ExecuteSQLInstruction(string SqlSentence, List<DbParameter> @params )
    {
        try
        {
            // Encoded parameter tokens are processed only when a parameter list is supplied.
            if (@params != null)
            {
                ProcessStringParams(ref SqlSentence, ref @params);
            }

            DbCommand Command = doGetCommand(SqlSentence, @params );
            // Inside a transaction, the command's connection is the already open _Con. Otherwise a
            // fresh connection from doGetConnection is opened here; it stays open until the next
            // doGetConnection call or Close.
            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }
            Command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw _LastException;
        }
    }

    /// <summary>
    /// Statement classification belongs to the connector; lerror receives any message the connector
    /// writes.
    /// </summary>
    public bool IsSelect(String sentence, ref String lerror)
    {

        return _connector.IsSelect(sentence, ref lerror);
    }

    public bool IsMultiSelect(String sentence, ref String lerror)
    {

        return _connector.IsMultiSelect(sentence, ref lerror);
    }

    public bool IsInsert(String sentence, ref  String lerror)
    {

        return _connector.IsInsert(sentence, ref lerror);
    }

    public bool IsUpdate(String sentence, ref String lerror)
    {

        return _connector.IsUpdate(sentence, ref lerror);
    }

    public bool IsDelete(String sentence, ref String lerror)
    {

        return _connector.IsDelete(sentence, ref lerror);
    }

    /// <summary>
    /// Besides classifying the statement, the connector reports the procedure name and parameter
    /// count through the ref arguments.
    /// </summary>
    public bool IsStored(String sentence, ref String lerror, ref String procedureName, ref int parameters)
    {

        return _connector.IsStored(sentence, ref lerror, ref procedureName, ref parameters);
    }

    /// <summary>
    /// Resolves tokens and parameters as DataAdapter does, then lets the connector try the
    /// statement and fill dt. Any exception becomes a false result with LastException set.
    /// </summary>
    public bool TestSql(String SqlSentence, ref DataTable dt, List<DbParameter> @params = null)
    {

        try
        {
            _LastException = null;

            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            ProcessStringParams( ref SqlSentence, ref @params );

            return _connector.TestSql(this, SqlSentence, ref dt, @params );
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return false;
        }
    }

    /// <summary>
    /// Runs without parameters, so ProcessStringParams is skipped and only connection-name tokens
    /// are resolved.
    /// </summary>
    public int ExecuteSql(string SqlSentence)
    {
        return ExecuteSql(SqlSentence, null );
    }

    /// <summary>
    /// Returns the rows affected, or 0 on failure with LastException set. A statement can
    /// legitimately affect 0 rows, so callers check LastException to tell the two cases apart. The
    /// pre and post lists run as separate commands around the statement, on the same connection and
    /// transaction.
    /// </summary>
    public int ExecuteSql(string SqlSentence, List<DbParameter> @params)
    {
        DbCommand Command = null;
        try
        {
            _LastException = null;

            if (@params != null)
            {
                ProcessStringParams(ref SqlSentence, ref @params );
            }


            if (ParseLinkedServers)
            {
                // doGetCommand resolves tokens again. The second pass leaves already resolved
                // tokens alone, since they are no longer in the text.
                ProcessLinkedServers(ref SqlSentence);
            }

            Command = doGetCommand(SqlSentence, @params );

            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            int rowsAffected;
            try
            {
                // Pre instructions run on the statement's connection and transaction immediately
                // before it.
                EnsureSafeOpenConnection(Command.Connection, Command.Transaction);

                rowsAffected = Command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Post instructions run even when the statement throws.
                EnsureSafeCloseConnection(Command.Connection, Command.Transaction);
            }

            return rowsAffected;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return 0;
        }
        finally
        {
            // Outside a transaction and without KeepOpen, the connection is disposed after every
            // call, whether it succeeded or failed.
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Joins the pre instructions into one command text with no separator, so ["A;","B;"] becomes
    /// "A;B;", and executes it on the given connection and transaction. Any exception is swallowed,
    /// so a failing pre instruction does not stop the main statement.
    /// </summary>
    private void EnsureSafeOpenConnection(DbConnection connection, DbTransaction transaction)
    {
        try
        {
            if ( PreSQLInstructions != null)
            {
                String sentences = string.Join("", PreSQLInstructions.ToArray());
                DbCommand Command = _connector.GetDbCommand(sentences, connection );
                Command.Transaction = transaction;
                Command.ExecuteNonQuery();
            }

        }
        catch
        {

        }
    }

    /// <summary>
    /// Counterpart of EnsureSafeOpenConnection for the post list, with the same joining and the
    /// same swallowing of errors.
    /// </summary>
    private void EnsureSafeCloseConnection(DbConnection connection, DbTransaction transaction)
    {

        try
        {
            if (PostSQLInstructions != null)
            {
                String sentences = string.Join("", PostSQLInstructions.ToArray());
                DbCommand Command = _connector.GetDbCommand(sentences, connection);
                Command.Transaction = transaction;
                Command.ExecuteNonQuery();
            }
        }
        catch
        {

        }

    }

    /// <summary>
    /// Follows the same flow as ExecuteSql, but without encoded parameter processing. On failure it
    /// throws a LocalizedException after setting LastException, instead of returning 0.
    /// </summary>
    public int ExecuteSqlWithError(string SqlSentence)
    {
        DbCommand Command = null;
        try
        {
            _LastException = null;

            if (ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            Command = doGetCommand(SqlSentence , null);

            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            int rowsAffected;
            try
            {
                EnsureSafeOpenConnection(Command.Connection, Command.Transaction);

                rowsAffected = Command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                EnsureSafeCloseConnection(Command.Connection, Command.Transaction);
            }

            return rowsAffected;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw new LocalizedException(e, "Error in ExecuteSql {0}", e.Message);
        }
        finally
        {
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs each sentence through ExecuteSqlWithError as its own command, so outside a transaction
    /// each one commits separately. The first failure stops the loop and is rethrown wrapped,
    /// leaving the earlier sentences applied.
    /// </summary>
    public void ExecuteSqlWithError(System.Collections.Specialized.StringCollection SqlSentenceCol)
    {
        string sql = "";
        try
        {
            foreach (string cmdSqlSentence in SqlSentenceCol)
            {
                if (ParseLinkedServers)
                {
                    ProcessLinkedServers(ref sql);
                }
                sql = cmdSqlSentence;               
                // ExecuteSqlWithError resolves connection tokens for each sentence itself.
                this.ExecuteSqlWithError(cmdSqlSentence);
            }
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw new LocalizedException(e, "Error in ExecuteSqlWithError {0}", e.Message);
        }
    }

    /// <summary>
    /// Probes for the procedure by deriving its parameters on a throwaway connection. Only
    /// InvalidOperationException counts as not found; any other exception propagates to the caller.
    /// </summary>
    public bool StoredExist(string aStored)
    {
        bool aExist = false;
        try
        {
            DeriveParameters(aStored);
            aExist = true;
        }
        catch (InvalidOperationException)
        {
            aExist = false;
        }
        return aExist;
    }

    /// <summary>
    /// Binds parameters by position (ParamsByName false) and reports existence through aExists.
    /// </summary>
    public bool ExecuteERPStored(string aStored, BaseCollection aList, ref bool aExists)
    {
        return Util.ConvertToBoolean(_execute_stored(aStored, aList, false, ref aExists));
    }

    /// <summary>
    /// Passes an empty collection, so every parameter falls under doStored_SetParams' rule for
    /// missing entries.
    /// </summary>
    public bool ExecuteStored(string aStored) => ExecuteStored(aStored, new BaseCollection());

    /// <summary>
    /// Binds parameters by name; output values are written back into aList.
    /// </summary>
    public bool ExecuteStored(string aStored, BaseCollection aList)
    {
        bool aExists = true;
        return Util.ConvertToBoolean(_execute_stored(aStored, aList, true , ref aExists));
    }

    /// <summary>
    /// Binds parameters by position; otherwise it behaves like ExecuteStored.
    /// </summary>
    public bool ExecuteGipeStored(string aStored, BaseCollection aList)
    {
        bool aExists = true;
        return Util.ConvertToBoolean(_execute_stored(aStored, aList, false , ref aExists));
    }

    public bool ExecuteStored(string aStored, BaseCollection aList, ref bool aExists)
    {
        return Util.ConvertToBoolean(_execute_stored(aStored, aList, true , ref aExists));
    }

    /// <summary>
    /// Loads the procedure's first result set into aResult and returns the connector's success
    /// verdict.
    /// </summary>
    public bool ExecuteStoredResult(string aStored, BaseCollection aList, ref DataTable aResult)
    {
        bool aExists = true;
        return Util.ConvertToBoolean(_execute_stored_result(aStored, aList, ref aResult, true, ref aExists));
    }

    /// <summary>
    /// TableNames is a comma-separated list that names the result sets in order, for example
    /// "Orders,Lines" for two sets.
    /// </summary>
    public bool ExecuteStoredResult(string aStored, BaseCollection aList, ref DataSet aResult, string TableNames)
    {
        return Util.ConvertToBoolean(_execute_stored_result(aStored, aList, ref aResult, TableNames, true , true ));
    }

    public bool ExecuteStoredResult(string aStored, BaseCollection aList, ref DataTable aResult, ref bool aExists)
    {
        return Util.ConvertToBoolean(_execute_stored_result(aStored, aList, ref aResult, true, ref aExists));
    }

    public bool ExecuteStoredResult(string aStored, BaseCollection aList, ref DataSet aResult, string TableNames, ref bool aExists)
    {
        return Util.ConvertToBoolean(_execute_stored_result(aStored, aList, ref aResult, TableNames, true , aExists));
    }

    /// <summary>
    /// Wraps the statement, with its ORDER BY removed, into a count query through SQLUtilities and
    /// reads the scalar result. Errors are thrown as LocalizedException instead of being stored.
    /// </summary>
    public int RecordCount(string SqlSentence, List<DbParameter> @params = null)
    {

        ProcessStringParams(ref SqlSentence, ref @params);

        if (ParseLinkedServers)
        {
            ProcessLinkedServers(ref SqlSentence);
        }

        return doRecordCount(SqlSentence, @params);

    }

    /// <summary>
    /// Adds each Input or InputOutput parameter object itself, not its value, to aList under its
    /// name without a leading '@'. Returns true when at least one was added.
    /// </summary>
    public bool Stored_GetInputParams(DbCommand aStored, ref BaseCollection aList)
    {
        return doStored_GetInputParams(aStored, aList);
    }

    /// <summary>
    /// Builds the command through Stored first, so a missing procedure throws here.
    /// </summary>
    public bool Stored_GetInputParams(string aStored, ref BaseCollection aList)
    {
        DbCommand Stored = this.Stored(aStored);
        return doStored_GetInputParams(Stored, aList);
    }

    /// <summary>
    /// Creates the connector for the three supported types. OLE DB throws, and a value outside the
    /// switch leaves _connector null.
    /// </summary>
    private void SetConnector()
    {
        switch (_DBType)
        {
            case eDBType.eDBType_SQLSERVER:
                _connector = new SqlServerConnector();
                break;

            case eDBType.eDBType_MYSQL:
                _connector = new MySqlConnector();
                break;

            case eDBType.eDBType_ORACLE:
                _connector = new OracleConnector();
                break;

            case eDBType.eDBType_OLEDB:
                throw new ArgumentException("DataManager.SetConnector:OLE DB databases not implemented");
        }
    }
    /// <summary>
    /// Returns a command on this instance's connection whose parameters are copies of those derived
    /// for the procedure. Derivation runs on a separate throwaway connection inside
    /// DeriveParameters. Copies are needed because a provider parameter object belongs to one
    /// collection at a time. The derived command and its connection are disposed in finally.
    /// </summary>
    private DbCommand doGetStored(string SqlSentence, ref bool aExists)
    {
        DbCommand Stored = null;
        try
        {
            aExists = true ;
            DbCommand Command = _connector.GetDbCommand(SqlSentence, doGetConnection(false));

            if (_InTrans)
            {
                Command.Transaction = _Trans;
            }

            Command.CommandType = CommandType.StoredProcedure;
                
            try
            {
                // An InvalidOperationException from derivation means the procedure does not exist,
                // so aExists is set to false. The outer catches wrap whatever this block throws
                // once more.
                Stored = this.DeriveParameters(SqlSentence);
            }
            catch (InvalidOperationException ex)
            {
                aExists = false;
                throw new LocalizedException(ex, "The stored procedure does Not exist.", LocalizedException.SeverityTypes.Important);
            }
            catch (Exception e)
            {
                throw new LocalizedException(e, "Error executing stored procedure.",  LocalizedException.SeverityTypes.Important);
            }
            if( _Timeout != 0)
            {
                Command.CommandTimeout = _Timeout;
            }

            // The copies keep the derived direction, size and provider type; doStored_SetParams
            // fills in their values later.
            foreach (DbParameter param in Stored.Parameters)
            {
                Command.Parameters.Add(this._parameter_copy(param));
            }

            return Command;
        }
        catch (InvalidOperationException ex)
        {
            aExists = false;
            throw new LocalizedException(ex, "The stored procedure does Not exist.", LocalizedException.SeverityTypes.Important);
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error executing stored procedure.",  LocalizedException.SeverityTypes.Important);
        }
        finally
        {
            if (Stored != null)
            {
                if( Stored.Connection != null)
                {
                    if (Stored.Connection.State != ConnectionState.Closed)
                    {
                        Stored.Connection.Close();
                    }
                    Stored.Connection.Dispose();
                    Stored.Connection = null;
                }

                Stored.Dispose();
                Stored = null;
            }
        }
    }

    /// <summary>
    /// Builds a command on doGetConnection(false) without opening it. It adds the timeout, the
    /// active transaction and the given parameter objects themselves.
    /// </summary>
    private DbCommand doGetCommand(String SqlSentence, List< DbParameter> @params)
    {
        try
        {
            if (ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            DbCommand Command = _connector.GetDbCommand(SqlSentence, doGetConnection(false));
            if (_Timeout != 0)
            {
                Command.CommandTimeout = _Timeout;
            }

            if (_InTrans)
            {
                Command.Transaction = _Trans;
            }

            if (@params != null)
            {
                Command.Parameters.AddRange(@params.ToArray());
            }

            return Command;
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error creating Command.",  LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Wraps the SQL with the pre and post text, executes it and returns a reader. In a
    /// transaction, the open shared connection is used with default behavior. Otherwise the
    /// connection is opened here and, unless KeepOpen is set, the reader closes it when it is
    /// closed. Errors are rethrown as InvalidOperationException carrying ErrorMessage when set,
    /// else the original message text.
    /// </summary>
    private DbDataReader doGetDataReader(String SqlSentence, List<DbParameter> @params)
    {
        try
        {
            if (ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            SqlSentence = buildSentence(SqlSentence);

            DbCommand Command = _connector.GetDbCommand(SqlSentence, doGetConnection(false));

            if (!Util.IsBlank(@params))
            { 
                foreach (DbParameter aP in @params)
                {
                    Command.Parameters.Add(aP);
                }
            }

            if (_Timeout != 0)
            {
                Command.CommandTimeout = _Timeout;
            }

            if( this._InTrans)
            {
                Command.Transaction = _Trans;
                return Command.ExecuteReader();
            }
            
            if (Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            // With KeepOpen the connection must outlive the reader, so CloseConnection is used
            // only when KeepOpen is not set.
            if( _KeepOpen )
            {
                return Command.ExecuteReader(CommandBehavior.Default);
            }
            else
            {
                return Command.ExecuteReader(CommandBehavior.CloseConnection);
            }
        }
        catch (Exception e)
        {
            if( !Util.IsBlank(ErrorMessage) )
            {
                throw new InvalidOperationException(ErrorMessage);
            }
            else
            {
                throw new InvalidOperationException(e.Message);
            }
        }
    }

    /// <summary>
    /// Same as the parameter overload, but the caller's CommandBehavior applies in every case and
    /// errors are wrapped in LocalizedException.
    /// </summary>
    private DbDataReader doGetDataReader(String SqlSentence, CommandBehavior aBehavior)
    {
        try
        {
            if (ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            SqlSentence = buildSentence(SqlSentence);

            DbCommand Command = _connector.GetDbCommand(SqlSentence, doGetConnection(false));

            if (_Timeout != 0)
            {
                Command.CommandTimeout = _Timeout;
            }

            if (this._InTrans)
            {
                Command.Transaction = _Trans;
            }
            else if (Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            return Command.ExecuteReader(aBehavior);

        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error In Datareader", LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Lets the connector translate a provider exception, giving it ErrorMessage. A null input
    /// yields a generic error, and if the translation itself throws, that exception is returned
    /// instead.
    /// </summary>
    private Exception doProcessError(Exception e)
    {
        if (e == null)
        {
            return new LocalizedException("Unknown Error", LocalizedException.SeverityTypes.Important);
        }
        try
        {
            return _connector.ProcessError(e, ErrorMessage);
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// The filter text is built entirely by the connector for its dialect.
    /// </summary>
    public string GetSqlFilter(String SqlFilter, String SQLDisplayField)
    {
        return _connector.GetSqlFilter(SqlFilter, SQLDisplayField);
    }

    public Object parseBoolean(String value)
    {

        return _connector.parseBoolean(value);

    }

    /// <summary>
    /// Builds the connector's adapter on doGetConnection(false). It applies the timeout, the
    /// parameters and the active transaction to whichever of the adapter's four commands exist.
    /// </summary>
    private DbDataAdapter doGetDataAdapter(String SqlSentence, List<DbParameter> @params)
    {
        try
        {
            if (ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            // The pre and post instruction text is wrapped around the sentence before the adapter
            // sees it.
            SqlSentence = buildSentence(SqlSentence);
            DbDataAdapter dataAdapter = null;

            DbConnection dbConnection = doGetConnection(false);

            dataAdapter = _connector.GetDbDataAdapter(SqlSentence, dbConnection);

            if (_Timeout != 0 )
            {
                if (dataAdapter.InsertCommand != null)
                {
                    dataAdapter.InsertCommand.CommandTimeout = _Timeout;
                }
                if (dataAdapter.SelectCommand != null)
                {
                    dataAdapter.SelectCommand.CommandTimeout = _Timeout;
                }
                if (dataAdapter.UpdateCommand != null)
                {
                    dataAdapter.UpdateCommand.CommandTimeout = _Timeout;
                }
                if (dataAdapter.DeleteCommand != null)
                {
                    dataAdapter.DeleteCommand.CommandTimeout = _Timeout;
                }
            }

            if (!Util.IsBlank(@params))
            {
                foreach ( var aParam in @params )
                {
                    if (dataAdapter.InsertCommand != null)
                    {
                        dataAdapter.InsertCommand.Parameters.Add(aParam);
                    }
                    if (dataAdapter.SelectCommand != null)
                    {
                        dataAdapter.SelectCommand.Parameters.Add(aParam);
                    }
                    if (dataAdapter.UpdateCommand != null)
                    {
                        dataAdapter.UpdateCommand.Parameters.Add(aParam);
                    }
                    if (dataAdapter.DeleteCommand != null)
                    {
                        dataAdapter.DeleteCommand.Parameters.Add(aParam);
                    }
                }
            }

            if (_InTrans)
            {
                if (dataAdapter.InsertCommand != null)
                {
                    dataAdapter.InsertCommand.Transaction = _Trans;
                }
                if (dataAdapter.SelectCommand != null)
                {
                    dataAdapter.SelectCommand.Transaction = _Trans;
                }
                if (dataAdapter.UpdateCommand != null)
                {
                    dataAdapter.UpdateCommand.Transaction = _Trans;
                }
                if (dataAdapter.DeleteCommand != null)
                {
                    dataAdapter.DeleteCommand.Transaction = _Trans;
                }

            }

            return dataAdapter;
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error creating DataAdapter.",  LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Copies Output and InputOutput values back into aList after execution, then returns the
    /// connector's verdict on the call. By name, a value is stored under the parameter name without
    /// a leading '@', and added when missing. By position, entry i pairs with Parameters[i + 1]:
    /// with entries a and b, a maps to Parameters[1] and b to Parameters[2], and Parameters[0] is
    /// never read. Any exception yields false.
    /// </summary>
    private bool doStored_GetParams(DbCommand aStored, BaseCollection aList, bool byName)
    {
        try
        {
            if (byName)
            {
                foreach (DbParameter aParam in aStored.Parameters)
                {
                    var paramName = aParam.ParameterName.Trim('@');
                    if (aParam.Direction == ParameterDirection.InputOutput || aParam.Direction == ParameterDirection.Output)
                    {
                        if (aList.Keys.Contains(paramName))
                        {
                            aList[paramName] = aParam.Value;
                        }
                        else
                        {
                            aList.Add(paramName, aParam.Value);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i <= aList.Count - 1; i ++ )
                {
                    DbParameter aParam = aStored.Parameters[i + 1 ];
                    if (aParam.Direction == ParameterDirection.InputOutput || aParam.Direction == ParameterDirection.Output)
                    {
                        aList[aList.Keys.ElementAt(i)] = aParam.Value;
                    }
                }
            }

            return _connector.GetStoredResult(aStored );
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool doStored_GetInputParams(DbCommand aStored, BaseCollection aList)
    {
        try
        {
            int aIndex = 0;
            foreach (DbParameter aParam in aStored.Parameters)
            {
                var paramName = aParam.ParameterName.Trim('@');
                if (aParam.Direction == ParameterDirection.Input || aParam.Direction == ParameterDirection.InputOutput)
                {
                    aList.Add(paramName, aParam );
                    aIndex++;
                }
            }
            return aIndex > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// By name: a missing entry becomes DBNull, except for Object-typed parameters. The return
    /// value is skipped. A string sent to a SQL Server table-valued parameter is parsed as JSON
    /// into a DataTable; a DataTable sent to another database's procedure goes as a JSON array of
    /// its rows (objects keyed by column name). By position: the same Parameters[i + 1] offset as
    /// in doStored_GetParams.
    /// </summary>
    private bool doStored_SetParams(DbCommand aStored, BaseCollection aList, bool byName)
    {
        try
        {
            if (byName)
            {
                foreach (DbParameter aParam in aStored.Parameters)
                {
                    // Convert.ToChar needs a one-character prefix string; a longer or empty one
                    // throws, and the catch below wraps that exception.
                    var paramName = aParam.ParameterName.Trim(Convert.ToChar(this._connector.ParameterNamePrefix));
                    if (paramName.ToLower() != "return_value")
                    {
                        if ( aList.ContainsKey(paramName))
                        {
                            var newVal = aList[paramName];
                            if (aParam is SqlParameter && ((SqlParameter)aParam).SqlDbType == SqlDbType.Structured && newVal.GetType().ToString()=="System.String" )
                            {
                                aParam.Value = SQLUtilities.JSONToDatatable(Convert.ToString(newVal));
                            }
                            else if (!(aParam is SqlParameter) && newVal is DataTable)
                            {
                                aParam.Value = Newtonsoft.Json.JsonConvert.SerializeObject(newVal);
                            }
                            else
                            {
                                aParam.Value = newVal;
                            }
                        }
                        else if (aParam.DbType != DbType.Object)
                        {
                            aParam.Value = DBNull.Value;
                        }
                    }

                }
            }
            else
            {
                for (int i = 0; i <= aList.Count - 1; i ++ )
                {
                    // When binding by position, every list entry needs a parameter at i + 1. A
                    // list with as many entries as there are parameters throws, and the exception
                    // is wrapped below.
                    DbParameter aParam = aStored.Parameters[i + 1 ];
                    if (aParam is SqlParameter && ((SqlParameter)aParam).SqlDbType == SqlDbType.Structured)
                    {
                        if(aList.ElementAt(i).Value.GetType().ToString() == "System.String")
                        {
                            aParam.Value = SQLUtilities.JSONToDatatable(Convert.ToString(aList.ElementAt(i).Value));
                        }
                        else
                        {
                            aParam.Value = aList.ElementAt( i).Value;
                        }

                    }
                    else if (!(aParam is SqlParameter) && aList.ElementAt(i).Value is DataTable)
                    {
                        aParam.Value = Newtonsoft.Json.JsonConvert.SerializeObject(aList.ElementAt(i).Value);
                    }
                    else
                    {
                        aParam.Value = aList.ElementAt( i).Value; 
                    }
                }
            }
            return true;
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error setting Stored Parameters",  LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Hands out the connection that every command path uses. While a transaction or KeepOpen is
    /// active, it returns the single _Con, creating it if needed and opening it when aOpen asks.
    /// Otherwise it closes and disposes the previous _Con and returns a new one, so any connection
    /// it returned stays usable only until the next call.
    /// </summary>
    internal DbConnection doGetConnection(bool aOpen = false )
    {
        if (_InTrans || _KeepOpen)
        {
            if (_Con == null)
            {
                _Con = _connection(aOpen);
            }
            else if (aOpen && _Con.State == ConnectionState.Closed)
            {
                _Con.Open();
            }
            return _Con;
        }
        else
        {
            if (_Con != null)
            {
                if (_Con.State == ConnectionState.Open)
                {
                    _Con.Close();
                }
                _Con.Dispose();
            }
            _Con = _connection(aOpen);
            return _Con;
        }

    }

    /// <summary>
    /// Returns the first table of a fresh DataSet, or null. Errors are stored and rethrown with the
    /// table name and SQL in the message.
    /// </summary>
    private DataTable _dataTable(String SqlSentence, String aTableName, int aStartPage = 0, int aPageSize = 0, List<DbParameter> @params = null)
    {
        try
        {
            var set = this._dataset( null, SqlSentence, aTableName, aStartPage, aPageSize, @params );
            if (set == null)
            {
                return null;
            }

            if (set.Tables.Count == 0)
            {
                return null;
            }

            return set.Tables[0];

        }
        catch (Exception exception)
        {
            _LastException = doProcessError(exception);
            throw new LocalizedException(exception, "Error in _dataTable TableName={0} sqlSentence {1}: {2}", aTableName, SqlSentence, _LastException.Message);
        }
    }


    /// <summary>
    /// Reads extended properties of a table's columns from SQL Server catalog views; class = 1
    /// selects object and column properties. The table name, and the property name when given, go
    /// in as 128-character string parameters. The result table is named after aTableName.
    /// </summary>
    private DataTable _dataTableExtendedProperties(String aTableName, string ExtendedPropertyName = "")
    {
        try
        {
            string sql = @"Select t.name As [TableName], c.name As [ColumnName], ep.name ,value As [ExtendedProperty] " +
                       @"From " +
                       "sys.extended_properties AS ep " +

                       "INNER Join sys.tables AS t ON ep.major_id = t.object_id  " +

                       "INNER Join sys.columns AS c " +
                       "ON ep.major_id = c.object_id And ep.minor_id = c.column_id" + 
                       " WHERE class = 1 AND T.Name=" + ParameterNamePrefix + "TableName";

            var sqlParams = new List<DbParameter>();
            DbParameter tableNameParam = _connector.GetDbParameter(ParameterNamePrefix + "TableName", DbType.String, 128);
            tableNameParam.Value = aTableName ?? "";
            sqlParams.Add(tableNameParam);

            // An empty ExtendedPropertyName returns every extended property of the table's
            // columns.
            if (ExtendedPropertyName != "" ){
                sql = sql + " AND ep.Name=" + ParameterNamePrefix + "ExtendedPropertyName";
                DbParameter propertyNameParam = _connector.GetDbParameter(ParameterNamePrefix + "ExtendedPropertyName", DbType.String, 128);
                propertyNameParam.Value = ExtendedPropertyName ?? "";
                sqlParams.Add(propertyNameParam);
            }
                
            var set = this._dataset(null, sql, aTableName, 0, 0, sqlParams );
            if (set == null)
            {
                return null;
            }

            if (set.Tables.Count == 0)
            {
                return null;
            }

            return set.Tables[0];

        }
        catch (Exception exception)
        {
            _LastException = doProcessError(exception);
            throw new LocalizedException(exception, "Error in dataTableExtendedProperties TableName={0}: {1}", aTableName, _LastException.Message);
        }
    }

    /// <summary>
    /// Core loader behind every DataSet and DataTable overload. Blank SQL is rejected by storing an
    /// error and returning null. Otherwise it resolves connection tokens, clones the caller's
    /// parameters for the provider, fills one table (or one page of it) and applies the schema when
    /// FillSchema is set. Other failures are stored and rethrown.
    /// </summary>
    private DataSet _dataset(DataSet aDataSet, String SqlSentence, String aTableName, int aStartPage = 0, int aPageSize = 0, List<DbParameter> originalParams = null)
    {
        try
        {
            _LastException = null;
            if (SqlSentence == null || SqlSentence == "")
            {
                _LastException = new LocalizedException("Invalid blank SQL sentence",  LocalizedException.SeverityTypes.Important);
                return null;
            }

            int tablesCount = 0;

            if (this.ParseLinkedServers)
            {
                ProcessLinkedServers(ref SqlSentence);
            }

            Type PType ;

            // The parameter class matching the provider is passed to cloneSQLParams, so every
            // adapter built below gets its own fresh parameter objects instead of the caller's.
            if (Type == eDBType.eDBType_SQLSERVER)
            {
                PType = typeof(SqlParameter);
            }
            else if (Type == eDBType.eDBType_ORACLE)
            {
                PType = typeof(OracleParameter);
            }
            else if (Type == eDBType.eDBType_MYSQL)
            {
                PType = typeof(MySqlParameter);
            }
            else
            {
                PType = typeof(DbParameter);
            }

            var sqlParams = SQLUtilities.cloneSQLParams(originalParams, PType );

            // This first adapter also runs ProcessStringParams on the cloned list. It is used for
            // filling only when no page is requested.
            DbDataAdapter Adapter = DataAdapter(SqlSentence, sqlParams);

            if (aDataSet == null)
            {
                aDataSet = new DataSet();
            }
            else
            {
                tablesCount = aDataSet.Tables.Count;
            }

            String aDataTable;
            if (aTableName == "")
            {
                // Default table names follow the existing count: an empty DataSet gets "Table",
                // one with a single table gets "Table0", and one with three tables gets "Table2".
                aDataTable = "Table" + (tablesCount == 0 ? "" : (tablesCount - 1).ToString());
            }
            else
            {
                aDataTable = aTableName;
            }

            // A page size of 0 or less loads every row.
            if (aPageSize <= 0)
            {
                Adapter.Fill(aDataSet, aDataTable);
            }
            else
            {
                String SelectSQL = "";

                // check for sql limit offset
                try
                {
                    // First attempt: the connector's paging SQL with offset start × size, so page
                    // 2 of size 10 skips 20 rows and takes 10. The page is then filled from record
                    // 0 of that result.
                    SelectSQL = _prepareSQLLimitOffset(SqlSentence, aStartPage * aPageSize, aPageSize );

                    Adapter = DataAdapter(SelectSQL, SQLUtilities.cloneSQLParams(originalParams, PType ));
                    Adapter.Fill(aDataSet, 0, aPageSize, aDataTable);
                }
                catch (Exception)
                { 
                    // check for single case select
                    SelectSQL = _prepareSQLRowNumber(SqlSentence, aStartPage * aPageSize, aStartPage * aPageSize + aPageSize, SQLUtilities.cloneSQLParams(originalParams, PType));

                    // Second attempt: a ROW_NUMBER rewrite that keeps rows after start × size up
                    // to start × size + size, which is rows 21 to 30 for page 2 of size 10. A
                    // blank rewrite, or one that fails, falls back to the full query, with Fill
                    // skipping rows on the client.
                    if (!Util.IsBlank(SelectSQL))
                    {
                        try
                        {
                            Adapter = DataAdapter(SelectSQL, SQLUtilities.cloneSQLParams(originalParams, PType));
                            Adapter.Fill(aDataSet, aDataTable);
                        }
                        catch (Exception)
                        {
                            Adapter = DataAdapter(SqlSentence, SQLUtilities.cloneSQLParams( originalParams, PType ));
                            // Last resort: the full query is read, and Fill discards the first
                            // start × size records before keeping aPageSize of them.
                            Adapter.Fill(aDataSet, aStartPage * aPageSize, aPageSize, aDataTable);
                        }
                    }
                    else
                    {
                        Adapter = DataAdapter(SqlSentence, SQLUtilities.cloneSQLParams(originalParams, PType));
                        Adapter.Fill(aDataSet, aStartPage * aPageSize, aPageSize, aDataTable);

                    }
                }
            }

            try
            {
                if (_FillSchema)
                {
                    Adapter.FillSchema(aDataSet, SchemaType.Source, aDataTable);
                }
            }
            catch (Exception exception)
            {
                _LastException = new LocalizedException(exception, "Dataset loaded without Schema", LocalizedException.SeverityTypes.Important);
            }

            // Only the last adapter built is disposed here.
            if (Adapter != null) { Adapter.Dispose(); }

            return aDataSet;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            throw new LocalizedException(e, "Error Loading dataset SQL={0} : {1}", SqlSentence, _LastException.Message);
        }
    }
    
    /// <summary>
    /// Rewrites {~...~} tokens that do not name a registered connection into provider parameters,
    /// creating the list when it is null. Such a token holds a name, a DbType number, a length and
    /// a value, separated by '|'; the first character of the name part is dropped. For
    /// {~xId|11|0|42~}, the parameter is prefix + "Id", of type (DbType)11, length 0, with value
    /// "42" converted by ConvertValue. The token in the SQL becomes prefix + "Id".
    /// </summary>
    private  void ProcessStringParams(ref string SQLSentence, ref List<DbParameter> Params)
    {
        try
        {
            if (SQLSentence.ToLower().Contains("{~")  )
            {
                // Unlike ProcessLinkedServers, this pattern also matches tokens inside string
                // literals, and its content excludes only '~'.
                var regEx = new Regex(@"\{~([^~]+)~\}");
                if (Params == null)
                {
                    Params = new List<DbParameter>();
                }
                    
                object connectionStringName = null;
                IApplication app = (IApplication)ServiceProvider.GetService(typeof(IApplication));
                foreach (IConnectionString cnnstring in app.ConnectionStrings.Values)
                {
                    if (cnnstring.ConnectionString.ToLower() == this.ConnectString.ToLower())
                    {
                        connectionStringName = cnnstring.Name;
                    }
                }

                var matches = regEx.Matches(SQLSentence );

                foreach (Match match in matches)
                {
                    string encodedParam = match.Value.TrimStart('{').TrimEnd('}').TrimStart('~').TrimEnd('~');

                    bool isConnectionString = false;

                    foreach (IConnectionString cnnstring in app.ConnectionStrings.Values)
                    {
                        if (encodedParam.ToLower() == cnnstring.Name.ToLower())
                        {
                            isConnectionString = true;
                            // Catalog names are read with SqlConnectionStringBuilder whatever the
                            // database type. The result is "[catalog]", or "[server].[catalog]"
                            // when the current connection's linked-server entry relates to that
                            // name.
                            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(cnnstring.ConnectionString);
                            string InitialCatalog = "[" + builder.InitialCatalog + "]";

                            if (connectionStringName != null)
                            {
                                if (Extends.LinkedServers.Contains(connectionStringName.ToString()))
                                {
                                    var dictionaryLinkedServer = Extends.LinkedServers[connectionStringName.ToString()];
                                    if (dictionaryLinkedServer.RelatedConnections.ContainsKey(encodedParam))
                                    {
                                        var serviceCnnString = dictionaryLinkedServer.RelatedConnections[encodedParam];
                                        InitialCatalog = $"[{serviceCnnString.ToString()}].[{builder.InitialCatalog}]";
                                    }
                                }
                            }

                            // Connection-name tokens are never treated as parameters, but they are
                            // replaced only when ParseLinkedServers is set.
                            if (ParseLinkedServers)
                            {
                                SQLSentence = SQLSentence.Replace(match.Value, InitialCatalog);
                            }
                        }
                    }

                    if (!isConnectionString)
                    {
                        var paramName = _connector.ParameterNamePrefix + encodedParam.Substring(1, encodedParam.IndexOf("|") - 1);
                        encodedParam = encodedParam.Substring(encodedParam.IndexOf("|") + 1);
                        var dataType = (DbType)Convert.ToInt32(encodedParam.Substring(0, encodedParam.IndexOf("|")));
                        encodedParam = encodedParam.Substring(encodedParam.IndexOf("|") + 1);
                        string length = encodedParam.Substring(0, encodedParam.IndexOf("|"));
                        encodedParam = encodedParam.Substring(encodedParam.IndexOf("|") + 1);
                        // The value keeps everything after the third '|', so it may itself contain
                        // '|'.
                        string value = encodedParam;

                        var aP = _connector.GetDbParameter(paramName, dataType, Convert.ToInt32(length));
                        aP.Value = ConvertValue(value, aP.DbType);
                        Params.Add(aP);

                        // Replace substitutes every occurrence of the same token text.
                        SQLSentence = SQLSentence.Replace(match.Value, paramName);

                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error in ProcessStringParams",  LocalizedException.SeverityTypes.Important);
        }

    }

    /// <summary>
    /// Replaces {~name~} tokens whose text matches a registered connection-string name,
    /// case-insensitively, with that connection's bracketed catalog, prefixed by a linked server
    /// when one is configured. Other tokens are left for ProcessStringParams. If the current
    /// connection is registered as Main and its linked-server entry relates Other to srv, then
    /// {~Other~}.[dbo].[T] becomes [srv].[OtherDb].[dbo].[T], where OtherDb is Other's catalog.
    /// </summary>
    public void ProcessLinkedServers(ref string SQLSentence)
    {
        try
        {
            if (SQLSentence.ToLower().Contains("{~")  )
            {
                // This stricter pattern skips tokens inside string literals (an odd number of
                // quotes follows them); a token before a literal is resolved.
                var regEx2 = new Regex(@"(?![N'])({~([^{}]+)~})(?=(?:[^']*'[^']*')*[^']*$)");

                IApplication app = (IApplication)ServiceProvider.GetService(typeof(IApplication));
                object connectionStringName = null;
                // The current connection's registered name selects the Extends.LinkedServers
                // entry. With no registered match, no linked-server prefix is ever added.
                foreach (IConnectionString cnnstring in app.ConnectionStrings.Values)
                {
                    if (cnnstring.ConnectionString.ToLower() == this.ConnectString.ToLower())
                    {
                        connectionStringName = cnnstring.Name;
                    }
                }

                var matches = regEx2.Matches(SQLSentence );

                foreach (Match match in matches)
                {
                    string encodedParam = match.Value.TrimStart('{').TrimEnd('}').TrimStart('~').TrimEnd('~');

                    var cnnString = encodedParam;

                    foreach (IConnectionString cnnstring in app.ConnectionStrings.Values)
                    {
                        if (cnnString.ToLower() == cnnstring.Name.ToLower())
                        { 
                            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(cnnstring.ConnectionString);
                            string InitialCatalog = "[" + builder.InitialCatalog + "]";

                            if (connectionStringName != null)
                            { 
                                if (Extends.LinkedServers.Contains(connectionStringName.ToString()))
                                {
                                    var dictionaryLinkedServer = Extends.LinkedServers[connectionStringName.ToString()];
                                    if (dictionaryLinkedServer.RelatedConnections.ContainsKey(cnnString))
                                    {
                                        var serviceCnnString = dictionaryLinkedServer.RelatedConnections[cnnString];
                                        InitialCatalog = $"[{serviceCnnString.ToString()}].[{builder.InitialCatalog}]";
                                    }
                                }
                            }

                            SQLSentence = SQLSentence.Replace(match.Value, InitialCatalog);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error in ProcessLinkedServers",  LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Converting a raw value to the given DbType is the connector's job; ProcessStringParams uses
    /// it for token values.
    /// </summary>
    public object ConvertValue(object Value, DbType dbType )
    {
        return _connector.ConvertValue(Value, dbType);
    }

    /// <summary>
    /// The connector builds the paged SQL. _dataset passes the offset first and the page size
    /// second.
    /// </summary>
    private String _prepareSQLLimitOffset(String SQLSentence, int FromRowNumber, int ToRowNumber)
    {
        return _connector.GetPaginatedSql(SQLSentence, FromRowNumber, ToRowNumber );
    }

    /// <summary>
    /// Builds a SQL Server-style ROW_NUMBER paging query, returning "" on any failure so _dataset
    /// can fall back. It splits off the ORDER BY and runs the rest with a 1=0 filter to learn the
    /// columns. It defaults the order to the first column, and adds any order column missing from
    /// the output as an extra aliased column.
    /// </summary>
    private String _prepareSQLRowNumber(String SQLSentence, int FromRowNumber, int ToRowNumber, List<DbParameter> Params)
    {
        try
        {
            string originalSQlSentence = SQLSentence;

            // get order by clause
            string order = SQLUtilities.ProcessOrderBy(ref SQLSentence);
            // check if the select is a simple one
            var dataAdapter = DataAdapter(SQLUtilities.AddWhere(SQLSentence, "1=0", true ), Params );
            // get columns in source query
            DataSet dt = new System.Data.DataSet();
            // Makes a real round trip, but the 1=0 filter returns no rows; only the column list is
            // needed.
            dataAdapter.Fill(dt);

            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            System.Text.StringBuilder filteredColumns = new System.Text.StringBuilder();

            foreach (DataColumn fld in dt.Tables[0].Columns)
            {
                columns.Append(fld.ColumnName + ",");
                filteredColumns.Append("[" + fld.ColumnName + "],");
            }


            if (Util.IsBlank(order))
            {
                // Without an ORDER BY, the first output column, bracket-quoted, orders the rows.
                order = "order by [" + columns.ToString().Trim(',').Split(',')[0] + "]";
            }

            var cReplace = new Regex(Regex.Escape("order by| asc| desc|(|)|[|]"));

            string[] orderSplit = cReplace.Replace(order, "", 1, 1).Split(',');
            for (int i = 0; i <= orderSplit.Length - 1; i++)
            {
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);
                orderSplit[i] = cReplace.Replace(orderSplit[i].Trim(), "", 1, 1);

                orderSplit[i] = orderSplit[i].Trim();
            }

            System.Collections.ArrayList aAddFields = new System.Collections.ArrayList();
            System.Collections.ArrayList aOrderInclude = new System.Collections.ArrayList();
            System.Collections.ArrayList aOrderField = new System.Collections.ArrayList();

            for (int i = 0; i <= orderSplit.Length - 1; i++)
            {
                // A qualified order term such as t.Col is remembered whole and reduced to Col,
                // because the outer query only sees the inner query's column names.
                if (orderSplit[i].ToString().Contains("."))
                {
                                      
                    if (orderSplit[i].Split('.')[1] != "")
                    {
                        aOrderInclude.Add(orderSplit[i]);
                        orderSplit[i] = orderSplit[i].Split('.')[1];
                        aOrderField.Add(orderSplit[i]);
                    }
                }

                // An order column absent from the output is prepended under a random ord alias.
                // Substring(6) removes the first six characters, which must be the word Select.
                // For example, "Select a From T" ordered by b becomes "Select [b] As ord123,  a
                // From T".
                if (!_FieldExists(dt, orderSplit[i].ToString()) )
                {
                    string RefId = "ord" + Util.RandomNumber().ToString();
                    originalSQlSentence = "Select " + "[" + orderSplit[i].ToString().Trim() + "] As " + RefId + ", " + originalSQlSentence.Substring(6);

                    aAddFields.Add(RefId);
                }
            }
            string aFromTable = "tbl" + Util.RandomNumber().ToString();
            string aOrderBy = order ;

            string aRowNumberField = "fld" + Util.RandomNumber().ToString();

            // Qualified terms in the ORDER BY text are replaced with bracketed bare column names
            // for use in the OVER clause.
            for (int i = 0; i <= aOrderInclude.Count - 1; i += 1)
            {
                aOrderBy = aOrderBy.Replace(aOrderInclude[i].ToString(), "[" + aOrderField[i].ToString() + "]");
            }


            // The inner query has its ORDER BY text removed, since the ordering now lives in the
            // OVER clause. Random aliases name the derived tables and the row-number column.
            var NumRowsSQL = String.Format("Select *, row_number() over({0}) As {1} From ({2}) {3}", aOrderBy, aRowNumberField, originalSQlSentence.Replace(order, ""), aFromTable);

            var aLimit = "tbl" + Util.RandomNumber().ToString();

            // The outer select lists only the original columns, so the helper and row-number
            // columns do not reach the DataSet. The lower bound is exclusive and the upper
            // inclusive: 20 and 30 keep rows 21 through 30.
            return String.Format("Select {0} From ({1}) {2} WHERE {3}>{4} And {3}<={5}", filteredColumns.ToString().Trim(','),
                NumRowsSQL, aLimit, aRowNumberField, FromRowNumber, ToRowNumber);
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Matches a trimmed name case-insensitively against the first table's columns; a blank name
    /// never matches.
    /// </summary>
    bool _FieldExists(DataSet DatSet, String ColumnName)
    {
        foreach (DataColumn calField in DatSet.Tables[0].Columns)
        {
            if (!Util.IsBlank(ColumnName.Trim()))
            {
                if (calField.ColumnName.ToLower()== ColumnName.Trim().ToLower())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs a stored procedure that returns no result set. It gets the command with copied
    /// parameters, binds aList, opens the connection and runs each pre instruction. It then
    /// executes the procedure and runs the post instructions in finally. If rows were affected or
    /// no error was recorded, it copies outputs back and asks the connector for the verdict. Any
    /// error, including one in a pre or post instruction, becomes false with LastException set.
    /// </summary>
    private bool _execute_stored(String aStored, BaseCollection aList, bool ParamsByName, ref bool aExists)
    {
        DbCommand Command = null;

        try
        {
            this._LastException = null;
            Command = doGetStored(aStored, ref aExists);
            // Cleared after the command is built, which discards info messages raised on the
            // derivation connection through the same handlers.
            this.ErrorMessage = null;

            if (Command == null)
            {
                _LastException = new LocalizedException("Stored Not found", LocalizedException.SeverityTypes.Important);
                return false;
            }

            if (!doStored_SetParams(Command, aList, ParamsByName))
            {
                return false;
            }

            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            // Unlike ExecuteSql, each pre instruction is its own command, and a failure here
            // aborts the call.
            if (PreSQLInstructions != null)
            {
                foreach (object msSQl in PreSQLInstructions)
                {
                    var PreCommand = _connector.GetDbCommand(msSQl.ToString(), Command.Connection );
                    PreCommand.Transaction = Command.Transaction;
                    PreCommand.ExecuteNonQuery();
                }
            }

            int result = 0;
            try
            {
                result = Command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                if (PostSQLInstructions != null)
                {
                    foreach (object msSQl in this.PostSQLInstructions)
                    {
                        var PostCommand = _connector.GetDbCommand(msSQl.ToString(), Command.Connection);
                        PostCommand.Transaction = Command.Transaction;
                        PostCommand.ExecuteNonQuery();
                    }
                }
            }

            // After execution, output values already sit on the command's parameter objects, so
            // they can still be read once the connection is disposed.
            if( !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
            }

            // A qualifying info message raised by the procedure becomes LastException.
            if (!Util.IsBlank(ErrorMessage))
            {
                _LastException = new Exception(ErrorMessage);
                ErrorMessage = null;
            }

            // With result > 0, outputs are copied even when an info message set LastException.
            // With 0 rows affected and no recorded error, they are copied too.
            if (result > 0 || _LastException == null)
            {
                return doStored_GetParams(Command, aList, ParamsByName);
            }
            else
            {
                return false;
            }
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return false;
        }
        finally
        {
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Like _execute_stored, but executes through a reader whose first result set becomes aResult,
    /// and the verdict also requires that no info message was recorded.
    /// </summary>
    private bool _execute_stored_result(String aStored, BaseCollection aList, ref DataTable aResult, bool ParamsByName, ref bool aExists)
    {
        DbCommand Command = null;

        try
        {
            Command = doGetStored(aStored, ref aExists);
            this._LastException = null;
            this.ErrorMessage = null;

            if (Command == null)
            {
                _LastException = new LocalizedException("Incorrect parameters In stored procedure", LocalizedException.SeverityTypes.Important);
                return false;
            }

            if (!doStored_SetParams(Command, aList, ParamsByName))
            {
                return false;
            }

            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            // doGetStoredResult closes the reader before returning. With SqlClient, output
            // parameter values are available only after that, so doStored_GetParams must come
            // later.
            aResult = doGetStoredResult(Command);

            if (!Util.IsBlank(ErrorMessage))
            {
                this._LastException = new Exception(ErrorMessage);
            }

            ErrorMessage = null;
            if (_LastException == null)
            {
                // The verdict comes from the connector. A false verdict is recorded as
                // LastException, while the outputs are still copied back.
                bool result = _connector.GetStoredResult(Command);

                if (!result)
                {
                    _LastException = new LocalizedException("Stored execution returned False", LocalizedException.SeverityTypes.Important);
                }

                doStored_GetParams(Command, aList, ParamsByName);
                return result;
            }

            return false;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return false;
        }
        finally
        {
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// DataSet counterpart of the overload above: the result sets are loaded into tables named from
    /// TableNames.
    /// </summary>
    private bool _execute_stored_result(String aStored, BaseCollection aList, ref DataSet aResult, String TableNames, bool ParamsByName, bool aExists)
    {
        DbCommand Command = null;

        try
        {
            Command = doGetStored(aStored, ref aExists);
            _LastException = null;
            ErrorMessage = null;

            if (Command == null)
            {
                this._LastException = new LocalizedException("Incorrect parameters In stored procedure", LocalizedException.SeverityTypes.Important);
                return false;
            }

            if (!doStored_SetParams(Command, aList, ParamsByName))
            {
                return false;
            }

            if (!InTrans && Command.Connection.State == ConnectionState.Closed)
            {
                Command.Connection.Open();
            }

            aResult = doGetStoredResult(Command, TableNames);

            if (!Util.IsBlank(ErrorMessage))
            {
                _LastException = new Exception(ErrorMessage);
            }

            ErrorMessage = null;
            if (_LastException == null)
            {
                bool result = _connector.GetStoredResult(Command);

                if (!result)
                {
                    _LastException = new LocalizedException("Stored execution returned False", LocalizedException.SeverityTypes.Important);
                }

                doStored_GetParams(Command, aList, ParamsByName);
                return result;
            }

            return false;
        }
        catch (Exception e)
        {
            _LastException = doProcessError(e);
            return false;
        }
        finally
        {
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates, and optionally opens, a provider connection. A string containing "data source",
    /// "database" or "server" is used as is; anything else is decrypted, falling back to the raw
    /// string if decryption throws. The info-message and StateChange handlers are attached before
    /// opening, so the on-open instructions already run for this first open.
    /// </summary>
    private System.Data.Common.DbConnection _connection(bool aOpen)
    {
        try
        {
            string csSqlServer;
            try
            {
                if (this._ConnectString.ToLower().Contains("data source") || this._ConnectString.ToLower().Contains("database") || this._ConnectString.ToLower().Contains("server"))
                {
                    csSqlServer = this._ConnectString;
                }
                else
                {
                    csSqlServer = new Encryption().DeCrypt(this._ConnectString);
                }
            }
            catch (Exception)
            {
                csSqlServer = this._ConnectString;
            }

            DbConnection dbConnection = this._connector.GetDbConnection(csSqlServer);

            if (this._DBType == eDBType.eDBType_SQLSERVER)
            {
                ((SqlConnection)dbConnection).InfoMessage += new SqlInfoMessageEventHandler(this.OnInfoMessage);
            }
            else if (_DBType == eDBType.eDBType_MYSQL)
            {
                ((MySqlConnection)dbConnection).InfoMessage += new MySqlInfoMessageEventHandler(this.OnInfoMessageMySql);
            }
            else if (_DBType == eDBType.eDBType_ORACLE)
            {
                ((OracleConnection)dbConnection).InfoMessage += new OracleInfoMessageEventHandler(this.OnInfoMessageOracle);
            }

            dbConnection.StateChange += new StateChangeEventHandler(this.OnStateChange);

            if (aOpen)
            {
                dbConnection.Open();
            }

            return dbConnection;
        }
        catch (Exception ex)
        {
            throw new LocalizedException(ex, "Error establishing the connection.", LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// Clones a derived parameter into a fresh object from the connector, copying metadata, the
    /// provider-specific type and the value. The provider cast requires the source to come from the
    /// same provider as the clone.
    /// </summary>
    private DbParameter _parameter_copy(DbParameter aParam)
    {
        DbParameter aClone = this._connector.GetDbParameter();

        aClone.DbType = aParam.DbType;
        aClone.Direction = aParam.Direction;
        aClone.IsNullable = aParam.IsNullable;
        aClone.ParameterName = aParam.ParameterName;
        aClone.Precision = aParam.Precision;
        aClone.Scale = aParam.Scale;
        aClone.Size = aParam.Size;
        aClone.SourceColumn = aParam.SourceColumn;
        aClone.SourceVersion = aParam.SourceVersion;

        // DbType has no member for a table-valued type, so SqlDbType.Structured survives only
        // through this provider-specific copy.
        if (aClone is SqlParameter)
        {
            ((SqlParameter) aClone).SqlDbType = ((SqlParameter) aParam).SqlDbType;
        }
        else if (aClone is MySqlParameter)
        {
            ((MySqlParameter)aClone).MySqlDbType = ((MySqlParameter)aParam).MySqlDbType;
        }
        else if (aClone is OracleParameter)
        {
            ((OracleParameter)aClone).OracleDbType = ((OracleParameter)aParam).OracleDbType;
        }


        aClone.Value = aParam.Value;

        return aClone;
    }

    /// <summary>
    /// Keeps the message text only when the first error has number 0. A later qualifying message
    /// overwrites an earlier one.
    /// </summary>
    private void OnInfoMessage(object sender, SqlInfoMessageEventArgs args)
    {
        if (args.Errors.Count > 0 && args.Errors[0].Number == 0)
        {
            ErrorMessage = args.Message;
        }
    }

    /// <summary>
    /// Keeps any MySQL message whose first entry's level is not "note".
    /// </summary>
    private void OnInfoMessageMySql(object sender, MySqlInfoMessageEventArgs args)
    {
        if (args.errors.Count() > 0)
        {
            var err = args.errors[0];
            if (err.Level.ToLower() != "note")
            {
                ErrorMessage = err.Message;
            }
        }
    }

    /// <summary>
    /// Applies the same rule as the SQL Server handler.
    /// </summary>
    private void OnInfoMessageOracle(object sender, OracleInfoMessageEventArgs args)
    {
        if (args.Errors.Count > 0 && args.Errors[0].Number == 0)
        {
            ErrorMessage = args.Message;
        }
    }

    /// <summary>
    /// Runs every on-open instruction on each Closed-to-Open transition, so a connection that is
    /// reopened later runs them again.
    /// </summary>
    private void OnStateChange(object sender, StateChangeEventArgs args)
    {
        if (_SQLInstructions != null && args.OriginalState == ConnectionState.Closed && args.CurrentState == ConnectionState.Open)
        {
            for (int i = 0; i <= _SQLInstructions.Count - 1; i++)
            {
                var Command = _connector.GetDbCommand(_SQLInstructions[i].ToString(), (DbConnection)sender);
                Command.ExecuteNonQuery();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Counts rows by wrapping the statement, with its ORDER BY removed, in an encapsulating query,
    /// adding the pre and post text and reading ExecuteScalar as an int. The connection comes from
    /// doGetConnection(true) and is released afterwards unless a transaction or KeepOpen keeps it.
    /// </summary>
    private int doRecordCount(string SqlSentence, List<DbParameter> Params )
    {
        DbCommand Command = null;
        try
        {

            var rCountsql = SQLUtilities.EncapsulateSQL(SQLUtilities.RemoveOrderBy(SqlSentence));
            rCountsql = buildSentence(rCountsql);

            Command = _connector.GetDbCommand(rCountsql, doGetConnection(true ));

            if (_InTrans)
            {
                Command.Transaction = _Trans;
            }

            if (Params != null)
            {
                foreach (DbParameter aP in Params)
                {
                    Command.Parameters.Add(aP);
                }
            }

            return Convert.ToInt32(Command.ExecuteScalar());
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error in record count", LocalizedException.SeverityTypes.Important);
        }
        finally
        {
            if (Command != null && !InTrans && !KeepOpen)
            {
                Command.Connection.Dispose();
                Command.Dispose();
            }
        }
    }

    /// <summary>
    /// Opens the connection only when instruction lists exist, runs each pre instruction as its own
    /// command, reads the first result set into a DataTable and runs the post instructions in
    /// finally. Outside transactions, callers have already opened the connection, which
    /// ExecuteReader requires.
    /// </summary>
    private DataTable doGetStoredResult(DbCommand aCommand)
    {
        try
        {
            if (_PreSQLInstructions != null || _PostSQLInstructions != null)
            {
                if (aCommand.Connection.State == ConnectionState.Closed)
                {
                    aCommand.Connection.Open();
                }
            }

            // execute pre instructions
            if (PreSQLInstructions != null)
            {
                foreach (var instruction in PreSQLInstructions)
                {
                    var Command = _connector.GetDbCommand(instruction.ToString(), aCommand.Connection);
                    Command.Transaction = aCommand.Transaction;
                    Command.ExecuteNonQuery();
                }
            }

            try
            {

                using (DbDataReader dr = aCommand.ExecuteReader())
                {
                    DataTable resdt = new DataTable();
                    resdt.Load(dr);

                    dr.Close();

                    return resdt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                if (PostSQLInstructions != null)
                {
                    foreach (var instruction in PostSQLInstructions)
                    {
                        var Command = _connector.GetDbCommand(instruction.ToString(), aCommand.Connection);
                        Command.Transaction = aCommand.Transaction;
                        Command.ExecuteNonQuery();
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error in Stored Results", LocalizedException.SeverityTypes.Important);
        }
    }

    /// <summary>
    /// As in the DataTable overload, the pre/post commands run inside the current transaction.
    /// </summary>
    private DataSet doGetStoredResult(DbCommand aCommand, String TableNames)
    {
        try
        {
            if (_PreSQLInstructions != null || _PostSQLInstructions != null)
            {
                if (aCommand.Connection.State == ConnectionState.Closed)
                {
                    aCommand.Connection.Open();
                }
            }

            // execute pre instructions
            if (PreSQLInstructions != null)
            {
                foreach (string instruction in PreSQLInstructions)
                {
                    var Command = _connector.GetDbCommand(instruction.ToString(), aCommand.Connection);
                    Command.Transaction = aCommand.Transaction;
                    Command.ExecuteNonQuery();
                }
            }

            try
            {
                using (DbDataReader dr = aCommand.ExecuteReader())
                {
                    DataSet resds = new DataSet();
                    // Result sets are matched to the names in order, so "A,B" names the first set
                    // A and the second set B.
                    resds.Load(dr, LoadOption.OverwriteChanges, TableNames.Split(','));

                    dr.Close();

                    return resds;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                if (PostSQLInstructions != null)
                {
                    foreach (string instruction in PostSQLInstructions)
                    {
                        var Command = _connector.GetDbCommand(instruction.ToString(), aCommand.Connection);
                        Command.Transaction = aCommand.Transaction;
                        Command.ExecuteNonQuery();
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new LocalizedException(e, "Error in Stored Results", LocalizedException.SeverityTypes.Important);
        }
    }


    /// <summary>
    /// Passes the connection string and the optional procedure name to the connector's parameter
    /// cache.
    /// </summary>
    public void ClearParamsCache( string cnnstring, string stored = null)
    {
        this._connector.ClearParamsCache( cnnstring, stored );
    }


    /// <summary>
    /// Derives parameters on a dedicated connection that is closed and disposed whatever happens,
    /// then rethrows any captured error unchanged. Callers can therefore still tell an
    /// InvalidOperationException, which counts as a missing procedure, from other failures. The
    /// returned command still references the disposed connection; doGetStored only reads its
    /// parameters.
    /// </summary>
    private DbCommand DeriveParameters(string StoredName)
    {
        DbCommand result = null;
        Exception ex = null;
        try
        {
            using (DbConnection dbConnection = this._connection(false))
            {
                try
                {

                    result = this._connector.GetDbCommand(StoredName, dbConnection);
                    result.CommandType = CommandType.StoredProcedure;
                    if (result.Connection.State == ConnectionState.Closed)
                    {
                        result.Connection.Open();
                    }
                    this._connector.DeriveParameters(result);
                }
                catch (Exception e)
                {
                    ex = e;
                }
                finally
                {
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
            }
        }
        catch (Exception exception)
        {
            throw exception;
        }
        if (ex != null)
        {
            throw ex;
        }
        return result;
    }

    /// <summary>
    /// When either instruction list exists, wraps a sentence with the joined pre and post
    /// instruction text, first adding a ';' to the sentence if it lacks one. With pre ["A;"], post
    /// ["B;"] and "select 1", the result is "A;select 1;B;". With both lists null, the sentence is
    /// returned unchanged.
    /// </summary>
    public string buildSentence(string sqlSentence)
    {
        // add pre and post sql sentences
        StringBuilder sentenceBuilder = new StringBuilder();
        if (_PreSQLInstructions != null || _PostSQLInstructions != null)
        {
            if (!sqlSentence.EndsWith(";"))
            { 
                sqlSentence = sqlSentence + ";";
            }

            if (PreSQLInstructions != null)
            {
                sentenceBuilder.Append(String.Join("", PreSQLInstructions.ToArray()));
            }

            sentenceBuilder.Append(sqlSentence);

            if (PostSQLInstructions != null)
            {
                sentenceBuilder.Append(String.Join("", PostSQLInstructions.ToArray()));
                
            }
            sqlSentence = sentenceBuilder.ToString();
        }

        return sqlSentence;
    }
}
