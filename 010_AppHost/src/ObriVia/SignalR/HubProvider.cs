/*
 * Tracks which authenticated users are connected to a SignalR hub and pushes events to them from
 * outside hub calls. A client calls genericHub.Connect, or OnReconnected after a reconnect, to
 * register its connection. Each registration builds an OnlineUser whose profile is loaded by a
 * stored procedure and stores it in the static ConnectedUsers map, keyed by connection ID. Events
 * reads that same map to find a user's connections by name or ID and sends through the hub context
 * taken from the service provider. SignalRProvider exposes those operations behind
 * ISignalRProvider, and OnDisconnectedAsync removes the entry, so an unregistered connection gets
 * only messages sent to all clients.
 */
using OBRIVIA.Data;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.SignalR;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ObriVia.SignalR
{
    /// <summary>
    /// Forwards each call to the static Events methods, so callers can depend on the interface
    /// alone.
    /// </summary>
    public class SignalRProvider : OBRIVIA.Interfaces.SignalR.Events.ISignalRProvider
    {
        public IDictionary<string, IOnlineUser> OnlineUsers
        {
            get
            {
                // Builds a new dictionary on every read, so adding or removing keys in it leaves
                // ConnectedUsers unchanged, though the OnlineUser values are the same objects.
                return Events.OnlineUsers.ToDictionary(x => x.Key, x => x.Value as OBRIVIA.Interfaces.SignalR.Events.IOnlineUser);
            }
        }

        public void FireGenericUserEvent(EventHelper eventInfo, string UserName)
        {
            Events.FireGenericUserEvent(eventInfo, UserName);
        }

        public void FireGenericUserIDEvent(EventHelper eventInfo, string UserId)
        {
            Events.FireGenericUserIDEvent(eventInfo, UserId);
        }

        public void FireGenericAllUserEvent(EventHelper eventInfo)
        {
            Events.FireGenericAllUserEvent(eventInfo);
        }
    }
    /// <summary>
    /// Sends events from outside a hub call, so each method gets the hub context from the service
    /// provider instead of using a Hub instance.
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Returns the hub's static map itself, not a copy, so entries added by Connect show here
        /// at once.
        /// </summary>
        public static ClassCollection<OnlineUser> OnlineUsers
        {
            get
            {
                return genericHub.ConnectedUsers;
            }
        }


        public static void FireGenericUserEvent(OBRIVIA.Interfaces.SignalR.Events.EventHelper eventInfo, string UserName)
        {
            IHubContext<genericHub> objHub = (IHubContext<genericHub>)OBRIVIA.ServiceProvider.GetService(typeof(IHubContext<genericHub>));

            foreach (KeyValuePair<string, OnlineUser> item in OnlineUsers)
            {
                // Lowercases both names and compares them ordinally, so "ABC" and "abc" match; a
                // user with several connections, such as two browser tabs, gets the event on each
                // one, and null entries are skipped.
                if (item.Value != null && Operators.CompareString(item.Value.Username.ToLower(), UserName.ToLower(), false) == 0)
                    objHub.Clients.Client(item.Key).SendAsync(Strings.StringDecoder.ClientEventName(), eventInfo);
            }
        }

        public static void FireGenericUserIDEvent(OBRIVIA.Interfaces.SignalR.Events.EventHelper eventInfo, string UserId)
        {
            // Resolves the ID to a name and then matches by name, so every connection with that
            // name receives the event, including ones whose own UserId lookup failed.
            string UserName = _getUserName(UserId);
            // When no connected user has the ID, _getUserName returns this same sentinel and
            // nothing is sent.
            if (Operators.CompareString(UserName, Strings.StringDecoder.UnknownUserName(), false) != 0)
            {
                IHubContext<genericHub> objHub = (IHubContext<genericHub>)OBRIVIA.ServiceProvider.GetService(typeof(IHubContext<genericHub>));

                foreach (KeyValuePair<string, OnlineUser> item in OnlineUsers)
                {
                    if (item.Value != null && Operators.CompareString(item.Value.Username.ToLower(), UserName.ToLower(), false) == 0)
                        objHub.Clients.Client(item.Key).SendAsync(Strings.StringDecoder.ClientEventName(), eventInfo);
                }
            }
        }
        /// <summary>
        /// Returns the username of the first entry whose UserId matches exactly, case-sensitive, in
        /// the map's enumeration order.
        /// </summary>
        public static string _getUserName(string UserId)
        {
            foreach (KeyValuePair<string, OnlineUser> item in OnlineUsers)
            {
                if (item.Value != null && Operators.CompareString(item.Value.UserId, UserId, false) == 0)
                    return item.Value.Username;
            }
            return Strings.StringDecoder.UnknownUserName();
        }

        public static void FireGenericAllUserEvent(OBRIVIA.Interfaces.SignalR.Events.EventHelper eventInfo)
        {
            IHubContext<genericHub> objHub = (IHubContext<genericHub>)OBRIVIA.ServiceProvider.GetService(typeof(IHubContext<genericHub>));
            // Clients.All reaches every connection to the hub, including ones that never called
            // Connect and so are not in OnlineUsers.
            objHub.Clients.All.SendAsync(Strings.StringDecoder.ClientEventName(), eventInfo);
        }
    }

    public class genericHub : Hub
    {
        /// <summary>
        /// Guards changes to ConnectedUsers; both fields are static because SignalR creates a new
        /// hub instance for each call, so instance state would not last between calls.
        /// </summary>
        private static object locked = new object();
        public static ClassCollection<OnlineUser> ConnectedUsers = new ClassCollection<OnlineUser>();

        public void allUsersMessage(string message)
        {
            // Sends the caller's identity name along with the text, so receivers need no lookup to
            // show the sender.
            Clients.All.SendAsync(Strings.StringDecoder.AllUsersMessageName(), OBRIVIA.Utilities.General.Security.getIdentity(Context.User).Name, message);
        }

        public void Connect()
        {
            // A caller with no identity is not registered and so never receives per-user events.
            if (OBRIVIA.Utilities.General.Security.getIdentity(Context.User) != null)
            {
                // The profile query runs here, outside the lock, so a slow database does not hold
                // up other callers that need the lock.
                OnlineUser user = new OnlineUser(OBRIVIA.Utilities.General.Security.getIdentity(Context.User).Name, Context.ConnectionId);
                lock (locked)
                    ConnectedUsers.Add(Context.ConnectionId, user);
            }
        }

        /// <summary>
        /// ASP.NET Core SignalR has no server-side reconnect event, so a client that reconnects
        /// calls this itself, as it calls Connect.
        /// </summary>
        public System.Threading.Tasks.Task OnReconnected()
        {
            // Removal and re-adding happen under one lock, so no other locked call sees the
            // connection missing in between; the new OnlineUser reloads the profile from the
            // database while the lock is held.
            lock (locked)
            {
                if (ConnectedUsers.ContainsKey(Context.ConnectionId))
                {
                    ConnectedUsers.Remove(Context.ConnectionId);
                }
                OnlineUser user = new OnlineUser(OBRIVIA.Utilities.General.Security.getIdentity(Context.User).Name, Context.ConnectionId);
                if (!(ConnectedUsers.ContainsKey(Context.ConnectionId)))
                {
                    ConnectedUsers.Add(Context.ConnectionId, user);
                }
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override System.Threading.Tasks.Task OnDisconnectedAsync(Exception exception)
        {
            if (ConnectedUsers.ContainsKey(Context.ConnectionId))
            {
                lock (locked)
                    ConnectedUsers.Remove(Context.ConnectionId);
            }
            // With the entry gone, per-user events no longer target this connection; the base call
            // then finishes the usual disconnect handling.
            return base.OnDisconnectedAsync(exception);
        }
    }

    /// <summary>
    /// Profile of one connection: Username and ConnectionId come from the hub, the other properties
    /// from the database.
    /// </summary>
    public class OnlineUser : OBRIVIA.Interfaces.SignalR.Events.IOnlineUser
    {
        public string Username { get; set; }
        public string ConnectionId { get; set; }
        public string UserId { get; set; }
        public string RoleName { get; set; }
        public string CultureId { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public bool IsAdministrator { get; set; }
        public bool IsDesigner { get; set; }
        public string Reference { get; set; }
        public string Subreference { get; set; }
        public string ProfileName { get; set; }

        public OnlineUser(string lUsername, string lConnectionId)
        {
            Username = lUsername;
            ConnectionId = lConnectionId;

            DataManager objDM = null;
            BaseCollection objHT = new BaseCollection();
            DataTable objServerResultTable = new DataTable();
            try
            {
                // Opens a data manager on a named connection and passes the username as the only
                // stored-procedure parameter.
                objDM = new DataManager(Strings.StringDecoder.ConnectionName(), false, null, null, null);
                objHT.Add(Strings.StringDecoder.UsernameParameter(), lUsername);

                // Only the first row is read; if the call returns false or no rows, every profile
                // property stays null or false.
                if (objDM.ExecuteStoredResult(Strings.StringDecoder.GetUserProcedure(), objHT, ref objServerResultTable))
                {
                    if (objServerResultTable.Rows.Count > 0)
                    {
                        UserId = objServerResultTable.Rows[0][Strings.StringDecoder.UserIdColumn()].ToString();
                        RoleName = objServerResultTable.Rows[0][Strings.StringDecoder.RoleNameColumn()].ToString();
                        CultureId = objServerResultTable.Rows[0][Strings.StringDecoder.CultureIdColumn()].ToString();
                        Email = objServerResultTable.Rows[0][Strings.StringDecoder.EmailColumn()].ToString();
                        FullName = objServerResultTable.Rows[0][Strings.StringDecoder.FullNameColumn()].ToString();
                        // Conversions.ToBoolean accepts text such as "True", "False" or a number,
                        // and other text throws; the catch then leaves this and every later
                        // property at its default while earlier ones keep their values.
                        IsAdministrator = Conversions.ToBoolean(objServerResultTable.Rows[0][Strings.StringDecoder.IsAdministratorColumn()].ToString());
                        IsDesigner = Conversions.ToBoolean(objServerResultTable.Rows[0][Strings.StringDecoder.IsDesignerColumn()].ToString());
                        Reference = objServerResultTable.Rows[0][Strings.StringDecoder.ReferenceColumn()].ToString();
                        Subreference = objServerResultTable.Rows[0][Strings.StringDecoder.SubreferenceColumn()].ToString();
                        ProfileName = objServerResultTable.Rows[0][Strings.StringDecoder.ProfileNameColumn()].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closes the data manager whether the query succeeded, returned nothing or threw.
                if (objDM != null)
                    objDM.Close();
            }
        }

        /// <summary>
        /// Leaves every property null or false.
        /// </summary>
        public OnlineUser()
        {
        }
    }
}
