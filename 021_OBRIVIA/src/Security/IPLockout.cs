/*
 * Answers whether an IP address is locked out now, reading active lockouts from the configuration
 * database once and then from the cache. IsIPBlocked holds a static lock and calls ReadIPs, which
 * enters the same lock again (the same thread may re-enter), then filters a fresh DataView over
 * the shared cached table and checks each matching row's dates against the local clock.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using OBRIVIA.Caching;
using OBRIVIA.Interfaces.Datamanager;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
    public class IPLockout
    {
        private static object IPListLock = new object();

        /// <summary>
        /// Loads active lockouts once and caches them without expiry under "flxIPLockout". The
        /// lock keeps concurrent callers from querying the database at the same time.
        /// </summary>
        private static DataView ReadIPs()
        {
            lock (IPListLock)
            {
                try
                {
                    DataTable _dtTable = (DataTable)MyCache.GetItem("flxIPLockout");

                    if (_dtTable is null)
                    {
                        _dtTable = new DataTable();

                        String _connectString = ((IApplication)ServiceProvider.GetService(typeof(IApplication))).ConnectionStrings["ConfConnectionString"].ConnectionString;
                        // Lockouts already ended are left out at load time, but rows that end
                        // later stay cached after their end, which is why IsIPBlocked re-checks
                        // dates.
                        String _sqlSelect = "select IP,LockoutDate,LockoutEndDate from Security_IP_Lockout where (LockoutEndDate is null or LockoutEndDate>=getdate())";

                        using (SqlConnection conn = new SqlConnection(_connectString))
                        {
                            conn.Open();

                            using (var _mySqlDataAdapter = new SqlDataAdapter(_sqlSelect, conn))
                            {
                                _mySqlDataAdapter.Fill(_dtTable);
                            }
                        }
                        MyCache.AddItem("flxIPLockout", _dtTable, -1);
                    }

                    return new DataView(_dtTable);
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Error reading Security_IP_Lockout", e);
                }
            }
        }

        public static bool IsIPBlocked(string IP)
        {
            lock (IPListLock)
            {
                DataView _ds = ReadIPs();

                // Single quotes are doubled for the filter literal, so a'b becomes IP='a''b'; a
                // null IP gives IP='' and matches only empty addresses.
                _ds.RowFilter = String.Format("IP='{0}'", IP?.Replace("'", "''"));
                if (_ds.Count > 0)
                {
                    foreach (DataRowView _dr in _ds)
                    {
                        // A row counts only once its start is reached and while its end is blank
                        // or still ahead; the query used the database clock, this uses the local
                        // one.
                        if ((DateTime)_dr["LockoutDate"] <= DateTime.Now)
                        {
                            if ((Util.IsBlank(_dr["LockoutEndDate"])) || ((DateTime)_dr["LockoutEndDate"] >= DateTime.Now))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
