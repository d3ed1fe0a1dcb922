using System;
using Microsoft.Extensions.Caching.Memory;

namespace OBRIVIA.Caching
{
    /// <summary>
    /// The application-wide cache: the IMemoryCache that the start registers.
    /// </summary>
    public static class MyCache
    {
        private static readonly IMemoryCache _fallback = new MemoryCache(new MemoryCacheOptions());

        private static IMemoryCache Cache => (IMemoryCache)ServiceProvider.GetService(typeof(IMemoryCache)) ?? _fallback;

        public static object GetItem(string key)
        {
            return Cache.Get(key);
        }

        public static void AddItem(string key, object value)
        {
            Cache.Set(key, value);
        }

        /// <summary>
        /// Expires after the given minutes; -1 (or less) keeps the item until it is removed.
        /// </summary>
        public static void AddItem(string key, object value, int minutes)
        {
            if (minutes < 0)
                Cache.Set(key, value);
            else
                Cache.Set(key, value, TimeSpan.FromMinutes(minutes));
        }

        public static void AddItem(string key, object value, TimeSpan expiration)
        {
            Cache.Set(key, value, expiration);
        }

        /// <summary>
        /// With sliding, each read pushes the expiry forward by the given time.
        /// </summary>
        public static void AddItem(string key, object value, TimeSpan expiration, bool sliding)
        {
            var options = new MemoryCacheEntryOptions();
            if (sliding)
                options.SetSlidingExpiration(expiration);
            else
                options.SetAbsoluteExpiration(expiration);
            Cache.Set(key, value, options);
        }

        public static void RemoveItem(string key)
        {
            Cache.Remove(key);
        }

        public static void Clear()
        {
            if (Cache is MemoryCache memoryCache)
                memoryCache.Clear();
        }
    }
}
