/*
 * Handles notices for the current user taken from GlobalVars.ConfToken. It builds a navigation
 * node for one notice, marks notices as read, and counts notifications for the badge. The two
 * database methods open a DataManager on "ConfConnectionString", run one stored procedure and
 * close the manager in finally. Every error leaves wrapped in a LocalizedException with Error
 * severity.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using static OBRIVIA.User.Interface.UserNavigateNodes;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using System;
using System.Data;
using System.Web;
using static OBRIVIA.Exceptions.LocalizedException;

namespace OBRIVIA.UI
{
    public class Notify
    {
        /// <summary>
        /// Returns a specific notice
        /// </summary>
        /// <param name="NoticeId"></param>
        /// <returns></returns>
        public static NavigationNode GetNotice(string NoticeId)
        {
            try
            {
                NavigationNode result = new NavigationNode();
                // The node fills itself from the notice id, using the current user's security
                // settings.
                result.BuildNodeFromNotice(NoticeId, GlobalVars.ConfToken.UserSecurity);
                return result;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, SeverityTypes.Error);
            }
        }

        /// <summary>
        /// Set a specific notice to Is Readed
        /// </summary>
        /// <param name="NoticeId"></param>
        /// <returns></returns>
        public static bool SetNoticeIsRead(string NoticeId)
        {
            DataManager m_DataMgr = new DataManager("ConfConnectionString");
            OBRIVIA.Utilities.General.BaseCollection col = new OBRIVIA.Utilities.General.BaseCollection();
            try
            {
                // A null id is sent as DBNull, so the procedure receives SQL NULL instead of a
                // notice id. An empty string is passed through as it is.
                if (NoticeId == null )
                    col.Add("NoticeId", DBNull.Value);
                else
                    col.Add("NoticeId", NoticeId);

                col.Add("UserId", GlobalVars.ConfToken.UserSecurity.UserId);

                // A false return means the call failed. Its stored LastException is thrown and
                // then wrapped by the catch below.
                if (!m_DataMgr.ExecuteStored("pNet_NoticeIsRead", col))
                    throw m_DataMgr.LastException;

                return true;
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, SeverityTypes.Error);
            }
            finally
            {
                m_DataMgr.Close();
            }
        }

        /// <summary>
        /// Get the current number of notifications to show in the notify badge
        /// </summary>
        /// <returns></returns>
        public static int GetBadgeValue()
        {
            DataManager m_DataMgr = new DataManager("ConfConnectionString");
            DataTable tbl = new DataTable();
            try
            {
                OBRIVIA.Utilities.General.BaseCollection col = new OBRIVIA.Utilities.General.BaseCollection() {
                    {"UserId", GlobalVars.ConfToken.UserSecurity.UserId },
                    {"currentReference", GlobalVars.ConfToken.UserSecurity.Reference}
                };

                m_DataMgr.ExecuteStoredResult("pNet_getNotificationBadgeCount", col, ref tbl);

                // The count is the first cell of the first row, unboxed straight to int. A result
                // with no rows throws IndexOutOfRangeException, and a value of another type, such
                // as a long or DBNull, throws InvalidCastException; both are wrapped by the catch.
                return (int)tbl.Rows[0][0];
            }
            catch (Exception ex)
            {
                throw new LocalizedException(ex, SeverityTypes.Error);
            }
            finally
            {
                // The table is disposed here on both the success and failure paths, after its
                // value has been read.
                tbl.Dispose();
                m_DataMgr.Close();
            }
        }
    }
}
