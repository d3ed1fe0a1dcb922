/*
 * Holds a set of text constants as one byte array that the static constructor transforms in place
 * before any member runs, XORing each byte with its index and 170. Each accessor returns its
 * string from the decodedStrings cache or, when that slot is null, calls Decode to read its fixed
 * slice of the transformed bytes as UTF-8 and store it, so later calls skip decoding.
 */
namespace Strings
{
    internal class StringDecoder
    {
        /// <summary>
        /// Transformed once in the static constructor; after that Decode only reads it.
        /// </summary>
        internal static byte[] encodedBytes;
        /// <summary>
        /// One slot per accessor, index 0 to 15; null means the slice has not been read yet.
        /// </summary>
        internal static string[] decodedStrings;

        /// <summary>
        /// The slices lie end to end, each offset being the previous offset plus its length, e.g.
        /// offset 27 plus length 20 gives 47, where the next slice starts.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            string value = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, length);
            decodedStrings[index] = value;
            return value;
        }

        public static string ClientEventName()
        {
            // The ?? returns the cached slot whenever it is set, so Decode runs only while the
            // slot is null.
            return decodedStrings[0] ?? Decode(0, 0, 12);
        }

        public static string UnknownUserName()
        {
            return decodedStrings[1] ?? Decode(1, 12, 0);
        }

        public static string AllUsersMessageName()
        {
            return decodedStrings[2] ?? Decode(2, 12, 15);
        }

        public static string ConnectionName()
        {
            return decodedStrings[3] ?? Decode(3, 27, 20);
        }

        public static string UsernameParameter()
        {
            return decodedStrings[4] ?? Decode(4, 47, 8);
        }

        public static string GetUserProcedure()
        {
            return decodedStrings[5] ?? Decode(5, 55, 17);
        }

        public static string UserIdColumn()
        {
            return decodedStrings[6] ?? Decode(6, 72, 6);
        }

        public static string RoleNameColumn()
        {
            return decodedStrings[7] ?? Decode(7, 78, 8);
        }

        public static string CultureIdColumn()
        {
            return decodedStrings[8] ?? Decode(8, 86, 9);
        }

        public static string EmailColumn()
        {
            return decodedStrings[9] ?? Decode(9, 95, 5);
        }

        public static string FullNameColumn()
        {
            return decodedStrings[10] ?? Decode(10, 100, 8);
        }

        public static string IsAdministratorColumn()
        {
            return decodedStrings[11] ?? Decode(11, 108, 7);
        }

        public static string IsDesignerColumn()
        {
            return decodedStrings[12] ?? Decode(12, 115, 10);
        }

        public static string ReferenceColumn()
        {
            return decodedStrings[13] ?? Decode(13, 125, 9);
        }

        public static string SubreferenceColumn()
        {
            return decodedStrings[14] ?? Decode(14, 134, 12);
        }

        public static string ProfileNameColumn()
        {
            return decodedStrings[15] ?? Decode(15, 146, 11);
        }

        static StringDecoder()
        {
            // Sized to match the sixteen accessor indexes; an index outside 0 to 15 would throw.
            decodedStrings = new string[16];
            encodedBytes = new byte[] { 205, 206, 198, 204, 220, 198, 207, 232, 212, 198, 206, 213, 199, 203, 200, 240, 201, 222, 202, 202, 243, 218, 207, 206, 211, 212, 213, 242, 217, 217, 210, 246, 229, 229, 230, 236, 237, 251, 229, 226, 236, 208, 244, 243, 239, 233, 227, 208, 233, 254, 234, 215, 255, 242, 249, 237, 220, 246, 228, 206, 218, 248, 245, 241, 191, 152, 141, 155, 167, 129, 138, 130, 183, 144, 133, 147, 175, 131, 182, 138, 150, 158, 182, 152, 147, 154, 191, 136, 158, 135, 133, 131, 147, 190, 144, 176, 167, 170, 161, 165, 136, 186, 160, 161, 140, 162, 173, 164, 143, 180, 133, 161, 183, 178, 182, 144, 173, 155, 185, 174, 187, 180, 190, 180, 164, 133, 177, 179, 79, 89, 77, 71, 77, 74, 127, 88, 64, 113, 69, 71, 67, 85, 65, 75, 89, 94, 104, 75, 81, 89, 85, 81, 87, 125, 81, 92, 83 };
            for (int index = 0; index < encodedBytes.Length; index++)
            {
                // Mixing in the index means equal input bytes at different positions give
                // different results; C# runs this constructor before any static member is used, so
                // Decode never reads untransformed bytes.
                encodedBytes[index] = (byte)(encodedBytes[index] ^ index ^ 170);
            }
        }
    }
}
