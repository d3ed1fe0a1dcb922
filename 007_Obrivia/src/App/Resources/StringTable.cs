using App.Resources;
using System.Runtime.CompilerServices;
namespace App.Resources
{
	internal partial class StringTable
	{
		/// <summary>
		/// Each accessor returns entry 374 of the table. The same number appears twice in the body,
		/// as the Cache index and as the first argument to DecodeAndCache, and the two must stay
		/// equal. If they differ, the decoded text is stored under one slot while the lookup keeps
		/// reading another, so this entry gets decoded again on every call.
		/// </summary>
		public static string CachedText374()
		{
			// The arguments are the slot, a start position and a length. Here that is slot 374, 2
			// units from position 26110. The next entry starts at 26110 + 2 = 26112, which is
			// exactly what CachedText375 passes. Every entry in this file starts where the
			// previous one ends, so its start equals the previous start plus the previous length.
			// Only a null slot triggers a decode, because ?? tests for null and nothing else. Any
			// non-null value already in Cache[374] is returned as it is.
			return Cache[374] ?? DecodeAndCache(374, 26110, 2);
		}

		public static string CachedText375()
		{
			// 26112 + 13 = 26125, the start used by entry 376. If a length here is changed, every
			// later start in the run has to shift by the same amount to keep the ranges back to
			// back.
			return Cache[375] ?? DecodeAndCache(375, 26112, 13);
		}

		public static string CachedText376()
		{
			return Cache[376] ?? DecodeAndCache(376, 26125, 27);
		}

		public static string CachedText377()
		{
			return Cache[377] ?? DecodeAndCache(377, 26152, 22);
		}

		public static string CachedText378()
		{
			return Cache[378] ?? DecodeAndCache(378, 26174, 5);
		}

		public static string CachedText379()
		{
			// 26179 + 17 = 26196, the start of entry 380. These contiguous ranges let each start
			// be checked against its neighbour.
			return Cache[379] ?? DecodeAndCache(379, 26179, 17);
		}

		public static string CachedText380()
		{
			return Cache[380] ?? DecodeAndCache(380, 26196, 7);
		}

		public static string CachedText381()
		{
			return Cache[381] ?? DecodeAndCache(381, 26203, 18);
		}

		public static string CachedText382()
		{
			return Cache[382] ?? DecodeAndCache(382, 26221, 12);
		}

		public static string CachedText383()
		{
			return Cache[383] ?? DecodeAndCache(383, 26233, 23);
		}

		public static string CachedText384()
		{
			return Cache[384] ?? DecodeAndCache(384, 26256, 30);
		}

		public static string CachedText385()
		{
			return Cache[385] ?? DecodeAndCache(385, 26286, 16);
		}

		public static string CachedText386()
		{
			return Cache[386] ?? DecodeAndCache(386, 26302, 6);
		}

		public static string CachedText387()
		{
			// This entry is longer than its neighbours: 100 units from 26308, ending at 26408,
			// where entry 388 begins.
			return Cache[387] ?? DecodeAndCache(387, 26308, 100);
		}

		public static string CachedText388()
		{
			return Cache[388] ?? DecodeAndCache(388, 26408, 15);
		}

		public static string CachedText389()
		{
			return Cache[389] ?? DecodeAndCache(389, 26423, 31);
		}

		public static string CachedText390()
		{
			return Cache[390] ?? DecodeAndCache(390, 26454, 27);
		}

		public static string CachedText391()
		{
			return Cache[391] ?? DecodeAndCache(391, 26481, 62);
		}

		public static string CachedText392()
		{
			return Cache[392] ?? DecodeAndCache(392, 26543, 7);
		}

		public static string CachedText393()
		{
			return Cache[393] ?? DecodeAndCache(393, 26550, 29);
		}

		public static string CachedText394()
		{
			return Cache[394] ?? DecodeAndCache(394, 26579, 2);
		}

		public static string CachedText395()
		{
			return Cache[395] ?? DecodeAndCache(395, 26581, 16);
		}

		public static string CachedText396()
		{
			return Cache[396] ?? DecodeAndCache(396, 26597, 71);
		}

		public static string CachedText397()
		{
			return Cache[397] ?? DecodeAndCache(397, 26668, 69);
		}

		public static string CachedText398()
		{
			return Cache[398] ?? DecodeAndCache(398, 26737, 5);
		}

		public static string CachedText399()
		{
			return Cache[399] ?? DecodeAndCache(399, 26742, 26);
		}

		public static string CachedText400()
		{
			return Cache[400] ?? DecodeAndCache(400, 26768, 31);
		}

		/// <summary>
		/// Entry 401 is one unit long, at 26799. The next entry starts at 26800, so a single-unit
		/// range still moves the running position forward by one.
		/// </summary>
		public static string CachedText401()
		{
			// Length 1 is handled like any other length. The slot is filled on the first call and
			// read on later ones.
			return Cache[401] ?? DecodeAndCache(401, 26799, 1);
		}

		public static string CachedText402()
		{
			return Cache[402] ?? DecodeAndCache(402, 26800, 5);
		}

		public static string CachedText403()
		{
			return Cache[403] ?? DecodeAndCache(403, 26805, 5);
		}

		public static string CachedText404()
		{
			return Cache[404] ?? DecodeAndCache(404, 26810, 8);
		}

		public static string CachedText405()
		{
			return Cache[405] ?? DecodeAndCache(405, 26818, 74);
		}

		public static string CachedText406()
		{
			return Cache[406] ?? DecodeAndCache(406, 26892, 12);
		}

		public static string CachedText407()
		{
			return Cache[407] ?? DecodeAndCache(407, 26904, 14);
		}

		public static string CachedText408()
		{
			return Cache[408] ?? DecodeAndCache(408, 26918, 11);
		}

		public static string CachedText409()
		{
			return Cache[409] ?? DecodeAndCache(409, 26929, 5);
		}

		public static string CachedText410()
		{
			return Cache[410] ?? DecodeAndCache(410, 26934, 10);
		}

		public static string CachedText411()
		{
			return Cache[411] ?? DecodeAndCache(411, 26944, 15);
		}

		public static string CachedText412()
		{
			return Cache[412] ?? DecodeAndCache(412, 26959, 5);
		}

		public static string CachedText413()
		{
			return Cache[413] ?? DecodeAndCache(413, 26964, 4);
		}

		public static string CachedText414()
		{
			return Cache[414] ?? DecodeAndCache(414, 26968, 9);
		}

		public static string CachedText415()
		{
			return Cache[415] ?? DecodeAndCache(415, 26977, 2);
		}

		public static string CachedText416()
		{
			return Cache[416] ?? DecodeAndCache(416, 26979, 22);
		}

		public static string CachedText417()
		{
			return Cache[417] ?? DecodeAndCache(417, 27001, 17);
		}

		public static string CachedText418()
		{
			return Cache[418] ?? DecodeAndCache(418, 27018, 10);
		}

		public static string CachedText419()
		{
			return Cache[419] ?? DecodeAndCache(419, 27028, 5);
		}

		public static string CachedText420()
		{
			return Cache[420] ?? DecodeAndCache(420, 27033, 7);
		}

		public static string CachedText421()
		{
			return Cache[421] ?? DecodeAndCache(421, 27040, 7);
		}

		public static string CachedText422()
		{
			return Cache[422] ?? DecodeAndCache(422, 27047, 10);
		}

		public static string CachedText423()
		{
			return Cache[423] ?? DecodeAndCache(423, 27057, 13);
		}

		public static string CachedText424()
		{
			return Cache[424] ?? DecodeAndCache(424, 27070, 7);
		}

		public static string CachedText425()
		{
			return Cache[425] ?? DecodeAndCache(425, 27077, 32);
		}

		public static string CachedText426()
		{
			return Cache[426] ?? DecodeAndCache(426, 27109, 46);
		}

		public static string CachedText427()
		{
			return Cache[427] ?? DecodeAndCache(427, 27155, 51);
		}

		public static string CachedText428()
		{
			return Cache[428] ?? DecodeAndCache(428, 27206, 18);
		}

		/// <summary>
		/// Another single-unit entry: 27224 + 1 = 27225, the start of entry 430.
		/// </summary>
		public static string CachedText429()
		{
			return Cache[429] ?? DecodeAndCache(429, 27224, 1);
		}

		public static string CachedText430()
		{
			return Cache[430] ?? DecodeAndCache(430, 27225, 5);
		}

		public static string CachedText431()
		{
			return Cache[431] ?? DecodeAndCache(431, 27230, 8);
		}

		public static string CachedText432()
		{
			return Cache[432] ?? DecodeAndCache(432, 27238, 32);
		}

		public static string CachedText433()
		{
			return Cache[433] ?? DecodeAndCache(433, 27270, 31);
		}

		public static string CachedText434()
		{
			return Cache[434] ?? DecodeAndCache(434, 27301, 3);
		}

		public static string CachedText435()
		{
			return Cache[435] ?? DecodeAndCache(435, 27304, 4);
		}

		public static string CachedText436()
		{
			return Cache[436] ?? DecodeAndCache(436, 27308, 4);
		}

		public static string CachedText437()
		{
			return Cache[437] ?? DecodeAndCache(437, 27312, 29);
		}

		public static string CachedText438()
		{
			return Cache[438] ?? DecodeAndCache(438, 27341, 19);
		}

		public static string CachedText439()
		{
			return Cache[439] ?? DecodeAndCache(439, 27360, 17);
		}

		public static string CachedText440()
		{
			return Cache[440] ?? DecodeAndCache(440, 27377, 17);
		}

		public static string CachedText441()
		{
			return Cache[441] ?? DecodeAndCache(441, 27394, 49);
		}

		public static string CachedText442()
		{
			return Cache[442] ?? DecodeAndCache(442, 27443, 19);
		}

		public static string CachedText443()
		{
			return Cache[443] ?? DecodeAndCache(443, 27462, 32);
		}

		public static string CachedText444()
		{
			return Cache[444] ?? DecodeAndCache(444, 27494, 15);
		}

		public static string CachedText445()
		{
			return Cache[445] ?? DecodeAndCache(445, 27509, 6);
		}

		public static string CachedText446()
		{
			return Cache[446] ?? DecodeAndCache(446, 27515, 7);
		}

		public static string CachedText447()
		{
			return Cache[447] ?? DecodeAndCache(447, 27522, 49);
		}

		public static string CachedText448()
		{
			return Cache[448] ?? DecodeAndCache(448, 27571, 29);
		}

		public static string CachedText449()
		{
			return Cache[449] ?? DecodeAndCache(449, 27600, 8);
		}

		public static string CachedText450()
		{
			return Cache[450] ?? DecodeAndCache(450, 27608, 20);
		}

		public static string CachedText451()
		{
			return Cache[451] ?? DecodeAndCache(451, 27628, 38);
		}

		public static string CachedText452()
		{
			return Cache[452] ?? DecodeAndCache(452, 27666, 9);
		}

		public static string CachedText453()
		{
			return Cache[453] ?? DecodeAndCache(453, 27675, 9);
		}

		public static string CachedText454()
		{
			return Cache[454] ?? DecodeAndCache(454, 27684, 11);
		}

		public static string CachedText455()
		{
			return Cache[455] ?? DecodeAndCache(455, 27695, 9);
		}

		public static string CachedText456()
		{
			return Cache[456] ?? DecodeAndCache(456, 27704, 12);
		}

		public static string CachedText457()
		{
			return Cache[457] ?? DecodeAndCache(457, 27716, 7);
		}

		public static string CachedText458()
		{
			return Cache[458] ?? DecodeAndCache(458, 27723, 1);
		}

		public static string CachedText459()
		{
			return Cache[459] ?? DecodeAndCache(459, 27724, 1);
		}

		public static string CachedText460()
		{
			return Cache[460] ?? DecodeAndCache(460, 27725, 10);
		}

		public static string CachedText461()
		{
			return Cache[461] ?? DecodeAndCache(461, 27735, 27);
		}

		public static string CachedText462()
		{
			return Cache[462] ?? DecodeAndCache(462, 27762, 13);
		}

		public static string CachedText463()
		{
			return Cache[463] ?? DecodeAndCache(463, 27775, 4);
		}

		public static string CachedText464()
		{
			return Cache[464] ?? DecodeAndCache(464, 27779, 4);
		}

		/// <summary>
		/// Entry 465 covers 516 units from 27783 and ends at 28299. The next accessor uses 28299,
		/// so this large block leaves no gap and no overlap.
		/// </summary>
		public static string CachedText465()
		{
			// After the first call, the cost of decoding these 516 units is paid only while
			// Cache[465] is still null.
			return Cache[465] ?? DecodeAndCache(465, 27783, 516);
		}

		public static string CachedText466()
		{
			return Cache[466] ?? DecodeAndCache(466, 28299, 39);
		}

		public static string CachedText467()
		{
			return Cache[467] ?? DecodeAndCache(467, 28338, 33);
		}

		public static string CachedText468()
		{
			return Cache[468] ?? DecodeAndCache(468, 28371, 19);
		}

		public static string CachedText469()
		{
			return Cache[469] ?? DecodeAndCache(469, 28390, 24);
		}

		public static string CachedText470()
		{
			return Cache[470] ?? DecodeAndCache(470, 28414, 2);
		}

		public static string CachedText471()
		{
			return Cache[471] ?? DecodeAndCache(471, 28416, 23);
		}

		public static string CachedText472()
		{
			return Cache[472] ?? DecodeAndCache(472, 28439, 89);
		}

		public static string CachedText473()
		{
			return Cache[473] ?? DecodeAndCache(473, 28528, 9);
		}

		public static string CachedText474()
		{
			return Cache[474] ?? DecodeAndCache(474, 28537, 8);
		}

		public static string CachedText475()
		{
			return Cache[475] ?? DecodeAndCache(475, 28545, 4);
		}

		public static string CachedText476()
		{
			return Cache[476] ?? DecodeAndCache(476, 28549, 82);
		}

		/// <summary>
		/// Entry 477 has 268 units: 28631 + 268 = 28899, the start of entry 478.
		/// </summary>
		public static string CachedText477()
		{
			return Cache[477] ?? DecodeAndCache(477, 28631, 268);
		}

		public static string CachedText478()
		{
			return Cache[478] ?? DecodeAndCache(478, 28899, 5);
		}

		public static string CachedText479()
		{
			return Cache[479] ?? DecodeAndCache(479, 28904, 4);
		}

		public static string CachedText480()
		{
			return Cache[480] ?? DecodeAndCache(480, 28908, 98);
		}

		public static string CachedText481()
		{
			return Cache[481] ?? DecodeAndCache(481, 29006, 8);
		}

		public static string CachedText482()
		{
			// Entry 482 has 225 units: 29014 + 225 = 29239, the start of entry 483.
			return Cache[482] ?? DecodeAndCache(482, 29014, 225);
		}

		public static string CachedText483()
		{
			return Cache[483] ?? DecodeAndCache(483, 29239, 11);
		}

		public static string CachedText484()
		{
			return Cache[484] ?? DecodeAndCache(484, 29250, 9);
		}

		public static string CachedText485()
		{
			return Cache[485] ?? DecodeAndCache(485, 29259, 18);
		}

		public static string CachedText486()
		{
			return Cache[486] ?? DecodeAndCache(486, 29277, 2);
		}

		public static string CachedText487()
		{
			return Cache[487] ?? DecodeAndCache(487, 29279, 3);
		}

		public static string CachedText488()
		{
			return Cache[488] ?? DecodeAndCache(488, 29282, 82);
		}

		public static string CachedText489()
		{
			return Cache[489] ?? DecodeAndCache(489, 29364, 76);
		}

		/// <summary>
		/// Entry 490 is the longest shown here: 1276 units from 29440 to 30716. Entry 491 starts at
		/// 30716.
		/// </summary>
		public static string CachedText490()
		{
			// The first call for slot 490 does the full decode of 1276 units. Every later call
			// returns the stored string from Cache[490] without decoding it again.
			return Cache[490] ?? DecodeAndCache(490, 29440, 1276);
		}

		public static string CachedText491()
		{
			return Cache[491] ?? DecodeAndCache(491, 30716, 5);
		}

		public static string CachedText492()
		{
			return Cache[492] ?? DecodeAndCache(492, 30721, 21);
		}

		public static string CachedText493()
		{
			return Cache[493] ?? DecodeAndCache(493, 30742, 19);
		}

		public static string CachedText494()
		{
			return Cache[494] ?? DecodeAndCache(494, 30761, 8);
		}

		public static string CachedText495()
		{
			return Cache[495] ?? DecodeAndCache(495, 30769, 14);
		}

		public static string CachedText496()
		{
			return Cache[496] ?? DecodeAndCache(496, 30783, 18);
		}

		public static string CachedText497()
		{
			return Cache[497] ?? DecodeAndCache(497, 30801, 15);
		}

		public static string CachedText498()
		{
			return Cache[498] ?? DecodeAndCache(498, 30816, 16);
		}

		public static string CachedText499()
		{
			// Entry 499 has 311 units: 30832 + 311 = 31143, the start of entry 500.
			return Cache[499] ?? DecodeAndCache(499, 30832, 311);
		}

		public static string CachedText500()
		{
			return Cache[500] ?? DecodeAndCache(500, 31143, 22);
		}

		public static string CachedText501()
		{
			return Cache[501] ?? DecodeAndCache(501, 31165, 6);
		}

		public static string CachedText502()
		{
			return Cache[502] ?? DecodeAndCache(502, 31171, 14);
		}

		public static string CachedText503()
		{
			return Cache[503] ?? DecodeAndCache(503, 31185, 23);
		}

		public static string CachedText504()
		{
			return Cache[504] ?? DecodeAndCache(504, 31208, 9);
		}

		public static string CachedText505()
		{
			return Cache[505] ?? DecodeAndCache(505, 31217, 11);
		}

		public static string CachedText506()
		{
			return Cache[506] ?? DecodeAndCache(506, 31228, 1);
		}

		public static string CachedText507()
		{
			return Cache[507] ?? DecodeAndCache(507, 31229, 9);
		}

		public static string CachedText508()
		{
			return Cache[508] ?? DecodeAndCache(508, 31238, 3);
		}

		public static string CachedText509()
		{
			return Cache[509] ?? DecodeAndCache(509, 31241, 3);
		}

		public static string CachedText510()
		{
			return Cache[510] ?? DecodeAndCache(510, 31244, 50);
		}

		public static string CachedText511()
		{
			return Cache[511] ?? DecodeAndCache(511, 31294, 10);
		}

		public static string CachedText512()
		{
			// Entry 512 has 504 units: 31304 + 504 = 31808. Entry 513 starts there and is one unit
			// long.
			return Cache[512] ?? DecodeAndCache(512, 31304, 504);
		}

		public static string CachedText513()
		{
			return Cache[513] ?? DecodeAndCache(513, 31808, 1);
		}

		public static string CachedText514()
		{
			return Cache[514] ?? DecodeAndCache(514, 31809, 21);
		}

		public static string CachedText515()
		{
			return Cache[515] ?? DecodeAndCache(515, 31830, 20);
		}

		public static string CachedText516()
		{
			return Cache[516] ?? DecodeAndCache(516, 31850, 6);
		}

		public static string CachedText517()
		{
			return Cache[517] ?? DecodeAndCache(517, 31856, 20);
		}

		public static string CachedText518()
		{
			return Cache[518] ?? DecodeAndCache(518, 31876, 14);
		}

		public static string CachedText519()
		{
			return Cache[519] ?? DecodeAndCache(519, 31890, 19);
		}

		public static string CachedText520()
		{
			return Cache[520] ?? DecodeAndCache(520, 31909, 10);
		}

		public static string CachedText521()
		{
			// Entry 521 has 200 units: 31919 + 200 = 32119, the start of entry 522.
			return Cache[521] ?? DecodeAndCache(521, 31919, 200);
		}

		public static string CachedText522()
		{
			return Cache[522] ?? DecodeAndCache(522, 32119, 29);
		}

		public static string CachedText523()
		{
			return Cache[523] ?? DecodeAndCache(523, 32148, 14);
		}

		public static string CachedText524()
		{
			return Cache[524] ?? DecodeAndCache(524, 32162, 22);
		}

		public static string CachedText525()
		{
			return Cache[525] ?? DecodeAndCache(525, 32184, 33);
		}

		public static string CachedText526()
		{
			return Cache[526] ?? DecodeAndCache(526, 32217, 59);
		}

		public static string CachedText527()
		{
			return Cache[527] ?? DecodeAndCache(527, 32276, 23);
		}

		public static string CachedText528()
		{
			return Cache[528] ?? DecodeAndCache(528, 32299, 32);
		}

		public static string CachedText529()
		{
			return Cache[529] ?? DecodeAndCache(529, 32331, 10);
		}

		public static string CachedText530()
		{
			return Cache[530] ?? DecodeAndCache(530, 32341, 10);
		}

		public static string CachedText531()
		{
			return Cache[531] ?? DecodeAndCache(531, 32351, 19);
		}

		public static string CachedText532()
		{
			return Cache[532] ?? DecodeAndCache(532, 32370, 5);
		}

		public static string CachedText533()
		{
			return Cache[533] ?? DecodeAndCache(533, 32375, 11);
		}

		public static string CachedText534()
		{
			return Cache[534] ?? DecodeAndCache(534, 32386, 15);
		}

		public static string CachedText535()
		{
			return Cache[535] ?? DecodeAndCache(535, 32401, 6);
		}

		public static string CachedText536()
		{
			return Cache[536] ?? DecodeAndCache(536, 32407, 37);
		}

		public static string CachedText537()
		{
			return Cache[537] ?? DecodeAndCache(537, 32444, 7);
		}

		public static string CachedText538()
		{
			return Cache[538] ?? DecodeAndCache(538, 32451, 70);
		}

		public static string CachedText539()
		{
			return Cache[539] ?? DecodeAndCache(539, 32521, 6);
		}

		public static string CachedText540()
		{
			return Cache[540] ?? DecodeAndCache(540, 32527, 42);
		}

		public static string CachedText541()
		{
			return Cache[541] ?? DecodeAndCache(541, 32569, 34);
		}

		public static string CachedText542()
		{
			return Cache[542] ?? DecodeAndCache(542, 32603, 59);
		}

		public static string CachedText543()
		{
			return Cache[543] ?? DecodeAndCache(543, 32662, 15);
		}

		public static string CachedText544()
		{
			return Cache[544] ?? DecodeAndCache(544, 32677, 50);
		}

		public static string CachedText545()
		{
			return Cache[545] ?? DecodeAndCache(545, 32727, 10);
		}

		public static string CachedText546()
		{
			return Cache[546] ?? DecodeAndCache(546, 32737, 31);
		}

		public static string CachedText547()
		{
			// The running start passes 32767 here at 32768. This needs no special handling,
			// because the arguments are C# int literals and stay far below the int range.
			return Cache[547] ?? DecodeAndCache(547, 32768, 11);
		}

		public static string CachedText548()
		{
			return Cache[548] ?? DecodeAndCache(548, 32779, 9);
		}

		public static string CachedText549()
		{
			return Cache[549] ?? DecodeAndCache(549, 32788, 14);
		}

		public static string CachedText550()
		{
			return Cache[550] ?? DecodeAndCache(550, 32802, 22);
		}

		public static string CachedText551()
		{
			return Cache[551] ?? DecodeAndCache(551, 32824, 20);
		}

		public static string CachedText552()
		{
			return Cache[552] ?? DecodeAndCache(552, 32844, 29);
		}

		public static string CachedText553()
		{
			return Cache[553] ?? DecodeAndCache(553, 32873, 95);
		}

		public static string CachedText554()
		{
			return Cache[554] ?? DecodeAndCache(554, 32968, 7);
		}

		public static string CachedText555()
		{
			return Cache[555] ?? DecodeAndCache(555, 32975, 6);
		}

		public static string CachedText556()
		{
			return Cache[556] ?? DecodeAndCache(556, 32981, 8);
		}

		public static string CachedText557()
		{
			// Entry 557 has 122 units: 32989 + 122 = 33111, the start of entry 558.
			return Cache[557] ?? DecodeAndCache(557, 32989, 122);
		}

		public static string CachedText558()
		{
			return Cache[558] ?? DecodeAndCache(558, 33111, 47);
		}

		public static string CachedText559()
		{
			return Cache[559] ?? DecodeAndCache(559, 33158, 8);
		}

		public static string CachedText560()
		{
			// Entry 560 has 159 units: 33166 + 159 = 33325, the start of entry 561.
			return Cache[560] ?? DecodeAndCache(560, 33166, 159);
		}

		public static string CachedText561()
		{
			return Cache[561] ?? DecodeAndCache(561, 33325, 21);
		}

		public static string CachedText562()
		{
			return Cache[562] ?? DecodeAndCache(562, 33346, 12);
		}

		public static string CachedText563()
		{
			return Cache[563] ?? DecodeAndCache(563, 33358, 12);
		}

		public static string CachedText564()
		{
			return Cache[564] ?? DecodeAndCache(564, 33370, 12);
		}

		public static string CachedText565()
		{
			return Cache[565] ?? DecodeAndCache(565, 33382, 13);
		}

		public static string CachedText566()
		{
			return Cache[566] ?? DecodeAndCache(566, 33395, 13);
		}

		public static string CachedText567()
		{
			return Cache[567] ?? DecodeAndCache(567, 33408, 14);
		}

		public static string CachedText568()
		{
			return Cache[568] ?? DecodeAndCache(568, 33422, 14);
		}

		public static string CachedText569()
		{
			return Cache[569] ?? DecodeAndCache(569, 33436, 13);
		}

		public static string CachedText570()
		{
			return Cache[570] ?? DecodeAndCache(570, 33449, 45);
		}

		public static string CachedText571()
		{
			return Cache[571] ?? DecodeAndCache(571, 33494, 10);
		}

		public static string CachedText572()
		{
			// Entry 572 has 197 units: 33504 + 197 = 33701, the start of entry 573.
			return Cache[572] ?? DecodeAndCache(572, 33504, 197);
		}

		public static string CachedText573()
		{
			return Cache[573] ?? DecodeAndCache(573, 33701, 2);
		}

		public static string CachedText574()
		{
			return Cache[574] ?? DecodeAndCache(574, 33703, 9);
		}

		public static string CachedText575()
		{
			return Cache[575] ?? DecodeAndCache(575, 33712, 15);
		}

		public static string CachedText576()
		{
			return Cache[576] ?? DecodeAndCache(576, 33727, 51);
		}

		/// <summary>
		/// Entries 577 and 578 are single units at 33778 and 33779. Entry 579 follows at 33780.
		/// </summary>
		public static string CachedText577()
		{
			return Cache[577] ?? DecodeAndCache(577, 33778, 1);
		}

		public static string CachedText578()
		{
			return Cache[578] ?? DecodeAndCache(578, 33779, 1);
		}

		public static string CachedText579()
		{
			return Cache[579] ?? DecodeAndCache(579, 33780, 11);
		}

		public static string CachedText580()
		{
			return Cache[580] ?? DecodeAndCache(580, 33791, 14);
		}

		public static string CachedText581()
		{
			return Cache[581] ?? DecodeAndCache(581, 33805, 5);
		}

		public static string CachedText582()
		{
			return Cache[582] ?? DecodeAndCache(582, 33810, 6);
		}

		public static string CachedText583()
		{
			return Cache[583] ?? DecodeAndCache(583, 33816, 15);
		}

		public static string CachedText584()
		{
			return Cache[584] ?? DecodeAndCache(584, 33831, 54);
		}

		public static string CachedText585()
		{
			// Entry 585 has 295 units: 33885 + 295 = 34180, the start of entry 586.
			return Cache[585] ?? DecodeAndCache(585, 33885, 295);
		}

		public static string CachedText586()
		{
			return Cache[586] ?? DecodeAndCache(586, 34180, 16);
		}

		public static string CachedText587()
		{
			return Cache[587] ?? DecodeAndCache(587, 34196, 3);
		}

		public static string CachedText588()
		{
			return Cache[588] ?? DecodeAndCache(588, 34199, 7);
		}

		public static string CachedText589()
		{
			return Cache[589] ?? DecodeAndCache(589, 34206, 38);
		}

		public static string CachedText590()
		{
			return Cache[590] ?? DecodeAndCache(590, 34244, 21);
		}

		public static string CachedText591()
		{
			return Cache[591] ?? DecodeAndCache(591, 34265, 92);
		}

		public static string CachedText592()
		{
			return Cache[592] ?? DecodeAndCache(592, 34357, 36);
		}

		public static string CachedText593()
		{
			return Cache[593] ?? DecodeAndCache(593, 34393, 8);
		}

		public static string CachedText594()
		{
			return Cache[594] ?? DecodeAndCache(594, 34401, 6);
		}

		public static string CachedText595()
		{
			// Entry 595 has 457 units: 34407 + 457 = 34864, the start of entry 596.
			return Cache[595] ?? DecodeAndCache(595, 34407, 457);
		}

		public static string CachedText596()
		{
			return Cache[596] ?? DecodeAndCache(596, 34864, 5);
		}

		public static string CachedText597()
		{
			return Cache[597] ?? DecodeAndCache(597, 34869, 47);
		}

		public static string CachedText598()
		{
			return Cache[598] ?? DecodeAndCache(598, 34916, 7);
		}

		public static string CachedText599()
		{
			return Cache[599] ?? DecodeAndCache(599, 34923, 12);
		}

		public static string CachedText600()
		{
			return Cache[600] ?? DecodeAndCache(600, 34935, 16);
		}

		public static string CachedText601()
		{
			return Cache[601] ?? DecodeAndCache(601, 34951, 17);
		}

		public static string CachedText602()
		{
			return Cache[602] ?? DecodeAndCache(602, 34968, 11);
		}

		public static string CachedText603()
		{
			return Cache[603] ?? DecodeAndCache(603, 34979, 7);
		}

		public static string CachedText604()
		{
			return Cache[604] ?? DecodeAndCache(604, 34986, 15);
		}

		public static string CachedText605()
		{
			return Cache[605] ?? DecodeAndCache(605, 35001, 66);
		}

		public static string CachedText606()
		{
			return Cache[606] ?? DecodeAndCache(606, 35067, 2);
		}

		public static string CachedText607()
		{
			return Cache[607] ?? DecodeAndCache(607, 35069, 30);
		}

		public static string CachedText608()
		{
			return Cache[608] ?? DecodeAndCache(608, 35099, 10);
		}

		public static string CachedText609()
		{
			return Cache[609] ?? DecodeAndCache(609, 35109, 12);
		}

		public static string CachedText610()
		{
			return Cache[610] ?? DecodeAndCache(610, 35121, 9);
		}

		public static string CachedText611()
		{
			return Cache[611] ?? DecodeAndCache(611, 35130, 14);
		}

		public static string CachedText612()
		{
			return Cache[612] ?? DecodeAndCache(612, 35144, 4);
		}

		public static string CachedText613()
		{
			// Entry 613 has 488 units: 35148 + 488 = 35636, the start of entry 614.
			return Cache[613] ?? DecodeAndCache(613, 35148, 488);
		}

		public static string CachedText614()
		{
			return Cache[614] ?? DecodeAndCache(614, 35636, 22);
		}

		public static string CachedText615()
		{
			return Cache[615] ?? DecodeAndCache(615, 35658, 80);
		}

		public static string CachedText616()
		{
			return Cache[616] ?? DecodeAndCache(616, 35738, 78);
		}

		public static string CachedText617()
		{
			return Cache[617] ?? DecodeAndCache(617, 35816, 30);
		}

		public static string CachedText618()
		{
			return Cache[618] ?? DecodeAndCache(618, 35846, 4);
		}

		public static string CachedText619()
		{
			return Cache[619] ?? DecodeAndCache(619, 35850, 28);
		}

		public static string CachedText620()
		{
			return Cache[620] ?? DecodeAndCache(620, 35878, 29);
		}

		public static string CachedText621()
		{
			return Cache[621] ?? DecodeAndCache(621, 35907, 13);
		}

		public static string CachedText622()
		{
			return Cache[622] ?? DecodeAndCache(622, 35920, 10);
		}

		public static string CachedText623()
		{
			return Cache[623] ?? DecodeAndCache(623, 35930, 15);
		}

		public static string CachedText624()
		{
			// Entry 624 has 1056 units: 35945 + 1056 = 37001, the start of entry 625.
			return Cache[624] ?? DecodeAndCache(624, 35945, 1056);
		}

		public static string CachedText625()
		{
			return Cache[625] ?? DecodeAndCache(625, 37001, 28);
		}

		public static string CachedText626()
		{
			return Cache[626] ?? DecodeAndCache(626, 37029, 8);
		}

		public static string CachedText627()
		{
			// Entry 627 has 206 units: 37037 + 206 = 37243, the start of entry 628.
			return Cache[627] ?? DecodeAndCache(627, 37037, 206);
		}

		public static string CachedText628()
		{
			return Cache[628] ?? DecodeAndCache(628, 37243, 56);
		}

		public static string CachedText629()
		{
			return Cache[629] ?? DecodeAndCache(629, 37299, 12);
		}

		public static string CachedText630()
		{
			return Cache[630] ?? DecodeAndCache(630, 37311, 8);
		}

		public static string CachedText631()
		{
			return Cache[631] ?? DecodeAndCache(631, 37319, 11);
		}

		public static string CachedText632()
		{
			return Cache[632] ?? DecodeAndCache(632, 37330, 12);
		}

		public static string CachedText633()
		{
			return Cache[633] ?? DecodeAndCache(633, 37342, 13);
		}

		public static string CachedText634()
		{
			return Cache[634] ?? DecodeAndCache(634, 37355, 13);
		}

		public static string CachedText635()
		{
			return Cache[635] ?? DecodeAndCache(635, 37368, 20);
		}

		public static string CachedText636()
		{
			return Cache[636] ?? DecodeAndCache(636, 37388, 6);
		}

		public static string CachedText637()
		{
			return Cache[637] ?? DecodeAndCache(637, 37394, 126);
		}

		public static string CachedText638()
		{
			return Cache[638] ?? DecodeAndCache(638, 37520, 19);
		}

		public static string CachedText639()
		{
			return Cache[639] ?? DecodeAndCache(639, 37539, 100);
		}

		public static string CachedText640()
		{
			return Cache[640] ?? DecodeAndCache(640, 37639, 20);
		}

		public static string CachedText641()
		{
			return Cache[641] ?? DecodeAndCache(641, 37659, 30);
		}

		public static string CachedText642()
		{
			return Cache[642] ?? DecodeAndCache(642, 37689, 16);
		}

		public static string CachedText643()
		{
			return Cache[643] ?? DecodeAndCache(643, 37705, 15);
		}

		public static string CachedText644()
		{
			return Cache[644] ?? DecodeAndCache(644, 37720, 36);
		}

		public static string CachedText645()
		{
			return Cache[645] ?? DecodeAndCache(645, 37756, 41);
		}

		public static string CachedText646()
		{
			return Cache[646] ?? DecodeAndCache(646, 37797, 14);
		}

		public static string CachedText647()
		{
			return Cache[647] ?? DecodeAndCache(647, 37811, 10);
		}

		public static string CachedText648()
		{
			return Cache[648] ?? DecodeAndCache(648, 37821, 7);
		}

		public static string CachedText649()
		{
			return Cache[649] ?? DecodeAndCache(649, 37828, 15);
		}

		public static string CachedText650()
		{
			return Cache[650] ?? DecodeAndCache(650, 37843, 12);
		}

		public static string CachedText651()
		{
			return Cache[651] ?? DecodeAndCache(651, 37855, 17);
		}

		public static string CachedText652()
		{
			return Cache[652] ?? DecodeAndCache(652, 37872, 16);
		}

		public static string CachedText653()
		{
			return Cache[653] ?? DecodeAndCache(653, 37888, 12);
		}

		public static string CachedText654()
		{
			return Cache[654] ?? DecodeAndCache(654, 37900, 11);
		}

		public static string CachedText655()
		{
			return Cache[655] ?? DecodeAndCache(655, 37911, 19);
		}

		public static string CachedText656()
		{
			return Cache[656] ?? DecodeAndCache(656, 37930, 21);
		}

		public static string CachedText657()
		{
			return Cache[657] ?? DecodeAndCache(657, 37951, 18);
		}

		public static string CachedText658()
		{
			return Cache[658] ?? DecodeAndCache(658, 37969, 18);
		}

		public static string CachedText659()
		{
			return Cache[659] ?? DecodeAndCache(659, 37987, 18);
		}

		public static string CachedText660()
		{
			return Cache[660] ?? DecodeAndCache(660, 38005, 18);
		}

		public static string CachedText661()
		{
			return Cache[661] ?? DecodeAndCache(661, 38023, 17);
		}

		public static string CachedText662()
		{
			return Cache[662] ?? DecodeAndCache(662, 38040, 10);
		}

		public static string CachedText663()
		{
			return Cache[663] ?? DecodeAndCache(663, 38050, 10);
		}

		public static string CachedText664()
		{
			return Cache[664] ?? DecodeAndCache(664, 38060, 8);
		}

		public static string CachedText665()
		{
			return Cache[665] ?? DecodeAndCache(665, 38068, 4);
		}

		public static string CachedText666()
		{
			return Cache[666] ?? DecodeAndCache(666, 38072, 11);
		}

		public static string CachedText667()
		{
			return Cache[667] ?? DecodeAndCache(667, 38083, 4);
		}

		public static string CachedText668()
		{
			// Entries 668 and 669 are adjacent large blocks. 38087 + 189 = 38276, and 38276 + 478
			// = 38754, the start of entry 670.
			return Cache[668] ?? DecodeAndCache(668, 38087, 189);
		}

		public static string CachedText669()
		{
			return Cache[669] ?? DecodeAndCache(669, 38276, 478);
		}

		public static string CachedText670()
		{
			return Cache[670] ?? DecodeAndCache(670, 38754, 18);
		}

		public static string CachedText671()
		{
			return Cache[671] ?? DecodeAndCache(671, 38772, 25);
		}

		public static string CachedText672()
		{
			return Cache[672] ?? DecodeAndCache(672, 38797, 30);
		}

		public static string CachedText673()
		{
			return Cache[673] ?? DecodeAndCache(673, 38827, 12);
		}

		public static string CachedText674()
		{
			return Cache[674] ?? DecodeAndCache(674, 38839, 8);
		}

		public static string CachedText675()
		{
			return Cache[675] ?? DecodeAndCache(675, 38847, 11);
		}

		public static string CachedText676()
		{
			return Cache[676] ?? DecodeAndCache(676, 38858, 8);
		}

		public static string CachedText677()
		{
			return Cache[677] ?? DecodeAndCache(677, 38866, 11);
		}

		public static string CachedText678()
		{
			return Cache[678] ?? DecodeAndCache(678, 38877, 19);
		}

		public static string CachedText679()
		{
			return Cache[679] ?? DecodeAndCache(679, 38896, 11);
		}

		public static string CachedText680()
		{
			return Cache[680] ?? DecodeAndCache(680, 38907, 4);
		}

		public static string CachedText681()
		{
			return Cache[681] ?? DecodeAndCache(681, 38911, 6);
		}

		public static string CachedText682()
		{
			return Cache[682] ?? DecodeAndCache(682, 38917, 6);
		}

		public static string CachedText683()
		{
			return Cache[683] ?? DecodeAndCache(683, 38923, 29);
		}

		public static string CachedText684()
		{
			return Cache[684] ?? DecodeAndCache(684, 38952, 18);
		}

		public static string CachedText685()
		{
			return Cache[685] ?? DecodeAndCache(685, 38970, 35);
		}

		public static string CachedText686()
		{
			return Cache[686] ?? DecodeAndCache(686, 39005, 18);
		}

		public static string CachedText687()
		{
			return Cache[687] ?? DecodeAndCache(687, 39023, 17);
		}

		public static string CachedText688()
		{
			return Cache[688] ?? DecodeAndCache(688, 39040, 4);
		}

		public static string CachedText689()
		{
			return Cache[689] ?? DecodeAndCache(689, 39044, 26);
		}

		public static string CachedText690()
		{
			return Cache[690] ?? DecodeAndCache(690, 39070, 12);
		}

		public static string CachedText691()
		{
			return Cache[691] ?? DecodeAndCache(691, 39082, 33);
		}

		/// <summary>
		/// Entries 692 and 694 both have 120 units, and 693 and 695 both have 41. They are still
		/// separate ranges at different starts: 39115, 39235, 39276 and 39396. Matching lengths do
		/// not mean they share a slot or the same text.
		/// </summary>
		public static string CachedText692()
		{
			return Cache[692] ?? DecodeAndCache(692, 39115, 120);
		}

		public static string CachedText693()
		{
			return Cache[693] ?? DecodeAndCache(693, 39235, 41);
		}

		public static string CachedText694()
		{
			return Cache[694] ?? DecodeAndCache(694, 39276, 120);
		}

		public static string CachedText695()
		{
			return Cache[695] ?? DecodeAndCache(695, 39396, 41);
		}

		public static string CachedText696()
		{
			return Cache[696] ?? DecodeAndCache(696, 39437, 22);
		}

		public static string CachedText697()
		{
			return Cache[697] ?? DecodeAndCache(697, 39459, 34);
		}

		public static string CachedText698()
		{
			return Cache[698] ?? DecodeAndCache(698, 39493, 76);
		}

		public static string CachedText699()
		{
			return Cache[699] ?? DecodeAndCache(699, 39569, 23);
		}

		public static string CachedText700()
		{
			return Cache[700] ?? DecodeAndCache(700, 39592, 9);
		}

		public static string CachedText701()
		{
			return Cache[701] ?? DecodeAndCache(701, 39601, 5);
		}

		public static string CachedText702()
		{
			return Cache[702] ?? DecodeAndCache(702, 39606, 8);
		}

		public static string CachedText703()
		{
			return Cache[703] ?? DecodeAndCache(703, 39614, 7);
		}

		public static string CachedText704()
		{
			return Cache[704] ?? DecodeAndCache(704, 39621, 5);
		}

		public static string CachedText705()
		{
			return Cache[705] ?? DecodeAndCache(705, 39626, 6);
		}

		public static string CachedText706()
		{
			return Cache[706] ?? DecodeAndCache(706, 39632, 12);
		}

		public static string CachedText707()
		{
			return Cache[707] ?? DecodeAndCache(707, 39644, 12);
		}

		public static string CachedText708()
		{
			return Cache[708] ?? DecodeAndCache(708, 39656, 11);
		}

		public static string CachedText709()
		{
			return Cache[709] ?? DecodeAndCache(709, 39667, 7);
		}

		public static string CachedText710()
		{
			return Cache[710] ?? DecodeAndCache(710, 39674, 3);
		}

		public static string CachedText711()
		{
			return Cache[711] ?? DecodeAndCache(711, 39677, 12);
		}

		public static string CachedText712()
		{
			return Cache[712] ?? DecodeAndCache(712, 39689, 9);
		}

		public static string CachedText713()
		{
			return Cache[713] ?? DecodeAndCache(713, 39698, 15);
		}

		public static string CachedText714()
		{
			return Cache[714] ?? DecodeAndCache(714, 39713, 16);
		}

		public static string CachedText715()
		{
			return Cache[715] ?? DecodeAndCache(715, 39729, 11);
		}

		public static string CachedText716()
		{
			return Cache[716] ?? DecodeAndCache(716, 39740, 3);
		}

		public static string CachedText717()
		{
			return Cache[717] ?? DecodeAndCache(717, 39743, 12);
		}

		public static string CachedText718()
		{
			return Cache[718] ?? DecodeAndCache(718, 39755, 19);
		}

		public static string CachedText719()
		{
			return Cache[719] ?? DecodeAndCache(719, 39774, 11);
		}

		public static string CachedText720()
		{
			return Cache[720] ?? DecodeAndCache(720, 39785, 8);
		}

		public static string CachedText721()
		{
			return Cache[721] ?? DecodeAndCache(721, 39793, 12);
		}

		public static string CachedText722()
		{
			return Cache[722] ?? DecodeAndCache(722, 39805, 5);
		}

		public static string CachedText723()
		{
			return Cache[723] ?? DecodeAndCache(723, 39810, 6);
		}

		public static string CachedText724()
		{
			return Cache[724] ?? DecodeAndCache(724, 39816, 1);
		}

		public static string CachedText725()
		{
			return Cache[725] ?? DecodeAndCache(725, 39817, 3);
		}

		public static string CachedText726()
		{
			return Cache[726] ?? DecodeAndCache(726, 39820, 5);
		}

		public static string CachedText727()
		{
			return Cache[727] ?? DecodeAndCache(727, 39825, 21);
		}

		public static string CachedText728()
		{
			return Cache[728] ?? DecodeAndCache(728, 39846, 21);
		}

		public static string CachedText729()
		{
			return Cache[729] ?? DecodeAndCache(729, 39867, 13);
		}

		public static string CachedText730()
		{
			return Cache[730] ?? DecodeAndCache(730, 39880, 73);
		}

		public static string CachedText731()
		{
			return Cache[731] ?? DecodeAndCache(731, 39953, 9);
		}

		public static string CachedText732()
		{
			return Cache[732] ?? DecodeAndCache(732, 39962, 29);
		}

		public static string CachedText733()
		{
			return Cache[733] ?? DecodeAndCache(733, 39991, 82);
		}

		public static string CachedText734()
		{
			return Cache[734] ?? DecodeAndCache(734, 40073, 8);
		}

		public static string CachedText735()
		{
			return Cache[735] ?? DecodeAndCache(735, 40081, 76);
		}

		public static string CachedText736()
		{
			return Cache[736] ?? DecodeAndCache(736, 40157, 125);
		}

		public static string CachedText737()
		{
			return Cache[737] ?? DecodeAndCache(737, 40282, 35);
		}

		public static string CachedText738()
		{
			return Cache[738] ?? DecodeAndCache(738, 40317, 13);
		}

		public static string CachedText739()
		{
			return Cache[739] ?? DecodeAndCache(739, 40330, 18);
		}

		public static string CachedText740()
		{
			return Cache[740] ?? DecodeAndCache(740, 40348, 19);
		}

		public static string CachedText741()
		{
			return Cache[741] ?? DecodeAndCache(741, 40367, 14);
		}

		public static string CachedText742()
		{
			// Entry 742 has 501 units: 40381 + 501 = 40882. Entry 743 follows at that position.
			return Cache[742] ?? DecodeAndCache(742, 40381, 501);
		}

		public static string CachedText743()
		{
			// Entry 743 has 856 units: 40882 + 856 = 41738, the start of entry 744.
			return Cache[743] ?? DecodeAndCache(743, 40882, 856);
		}

		public static string CachedText744()
		{
			return Cache[744] ?? DecodeAndCache(744, 41738, 5);
		}

		public static string CachedText745()
		{
			return Cache[745] ?? DecodeAndCache(745, 41743, 20);
		}

		public static string CachedText746()
		{
			return Cache[746] ?? DecodeAndCache(746, 41763, 9);
		}

		/// <summary>
		/// Entry 747 is the last accessor in this part of the class. Its range ends at 41772 + 12 =
		/// 41784. An entry 748 added after it would need to start at 41784 to keep the ranges
		/// contiguous.
		/// </summary>
		public static string CachedText747()
		{
			// As in every accessor here, the slot index and the first argument are both 747. Only
			// a null Cache[747] leads to a decode.
			return Cache[747] ?? DecodeAndCache(747, 41772, 12);
		}
	}
}
