using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace OBRIVIA.Caching
{
    /// <summary>
    /// Per-user session items (the user's ConfToken among them), kept in memory by user name.
    /// The plain members work on the signed-in user of the current request.
    /// </summary>
    public static class MySession
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, object>> _sessions = new(StringComparer.OrdinalIgnoreCase);

        private static string CurrentUserName
        {
            get
            {
                var accessor = (IHttpContextAccessor)ServiceProvider.GetService(typeof(IHttpContextAccessor));
                return accessor?.HttpContext?.User?.Identity?.Name;
            }
        }

        /// <summary>
        /// True when the current request has a signed-in user.
        /// </summary>
        public static bool HasSession => !string.IsNullOrEmpty(CurrentUserName);

        public static Dictionary<string, object> UserSession(string userName)
        {
            return _sessions.GetOrAdd(userName ?? string.Empty, _ => new Dictionary<string, object>());
        }

        public static void AddItem(string key, object value)
        {
            UserSession(CurrentUserName)[key] = value;
        }

        public static bool Contains(string key)
        {
            return HasSession && UserSession(CurrentUserName).ContainsKey(key);
        }

        public static object GetItem(string key)
        {
            return HasSession && UserSession(CurrentUserName).TryGetValue(key, out object value) ? value : null;
        }

        /// <summary>
        /// Drops every user's session, so each rebuilds its items from the configuration.
        /// </summary>
        public static void Clear()
        {
            _sessions.Clear();
        }
    }
}
