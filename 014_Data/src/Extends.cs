/*
 * Keeps one process-wide, cached map from each connection-string name to its related child
 * connections and their server names, read from a configuration database. LinkedServers looks the
 * collection up in MemoryCache under a fixed key. On a miss it builds a new collection, whose
 * constructor runs the loading procedure and fills the entries, and caches it with a two-hour
 * sliding expiration. Reload only evicts that cache entry, so the next LinkedServers read rebuilds
 * the collection from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;
using System.Data;
using OBRIVIA;
using System.Runtime.Caching;

public class Extends
{
    public static LinkedServerCollection LinkedServers
    {
        get
        {
            // The cast yields null when the key is absent or has expired, which triggers a
            // rebuild.
            LinkedServerCollection _storeResult = (LinkedServerCollection)MemoryCache.Default.Get("LinkedServers");

            if (_storeResult == null)
            {
                // The constructor queries the database, so a failed load surfaces here as
                // InvalidOperationException.
                _storeResult = new LinkedServerCollection();

                //valores en caché, les doy un tiempo de vida de 2 horas y la prioriadad a NotRemovable.
                CacheItemPolicy _cip = new CacheItemPolicy();
                // Sliding expiration restarts the two hours on every cache read, so a collection
                // read often never expires.
                _cip.SlidingExpiration = new TimeSpan(2, 0, 0);
                _cip.Priority = CacheItemPriority.NotRemovable;

                // Añade el objeto a la cache
                MemoryCache.Default.Add("LinkedServers", _storeResult, _cip);
            }

            return _storeResult;
        }
    }

    [Serializable]
    public class LinkedServer
    {
        public string ConnectionStringName;
        /// <summary>
        /// Filled by _loadSettings with child connection-string id as key and server name as value.
        /// </summary>
        public BaseCollection RelatedConnections = new BaseCollection();
    }

    [Serializable]
    public class LinkedServerCollection : ClassCollection<LinkedServer>
    {
        /// <summary>
        /// Leaves this instance untouched; only the next LinkedServers read sees fresh data.
        /// </summary>
        public void Reload()
        {
            if (MemoryCache.Default.Contains("LinkedServers"))
            {
                MemoryCache.Default.Remove("LinkedServers");
            }
        }

        public LinkedServerCollection()
        {
            _loadSettings();
        }

        /// <summary>
        /// The connection-string name is the key; any exception from adding, including a null name,
        /// becomes false.
        /// </summary>
        public bool Add(LinkedServer Server)
        {
            try
            {
                base.Add(Server.ConnectionStringName.ToString(), Server);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool Remove(LinkedServer Server)
        {
            try
            {
                base.Remove(Server.ConnectionStringName.ToString());
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool Contains(string ConnectionStringName)
        {
            try
            {
                return this.Keys.Contains(ConnectionStringName);
            }
            catch (Exception) { return false; }
        }

        private void _loadSettings()
        {
            try
            {
                // Each row is one parent/child pair: rows (A,B,s1) and (A,C,s2) yield one server A
                // with two related connections. A null table from GetData throws here and is
                // wrapped below.
                foreach (DataRow dr in GetData().Rows)
                {
                    if (!Contains(dr["ConnStringId"].ToString()))
                    {
                        LinkedServer _tmpLinkedServer = new LinkedServer();

                        _tmpLinkedServer.ConnectionStringName = dr["ConnStringId"].ToString();

                        Add(_tmpLinkedServer);
                    }

                    this[dr["ConnStringId"].ToString()].RelatedConnections.Add(dr["ChildConnStringId"].ToString(), dr["ServerName"].ToString());
                }

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error Loading Settings.", ex);
            }
        }

        private DataTable GetData()
        {
            IApplication _app = (IApplication)OBRIVIA.ServiceProvider.GetService(typeof(IApplication));

            System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand("exec pNet_LoadLinkedServer");
            DataTable _dt = new DataTable();
            System.Data.SqlClient.SqlConnection _cn = new System.Data.SqlClient.SqlConnection(_app.ConnectionStrings["ConfConnectionString"].ConnectionString);
            System.Data.SqlClient.SqlDataAdapter _dataAtr = new System.Data.SqlClient.SqlDataAdapter();

            _cmd.CommandType = CommandType.Text;
            _cmd.Connection = _cn;

            try
            {
                _cn.Open();
                _dataAtr.SelectCommand = _cmd;
                _dataAtr.Fill(_dt);

                return _dt;
            }
            catch { return null; }
            finally
            {
                _cn.Close();
                _dataAtr.Dispose();
                _cn.Dispose();
            }
        }
    }
}
