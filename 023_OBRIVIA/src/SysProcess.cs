/*
 * Two static process commands that push events to connected clients over SignalR and report their
 * outcome through the ProcessHelper passed by reference. ToggleMaintenanceMode converts a
 * client-supplied maintenance time to server UTC and stores it as the MaintenanceMode setting.
 * Only when that store succeeds does it notify every user and return script that applies the new
 * state in the browser. RefreshScreen sends a refresh event to one user, or to all users when no
 * user name is given. Both turn any exception into Ret.LastException and a false result.
 */
namespace OBRIVIA
{
    using System;
    using System.Diagnostics;
    using OBRIVIA.Objects;
    using OBRIVIA.Interfaces.SignalR.Events;
    using OBRIVIA.Processing;
    using OBRIVIA.Utilities.General;
  
    public partial class SysProcess
    {
        #region Public Methods

        /// <summary>
        /// Toggles the Maintenance (Shows a Maintenance dialog as soon as the Maintenance MaintenanceDate is reached).
        /// </summary>
        /// <param name="Entity">The entity.</param>
        /// <param name="MaintenanceDate">The maintenance date.</param>
        /// <param name="Ret">The ret.</param>
        /// <returns>
        ///   <c>true</c> if the command was successfully executed, <c>false</c> otherwise.
        /// </returns>
        public static bool ToggleMaintenanceMode(EntityObject Entity, DateTime? MaintenanceDate, DateTime? currentClientTime, ref ProcessManager.ProcessHelper Ret)
        {

            try
            {
                EventHelper eventHelper = new EventHelper(eEventClass.Process, eEventType.Executed);
                eventHelper.masterIdentity = "ToggleMaintenanceMode";

                // A blank date clears maintenance: a null detailIdentity is both stored in the
                // setting and sent to clients.
                if (Util.IsBlank(MaintenanceDate))
                {
                    eventHelper.detailIdentity = null;
                }
                else
                {
                    //Calculates the offset between the client time and the server time.
                    int offset;
                    // Both clocks are cut to the whole hour before subtracting, so the offset
                    // counts whole hours only. For example, server UTC 14:37 becomes 14:00 and
                    // client 16:05 becomes 16:00, giving an offset of -2, so a maintenance date of
                    // 18:00 is stored as 16:00.
                    DateTime hourServerTime = DateTime.ParseExact(DateTime.Now.ToUniversalTime().ToString("yyyyMMddHH00"), "yyyyMMddHHmm", null);
                    DateTime hourClientTime = DateTime.ParseExact(currentClientTime.Value.ToString("yyyyMMddHH00"), "yyyyMMddHHmm", null);

                    offset = (int)(hourServerTime - hourClientTime).TotalHours;
                    //Adds the offset to the original client time.
                    eventHelper.detailIdentity = MaintenanceDate.Value.AddHours(offset).ToString("yyyy-MM-dd HH:mm:ss");
                }

                // Update the maintenance setting
                EntityObject e = new EntityObject("sysSetting", "Settings.SettingName like 'MaintenanceMode'", Ret.ConfToken);
                // The same string is both saved in the setting and carried by the event, so stored
                // and broadcast values match.
                e["SettingValue"] = eventHelper.detailIdentity;
                // The event fires only after the update succeeds, so clients are never told about
                // a setting that was not saved.
                if (e.Update(true, null, null))
                {
                    SignalR.Events.FireGenericAllUserEvent(eventHelper);
                    // Emits a bare null when maintenance is cleared, otherwise the date as a
                    // quoted string literal.
                    Ret.JSCode = String.Format("obrivia.utils.maintenance.set({0});", Util.IsBlank(eventHelper.detailIdentity) ? "null" : ("'" + eventHelper.detailIdentity + "'"));
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    // On a failed update the entity's own exception is passed on to the caller.
                    Ret.LastException = e.LastException;
                    Ret.Success = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool RefreshScreen(EntityObject Entity, string UserName, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                EventHelper eventHelper = new EventHelper(eEventClass.Process, eEventType.Executed);
                eventHelper.masterIdentity = "RefreshScreenFromServer";
                // A blank user name broadcasts the refresh to all users.
                if (Util.IsBlank(UserName))
                {
                    SignalR.Events.FireGenericAllUserEvent(eventHelper);
                }
                else
                {
                    // Otherwise the event is addressed to the given user name only.
                    SignalR.Events.FireGenericUserIDEvent(eventHelper, UserName);
                }

                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion Public Methods
    }
}
