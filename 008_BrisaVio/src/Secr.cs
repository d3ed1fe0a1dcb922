using Microsoft.Extensions.Configuration;

namespace BrisaVio
{
    /// <summary>
    /// The SECRETnn values that APIService and AssistantCalling read. They are secrets: each one
    /// comes from the configuration by its name (section "Secr", e.g. "Secr:SECRET10"), never from
    /// code. A name that is not configured gives null.
    /// </summary>
    public static class Secr
    {
        /// <summary>
        /// Each property reads the configuration again on every access, so a change to the
        /// configuration is seen at the next read.
        /// </summary>
        static string Get(string name)
        {
            IConfiguration configuration = (IConfiguration)OBRIVIA.ServiceProvider.GetService(typeof(IConfiguration));
            // If no IConfiguration is registered, the null-conditional skips both the section and
            // the indexer and returns null. An absent key under "Secr" also gives null. Callers
            // must handle null either way.
            return configuration?.GetSection("Secr")[name];
        }

        /// <summary>
        /// The property name is the key, so renaming a property changes which setting it reads.
        /// </summary>
        public static string SECRET6 => Get(nameof(SECRET6));
        public static string SECRET10 => Get(nameof(SECRET10));
        public static string SECRET11 => Get(nameof(SECRET11));
        public static string SECRET12 => Get(nameof(SECRET12));
        public static string SECRET13 => Get(nameof(SECRET13));
        public static string SECRET14 => Get(nameof(SECRET14));
        public static string SECRET16 => Get(nameof(SECRET16));
        public static string SECRET17 => Get(nameof(SECRET17));
        public static string SECRET18 => Get(nameof(SECRET18));
        public static string SECRET19 => Get(nameof(SECRET19));
        public static string SECRET20 => Get(nameof(SECRET20));
        public static string SECRET21 => Get(nameof(SECRET21));
        public static string SECRET22 => Get(nameof(SECRET22));
        public static string SECRET23 => Get(nameof(SECRET23));
        public static string SECRET24 => Get(nameof(SECRET24));
        public static string SECRET25 => Get(nameof(SECRET25));
        public static string SECRET26 => Get(nameof(SECRET26));
        public static string SECRET27 => Get(nameof(SECRET27));
        public static string SECRET28 => Get(nameof(SECRET28));
        public static string SECRET29 => Get(nameof(SECRET29));
        public static string SECRET30 => Get(nameof(SECRET30));
        public static string SECRET31 => Get(nameof(SECRET31));
        public static string SECRET32 => Get(nameof(SECRET32));
        public static string SECRET33 => Get(nameof(SECRET33));
        public static string SECRET34 => Get(nameof(SECRET34));
        public static string SECRET35 => Get(nameof(SECRET35));
        public static string SECRET36 => Get(nameof(SECRET36));
        public static string SECRET37 => Get(nameof(SECRET37));
        public static string SECRET38 => Get(nameof(SECRET38));
        public static string SECRET39 => Get(nameof(SECRET39));
    }
}
