/*
 * Supplies the fixed tag keys and error-message prefixes used by Tracer. The strings are kept as a
 * masked byte array that the static constructor unmasks in place exactly once, before any accessor
 * can run. Each accessor returns its slot in StringCache, calling Decode only while that slot is
 * still null, so every string is converted from UTF-8 at most once under normal use. The accessors
 * read consecutive byte slices that run from offset 0 to 171 without gaps or overlap.
 */
using System.Text;

namespace Strings
{
    internal class StringTable
    {
        /// <summary>
        /// After the static constructor runs, this holds the unmasked bytes; accessors only read
        /// it, and rewriting it would change strings not yet cached.
        /// </summary>
        internal static byte[] EncodedData;
        /// <summary>
        /// One slot per accessor, indexes 0 to 13; a null entry means the string has not been
        /// decoded yet.
        /// </summary>
        internal static string[] StringCache;

        /// <summary>
        /// Reads count bytes starting at offset, caches the resulting string at index and returns
        /// it. If two threads decode the same slot at once, both produce equal strings and the last
        /// write remains. For example, GetCategoryTagKey calls Decode(2, 21, 4), which reads bytes
        /// 21 to 24.
        /// </summary>
        static string Decode(int index, int offset, int count)
        {
            string value = Encoding.UTF8.GetString(EncodedData, offset, count);
            StringCache[index] = value;
            return value;
        }

        static StringTable()
        {
            // The size must match the highest accessor index plus one; a larger index throws
            // IndexOutOfRangeException.
            StringCache = new string[14];
            byte[] array = new byte[]
            {
                233,
                217,
                205,
                200,
                218,
                202,
                237,
                206,
                214,
                202,
                214,
                200,
                210,
                222,
                247,
                202,
                207,
                201,
                219,
                220,
                132,
                235,
                197,
                205,
                215,
                240,
                223,
                223,
                194,
                197,
                219,
                217,
                230,
                238,
                250,
                200,
                234,
                235,
                205,
                238,
                246,
                234,
                246,
                232,
                242,
                254,
                199,
                234,
                244,
                239,
                234,
                246,
                242,
                243,
                249,
                239,
                168,
                210,
                244,
                245,
                215,
                244,
                224,
                252,
                156,
                130,
                156,
                144,
                168,
                154,
                130,
                142,
                150,
                138,
                143,
                143,
                220,
                183,
                150,
                138,
                144,
                158,
                155,
                141,
                176,
                158,
                145,
                152,
                147,
                155,
                159,
                131,
                151,
                217,
                152,
                156,
                174,
                141,
                164,
                172,
                182,
                182,
                171,
                162,
                148,
                166,
                178,
                178,
                175,
                168,
                170,
                149,
                168,
                180,
                188,
                172,
                189,
                171,
                185,
                177,
                187,
                176,
                160,
                163,
                185,
                179,
                132,
                167,
                69,
                79,
                93,
                74,
                90,
                121,
                73,
                95,
                81,
                74,
                79,
                79,
                101,
                82,
                86,
                87,
                95,
                85,
                76,
                108,
                77,
                90,
                78,
                115,
                83,
                94,
                85,
                112,
                82,
                83,
                112,
                80,
                108,
                106,
                125,
                101,
                122,
                124,
                88,
                108,
                101,
                112,
                58
            };
            EncodedData = array;
            // The loop must run only once: applying the same XOR again would restore the masked
            // bytes. The static constructor guarantees this single run.
            for (int index = 0; index < EncodedData.Length; index++)
            {
                // Each byte is XORed with its own position and with 170. The int result is cast
                // back to byte, keeping the low eight bits; every index here stays below 256.
                EncodedData[index] = (byte)(EncodedData[index] ^ index ^ 170);
            }
        }

        public static string GetDefaultValue()
        {
            // A count of zero reads no bytes but still fills slot 0, so later calls skip Decode.
            return StringCache[0] ?? Decode(0, 0, 0);
        }

        /// <summary>
        /// Used by CreateActivitySource, where Ex.Message is appended directly after this prefix.
        /// </summary>
        public static string GetActivitySourceErrorPrefix()
        {
            return StringCache[1] ?? Decode(1, 0, 21);
        }

        public static string GetCategoryTagKey()
        {
            // Bytes 21 to 24; shared by AddActivityController and AddActivityFunctionDebug as the
            // key for the category tag.
            return StringCache[2] ?? Decode(2, 21, 4);
        }

        public static string GetControllerTagKey()
        {
            return StringCache[3] ?? Decode(3, 25, 10);
        }

        public static string GetActivityErrorPrefix()
        {
            return StringCache[4] ?? Decode(4, 35, 22);
        }

        public static string GetFunctionDebugErrorPrefix()
        {
            // Returned for both function-tracing methods in Tracer, so their errors share one
            // prefix.
            return StringCache[5] ?? Decode(5, 57, 20);
        }

        public static string GetProjectNameTagKey()
        {
            // Bytes 77 to 87; the only key AddDefaultsTags sets whether or not a license is
            // present.
            return StringCache[6] ?? Decode(6, 77, 11);
        }

        public static string GetLicenseTagKey()
        {
            return StringCache[7] ?? Decode(7, 88, 9);
        }

        public static string GetObriviaVersionTagKey()
        {
            return StringCache[8] ?? Decode(8, 97, 14);
        }

        public static string GetProductTagKey()
        {
            return StringCache[9] ?? Decode(9, 111, 7);
        }

        public static string GetProductSuffix()
        {
            // Tracer removes this text from the lowercased product name, so the match is
            // case-sensitive against lowercase input.
            return StringCache[10] ?? Decode(10, 118, 8);
        }

        public static string GetProductVersionTagKey()
        {
            return StringCache[11] ?? Decode(11, 126, 14);
        }

        public static string GetUsernameTagKey()
        {
            // Bytes 140 to 154; its tag value falls back to an empty string when Username is null.
            return StringCache[12] ?? Decode(12, 140, 15);
        }

        public static string GetDefaultsErrorPrefix()
        {
            // The last slice, ending at offset 171, which is the final byte of EncodedData.
            return StringCache[13] ?? Decode(13, 155, 16);
        }
    }
}
