// The missing part of 007's hidden-string table (App.Resources.StringTable, parts StringTable.cs
// and StringTable.ResourceStrings.cs). Its byte table and the GetString entries are not in this code base, so
// no entry can be read: every entry throws, and a job that reaches one stops there.
using OBRIVIA.Exceptions;

namespace App.Resources
{
	internal partial class StringTable
	{
		/// <summary>
		/// One slot per entry (0 to 767). Nothing is ever stored in it.
		/// </summary>
		static readonly string[] Cache = new string[768];

		static string DecodeAndCache(int index, int start, int length)
		{
			throw new LocalizedException("String table entry {0} is not in this code base.", index);
		}

		static string Missing(string entry)
		{
			throw new LocalizedException("String table entry {0} is not in this code base.", entry);
		}

		public static string GetString3() => Missing("GetString3");
		public static string GetString9() => Missing("GetString9");
		public static string GetString11() => Missing("GetString11");
		public static string GetString12() => Missing("GetString12");
		public static string GetString14() => Missing("GetString14");
		public static string GetString15() => Missing("GetString15");
		public static string GetString16() => Missing("GetString16");
		public static string GetString17() => Missing("GetString17");
		public static string GetString43() => Missing("GetString43");
		public static string GetString46() => Missing("GetString46");
		public static string GetString103() => Missing("GetString103");
		public static string GetString104() => Missing("GetString104");
		public static string GetString105() => Missing("GetString105");
		public static string GetString106() => Missing("GetString106");
		public static string GetString107() => Missing("GetString107");
		public static string GetString109() => Missing("GetString109");
		public static string GetString110() => Missing("GetString110");
		public static string GetString114() => Missing("GetString114");
		public static string GetString117() => Missing("GetString117");
		public static string GetString121() => Missing("GetString121");
		public static string GetString139() => Missing("GetString139");
		public static string GetString140() => Missing("GetString140");
		public static string GetString176() => Missing("GetString176");
		public static string GetString220() => Missing("GetString220");
		public static string GetString269() => Missing("GetString269");
	}
}
