/*
 * Supplies fixed text values to the webhook code from one shared byte array. The static
 * constructor rewrites the array in place before any accessor can run. Each accessor then decodes
 * its own slice as UTF-8 on its first call and keeps the result in a cache slot, so later calls
 * return the stored string without decoding again.
 */
using System.Text;

namespace Lookups
{
	internal class StringTable
	{
		/// <summary>
		/// Holds every value back to back, and each accessor reads a fixed offset and length. The
		/// slices run contiguously from position 0 to 156, covering all 157 bytes, so changing one
		/// length shifts every later offset.
		/// </summary>
		internal static byte[] encodedBytes;
		/// <summary>
		/// One slot per accessor, indexed 0 to 13; a null slot means that value has not been
		/// decoded yet.
		/// </summary>
		internal static string[] stringCache;

		/// <summary>
		/// Stores the decoded text under the given index so that the calling accessor's null check
		/// finds it on later calls.
		/// </summary>
		private static string Decode(int index, int offset, int length)
		{
			string value = Encoding.UTF8.GetString(encodedBytes, offset, length);
			stringCache[index] = value;
			return value;
		}

		public static string ConnectionString()
		{
			return stringCache[0] ?? Decode(0, 0, 20);
		}

		public static string ProcedureName()
		{
			return stringCache[1] ?? Decode(1, 20, 17);
		}

		public static string IdParameter()
		{
			return stringCache[2] ?? Decode(2, 37, 9);
		}

		public static string RequiresAuthorizationParameter()
		{
			return stringCache[3] ?? Decode(3, 46, 21);
		}

		public static string HeaderName()
		{
			return stringCache[4] ?? Decode(4, 67, 6);
		}

		public static string WildcardValue()
		{
			return stringCache[5] ?? Decode(5, 73, 1);
		}

		public static string ProcessName()
		{
			return stringCache[6] ?? Decode(6, 74, 11);
		}

		public static string RequestKey()
		{
			return stringCache[7] ?? Decode(7, 85, 7);
		}

		public static string HttpResultKey()
		{
			return stringCache[8] ?? Decode(8, 92, 20);
		}

		public static string ReturnDataFlagColumn()
		{
			return stringCache[9] ?? Decode(9, 112, 15);
		}

		public static string UnauthorizedMessage()
		{
			return stringCache[10] ?? Decode(10, 127, 12);
		}

		public static string DefaultUsername()
		{
			return stringCache[11] ?? Decode(11, 139, 5);
		}

		public static string ConfTokenKey()
		{
			return stringCache[12] ?? Decode(12, 144, 9);
		}

		public static string ErrorPrefix()
		{
			return stringCache[13] ?? Decode(13, 153, 4);
		}

		static StringTable()
		{
			stringCache = new string[14];
			encodedBytes = new byte[]
			{
				233, 196, 198, 207, 237, 192, 194, 195, 199, 192, 212, 200, 201, 201, 247, 209, 200, 210, 214, 222,
				206, 241, 217, 201, 237, 240, 216, 212, 213, 220, 227, 208, 232, 195, 231, 230, 229, 216, 233, 239,
				202, 236, 239, 234, 207, 227, 214, 224, 235, 238, 241, 235, 251, 236, 221, 232, 230, 251, 255, 227,
				255, 237, 245, 225, 131, 132, 134, 166, 156, 134, 139, 132, 140, 201, 176, 147, 137, 132, 129, 150,
				137, 181, 153, 148, 155, 173, 153, 140, 135, 150, 131, 133, 190, 131, 128, 133, 153, 191, 169, 189,
				187, 188, 143, 162, 166, 166, 146, 164, 181, 178, 168, 177, 136, 190, 172, 172, 172, 177, 175, 146,
				188, 191, 169, 149, 183, 163, 181, 128, 68, 74, 93, 93, 70, 64, 94, 68, 88, 70, 68, 70,
				83, 66, 87, 81, 121, 84, 86, 95, 106, 80, 87, 88, 92, 7, 0, 0, 22
			};
			for (int index = 0; index < encodedBytes.Length; index++)
			{
				// Each byte is XORed with its own position and with 170. Because the position is
				// part of the key, inserting or reordering bytes changes the result for every byte
				// after that point.
				encodedBytes[index] = (byte)(encodedBytes[index] ^ index ^ 170);
			}
		}
	}
}
