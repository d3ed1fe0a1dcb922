/*
 * Holds the connection strings the data layer can use, keyed by their id, and records which two of
 * them are the configuration connection and the main data connection. A UserConnectionCollection
 * is filled by one of three constructors: from two ready UserConnection objects, from the
 * connection string list of the IApplication service found through ServiceProvider, or from an
 * IConfiguration's ConnectionStrings and ConnectionStringProviders sections. Each constructor adds
 * the two named connections first and stores their ids. The lookup properties then read the
 * connection string and database type back through the collection's indexer using those ids.
 */
using System;
using System.Data.Common;
using System.Collections;
using OBRIVIA.Interfaces.Datamanager;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Interfaces;
using Microsoft.Extensions.Configuration;

namespace OBRIVIA.Data
{
    /// <summary>
    /// One connection entry: its id, connection string and database type, plus three optional lists
    /// of SQL context that stay null unless given here or set later.
    /// </summary>
    [Serializable]
    public class UserConnection
    {
        /// <summary>
        /// Key under which the entry is stored in UserConnectionCollection; the collection reads it
        /// directly.
        /// </summary>
        internal string _ConnStringId;
        internal bool _Encripted;
        internal string _ConnString;
        internal galriTia.eDBType _DBType;
        internal ArrayList _SQLContext;
        internal ArrayList _PreSQLContext;
        internal ArrayList _PostSQLContext;

        public UserConnection(string ConnStringId, string ConnString, galriTia.eDBType DBType, bool Encripted = false, ArrayList SQLContext = null, ArrayList PreSQLContext = null, ArrayList PostSQLContext = null)
        {
            _ConnStringId = ConnStringId;
            _ConnString = ConnString;
            _DBType = DBType;
            _Encripted = Encripted;
            // A null list is skipped, so the field keeps its default null; users of the context
            // properties must allow for null.
            if (SQLContext != null) _SQLContext = SQLContext;
            if (PreSQLContext != null) _PreSQLContext = PreSQLContext;
            if (PostSQLContext != null) _PostSQLContext = PostSQLContext;
        }
        public string ConnString { get { return _ConnString; } }
        public galriTia.eDBType DBType { get { return _DBType; } }
        public ArrayList SQLContext { get { return _SQLContext; } set { _SQLContext = value; } }
        public ArrayList PreSQLContext { get { return _PreSQLContext; } set { _PreSQLContext = value; } }
        public ArrayList PostSQLContext { get { return _PostSQLContext; } set { _PostSQLContext = value; } }
    }
    /// <summary>
    /// Collection keyed by each entry's id; the ids of the configuration and main data connections
    /// are kept apart so the properties below can find them.
    /// </summary>
    [Serializable]
    public class UserConnectionCollection : ClassCollection<UserConnection>
    {
        string _ConfDataConnId;
        string _MainDataConnId;

        /// <summary>
        /// Both entries go through Add below, which returns false instead of throwing if the base
        /// collection rejects an entry; the ids are recorded either way.
        /// </summary>
        public UserConnectionCollection(UserConnection ConfUserConn, UserConnection MainDataUserConn)
        {
            this.Add(ConfUserConn);
            _ConfDataConnId = ConfUserConn._ConnStringId;
            this.Add(MainDataUserConn);
            _MainDataConnId = MainDataUserConn._ConnStringId;
        }

        /// <summary>
        /// Matches the two names against the IApplication connection strings, ignoring case. If
        /// both names are the same, the else branch never sets bFoundData, so the data check
        /// throws. Every exception, including the two thrown below, is rethrown wrapped in a
        /// LocalizedException prefixed with 'UserConnectionString exception'.
        /// </summary>
        public UserConnectionCollection(string ConfUserConnName, string MainDataUserConnName)
        {
            try
            {
                var app = (IApplication)ServiceProvider.GetService(typeof(IApplication));
                bool bFoundConf = false;
                bool bFoundData = false;
                foreach (IConnectionString conn in app.ConnectionStrings.Values)
                {
                    if (conn.Name.ToLower() == ConfUserConnName.ToLower())
                        bFoundConf = true;
                    else if (conn.Name.ToLower() == MainDataUserConnName.ToLower())
                        bFoundData = true;
                    // Stops scanning as soon as both names have been seen.
                    if (bFoundConf && bFoundData)
                        break;
                }
                if (!bFoundConf)
                {
                    throw new LocalizedException("Conf connection string not defined", LocalizedException.SeverityTypes.Error);
                }
                if (!bFoundData)
                {
                    throw new LocalizedException("Data connection string not defined", LocalizedException.SeverityTypes.Error);
                }

                // Looked up with the names exactly as the caller passed them, after the
                // case-insensitive check above.
                var cs1 = app.ConnectionStrings[ConfUserConnName];
                var cs2 = app.ConnectionStrings[MainDataUserConnName];
                var uc1 = new UserConnection(cs1.Name, cs1.ConnectionString, DataManager.GetDBType(cs1.ProviderName));
                var uc2 = new UserConnection(cs2.Name, cs2.ConnectionString, DataManager.GetDBType(cs2.ProviderName));
                this.Add(uc1);
                _ConfDataConnId = uc1._ConnStringId;
                this.Add(uc2);
                _MainDataConnId = uc2._ConnStringId;

                // Adds every remaining connection string after the two main ones, each with no SQL
                // context lists.
                foreach (IConnectionString Connection in app.ConnectionStrings.Values)
                {
                    if (Connection.Name != cs2.Name && Connection.Name != cs1.Name)
                    {
                        UserConnection zDMConn = new UserConnection(Connection.Name, Connection.ConnectionString, DataManager.GetDBType(Connection.ProviderName), false, null, null, null);
                        Add(zDMConn);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new LocalizedException(Ex, "UserConnectionString exception: {0}", Ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// The entries named ConfConnectionString and DataConnectionString are always added first.
        /// Each connection's database type is read from the ConnectionStringProviders section under
        /// the same key, e.g. ConnectionStringProviders:DataConnectionString.
        /// </summary>
        public UserConnectionCollection(IConfiguration config)
        {
            try
            {
                UserConnection zDMConn1 = new UserConnection("ConfConnectionString", config.GetConnectionString("ConfConnectionString"), DataManager.GetDBType(config.GetSection("ConnectionStringProviders:ConfConnectionString").Value), false, null, null, null);
                UserConnection zDMConn2 = new UserConnection("DataConnectionString", config.GetConnectionString("DataConnectionString"), DataManager.GetDBType(config.GetSection("ConnectionStringProviders:DataConnectionString").Value), false, null, null, null);
                this.Add(zDMConn1);
                _ConfDataConnId = zDMConn1._ConnStringId;
                this.Add(zDMConn2);
                _MainDataConnId = zDMConn2._ConnStringId;
                // Every other child of ConnectionStrings is added too; a key that Add rejects is
                // dropped without error.
                foreach (IConfigurationSection Connection in config.GetSection("ConnectionStrings").GetChildren())
                {
                    if(Connection.Key != "ConfConnectionString" && Connection.Key != "DataConnectionString")
                    {
                        var uc = new UserConnection(Connection.Key, config.GetConnectionString(Connection.Key), DataManager.GetDBType(config.GetSection("ConnectionStringProviders:"+Connection.Key).Value), false, null, null, null);
                        Add(uc);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new LocalizedException(Ex, "UserConnectionString exception: {0}", Ex.Message);
            }
        }

        /// <summary>
        /// These four properties resolve the stored ids through the collection indexer on each
        /// call.
        /// </summary>
        public string ConfConnString { get { return this[_ConfDataConnId].ConnString; } }
        public galriTia.eDBType ConfConnDbType { get { return this[_ConfDataConnId].DBType; } }
        public string MainDataConnString { get { return this[_MainDataConnId].ConnString; } }
        public galriTia.eDBType MainDataConnDbType { get { return this[_MainDataConnId].DBType; } }
        public string ConfConnStringId { get { return _ConfDataConnId; } }
        public string MainDataConnStringId { get { return _MainDataConnId; } }

        /// <summary>
        /// Stores the entry under its own id; any exception from the base Add becomes a false
        /// result.
        /// </summary>
        public bool Add(UserConnection UserConnection)
        {
            try
            {
                this.Add(UserConnection._ConnStringId, UserConnection);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool Remove(UserConnection UserConnection)
        {
            try
            {
                this.Remove(UserConnection._ConnStringId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the key set only; any exception yields false.
        /// </summary>
        public bool Contains(string UserConnStringId)
        {
            try
            {
                return this.Keys.Contains(UserConnStringId);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
