/*
 * Changes and reads the offline menu definitions in the configuration database through stored
 * procedures. Each write method (delete, add, relocate) first requires the current user to be a
 * designer. It then opens a DataManager on the "ConfConnectionString" connection, fills a
 * BaseCollection with the procedure parameters, calls ExecuteStored and closes the manager in a
 * finally block. Errors pass through two layers: an inner catch wraps any data failure in a
 * LocalizedException that carries the menu context, and an outer catch hands everything, including
 * a failed designer check, to ThrowLocalizedException with Error severity. GetMenus has the same
 * shape but reads a result table and converts it to a list of collections.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;
using System;
using System.Collections.Generic;
using System.Data;
using static OBRIVIA.Exceptions.LocalizedException;

namespace OBRIVIA.UI
{
    public class MenuManager
    {
        #region Public methods

        /// <summary>
        /// Delete a specific Menu id 
        /// </summary>
        /// <param name="MenuId"></param>
        /// <returns></returns>
        public static bool DeleteMenu(string MenuId)
        {
            try
            {
               // The designer check sits inside the outer try, so the Unauthorized exception
               // raised here is also caught there and passed to ThrowLocalizedException together
               // with SeverityTypes.Error.
               if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
                    throw new LocalizedException("Must be designer to delete Menus", SeverityTypes.Unauthorized,"Security Warning");


               DataManager m_DataMgr = new DataManager("ConfConnectionString");
                OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection();
                try
                {
                    col.Add("MenuId",MenuId);

                    // ExecuteStored signals failure by returning false rather than by throwing.
                    // The message of LastException is rethrown so that the inner catch can add the
                    // menu id. Example: deleting id "7" with failure text M gives "Error deleting
                    // menu Id 7.M".
                    if (m_DataMgr.ExecuteStored("pNet_deleteOfflineMenu", col))
                        return true;
                    else
                        throw new InvalidOperationException(m_DataMgr.LastException.Message);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error deleting menu Id {0}.{1}", new string[] { MenuId, ex.Message });
                }
                finally
                {
                    // Runs after the true return and after every throw, so the manager is closed
                    // either way.
                    m_DataMgr.Close();
                }
            }
            catch (Exception ex)
            {
                // The false result is reached only if ThrowLocalizedException comes back without
                // throwing; a successful call returns from inside the inner try.
                LocalizedException.ThrowLocalizedException(ex, SeverityTypes.Error );
                return false;
 
            }
        }

        /// <summary>
        /// Add a new menu section
        /// </summary>
        /// <param name="AppName"></param>
        /// <returns></returns>
        public static bool AddMenu(string AppName)
        {
            try
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
                    throw new LocalizedException("Must be designer to add Menus", SeverityTypes.Unauthorized, "Security Warning");


                DataManager m_DataMgr = new DataManager("ConfConnectionString");
                OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection();
                try
                {
                    col.Add("appName",AppName);

                    if (m_DataMgr.ExecuteStored("pNet_addOfflineMenu", col))
                        return true;
                    else
                        throw new InvalidOperationException(m_DataMgr.LastException.Message);
                }
                catch (Exception ex)
                {
                    // Unlike delete and relocate, this message holds no identifier, only the
                    // underlying text, for example "Error adding menu :timeout".
                    throw new LocalizedException(ex, "Error adding menu :{0}", new string[] {  ex.Message });
                }
                finally
                {
                    m_DataMgr.Close();
                }
            }
            catch (Exception ex)
            {
                LocalizedException.ThrowLocalizedException(ex, SeverityTypes.Error);
                return false;

            }
        }

        public static bool RelocateMenu(string Id,string Order, object ParentId)
        {
            try
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsDesigner)
                    throw new LocalizedException("Must be designer to relocate Menus", SeverityTypes.Unauthorized, "Security Warning");

                // Order is parsed before the data manager exists. A non-numeric value such as
                // "abc" throws a FormatException that skips the inner catch and reaches the outer
                // one directly, and a null Order converts to 0.
                int m_newOrder = Convert.ToInt32(Order);

                DataManager m_DataMgr = new DataManager("ConfConnectionString");
                OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection();
                try
                {
                    col.Add("MenuId", Id);

                    // A blank ParentId is sent as DBNull, so the procedure receives SQL NULL for
                    // the parent. Any other value is passed on unchanged as an object.
                    if (OBRIVIA.Utilities.General.Util.IsBlank(ParentId))
                        col.Add("ParentMenuId", DBNull.Value);
                    else
                        col.Add("ParentMenuId", ParentId);


                    col.Add("order", m_newOrder);

                    if (m_DataMgr.ExecuteStored("pNet_relocateOfflineMenu", col))
                        return true;
                    else
                        throw new InvalidOperationException(m_DataMgr.LastException.Message);
                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error relocating menu Id {0}.{1}", new string[] { Id, ex.Message });
                }
                finally
                {
                    m_DataMgr.Close();
                }
            }
            catch (Exception ex)
            {
                LocalizedException.ThrowLocalizedException(ex, SeverityTypes.Error);
                return false;

            }
        }


        /// <summary>
        /// Return a list with the Menus in a OfflineMenu
        /// </summary>
        /// <param name="AppName"></param>
        /// <returns></returns>
        public static List<BaseCollection> GetMenus(object AppName)
        {
            try
            {
                DataManager m_DataMgr = new DataManager("ConfConnectionString");
                try
                {
                    DataTable tbl = new DataTable();
                    OBRIVIA.Utilities.General.BaseCollection col = new Utilities.General.BaseCollection();
                    col.Add("AppName", AppName);
                    
                    // The rows come back through the ref parameter tbl, and DataTableToList then
                    // turns them into BaseCollection entries using the configuration token.
                    m_DataMgr.ExecuteStoredResult("pNet_LoadOfflineMenus", col, ref tbl);

                    return tbl.DataTableToList(GlobalVars.ConfToken);

                }
                catch (Exception ex)
                {
                    throw new LocalizedException(ex, "Error loading menus.{0}", new string[] {  ex.Message });
                }
                finally
                {
                    m_DataMgr.Close();
                }
            }
            catch (Exception ex)
            {
                LocalizedException.ThrowLocalizedException(ex, SeverityTypes.Error);
                // Null is returned only if ThrowLocalizedException does not throw, so a caller
                // that uses the result must be ready for it.
                return null;

            }
        }

        #endregion
    }
}
