/*
 * Inserts and updates arbitrary entities after switching off linked-server parsing on the entity's
 * DataManager, and records the result in a ProcessHelper. Each method checks the entity's
 * permission flag first, and any exception becomes a false result stored in Ret.LastException.
 * After a successful update of an entity whose name matches "sysmodule" in any letter case, an
 * extra SignalR template notification is sent.
 */
using System;
using OBRIVIA.Caching;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA.ObjectProcesses
{
    public class ObjectView
    {
        public static bool InsertObjectWithSQL(EntityObject Entity, ProcessHelper Ret)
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
                    // ParseLinkedServers is set to false before the write and is not restored in
                    // this method, so it stays false on this DataManager afterwards.
                    Entity.DataManager.ParseLinkedServers = false;

                    if (Entity.InsertProcess(Entity.TableName, Objects.Settings.ObjectSettings.eUpdateType.Standard, ""))
                    {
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

        public static bool UpdateObjectWithSQL(EntityObject Entity, ProcessHelper Ret)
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
                    Entity.DataManager.ParseLinkedServers = false;

                    if (Entity.UpdateProcess(Objects.Settings.ObjectSettings.eUpdateType.Standard, ""))
                    {
                        // ToLower makes the check case-insensitive, so "SysModule" and "SYSMODULE"
                        // both trigger the notification, and it runs only when the update has
                        // already succeeded.
                        if (Entity.Name.ToLower() == "sysmodule")
                        {
                            SysProcess.SendTemplateSignalR(Entity, ref Ret);
                        }

                        // Success is set to true after SendTemplateSignalR returns, so any Success
                        // value that call wrote into Ret is overwritten here.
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
