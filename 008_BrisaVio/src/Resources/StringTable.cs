// 008's hidden-string table (namespace Resources, the table that ChatButton, ChatMessage,
// ChatGPTAssistant and WordProvider read). Its byte table is not in this code base and none of the
// other tables has these entries, so every entry throws: a job that reaches one stops there.
using OBRIVIA.Exceptions;

namespace Resources
{
	internal static class StringTable
	{
		static string Missing(string entry)
		{
			throw new LocalizedException("String table entry {0} is not in this code base.", entry);
		}

		public static string GetString21() => Missing("GetString21");
		public static string GetString35() => Missing("GetString35");
		public static string GetString37() => Missing("GetString37");
		public static string GetString38() => Missing("GetString38");
		public static string GetString45() => Missing("GetString45");
		public static string GetString61() => Missing("GetString61");
		public static string GetString62() => Missing("GetString62");
		public static string GetString66() => Missing("GetString66");
		public static string GetString78() => Missing("GetString78");
		public static string GetString84() => Missing("GetString84");
		public static string GetString85() => Missing("GetString85");
		public static string GetString91() => Missing("GetString91");
		public static string GetString136() => Missing("GetString136");
		public static string GetString137() => Missing("GetString137");
		public static string GetString138() => Missing("GetString138");
		public static string GetString139() => Missing("GetString139");
		public static string GetString140() => Missing("GetString140");
		public static string GetString141() => Missing("GetString141");
		public static string GetString142() => Missing("GetString142");
		public static string GetString143() => Missing("GetString143");
		public static string GetString144() => Missing("GetString144");
		public static string GetString145() => Missing("GetString145");
		public static string GetString146() => Missing("GetString146");
		public static string GetString147() => Missing("GetString147");
		public static string GetString148() => Missing("GetString148");
		public static string GetString165() => Missing("GetString165");
	}
}
