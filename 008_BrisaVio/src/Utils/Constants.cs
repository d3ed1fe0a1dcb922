// The hidden-string entries that ChatGPTRequest reads as Constants.X(). Their text is not in this
// code base and no table declares them, so every entry throws: a job that reaches one stops there.
using OBRIVIA.Exceptions;

namespace BrisaVio.Utils
{
    /// <summary>
    /// Every entry throws LocalizedException, so request building stops at the first entry it
    /// reads.
    /// </summary>
    internal static class Constants
    {
        static string Missing(string entry)
        {
            // The "Constants." prefix separates these entries in the message from entries of the
            // same name elsewhere, e.g. a Type or Name entry.
            throw new LocalizedException("String table entry {0} is not in this code base.", "Constants." + entry);
        }

        public static string Authorisation() => Missing(nameof(Authorisation));
        public static string AuthorisationBearer() => Missing(nameof(AuthorisationBearer));
        public static string ApplicationJson() => Missing(nameof(ApplicationJson));
        public static string Model() => Missing(nameof(Model));
        public static string Input() => Missing(nameof(Input));
        public static string Temperature() => Missing(nameof(Temperature));
        public static string Tools() => Missing(nameof(Tools));
        public static string ToolChoice() => Missing(nameof(ToolChoice));
        public static string Auto() => Missing(nameof(Auto));
        public static string Stream() => Missing(nameof(Stream));
        public static string StreamOptions() => Missing(nameof(StreamOptions));
        public static string IncludeObfuscation() => Missing(nameof(IncludeObfuscation));
        public static string ParallelToolCalls() => Missing(nameof(ParallelToolCalls));
        public static string Reasoning() => Missing(nameof(Reasoning));
        public static string Verbosity() => Missing(nameof(Verbosity));
        public static string Name() => Missing(nameof(Name));
        public static string Schema() => Missing(nameof(Schema));
        public static string Type() => Missing(nameof(Type));
        public static string JsonSchema() => Missing(nameof(JsonSchema));
        public static string Reference() => Missing(nameof(Reference));
        public static string System() => Missing(nameof(System));
    }
}
