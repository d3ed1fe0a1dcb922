using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// Pushes SignalR events to connected clients and tracks who is online, keyed by connection.
    /// </summary>
    public interface IEventsService
	{
		/// <summary>
		/// Gets the collection of online users.
		/// </summary>
		/// <returns>A dictionary where the key is the connection Id and the value is the user details.</returns>
		IDictionary<string,IOnlineUser> GetOnlineUsers();

		/// <summary>
		/// Fires a generic event to all connections associated with the specified username.
		/// </summary>
		/// <param name="eventInfo">Information about the event to be fired.</param>
		/// <param name="userName">The username of the users to receive the event.</param>
		/// <param name="ct">Token to cancel the asynchronous operation (optional).</param>
		Task FireGenericUserEventAsync(EventHelper eventInfo, string userName, CancellationToken ct = default);

		/// <summary>
		/// Fires a generic event to all connections associated with the specified user ID.
		/// </summary>
		/// <param name="eventInfo">Information about the event to be fired.</param>
		/// <param name="userId">The user ID of the users to receive the event.</param>
		/// <param name="ct">Token to cancel the asynchronous operation (optional).</param>
		Task FireGenericUserIdEventAsync(EventHelper eventInfo, string userId, CancellationToken ct = default);

		/// <summary>
		/// Fires a generic event to all online users.
		/// </summary>
		/// <param name="eventInfo">Information about the event to be fired.</param>
		/// <param name="ct">Token to cancel the asynchronous operation (optional).</param>
		Task FireGenericAllUserEventAsync(EventHelper eventInfo, CancellationToken ct = default);

		/// <summary>
		/// Registers an online user.
		/// </summary>
		/// <param name="user">The user object to be registered.</param>
		Task RegisterConnectionAsync(object user);

		/// <summary>
		/// Unregisters a user by their connection ID.
		/// </summary>
		/// <param name="connectionId">The connection ID of the user to unregister.</param>
		Task UnregisterConnectionAsync(string connectionId);
	}
}
