/*
 * Inserts a skin entity after checking insert permission, then, only for designer users, reloads
 * the system cache so the new skin is picked up. Failures and exceptions are reported through
 * Ret.LastException with a false return, following the same pattern as the other entity processes.
 */
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using static OBRIVIA.Processing.ProcessManager;
using OBRIVIA.Security;
using System;
using System.Data.SqlClient;

namespace OBRIVIA.ObjectProcesses
{
    public class Skin
    {
        public static bool InsertSkin(EntityObject Entity, ProcessHelper Ret)
        {
            try
            {
                if (!Entity.CanInsert)
                {
                    Ret.LastException = new LocalizedException("You do Not have enough credentials to insert this Object.", LocalizedException.SeverityTypes.Critical, null);
                    return false;
                }
                else
                {
                    if (Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, ""))
                    {
                        // This reads Ret.ConfToken.UserSecurity, so both must be non-null here; a
                        // null in either is caught below and reported as a failure even though the
                        // insert already succeeded.
                        if (Ret.ConfToken.UserSecurity.IsDesigner)
                        {
                            // ReloadCache gets its own ProcessHelper, so its result never touches
                            // Ret, and the skin insert still reports success if the reload fails.
                            ProcessHelper RetInternal = new ProcessHelper();
                            SysProcess.ReloadCache(null, ref RetInternal);
                        }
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
