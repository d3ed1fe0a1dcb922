namespace OBRIVIA.briroRa {
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// Auto layout and the charset setting have no effect here: the class holds only static fields,
	/// and nothing is marshalled.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable {
		/// <summary>
		/// This holds the decoded UTF-8 text of every entry, packed back to back. The static
		/// constructor fills it and turns it into plain UTF-8 in place, exactly once. Code that
		/// writes to this array afterwards changes what every entry decodes to that has not been
		/// cached yet.
		/// </summary>
		internal static byte[] EncodedBytes;

		/// <summary>
		/// This has one slot per accessor, indexed the same way as the method numbers, so Text7
		/// uses slot 7. A null slot means the entry has not been decoded yet. The array length,
		/// 141, must match the number of accessors, or the highest ones throw
		/// IndexOutOfRangeException.
		/// </summary>
		internal static string[] CachedStrings;

		/// <summary>
		/// Offset and length are counted in bytes, not characters, so an entry holding multi-byte
		/// UTF-8 characters returns a string shorter than its length argument. Each call site
		/// passes its own index, offset and length, and these must stay in step with the packed
		/// layout of EncodedBytes.
		/// </summary>
		private static string Decode(int index, int offset, int length) {
			// GetString throws ArgumentOutOfRangeException if offset plus length runs past the end
			// of the array. With a length of 0 it returns an empty string rather than null.
			string text = Encoding.UTF8.GetString(EncodedBytes, offset, length);
			// This stores the result before returning it, so later calls skip decoding. There is
			// no lock: two threads that miss at the same time both decode, and the last write to
			// the slot stays in place. Both compute the same text from the same bytes.
			CachedStrings[index] = text;
			return text;
		}

		/// <summary>
		/// Every accessor follows the same pattern: it returns the cached slot if set and otherwise
		/// decodes. The offsets chain together, so each entry's offset equals the previous offset
		/// plus the previous length. For example, entry 2 starts at 1 because entry 0 covers bytes
		/// 0 to 0 and entry 1 is empty, and entry 3 starts at 1 + 12 = 13. Inserting, removing or
		/// resizing an entry shifts every later offset.
		/// </summary>
		public static string Text0() {
			return ((CachedStrings[0] != null) ? CachedStrings[0] : Decode(0, 0, 1));
		}

		/// <summary>
		/// The length here is 0, so this entry always decodes to an empty string. Because an empty
		/// string is not null, the first result is cached like any other.
		/// </summary>
		public static string Text1() {
			return ((CachedStrings[1] != null) ? CachedStrings[1] : Decode(1, 1, 0));
		}

		/// <summary>
		/// Entry 2 starts at the same offset as entry 1, which is consistent with entry 1 having
		/// zero length.
		/// </summary>
		public static string Text2() {
			return ((CachedStrings[2] != null) ? CachedStrings[2] : Decode(2, 1, 12));
		}

		public static string Text3() {
			return ((CachedStrings[3] != null) ? CachedStrings[3] : Decode(3, 13, 9));
		}

		public static string Text4() {
			return ((CachedStrings[4] != null) ? CachedStrings[4] : Decode(4, 22, 12));
		}

		public static string Text5() {
			return ((CachedStrings[5] != null) ? CachedStrings[5] : Decode(5, 34, 15));
		}

		public static string Text6() {
			return ((CachedStrings[6] != null) ? CachedStrings[6] : Decode(6, 49, 17));
		}

		public static string Text7() {
			return ((CachedStrings[7] != null) ? CachedStrings[7] : Decode(7, 66, 15));
		}

		public static string Text8() {
			return ((CachedStrings[8] != null) ? CachedStrings[8] : Decode(8, 81, 77));
		}

		public static string Text9() {
			return ((CachedStrings[9] != null) ? CachedStrings[9] : Decode(9, 158, 71));
		}

		public static string Text10() {
			return ((CachedStrings[10] != null) ? CachedStrings[10] : Decode(10, 229, 75));
		}

		public static string Text11() {
			return ((CachedStrings[11] != null) ? CachedStrings[11] : Decode(11, 304, 27));
		}

		public static string Text12() {
			return ((CachedStrings[12] != null) ? CachedStrings[12] : Decode(12, 331, 32));
		}

		public static string Text13() {
			return ((CachedStrings[13] != null) ? CachedStrings[13] : Decode(13, 363, 20));
		}

		public static string Text14() {
			return ((CachedStrings[14] != null) ? CachedStrings[14] : Decode(14, 383, 42));
		}

		public static string Text15() {
			return ((CachedStrings[15] != null) ? CachedStrings[15] : Decode(15, 425, 15));
		}

		public static string Text16() {
			return ((CachedStrings[16] != null) ? CachedStrings[16] : Decode(16, 440, 16));
		}

		public static string Text17() {
			return ((CachedStrings[17] != null) ? CachedStrings[17] : Decode(17, 456, 9));
		}

		public static string Text18() {
			return ((CachedStrings[18] != null) ? CachedStrings[18] : Decode(18, 465, 12));
		}

		public static string Text19() {
			return ((CachedStrings[19] != null) ? CachedStrings[19] : Decode(19, 477, 29));
		}

		public static string Text20() {
			return ((CachedStrings[20] != null) ? CachedStrings[20] : Decode(20, 506, 2));
		}

		public static string Text21() {
			return ((CachedStrings[21] != null) ? CachedStrings[21] : Decode(21, 508, 12));
		}

		public static string Text22() {
			return ((CachedStrings[22] != null) ? CachedStrings[22] : Decode(22, 520, 16));
		}

		public static string Text23() {
			return ((CachedStrings[23] != null) ? CachedStrings[23] : Decode(23, 536, 9));
		}

		public static string Text24() {
			return ((CachedStrings[24] != null) ? CachedStrings[24] : Decode(24, 545, 10));
		}

		public static string Text25() {
			return ((CachedStrings[25] != null) ? CachedStrings[25] : Decode(25, 555, 13));
		}

		public static string Text26() {
			return ((CachedStrings[26] != null) ? CachedStrings[26] : Decode(26, 568, 11));
		}

		public static string Text27() {
			return ((CachedStrings[27] != null) ? CachedStrings[27] : Decode(27, 579, 7));
		}

		public static string Text28() {
			return ((CachedStrings[28] != null) ? CachedStrings[28] : Decode(28, 586, 5));
		}

		public static string Text29() {
			return ((CachedStrings[29] != null) ? CachedStrings[29] : Decode(29, 591, 5));
		}

		public static string Text30() {
			return ((CachedStrings[30] != null) ? CachedStrings[30] : Decode(30, 596, 57));
		}

		public static string Text31() {
			return ((CachedStrings[31] != null) ? CachedStrings[31] : Decode(31, 653, 14));
		}

		public static string Text32() {
			return ((CachedStrings[32] != null) ? CachedStrings[32] : Decode(32, 667, 33));
		}

		public static string Text33() {
			return ((CachedStrings[33] != null) ? CachedStrings[33] : Decode(33, 700, 33));
		}

		public static string Text34() {
			return ((CachedStrings[34] != null) ? CachedStrings[34] : Decode(34, 733, 31));
		}

		public static string Text35() {
			return ((CachedStrings[35] != null) ? CachedStrings[35] : Decode(35, 764, 13));
		}

		public static string Text36() {
			return ((CachedStrings[36] != null) ? CachedStrings[36] : Decode(36, 777, 8));
		}

		public static string Text37() {
			return ((CachedStrings[37] != null) ? CachedStrings[37] : Decode(37, 785, 10));
		}

		public static string Text38() {
			return ((CachedStrings[38] != null) ? CachedStrings[38] : Decode(38, 795, 8));
		}

		public static string Text39() {
			return ((CachedStrings[39] != null) ? CachedStrings[39] : Decode(39, 803, 24));
		}

		public static string Text40() {
			return ((CachedStrings[40] != null) ? CachedStrings[40] : Decode(40, 827, 20));
		}

		public static string Text41() {
			return ((CachedStrings[41] != null) ? CachedStrings[41] : Decode(41, 847, 29));
		}

		public static string Text42() {
			return ((CachedStrings[42] != null) ? CachedStrings[42] : Decode(42, 876, 9));
		}

		public static string Text43() {
			return ((CachedStrings[43] != null) ? CachedStrings[43] : Decode(43, 885, 3));
		}

		public static string Text44() {
			return ((CachedStrings[44] != null) ? CachedStrings[44] : Decode(44, 888, 52));
		}

		public static string Text45() {
			return ((CachedStrings[45] != null) ? CachedStrings[45] : Decode(45, 940, 43));
		}

		public static string Text46() {
			return ((CachedStrings[46] != null) ? CachedStrings[46] : Decode(46, 983, 45));
		}

		public static string Text47() {
			return ((CachedStrings[47] != null) ? CachedStrings[47] : Decode(47, 1028, 12));
		}

		public static string Text48() {
			return ((CachedStrings[48] != null) ? CachedStrings[48] : Decode(48, 1040, 3));
		}

		public static string Text49() {
			return ((CachedStrings[49] != null) ? CachedStrings[49] : Decode(49, 1043, 19));
		}

		public static string Text50() {
			return ((CachedStrings[50] != null) ? CachedStrings[50] : Decode(50, 1062, 1));
		}

		public static string Text51() {
			return ((CachedStrings[51] != null) ? CachedStrings[51] : Decode(51, 1063, 6));
		}

		public static string Text52() {
			return ((CachedStrings[52] != null) ? CachedStrings[52] : Decode(52, 1069, 5));
		}

		public static string Text53() {
			return ((CachedStrings[53] != null) ? CachedStrings[53] : Decode(53, 1074, 9));
		}

		public static string Text54() {
			return ((CachedStrings[54] != null) ? CachedStrings[54] : Decode(54, 1083, 33));
		}

		public static string Text55() {
			return ((CachedStrings[55] != null) ? CachedStrings[55] : Decode(55, 1116, 15));
		}

		public static string Text56() {
			return ((CachedStrings[56] != null) ? CachedStrings[56] : Decode(56, 1131, 7));
		}

		public static string Text57() {
			return ((CachedStrings[57] != null) ? CachedStrings[57] : Decode(57, 1138, 31));
		}

		public static string Text58() {
			return ((CachedStrings[58] != null) ? CachedStrings[58] : Decode(58, 1169, 6));
		}

		public static string Text59() {
			return ((CachedStrings[59] != null) ? CachedStrings[59] : Decode(59, 1175, 7));
		}

		public static string Text60() {
			return ((CachedStrings[60] != null) ? CachedStrings[60] : Decode(60, 1182, 31));
		}

		public static string Text61() {
			return ((CachedStrings[61] != null) ? CachedStrings[61] : Decode(61, 1213, 8));
		}

		public static string Text62() {
			return ((CachedStrings[62] != null) ? CachedStrings[62] : Decode(62, 1221, 32));
		}

		public static string Text63() {
			return ((CachedStrings[63] != null) ? CachedStrings[63] : Decode(63, 1253, 8));
		}

		public static string Text64() {
			return ((CachedStrings[64] != null) ? CachedStrings[64] : Decode(64, 1261, 8));
		}

		public static string Text65() {
			return ((CachedStrings[65] != null) ? CachedStrings[65] : Decode(65, 1269, 11));
		}

		public static string Text66() {
			return ((CachedStrings[66] != null) ? CachedStrings[66] : Decode(66, 1280, 35));
		}

		public static string Text67() {
			return ((CachedStrings[67] != null) ? CachedStrings[67] : Decode(67, 1315, 2));
		}

		public static string Text68() {
			return ((CachedStrings[68] != null) ? CachedStrings[68] : Decode(68, 1317, 30));
		}

		public static string Text69() {
			return ((CachedStrings[69] != null) ? CachedStrings[69] : Decode(69, 1347, 49));
		}

		public static string Text70() {
			return ((CachedStrings[70] != null) ? CachedStrings[70] : Decode(70, 1396, 39));
		}

		public static string Text71() {
			return ((CachedStrings[71] != null) ? CachedStrings[71] : Decode(71, 1435, 39));
		}

		public static string Text72() {
			return ((CachedStrings[72] != null) ? CachedStrings[72] : Decode(72, 1474, 17));
		}

		public static string Text73() {
			return ((CachedStrings[73] != null) ? CachedStrings[73] : Decode(73, 1491, 14));
		}

		public static string Text74() {
			return ((CachedStrings[74] != null) ? CachedStrings[74] : Decode(74, 1505, 16));
		}

		public static string Text75() {
			return ((CachedStrings[75] != null) ? CachedStrings[75] : Decode(75, 1521, 6));
		}

		public static string Text76() {
			return ((CachedStrings[76] != null) ? CachedStrings[76] : Decode(76, 1527, 13));
		}

		public static string Text77() {
			return ((CachedStrings[77] != null) ? CachedStrings[77] : Decode(77, 1540, 36));
		}

		public static string Text78() {
			return ((CachedStrings[78] != null) ? CachedStrings[78] : Decode(78, 1576, 5));
		}

		public static string Text79() {
			return ((CachedStrings[79] != null) ? CachedStrings[79] : Decode(79, 1581, 29));
		}

		public static string Text80() {
			return ((CachedStrings[80] != null) ? CachedStrings[80] : Decode(80, 1610, 2));
		}

		public static string Text81() {
			return ((CachedStrings[81] != null) ? CachedStrings[81] : Decode(81, 1612, 34));
		}

		public static string Text82() {
			return ((CachedStrings[82] != null) ? CachedStrings[82] : Decode(82, 1646, 38));
		}

		public static string Text83() {
			return ((CachedStrings[83] != null) ? CachedStrings[83] : Decode(83, 1684, 5));
		}

		public static string Text84() {
			return ((CachedStrings[84] != null) ? CachedStrings[84] : Decode(84, 1689, 37));
		}

		public static string Text85() {
			return ((CachedStrings[85] != null) ? CachedStrings[85] : Decode(85, 1726, 11));
		}

		public static string Text86() {
			return ((CachedStrings[86] != null) ? CachedStrings[86] : Decode(86, 1737, 1));
		}

		public static string Text87() {
			return ((CachedStrings[87] != null) ? CachedStrings[87] : Decode(87, 1738, 12));
		}

		public static string Text88() {
			return ((CachedStrings[88] != null) ? CachedStrings[88] : Decode(88, 1750, 6));
		}

		public static string Text89() {
			return ((CachedStrings[89] != null) ? CachedStrings[89] : Decode(89, 1756, 39));
		}

		public static string Text90() {
			return ((CachedStrings[90] != null) ? CachedStrings[90] : Decode(90, 1795, 7));
		}

		public static string Text91() {
			return ((CachedStrings[91] != null) ? CachedStrings[91] : Decode(91, 1802, 3));
		}

		public static string Text92() {
			return ((CachedStrings[92] != null) ? CachedStrings[92] : Decode(92, 1805, 6));
		}

		public static string Text93() {
			return ((CachedStrings[93] != null) ? CachedStrings[93] : Decode(93, 1811, 6));
		}

		public static string Text94() {
			return ((CachedStrings[94] != null) ? CachedStrings[94] : Decode(94, 1817, 6));
		}

		public static string Text95() {
			return ((CachedStrings[95] != null) ? CachedStrings[95] : Decode(95, 1823, 53));
		}

		public static string Text96() {
			return ((CachedStrings[96] != null) ? CachedStrings[96] : Decode(96, 1876, 15));
		}

		public static string Text97() {
			return ((CachedStrings[97] != null) ? CachedStrings[97] : Decode(97, 1891, 11));
		}

		public static string Text98() {
			return ((CachedStrings[98] != null) ? CachedStrings[98] : Decode(98, 1902, 3));
		}

		public static string Text99() {
			return ((CachedStrings[99] != null) ? CachedStrings[99] : Decode(99, 1905, 5));
		}

		public static string Text100() {
			return ((CachedStrings[100] != null) ? CachedStrings[100] : Decode(100, 1910, 12));
		}

		public static string Text101() {
			return ((CachedStrings[101] != null) ? CachedStrings[101] : Decode(101, 1922, 13));
		}

		public static string Text102() {
			return ((CachedStrings[102] != null) ? CachedStrings[102] : Decode(102, 1935, 65));
		}

		public static string Text103() {
			return ((CachedStrings[103] != null) ? CachedStrings[103] : Decode(103, 2000, 12));
		}

		public static string Text104() {
			return ((CachedStrings[104] != null) ? CachedStrings[104] : Decode(104, 2012, 27));
		}

		public static string Text105() {
			return ((CachedStrings[105] != null) ? CachedStrings[105] : Decode(105, 2039, 7));
		}

		public static string Text106() {
			return ((CachedStrings[106] != null) ? CachedStrings[106] : Decode(106, 2046, 47));
		}

		public static string Text107() {
			return ((CachedStrings[107] != null) ? CachedStrings[107] : Decode(107, 2093, 10));
		}

		public static string Text108() {
			return ((CachedStrings[108] != null) ? CachedStrings[108] : Decode(108, 2103, 5));
		}

		public static string Text109() {
			return ((CachedStrings[109] != null) ? CachedStrings[109] : Decode(109, 2108, 4));
		}

		public static string Text110() {
			return ((CachedStrings[110] != null) ? CachedStrings[110] : Decode(110, 2112, 9));
		}

		public static string Text111() {
			return ((CachedStrings[111] != null) ? CachedStrings[111] : Decode(111, 2121, 12));
		}

		public static string Text112() {
			return ((CachedStrings[112] != null) ? CachedStrings[112] : Decode(112, 2133, 11));
		}

		public static string Text113() {
			return ((CachedStrings[113] != null) ? CachedStrings[113] : Decode(113, 2144, 10));
		}

		public static string Text114() {
			return ((CachedStrings[114] != null) ? CachedStrings[114] : Decode(114, 2154, 6));
		}

		public static string Text115() {
			return ((CachedStrings[115] != null) ? CachedStrings[115] : Decode(115, 2160, 6));
		}

		public static string Text116() {
			return ((CachedStrings[116] != null) ? CachedStrings[116] : Decode(116, 2166, 19));
		}

		public static string Text117() {
			return ((CachedStrings[117] != null) ? CachedStrings[117] : Decode(117, 2185, 14));
		}

		public static string Text118() {
			return ((CachedStrings[118] != null) ? CachedStrings[118] : Decode(118, 2199, 18));
		}

		public static string Text119() {
			return ((CachedStrings[119] != null) ? CachedStrings[119] : Decode(119, 2217, 12));
		}

		public static string Text120() {
			return ((CachedStrings[120] != null) ? CachedStrings[120] : Decode(120, 2229, 10));
		}

		public static string Text121() {
			return ((CachedStrings[121] != null) ? CachedStrings[121] : Decode(121, 2239, 4));
		}

		public static string Text122() {
			return ((CachedStrings[122] != null) ? CachedStrings[122] : Decode(122, 2243, 34));
		}

		public static string Text123() {
			return ((CachedStrings[123] != null) ? CachedStrings[123] : Decode(123, 2277, 10));
		}

		public static string Text124() {
			return ((CachedStrings[124] != null) ? CachedStrings[124] : Decode(124, 2287, 47));
		}

		public static string Text125() {
			return ((CachedStrings[125] != null) ? CachedStrings[125] : Decode(125, 2334, 10));
		}

		public static string Text126() {
			return ((CachedStrings[126] != null) ? CachedStrings[126] : Decode(126, 2344, 14));
		}

		public static string Text127() {
			return ((CachedStrings[127] != null) ? CachedStrings[127] : Decode(127, 2358, 3));
		}

		public static string Text128() {
			return ((CachedStrings[128] != null) ? CachedStrings[128] : Decode(128, 2361, 41));
		}

		public static string Text129() {
			return ((CachedStrings[129] != null) ? CachedStrings[129] : Decode(129, 2402, 4));
		}

		public static string Text130() {
			return ((CachedStrings[130] != null) ? CachedStrings[130] : Decode(130, 2406, 34));
		}

		public static string Text131() {
			return ((CachedStrings[131] != null) ? CachedStrings[131] : Decode(131, 2440, 21));
		}

		public static string Text132() {
			return ((CachedStrings[132] != null) ? CachedStrings[132] : Decode(132, 2461, 10));
		}

		public static string Text133() {
			return ((CachedStrings[133] != null) ? CachedStrings[133] : Decode(133, 2471, 7));
		}

		public static string Text134() {
			return ((CachedStrings[134] != null) ? CachedStrings[134] : Decode(134, 2478, 20));
		}

		public static string Text135() {
			return ((CachedStrings[135] != null) ? CachedStrings[135] : Decode(135, 2498, 2));
		}

		public static string Text136() {
			return ((CachedStrings[136] != null) ? CachedStrings[136] : Decode(136, 2500, 36));
		}

		public static string Text137() {
			return ((CachedStrings[137] != null) ? CachedStrings[137] : Decode(137, 2536, 15));
		}

		public static string Text138() {
			return ((CachedStrings[138] != null) ? CachedStrings[138] : Decode(138, 2551, 18));
		}

		public static string Text139() {
			return ((CachedStrings[139] != null) ? CachedStrings[139] : Decode(139, 2569, 18));
		}

		/// <summary>
		/// This is the last entry. Its offset plus its length, 2587 + 15 = 2602, equals the length
		/// of EncodedBytes, so the entries cover the whole block with no gap and no leftover bytes.
		/// </summary>
		public static string Text140() {
			return ((CachedStrings[140] != null) ? CachedStrings[140] : Decode(140, 2587, 15));
		}

		/// <summary>
		/// The runtime runs the static constructor before the first access to any static member of
		/// the class. This means the in-place transform below always finishes before any accessor
		/// reads EncodedBytes or CachedStrings.
		/// </summary>
		static StringTable() {
			// The cache is created empty, so every slot starts as null and is decoded on its first
			// use.
			CachedStrings = new string[141];
			// The bytes as written are not UTF-8 until the loop below has run over them. The
			// declared size of 2602 must match both the number of values listed and the end of the
			// last entry's range.
			EncodedBytes = new byte[2602] { 137, 216, 201, 196, 194, 157, 150, 228, 209, 208, 
				213, 196, 212, 244, 205, 194, 212, 218, 204, 204, 204, 218, 
				216, 206, 136, 224, 217, 214, 216, 214, 192, 192, 248, 238, 
				203, 229, 239, 249, 233, 222, 210, 192, 229, 243, 242, 215, 
				229, 241, 242, 216, 244, 248, 232, 250, 207, 205, 209, 246, 
				226, 229, 198, 246, 231, 230, 157, 143, 176, 164, 162, 176, 
				169, 163, 161, 188, 178, 178, 167, 184, 175, 160, 163, 212, 
				139, 152, 147, 147, 206, 141, 200, 191, 159, 150, 153, 130, 
				128, 167, 175, 184, 184, 166, 160, 188, 169, 226, 166, 176, 
				250, 146, 175, 160, 170, 164, 174, 174, 170, 188, 241, 187, 
				175, 231, 153, 182, 169, 152, 184, 177, 187, 250, 78, 88, 
				18, 113, 27, 31, 21, 105, 67, 87, 65, 14, 66, 84, 30, 125, 
				15, 11, 1, 122, 91, 77, 72, 84, 84, 90, 83, 80, 66, 82, 27, 
				70, 107, 102, 100, 59, 126, 53, 94, 104, 113, 115, 111, 111, 
				117, 98, 43, 97, 105, 33, 75, 112, 121, 113, 125, 105, 103, 
				97, 117, 62, 114, 100, 46, 94, 15, 18, 33, 7, 8, 0, 67, 9, 
				17, 89, 56, 84, 86, 94, 32, 4, 14, 26, 87, 29, 13, 69, 36, 
				72, 66, 74, 51, 20, 4, 3, 29, 19, 35, 40, 41, 61, 43, 96, 33, 
				41, 120, 6, 46, 53, 47, 51, 61, 1, 63, 40, 59, 43, 55, 47, 
				40, 50, 32, 124, 52, 34, 108, 4, 61, 50, 196, 202, 220, 220, 
				220, 202, 131, 201, 209, 153, 235, 196, 223, 238, 202, 195, 
				213, 148, 220, 202, 132, 231, 137, 141, 139, 247, 209, 197, 
				215, 152, 208, 198, 176, 211, 189, 185, 183, 204, 233, 255, 
				246, 234, 230, 232, 229, 230, 240, 224, 206, 243, 253, 235, 
				251, 191, 245, 238, 178, 253, 255, 177, 228, 242, 247, 240, 
				132, 159, 200, 155, 139, 158, 153, 136, 145, 151, 206, 181, 
				142, 130, 150, 128, 218, 146, 139, 217, 144, 144, 220, 143, 
				151, 128, 128, 158, 152, 132, 145, 213, 172, 185, 167, 164, 
				238, 140, 160, 141, 180, 166, 238, 178, 167, 170, 168, 247, 
				170, 225, 139, 173, 191, 171, 169, 174, 159, 182, 163, 162, 
				183, 176, 177, 160, 88, 69, 18, 70, 79, 92, 69, 94, 24, 77, 
				65, 76, 67, 84, 30, 81, 89, 1, 107, 120, 115, 115, 6, 15, 28, 
				3, 10, 66, 66, 86, 64, 64, 121, 49, 91, 124, 109, 108, 105, 
				126, 113, 112, 97, 108, 106, 53, 62, 68, 105, 104, 125, 107, 
				106, 118, 115, 115, 97, 114, 125, 125, 36, 45, 87, 122, 4, 
				15, 1, 29, 7, 0, 2, 30, 44, 12, 20, 35, 3, 1, 11, 23, 31, 53, 
				23, 13, 49, 17, 51, 15, 51, 21, 4, 20, 4, 35, 28, 16, 106, 
				57, 45, 56, 59, 42, 63, 57, 98, 55, 41, 44, 35, 103, 44, 36, 
				41, 123, 61, 33, 46, 54, 46, 56, 54, 125, 25, 21, 31, 57, 6, 
				48, 217, 219, 199, 199, 221, 202, 248, 194, 242, 198, 210, 
				210, 201, 201, 237, 193, 223, 213, 204, 208, 216, 214, 217, 
				207, 244, 218, 194, 194, 194, 249, 213, 216, 239, 205, 233, 
				228, 231, 227, 245, 195, 227, 238, 229, 209, 231, 245, 240, 
				236, 251, 247, 217, 255, 247, 237, 241, 252, 224, 242, 234, 
				254, 248, 196, 251, 246, 131, 138, 132, 167, 167, 169, 193, 
				174, 171, 165, 133, 140, 135, 142, 136, 134, 155, 137, 159, 
				150, 172, 154, 141, 136, 151, 128, 132, 209, 191, 179, 212, 
				156, 164, 235, 186, 172, 189, 191, 163, 163, 177, 166, 224, 
				165, 169, 162, 183, 171, 253, 175, 248, 180, 191, 171, 191, 
				181, 242, 164, 185, 165, 190, 247, 184, 180, 94, 78, 91, 93, 
				14, 93, 73, 92, 87, 70, 83, 85, 8, 73, 75, 5, 89, 94, 74, 77, 
				87, 89, 85, 94, 83, 71, 85, 127, 89, 23, 87, 80, 120, 127, 
				97, 111, 103, 108, 109, 121, 103, 35, 104, 96, 117, 39, 102, 
				96, 127, 117, 56, 106, 107, 125, 113, 116, 102, 118, 116, 
				63, 83, 101, 102, 122, 24, 75, 1, 7, 78, 14, 25, 25, 10, 6, 
				14, 21, 15, 4, 5, 17, 19, 20, 22, 89, 14, 13, 19, 30, 23, 0, 
				3, 75, 86, 37, 17, 6, 58, 36, 38, 58, 43, 111, 35, 63, 98, 46, 
				37, 53, 39, 35, 37, 49, 59, 123, 22, 22, 10, 127, 42, 60, 62, 
				58, 52, 127, 53, 59, 53, 38, 195, 205, 193, 202, 207, 204, 
				197, 194, 204, 243, 207, 210, 210, 225, 203, 215, 215, 135, 
				222, 214, 204, 210, 156, 212, 214, 142, 146, 147, 150, 217, 
				213, 216, 239, 182, 170, 171, 174, 226, 233, 249, 234, 236, 
				228, 188, 164, 247, 235, 246, 238, 185, 184, 248, 253, 235, 
				245, 242, 252, 174, 178, 240, 247, 243, 213, 224, 158, 131, 
				135, 155, 135, 149, 137, 168, 140, 135, 176, 142, 143, 137, 
				144, 199, 196, 199, 145, 151, 142, 138, 136, 221, 134, 138, 
				128, 148, 203, 213, 156, 156, 174, 175, 173, 167, 236, 239, 
				162, 172, 175, 166, 253, 227, 228, 231, 178, 164, 182, 174, 
				189, 228, 252, 253, 243, 227, 238, 186, 190, 161, 163, 163, 
				244, 161, 83, 91, 77, 20, 12, 71, 69, 73, 70, 70, 78, 3, 6, 
				73, 69, 72, 95, 6, 26, 107, 91, 83, 93, 68, 97, 71, 81, 69, 
				83, 21, 20, 67, 107, 103, 125, 108, 51, 45, 119, 61, 127, 33, 
				47, 63, 58, 110, 106, 117, 111, 111, 56, 109, 103, 111, 121, 
				32, 48, 123, 121, 117, 114, 114, 122, 55, 74, 5, 9, 4, 11, 
				82, 78, 14, 13, 22, 14, 21, 20, 30, 70, 69, 12, 26, 20, 12, 
				27, 66, 94, 95, 93, 77, 76, 94, 16, 24, 6, 24, 116, 119, 59, 
				42, 60, 38, 60, 57, 98, 47, 33, 47, 33, 50, 37, 34, 63, 102, 
				122, 51, 63, 41, 61, 46, 49, 33, 57, 33, 34, 117, 106, 35, 
				203, 217, 136, 223, 142, 146, 140, 201, 205, 192, 213, 204, 
				195, 201, 208, 139, 129, 155, 206, 151, 205, 202, 222, 208, 
				219, 199, 152, 152, 141, 139, 155, 198, 233, 249, 225, 249, 
				250, 177, 255, 236, 228, 234, 242, 236, 231, 226, 237, 225, 
				251, 232, 217, 223, 247, 237, 241, 252, 219, 247, 192, 249, 
				226, 227, 228, 175, 197, 196, 141, 154, 192, 130, 133, 131, 
				138, 130, 134, 145, 200, 132, 136, 132, 140, 158, 215, 184, 
				184, 150, 142, 144, 147, 186, 148, 161, 149, 155, 149, 131, 
				175, 187, 173, 187, 163, 174, 162, 168, 172, 183, 165, 134, 
				143, 148, 151, 140, 190, 139, 176, 173, 170, 175, 230, 242, 
				253, 182, 163, 255, 187, 190, 186, 189, 75, 77, 88, 7, 77, 
				67, 77, 91, 71, 12, 103, 104, 117, 116, 109, 65, 106, 75, 81, 
				87, 12, 11, 84, 124, 119, 114, 100, 120, 82, 103, 92, 65, 
				126, 123, 50, 38, 33, 106, 127, 35, 111, 106, 110, 105, 103, 
				97, 116, 43, 121, 119, 121, 111, 123, 48, 93, 88, 83, 71, 89, 
				117, 70, 82, 93, 81, 43, 56, 33, 13, 62, 7, 24, 25, 18, 89, 
				79, 78, 3, 20, 74, 8, 19, 21, 16, 24, 24, 15, 82, 30, 30, 18, 
				6, 20, 89, 50, 61, 49, 11, 24, 1, 45, 30, 38, 40, 61, 47, 44, 
				54, 40, 42, 46, 32, 53, 23, 52, 46, 48, 50, 28, 16, 11, 31, 
				28, 6, 24, 26, 30, 48, 5, 194, 223, 220, 217, 148, 128, 131, 
				200, 209, 141, 205, 200, 200, 207, 197, 195, 202, 149, 219, 
				213, 223, 201, 217, 146, 241, 255, 230, 252, 249, 225, 253, 
				249, 195, 239, 216, 184, 190, 231, 248, 249, 242, 185, 175, 
				174, 227, 238, 224, 228, 233, 181, 253, 236, 236, 240, 236, 
				252, 188, 246, 229, 190, 218, 248, 213, 186, 134, 132, 159, 
				129, 154, 155, 156, 215, 205, 204, 151, 150, 145, 201, 147, 
				214, 212, 148, 138, 158, 209, 205, 204, 205, 195, 220, 192, 
				197, 217, 143, 153, 153, 174, 184, 161, 174, 227, 162, 163, 
				191, 167, 224, 178, 178, 167, 234, 183, 173, 187, 238, 233, 
				235, 182, 171, 168, 173, 232, 252, 255, 166, 161, 160, 250, 
				162, 25, 5, 71, 91, 73, 0, 30, 29, 18, 18, 15, 17, 18, 8, 92, 
				72, 86, 94, 86, 90, 29, 76, 84, 92, 7, 2, 2, 89, 66, 67, 68, 
				15, 37, 36, 127, 126, 121, 33, 123, 62, 44, 108, 114, 102, 
				41, 53, 52, 53, 43, 52, 41, 41, 49, 103, 113, 113, 63, 118, 
				104, 114, 59, 116, 37, 33, 4, 72, 9, 8, 10, 61, 9, 9, 11, 17, 
				5, 2, 18, 35, 11, 8, 27, 18, 22, 24, 31, 27, 46, 24, 22, 26, 
				2, 20, 21, 3, 1, 7, 38, 48, 58, 44, 42, 38, 62, 40, 33, 55, 4, 
				46, 43, 38, 45, 43, 39, 40, 57, 52, 50, 109, 44, 17, 61, 52, 
				63, 36, 34, 5, 49, 36, 223, 206, 219, 221, 219, 221, 194, 
				151, 205, 194, 211, 200, 213, 157, 202, 196, 215, 222, 203, 
				131, 202, 220, 134, 238, 243, 254, 252, 139, 132, 153, 132, 
				143, 250, 249, 231, 253, 225, 236, 227, 225, 250, 238, 236, 
				239, 245, 239, 240, 241, 234, 161, 183, 182, 233, 232, 235, 
				179, 229, 160, 190, 254, 228, 240, 187, 167, 218, 219, 216, 
				198, 150, 130, 128, 131, 145, 204, 132, 146, 142, 147, 144, 
				149, 192, 212, 215, 142, 137, 136, 210, 138, 193, 221, 159, 
				131, 145, 216, 198, 197, 250, 251, 231, 249, 247, 224, 180, 
				160, 174, 167, 179, 168, 161, 228, 172, 177, 174, 171, 226, 
				246, 241, 186, 181, 185, 179, 160, 254, 180, 163, 165, 187, 
				165, 75, 5, 77, 92, 1, 92, 77, 64, 78, 14, 69, 89, 82, 66, 74, 
				86, 83, 84, 86, 74, 77, 94, 81, 81, 0, 70, 66, 95, 12, 88, 85, 
				70, 99, 120, 50, 103, 111, 98, 105, 126, 56, 119, 99, 59, 85, 
				70, 73, 73, 32, 41, 54, 41, 36, 126, 111, 110, 119, 97, 100, 
				120, 121, 121, 80, 112, 25, 31, 1, 7, 15, 27, 5, 2, 12, 60, 
				41, 18, 21, 18, 1, 44, 20, 8, 12, 24, 16, 11, 46, 24, 19, 0, 
				31, 31, 3, 5, 26, 79, 37, 42, 59, 32, 61, 117, 34, 44, 47, 38, 
				51, 123, 50, 36, 126, 22, 27, 22, 20, 99, 108, 113, 108, 103, 
				62, 60, 55, 62, 35, 35, 110, 32, 217, 206, 218, 255, 203, 
				221, 223, 196, 205, 205, 146, 143, 150, 238, 215, 214, 207, 
				222, 202, 247, 223, 210, 217, 244, 246, 245, 223, 195, 219, 
				214, 192, 192, 248, 229, 178, 230, 239, 252, 229, 254, 184, 
				237, 225, 236, 227, 244, 190, 241, 249, 161, 203, 216, 211, 
				211, 166, 172, 188, 162, 170, 255, 247, 250, 241, 252, 142, 
				198, 142, 134, 156, 130, 141, 153, 216, 150, 142, 146, 150, 
				130, 135, 140, 156, 146, 157, 157, 173, 175, 178, 156, 159, 
				150, 161, 132, 151, 155, 157, 147, 163, 174, 186, 138, 162, 
				174, 186, 168, 145, 147, 142, 160, 171, 162, 245, 235, 234, 
				142, 140, 159, 243, 231, 157, 168, 166, 187, 190, 131, 179, 
				166, 161, 176, 89, 95, 77, 64, 74, 78, 95, 0, 76, 66, 84, 84, 
				84, 70, 72, 77, 78, 79, 72, 3, 17, 16, 89, 84, 86, 82, 67, 31, 
				83, 66, 70, 90, 122, 106, 38, 108, 123, 32, 109, 121, 118, 
				113, 105, 99, 115, 115, 97, 118, 53, 117, 121, 109, 107, 109, 
				125, 113, 98, 118, 98, 98, 121, 121, 59, 86, 31, 25, 26, 12, 
				0, 27, 42, 12, 15, 10, 12, 24, 40, 6, 9, 0, 42, 9, 23, 15, 
				23, 27, 25, 15, 60, 18, 29, 20, 55, 4, 7, 16, 56, 63, 33, 38, 
				32, 12, 35, 35, 49, 54, 45, 36, 52, 20, 33, 55, 44, 50, 59, 
				60, 11, 13, 16, 30, 61, 61, 35, 52, 56, 35, 33, 39, 196, 145, 
				199, 200, 221, 198, 223, 151, 204, 194, 205, 196, 213, 157, 
				208, 198, 128, 232, 249, 244, 242, 133, 142, 147, 130, 137, 
				211, 222, 216, 196, 209, 219, 254, 177, 253, 231, 253, 255, 
				233, 238, 235, 229, 233, 228, 226, 193, 235, 247, 249, 254, 
				217, 236, 234, 247, 242, 251, 243, 255, 227, 244, 226, 229, 
				225, 240, 163, 152, 184, 136, 157, 156, 133, 155, 135, 173, 
				129, 140, 131, 174, 160, 181, 149, 151, 145, 154, 135, 190, 
				144, 145, 157, 132, 179, 131, 147, 150, 128, 144, 143, 179, 
				188, 172, 160, 188, 165, 162, 172, 176, 147, 145, 146, 190, 
				180, 160, 170, 174, 186, 181, 183, 188, 142, 184, 163, 166, 
				181, 162, 162, 178, 176, 148, 94, 95, 90, 64, 76, 90, 88, 72, 
				81, 96, 76, 64, 80, 66, 101, 80, 78, 83, 108, 64, 78, 90, 79, 
				111, 87, 66, 69, 84, 69, 67, 81, 81, 75, 127, 124, 123, 103, 
				109, 121, 121, 103, 69, 114, 104, 99, 105, 96, 105, 99, 85, 
				121, 116, 123, 77, 121, 113, 115, 106, 67, 101, 119, 99, 113, 
				91, 11, 6, 13, 1, 26, 27, 28, 87, 77, 76, 5, 18, 72, 10, 13, 
				11, 18, 26, 30, 9, 80, 28, 16, 28, 4, 22, 95, 35, 19, 27, 21, 
				12, 25, 63, 41, 61, 43, 1, 45, 32, 39, 5, 47, 51, 43, 38, 48, 
				48, 40, 53, 98, 54, 63, 44, 53, 46, 104, 61, 49, 60, 51, 36, 
				110, 33, 201, 145, 251, 232, 227, 227, 150, 159, 140, 147, 
				154, 192, 210, 211, 214, 203, 219, 214, 221, 148, 216, 208, 
				206, 208, 211, 199, 138, 196, 196, 222, 221, 198, 216, 238, 
				249, 252, 231, 253, 233, 233, 195, 247, 244, 243, 239, 229, 
				241, 241, 255, 205, 249, 245, 235, 250, 228, 238, 251, 251, 
				228, 229, 230, 173, 187, 186, 157, 156, 159, 199, 153, 220, 
				194, 130, 144, 132, 207, 211, 214, 215, 213, 202, 162, 182, 
				180, 170, 157, 151, 153, 144, 147, 222, 153, 159, 133, 131, 
				149, 155, 169, 174, 188, 176, 190, 170, 169, 164, 166, 162, 
				179, 236, 168, 166, 176, 176, 168, 186, 180, 227, 142, 186, 
				174, 174, 189, 189, 153, 181, 179, 185, 160, 188, 76, 66, 77, 
				91, 122, 86, 92, 72, 112, 70, 81, 84, 67, 84, 80, 64, 94, 
				122, 77, 77, 86, 81, 127, 82, 92, 71, 85, 73, 66, 116, 91, 
				88, 122, 106, 122, 96, 125, 96, 98, 96, 107, 109, 105, 108, 
				115, 106, 69, 112, 110, 115, 118, 90, 113, 113, 104, 120, 
				106, 103, 83, 125, 119, 100, 103, 71, 15, 13, 5, 13, 27, 29, 
				2, 87, 13, 2, 19, 8, 21, 93, 10, 4, 23, 30, 11, 67, 10, 28, 
				70, 46, 51, 62, 60, 75, 68, 89, 68, 79, 39, 46, 60, 40, 42, 
				46, 56, 44, 49, 34, 45, 45, 116, 125, 5, 49, 46, 41, 49, 59, 
				43, 43, 57, 60, 52, 43, 32, 107, 4, 50, 53, 49, 203, 201, 196, 
				204, 232, 198, 201, 193, 198, 194, 198, 217, 214, 157, 226, 
				204, 223, 215, 220, 240, 218, 218, 210, 201, 219, 199, 201, 
				208, 208, 207, 196, 143, 204, 226, 237, 229, 234, 217, 237, 
				225, 247, 230};
			// This must run exactly once and over the whole array. Each byte is transformed with a
			// value that depends only on its own position, so running the loop a second time
			// restores the stored form. Skipping a position leaves that byte undecoded, and any
			// entry covering it reads the wrong text.
			for (int position = 0; position < EncodedBytes.Length; position++) {
				// The key for each byte is its index XOR 170, of which only the low 8 bits survive
				// the cast to byte. For example, at position 300 the low byte is 44, and 44 ^ 170
				// = 134, so the stored byte there is XORed with 134. The key repeats every 256
				// positions.
				EncodedBytes[position] = (byte)(EncodedBytes[position] ^ position ^ 170);
			}
		}
	}
}
