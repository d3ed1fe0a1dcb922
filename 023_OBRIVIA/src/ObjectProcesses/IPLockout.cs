/*
 * Runs permission-checked insert, update and delete operations for IP lockout entities and reports
 * the outcome through a shared ProcessHelper. Each method first checks the entity's matching Can
 * flag, then delegates the write to the entity's own process method. After a successful write it
 * drops the "flxIPLockout" cache entry, so the next read rebuilds it from the stored data. No
 * method throws: any exception is caught and stored in Ret.LastException, and false is returned.
 */
using System;
using System.Data.SqlClient;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Security;

namespace OBRIVIA.ObjectProcesses
{
    public class IPLockout
    {
        public static bool InsertIPLockout(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                // When the permission check fails, only LastException is written and Ret.Success
                // keeps whatever value it had before, so callers should rely on the returned bool.
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to insert this Object.", LocalizedException.SeverityTypes.Critical, null);
                    return false;
                }
                else
                {
                    if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
                    {
                        // The cache is cleared only after a successful insert; when InsertProcess
                        // fails, the cached lockout list stays as it was.
                        MyCache.RemoveItem("flxIPLockout");
                        Ret.Success = true;
                        return true;
                    }
                    else
                    {
                        Ret.Success = false;
                        // The entity's own LastException is passed on unchanged, so the caller
                        // sees why the write failed rather than a generic error.
                        Ret.LastException = Entity.LastException;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised by the permission flags, the process call or the cache removal
                // all end up here as a false result with the exception attached.
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool UpdateIPLockout(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanUpdate)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to update this Object.", LocalizedException.SeverityTypes.Critical, null);
                    return false;
                }
                else
                {
                    // Unlike insert and delete, UpdateProcess takes no table name and works from
                    // the entity alone.
                    if (Entity.UpdateProcess(ObjectSettings.eUpdateType.Standard, ""))
                    {
                        MyCache.RemoveItem("flxIPLockout");
                        Ret.Success = true;
                        return true;
                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = Entity.LastException;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool DeleteIPLockout(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanDelete)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to delete this Object.", LocalizedException.SeverityTypes.Critical, null);
                    return false;
                }
                else
                {
                    // Delete follows the same order as insert, and the cache entry is removed only
                    // after DeleteProcess reports success.
                    if (Entity.DeleteProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
                    {
                        MyCache.RemoveItem("flxIPLockout");
                        Ret.Success = true;
                        return true;
                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = Entity.LastException;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

    }
}
