// The hidden-string entries that SSOAuth and ClaveAuth read as Strings.X(). Their text is not in
// this code base and no table declares them, so every entry throws: a job that reaches one stops
// there.
using OBRIVIA.Exceptions;

namespace OBRIVIA.Identity
{
    internal static class Strings
    {
        /// <summary>
        /// Returns string only so each entry can be written as an expression body. It never
        /// returns.
        /// </summary>
        static string Missing(string entry)
        {
            // The entry is the format argument, e.g. "Strings.UserEmail".
            throw new LocalizedException("String table entry {0} is not in this code base.", "Strings." + entry);
        }

        /// <summary>
        /// nameof ties each reported name to its member, so a rename changes both.
        /// </summary>
        public static string EmptyString() => Missing(nameof(EmptyString));
        public static string ExchangeSuffix() => Missing(nameof(ExchangeSuffix));
        public static string UserEmail() => Missing(nameof(UserEmail));
        public static string OutlookAddress() => Missing(nameof(OutlookAddress));
        public static string UserFirstName() => Missing(nameof(UserFirstName));
        public static string UserLastName() => Missing(nameof(UserLastName));
        public static string UserAvatar() => Missing(nameof(UserAvatar));
        public static string RedirectWatcherStart() => Missing(nameof(RedirectWatcherStart));
        public static string RedirectWatcherEnd() => Missing(nameof(RedirectWatcherEnd));
        public static string WatchReloadStart() => Missing(nameof(WatchReloadStart));
        public static string WatchReloadEnd() => Missing(nameof(WatchReloadEnd));
        public static string ClaveLogOutURL() => Missing(nameof(ClaveLogOutURL));
        public static string MethodEntryPoint() => Missing(nameof(MethodEntryPoint));
        public static string elvavelAADTenantNameToken() => Missing(nameof(elvavelAADTenantNameToken));
        public static string elvavelAADClientIdToken() => Missing(nameof(elvavelAADClientIdToken));
        public static string elvavelAADReplyPathToken() => Missing(nameof(elvavelAADReplyPathToken));
        public static string elvavelAADLoginHostToken() => Missing(nameof(elvavelAADLoginHostToken));
    }
}
