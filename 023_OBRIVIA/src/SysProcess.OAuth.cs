/*
 * Stores an OAuth access token delivered to a webhook, then notifies the sending user. Token
 * fields come from the request's form or query, and access_token and expires_in are required. A
 * token row is saved through the pNet_SaveToken stored procedure, then a SignalR event carrying
 * the webhook id and token goes to the sender_Id user. Failures are recorded on Ret instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Utilities.General;

namespace OBRIVIA
{
    /// <summary>
    /// Main process class
    /// </summary>
    public partial class SysProcess
    {
        public static bool SaveObriviaAuth(EntityObject Entity, string WebhookId, dynamic Request, ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                // The webhook hands over the ASP.NET Core request: its query, and its form on a POST.
                Microsoft.AspNetCore.Http.HttpRequest HttpRequest = Request;
                // A form value wins over a query value with the same key, but only when the
                // request has form content.
                string Param(string Key) => HttpRequest.HasFormContentType && HttpRequest.Form.ContainsKey(Key) ? HttpRequest.Form[Key] : HttpRequest.Query[Key];

                if (Util.IsBlank(Param("access_token")))
                {
                    throw new ArgumentException("Can't find access_token in current request");

                }
            
                if (Util.IsBlank(Param("expires_in")))
                {
                    throw new ArgumentException("Can't find expires_in in current request");
                }

                //--- Save token ---

                EntityObject SysToken = new EntityObject("sysToken", Ret.ConfToken);
                DataManager dm = new DataManager(Ret.ConfToken.ConfConnString, Ret.ConfToken.ConfDBType);
               
               

                BaseCollection Params = new BaseCollection();
                // Unlike access_token and expires_in, sender_Id is not checked for blank before
                // being used as the row id.
                Params.Add("Id", Param("sender_Id"));
                Params.Add("TokenType", "external_obrivia");
                Params.Add("AccessToken", Param("access_token"));
                Params.Add("RefreshToken", Param("refresh_token"));

                Params.Add("RefreshData", DBNull.Value);
                Params.Add("Scope", DBNull.Value);
                // Local time is used, so expires_in "3600" gives now plus one hour. A non-numeric
                // value throws FormatException, which the catch below records.
                Params.Add("ExpiryDate", DateTime.Now.AddSeconds(Convert.ToDouble(Param("expires_in"))));

                Params.Add("AppName", WebhookId);

                dm.ExecuteStored("pNet_SaveToken", Params);
                // DataManager reports failures here instead of throwing. Rethrowing sends them to
                // the catch and skips the event.
                if (dm.LastException != null)
                {
                    throw dm.LastException;
                }

                EventHelper Eveh = new EventHelper(eEventClass.Process, eEventType.Info);
                Dictionary<string, object> eveSender = new Dictionary<string, object>(); 
                eveSender.Add("AppName", WebhookId);
                eveSender.Add("AccessToken", Param("access_token"));
                Eveh.sender = eveSender;
                Eveh.masterIdentity = "authorizedPage";

                OBRIVIA.SignalR.Events.FireGenericUserIDEvent(Eveh, Param("sender_Id"));
                
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }


            // Success is never set to true here, so a clean run returns whatever Ret.Success
            // already held.
            return Ret.Success;
        }

    }
}
