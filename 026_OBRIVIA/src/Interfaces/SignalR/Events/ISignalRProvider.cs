using System.Collections.Generic;

namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// Sends events to the connected users; resolved from the service provider.
    /// </summary>
    public interface ISignalRProvider
    {
        IDictionary<string, IOnlineUser> OnlineUsers { get; }

        void FireGenericUserEvent(EventHelper eventInfo, string UserName);

        void FireGenericUserIDEvent(EventHelper eventInfo, string UserId);

        void FireGenericAllUserEvent(EventHelper eventInfo);
    }
}
