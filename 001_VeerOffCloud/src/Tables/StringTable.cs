namespace Tables
{
    internal partial class StringTable
    {
        /// <summary>
        /// Each accessor returns Cache[slot] once that slot holds a non-null string. It calls
        /// DecodeAndCache only while the slot is still null. The arguments are the slot, the
        /// entry's start offset and its length. Entries sit back to back: 13181 + 13 = 13194, which
        /// is exactly where slot 399 starts. So every offset equals the previous offset plus the
        /// previous length.
        /// </summary>
        public static string GetString398() => Cache[398] ?? DecodeAndCache(398, 13181, 13);
        /// <summary>
        /// The slot number appears twice on each line: once as the Cache index and once as the
        /// first argument. In every accessor here the two are equal, and they must stay equal when
        /// a line is copied or edited.
        /// </summary>
        public static string GetString399() => Cache[399] ?? DecodeAndCache(399, 13194, 2);
        /// <summary>
        /// Because of the back-to-back layout, changing any length shifts every later offset by the
        /// same amount. For example, if slot 400 grew from 27 to 30, slot 401 would have to move
        /// from 13223 to 13226, and so would everything after it.
        /// </summary>
        public static string GetString400() => Cache[400] ?? DecodeAndCache(400, 13196, 27);
        public static string GetString401() => Cache[401] ?? DecodeAndCache(401, 13223, 6);
        /// <summary>
        /// A length of 1 goes through the same path as longer entries. Slot 402 covers only 13229,
        /// so slot 403 starts at 13230.
        /// </summary>
        public static string GetString402() => Cache[402] ?? DecodeAndCache(402, 13229, 1);
        public static string GetString403() => Cache[403] ?? DecodeAndCache(403, 13230, 31);
        public static string GetString404() => Cache[404] ?? DecodeAndCache(404, 13261, 5);
        public static string GetString405() => Cache[405] ?? DecodeAndCache(405, 13266, 2);
        public static string GetString406() => Cache[406] ?? DecodeAndCache(406, 13268, 26);
        public static string GetString407() => Cache[407] ?? DecodeAndCache(407, 13294, 27);
        public static string GetString408() => Cache[408] ?? DecodeAndCache(408, 13321, 27);
        public static string GetString409() => Cache[409] ?? DecodeAndCache(409, 13348, 23);
        /// <summary>
        /// Slot 410 spans 13371 to 13434, because 13371 + 64 = 13435, and 13435 is where slot 411
        /// starts.
        /// </summary>
        public static string GetString410() => Cache[410] ?? DecodeAndCache(410, 13371, 64);
        public static string GetString411() => Cache[411] ?? DecodeAndCache(411, 13435, 36);
        public static string GetString412() => Cache[412] ?? DecodeAndCache(412, 13471, 41);
        public static string GetString413() => Cache[413] ?? DecodeAndCache(413, 13512, 12);
        public static string GetString414() => Cache[414] ?? DecodeAndCache(414, 13524, 35);
        public static string GetString415() => Cache[415] ?? DecodeAndCache(415, 13559, 8);
        public static string GetString416() => Cache[416] ?? DecodeAndCache(416, 13567, 3);
        public static string GetString417() => Cache[417] ?? DecodeAndCache(417, 13570, 29);
        public static string GetString418() => Cache[418] ?? DecodeAndCache(418, 13599, 11);
        public static string GetString419() => Cache[419] ?? DecodeAndCache(419, 13610, 3);
        public static string GetString420() => Cache[420] ?? DecodeAndCache(420, 13613, 18);
        public static string GetString421() => Cache[421] ?? DecodeAndCache(421, 13631, 14);
        public static string GetString422() => Cache[422] ?? DecodeAndCache(422, 13645, 21);
        public static string GetString423() => Cache[423] ?? DecodeAndCache(423, 13666, 12);
        public static string GetString424() => Cache[424] ?? DecodeAndCache(424, 13678, 4);
        public static string GetString425() => Cache[425] ?? DecodeAndCache(425, 13682, 19);
        public static string GetString426() => Cache[426] ?? DecodeAndCache(426, 13701, 7);
        public static string GetString427() => Cache[427] ?? DecodeAndCache(427, 13708, 26);
        public static string GetString428() => Cache[428] ?? DecodeAndCache(428, 13734, 13);
        public static string GetString429() => Cache[429] ?? DecodeAndCache(429, 13747, 7);
        public static string GetString430() => Cache[430] ?? DecodeAndCache(430, 13754, 26);
        public static string GetString431() => Cache[431] ?? DecodeAndCache(431, 13780, 8);
        public static string GetString432() => Cache[432] ?? DecodeAndCache(432, 13788, 28);
        public static string GetString433() => Cache[433] ?? DecodeAndCache(433, 13816, 9);
        public static string GetString434() => Cache[434] ?? DecodeAndCache(434, 13825, 5);
        public static string GetString435() => Cache[435] ?? DecodeAndCache(435, 13830, 26);
        public static string GetString436() => Cache[436] ?? DecodeAndCache(436, 13856, 38);
        public static string GetString437() => Cache[437] ?? DecodeAndCache(437, 13894, 18);
        public static string GetString438() => Cache[438] ?? DecodeAndCache(438, 13912, 43);
        /// <summary>
        /// Equal lengths do not mean shared storage. Slot 439 starts at 13955 and slot 440 at
        /// 13991. Both are 36 long, but each is read from its own range and cached in its own slot.
        /// </summary>
        public static string GetString439() => Cache[439] ?? DecodeAndCache(439, 13955, 36);
        public static string GetString440() => Cache[440] ?? DecodeAndCache(440, 13991, 36);
        public static string GetString441() => Cache[441] ?? DecodeAndCache(441, 14027, 29);
        public static string GetString442() => Cache[442] ?? DecodeAndCache(442, 14056, 43);
        public static string GetString443() => Cache[443] ?? DecodeAndCache(443, 14099, 28);
        public static string GetString444() => Cache[444] ?? DecodeAndCache(444, 14127, 11);
        public static string GetString445() => Cache[445] ?? DecodeAndCache(445, 14138, 36);
        public static string GetString446() => Cache[446] ?? DecodeAndCache(446, 14174, 68);
        /// <summary>
        /// Slot 447 is one of the longer entries here. It starts at 14242, and 14242 + 122 = 14364,
        /// where slot 448 starts.
        /// </summary>
        public static string GetString447() => Cache[447] ?? DecodeAndCache(447, 14242, 122);
        public static string GetString448() => Cache[448] ?? DecodeAndCache(448, 14364, 6);
        /// <summary>
        /// Slot 449 is a single unit at 14370, so slot 450 follows at 14371.
        /// </summary>
        public static string GetString449() => Cache[449] ?? DecodeAndCache(449, 14370, 1);
        public static string GetString450() => Cache[450] ?? DecodeAndCache(450, 14371, 22);
        public static string GetString451() => Cache[451] ?? DecodeAndCache(451, 14393, 47);
        public static string GetString452() => Cache[452] ?? DecodeAndCache(452, 14440, 36);
        public static string GetString453() => Cache[453] ?? DecodeAndCache(453, 14476, 40);
        public static string GetString454() => Cache[454] ?? DecodeAndCache(454, 14516, 33);
        public static string GetString455() => Cache[455] ?? DecodeAndCache(455, 14549, 46);
        public static string GetString456() => Cache[456] ?? DecodeAndCache(456, 14595, 13);
        public static string GetString457() => Cache[457] ?? DecodeAndCache(457, 14608, 52);
        public static string GetString458() => Cache[458] ?? DecodeAndCache(458, 14660, 35);
        public static string GetString459() => Cache[459] ?? DecodeAndCache(459, 14695, 39);
        public static string GetString460() => Cache[460] ?? DecodeAndCache(460, 14734, 43);
        public static string GetString461() => Cache[461] ?? DecodeAndCache(461, 14777, 37);
        public static string GetString462() => Cache[462] ?? DecodeAndCache(462, 14814, 62);
        public static string GetString463() => Cache[463] ?? DecodeAndCache(463, 14876, 14);
        public static string GetString464() => Cache[464] ?? DecodeAndCache(464, 14890, 34);
        public static string GetString465() => Cache[465] ?? DecodeAndCache(465, 14924, 14);
        public static string GetString466() => Cache[466] ?? DecodeAndCache(466, 14938, 50);
        public static string GetString467() => Cache[467] ?? DecodeAndCache(467, 14988, 11);
        public static string GetString468() => Cache[468] ?? DecodeAndCache(468, 14999, 70);
        public static string GetString469() => Cache[469] ?? DecodeAndCache(469, 15069, 38);
        public static string GetString470() => Cache[470] ?? DecodeAndCache(470, 15107, 55);
        public static string GetString471() => Cache[471] ?? DecodeAndCache(471, 15162, 50);
        public static string GetString472() => Cache[472] ?? DecodeAndCache(472, 15212, 56);
        public static string GetString473() => Cache[473] ?? DecodeAndCache(473, 15268, 33);
        public static string GetString474() => Cache[474] ?? DecodeAndCache(474, 15301, 33);
        public static string GetString475() => Cache[475] ?? DecodeAndCache(475, 15334, 7);
        public static string GetString476() => Cache[476] ?? DecodeAndCache(476, 15341, 7);
        public static string GetString477() => Cache[477] ?? DecodeAndCache(477, 15348, 6);
        public static string GetString478() => Cache[478] ?? DecodeAndCache(478, 15354, 46);
        public static string GetString479() => Cache[479] ?? DecodeAndCache(479, 15400, 36);
        public static string GetString480() => Cache[480] ?? DecodeAndCache(480, 15436, 24);
        public static string GetString481() => Cache[481] ?? DecodeAndCache(481, 15460, 11);
        public static string GetString482() => Cache[482] ?? DecodeAndCache(482, 15471, 44);
        public static string GetString483() => Cache[483] ?? DecodeAndCache(483, 15515, 15);
        /// <summary>
        /// Slot 484 starts at 15530 and runs 92, ending just before 15622. That is where slot 485
        /// starts.
        /// </summary>
        public static string GetString484() => Cache[484] ?? DecodeAndCache(484, 15530, 92);
        public static string GetString485() => Cache[485] ?? DecodeAndCache(485, 15622, 17);
        public static string GetString486() => Cache[486] ?? DecodeAndCache(486, 15639, 53);
        public static string GetString487() => Cache[487] ?? DecodeAndCache(487, 15692, 13);
        public static string GetString488() => Cache[488] ?? DecodeAndCache(488, 15705, 75);
        public static string GetString489() => Cache[489] ?? DecodeAndCache(489, 15780, 20);
        public static string GetString490() => Cache[490] ?? DecodeAndCache(490, 15800, 27);
        public static string GetString491() => Cache[491] ?? DecodeAndCache(491, 15827, 9);
        public static string GetString492() => Cache[492] ?? DecodeAndCache(492, 15836, 24);
        public static string GetString493() => Cache[493] ?? DecodeAndCache(493, 15860, 31);
        public static string GetString494() => Cache[494] ?? DecodeAndCache(494, 15891, 30);
        public static string GetString495() => Cache[495] ?? DecodeAndCache(495, 15921, 47);
        public static string GetString496() => Cache[496] ?? DecodeAndCache(496, 15968, 52);
        public static string GetString497() => Cache[497] ?? DecodeAndCache(497, 16020, 40);
        public static string GetString498() => Cache[498] ?? DecodeAndCache(498, 16060, 7);
        public static string GetString499() => Cache[499] ?? DecodeAndCache(499, 16067, 20);
        public static string GetString500() => Cache[500] ?? DecodeAndCache(500, 16087, 16);
        public static string GetString501() => Cache[501] ?? DecodeAndCache(501, 16103, 56);
        public static string GetString502() => Cache[502] ?? DecodeAndCache(502, 16159, 58);
        public static string GetString503() => Cache[503] ?? DecodeAndCache(503, 16217, 54);
        public static string GetString504() => Cache[504] ?? DecodeAndCache(504, 16271, 15);
        public static string GetString505() => Cache[505] ?? DecodeAndCache(505, 16286, 44);
        public static string GetString506() => Cache[506] ?? DecodeAndCache(506, 16330, 71);
        public static string GetString507() => Cache[507] ?? DecodeAndCache(507, 16401, 63);
        public static string GetString508() => Cache[508] ?? DecodeAndCache(508, 16464, 22);
        public static string GetString509() => Cache[509] ?? DecodeAndCache(509, 16486, 29);
        public static string GetString510() => Cache[510] ?? DecodeAndCache(510, 16515, 13);
        /// <summary>
        /// Slot 511 starts at 16528 with length 99. Adding the two gives 16627, which is slot 512's
        /// offset.
        /// </summary>
        public static string GetString511() => Cache[511] ?? DecodeAndCache(511, 16528, 99);
        public static string GetString512() => Cache[512] ?? DecodeAndCache(512, 16627, 36);
        public static string GetString513() => Cache[513] ?? DecodeAndCache(513, 16663, 31);
        public static string GetString514() => Cache[514] ?? DecodeAndCache(514, 16694, 13);
        public static string GetString515() => Cache[515] ?? DecodeAndCache(515, 16707, 5);
        public static string GetString516() => Cache[516] ?? DecodeAndCache(516, 16712, 51);
        public static string GetString517() => Cache[517] ?? DecodeAndCache(517, 16763, 7);
        public static string GetString518() => Cache[518] ?? DecodeAndCache(518, 16770, 53);
        public static string GetString519() => Cache[519] ?? DecodeAndCache(519, 16823, 11);
        public static string GetString520() => Cache[520] ?? DecodeAndCache(520, 16834, 92);
        public static string GetString521() => Cache[521] ?? DecodeAndCache(521, 16926, 14);
        public static string GetString522() => Cache[522] ?? DecodeAndCache(522, 16940, 50);
        public static string GetString523() => Cache[523] ?? DecodeAndCache(523, 16990, 7);
        public static string GetString524() => Cache[524] ?? DecodeAndCache(524, 16997, 53);
        public static string GetString525() => Cache[525] ?? DecodeAndCache(525, 17050, 22);
        public static string GetString526() => Cache[526] ?? DecodeAndCache(526, 17072, 20);
        public static string GetString527() => Cache[527] ?? DecodeAndCache(527, 17092, 66);
        public static string GetString528() => Cache[528] ?? DecodeAndCache(528, 17158, 36);
        public static string GetString529() => Cache[529] ?? DecodeAndCache(529, 17194, 38);
        public static string GetString530() => Cache[530] ?? DecodeAndCache(530, 17232, 8);
        public static string GetString531() => Cache[531] ?? DecodeAndCache(531, 17240, 11);
        public static string GetString532() => Cache[532] ?? DecodeAndCache(532, 17251, 68);
        public static string GetString533() => Cache[533] ?? DecodeAndCache(533, 17319, 24);
        public static string GetString534() => Cache[534] ?? DecodeAndCache(534, 17343, 37);
        public static string GetString535() => Cache[535] ?? DecodeAndCache(535, 17380, 11);
        public static string GetString536() => Cache[536] ?? DecodeAndCache(536, 17391, 56);
        public static string GetString537() => Cache[537] ?? DecodeAndCache(537, 17447, 24);
        public static string GetString538() => Cache[538] ?? DecodeAndCache(538, 17471, 46);
        public static string GetString539() => Cache[539] ?? DecodeAndCache(539, 17517, 18);
        public static string GetString540() => Cache[540] ?? DecodeAndCache(540, 17535, 17);
        public static string GetString541() => Cache[541] ?? DecodeAndCache(541, 17552, 17);
        public static string GetString542() => Cache[542] ?? DecodeAndCache(542, 17569, 11);
        public static string GetString543() => Cache[543] ?? DecodeAndCache(543, 17580, 16);
        public static string GetString544() => Cache[544] ?? DecodeAndCache(544, 17596, 17);
        public static string GetString545() => Cache[545] ?? DecodeAndCache(545, 17613, 67);
        public static string GetString546() => Cache[546] ?? DecodeAndCache(546, 17680, 11);
        public static string GetString547() => Cache[547] ?? DecodeAndCache(547, 17691, 36);
        public static string GetString548() => Cache[548] ?? DecodeAndCache(548, 17727, 29);
        public static string GetString549() => Cache[549] ?? DecodeAndCache(549, 17756, 7);
        public static string GetString550() => Cache[550] ?? DecodeAndCache(550, 17763, 39);
        public static string GetString551() => Cache[551] ?? DecodeAndCache(551, 17802, 14);
        public static string GetString552() => Cache[552] ?? DecodeAndCache(552, 17816, 24);
        public static string GetString553() => Cache[553] ?? DecodeAndCache(553, 17840, 9);
        /// <summary>
        /// Slot 554 starts at 17849 with length 148, so slot 555 starts at 17849 + 148 = 17997.
        /// </summary>
        public static string GetString554() => Cache[554] ?? DecodeAndCache(554, 17849, 148);
        public static string GetString555() => Cache[555] ?? DecodeAndCache(555, 17997, 4);
        /// <summary>
        /// Slot 556 starts at 18001. Its length of 107 puts slot 557 at 18108.
        /// </summary>
        public static string GetString556() => Cache[556] ?? DecodeAndCache(556, 18001, 107);
        public static string GetString557() => Cache[557] ?? DecodeAndCache(557, 18108, 24);
        public static string GetString558() => Cache[558] ?? DecodeAndCache(558, 18132, 69);
        public static string GetString559() => Cache[559] ?? DecodeAndCache(559, 18201, 10);
        public static string GetString560() => Cache[560] ?? DecodeAndCache(560, 18211, 61);
        public static string GetString561() => Cache[561] ?? DecodeAndCache(561, 18272, 16);
        public static string GetString562() => Cache[562] ?? DecodeAndCache(562, 18288, 96);
        public static string GetString563() => Cache[563] ?? DecodeAndCache(563, 18384, 12);
        public static string GetString564() => Cache[564] ?? DecodeAndCache(564, 18396, 66);
        public static string GetString565() => Cache[565] ?? DecodeAndCache(565, 18462, 7);
        public static string GetString566() => Cache[566] ?? DecodeAndCache(566, 18469, 34);
        public static string GetString567() => Cache[567] ?? DecodeAndCache(567, 18503, 71);
        public static string GetString568() => Cache[568] ?? DecodeAndCache(568, 18574, 30);
        public static string GetString569() => Cache[569] ?? DecodeAndCache(569, 18604, 39);
        public static string GetString570() => Cache[570] ?? DecodeAndCache(570, 18643, 28);
        public static string GetString571() => Cache[571] ?? DecodeAndCache(571, 18671, 26);
        public static string GetString572() => Cache[572] ?? DecodeAndCache(572, 18697, 53);
        public static string GetString573() => Cache[573] ?? DecodeAndCache(573, 18750, 43);
        public static string GetString574() => Cache[574] ?? DecodeAndCache(574, 18793, 54);
        /// <summary>
        /// Slots 575 and 576 are adjacent single-unit entries at 18847 and 18848. The next entry,
        /// 577, starts at 18849. Each is still decoded and cached separately.
        /// </summary>
        public static string GetString575() => Cache[575] ?? DecodeAndCache(575, 18847, 1);
        public static string GetString576() => Cache[576] ?? DecodeAndCache(576, 18848, 1);
        public static string GetString577() => Cache[577] ?? DecodeAndCache(577, 18849, 6);
        public static string GetString578() => Cache[578] ?? DecodeAndCache(578, 18855, 15);
        public static string GetString579() => Cache[579] ?? DecodeAndCache(579, 18870, 6);
        public static string GetString580() => Cache[580] ?? DecodeAndCache(580, 18876, 17);
        public static string GetString581() => Cache[581] ?? DecodeAndCache(581, 18893, 23);
        public static string GetString582() => Cache[582] ?? DecodeAndCache(582, 18916, 4);
        public static string GetString583() => Cache[583] ?? DecodeAndCache(583, 18920, 4);
        public static string GetString584() => Cache[584] ?? DecodeAndCache(584, 18924, 13);
        public static string GetString585() => Cache[585] ?? DecodeAndCache(585, 18937, 41);
        public static string GetString586() => Cache[586] ?? DecodeAndCache(586, 18978, 36);
        public static string GetString587() => Cache[587] ?? DecodeAndCache(587, 19014, 31);
        public static string GetString588() => Cache[588] ?? DecodeAndCache(588, 19045, 16);
        /// <summary>
        /// Slot 589 starts at 19061. Its length of 102 brings the next offset to 19163.
        /// </summary>
        public static string GetString589() => Cache[589] ?? DecodeAndCache(589, 19061, 102);
        public static string GetString590() => Cache[590] ?? DecodeAndCache(590, 19163, 16);
        public static string GetString591() => Cache[591] ?? DecodeAndCache(591, 19179, 41);
        public static string GetString592() => Cache[592] ?? DecodeAndCache(592, 19220, 18);
        public static string GetString593() => Cache[593] ?? DecodeAndCache(593, 19238, 33);
        public static string GetString594() => Cache[594] ?? DecodeAndCache(594, 19271, 17);
        public static string GetString595() => Cache[595] ?? DecodeAndCache(595, 19288, 58);
        public static string GetString596() => Cache[596] ?? DecodeAndCache(596, 19346, 16);
        public static string GetString597() => Cache[597] ?? DecodeAndCache(597, 19362, 60);
        public static string GetString598() => Cache[598] ?? DecodeAndCache(598, 19422, 16);
        public static string GetString599() => Cache[599] ?? DecodeAndCache(599, 19438, 44);
        public static string GetString600() => Cache[600] ?? DecodeAndCache(600, 19482, 13);
        public static string GetString601() => Cache[601] ?? DecodeAndCache(601, 19495, 42);
        public static string GetString602() => Cache[602] ?? DecodeAndCache(602, 19537, 13);
        public static string GetString603() => Cache[603] ?? DecodeAndCache(603, 19550, 74);
        public static string GetString604() => Cache[604] ?? DecodeAndCache(604, 19624, 45);
        public static string GetString605() => Cache[605] ?? DecodeAndCache(605, 19669, 16);
        /// <summary>
        /// Slot 606 is the longest entry in this range. It starts at 19685, and 19685 + 189 =
        /// 19874, where slot 607 starts.
        /// </summary>
        public static string GetString606() => Cache[606] ?? DecodeAndCache(606, 19685, 189);
        public static string GetString607() => Cache[607] ?? DecodeAndCache(607, 19874, 36);
        public static string GetString608() => Cache[608] ?? DecodeAndCache(608, 19910, 34);
        public static string GetString609() => Cache[609] ?? DecodeAndCache(609, 19944, 13);
        public static string GetString610() => Cache[610] ?? DecodeAndCache(610, 19957, 49);
        public static string GetString611() => Cache[611] ?? DecodeAndCache(611, 20006, 13);
        public static string GetString612() => Cache[612] ?? DecodeAndCache(612, 20019, 49);
        public static string GetString613() => Cache[613] ?? DecodeAndCache(613, 20068, 56);
        public static string GetString614() => Cache[614] ?? DecodeAndCache(614, 20124, 15);
        public static string GetString615() => Cache[615] ?? DecodeAndCache(615, 20139, 15);
        public static string GetString616() => Cache[616] ?? DecodeAndCache(616, 20154, 43);
        public static string GetString617() => Cache[617] ?? DecodeAndCache(617, 20197, 43);
        public static string GetString618() => Cache[618] ?? DecodeAndCache(618, 20240, 45);
        public static string GetString619() => Cache[619] ?? DecodeAndCache(619, 20285, 43);
        public static string GetString620() => Cache[620] ?? DecodeAndCache(620, 20328, 18);
        /// <summary>
        /// Slot 621 starts at 20346 with length 126, so slot 622 begins at 20472.
        /// </summary>
        public static string GetString621() => Cache[621] ?? DecodeAndCache(621, 20346, 126);
        public static string GetString622() => Cache[622] ?? DecodeAndCache(622, 20472, 36);
        public static string GetString623() => Cache[623] ?? DecodeAndCache(623, 20508, 36);
        public static string GetString624() => Cache[624] ?? DecodeAndCache(624, 20544, 6);
        public static string GetString625() => Cache[625] ?? DecodeAndCache(625, 20550, 68);
        /// <summary>
        /// Slot 626 starts at 20618 with length 119, which puts slot 627 at 20737.
        /// </summary>
        public static string GetString626() => Cache[626] ?? DecodeAndCache(626, 20618, 119);
        public static string GetString627() => Cache[627] ?? DecodeAndCache(627, 20737, 19);
        public static string GetString628() => Cache[628] ?? DecodeAndCache(628, 20756, 44);
        public static string GetString629() => Cache[629] ?? DecodeAndCache(629, 20800, 12);
        public static string GetString630() => Cache[630] ?? DecodeAndCache(630, 20812, 41);
        public static string GetString631() => Cache[631] ?? DecodeAndCache(631, 20853, 68);
        public static string GetString632() => Cache[632] ?? DecodeAndCache(632, 20921, 58);
        public static string GetString633() => Cache[633] ?? DecodeAndCache(633, 20979, 15);
        /// <summary>
        /// Slot 634 starts at 20994. Its length of 116 gives slot 635's offset of 21110.
        /// </summary>
        public static string GetString634() => Cache[634] ?? DecodeAndCache(634, 20994, 116);
        public static string GetString635() => Cache[635] ?? DecodeAndCache(635, 21110, 36);
        public static string GetString636() => Cache[636] ?? DecodeAndCache(636, 21146, 33);
        /// <summary>
        /// Slots 637 through 644 alternate between lengths 2 and 42. The offsets run 21179, 21181,
        /// 21223, 21225, 21267, 21269, 21311, 21313, and the run ends at 21355, where slot 645
        /// starts. The repeated lengths describe layout only: each slot reads its own range.
        /// </summary>
        public static string GetString637() => Cache[637] ?? DecodeAndCache(637, 21179, 2);
        public static string GetString638() => Cache[638] ?? DecodeAndCache(638, 21181, 42);
        public static string GetString639() => Cache[639] ?? DecodeAndCache(639, 21223, 2);
        public static string GetString640() => Cache[640] ?? DecodeAndCache(640, 21225, 42);
        public static string GetString641() => Cache[641] ?? DecodeAndCache(641, 21267, 2);
        public static string GetString642() => Cache[642] ?? DecodeAndCache(642, 21269, 42);
        public static string GetString643() => Cache[643] ?? DecodeAndCache(643, 21311, 2);
        public static string GetString644() => Cache[644] ?? DecodeAndCache(644, 21313, 42);
        /// <summary>
        /// Slots 645 and 646 both have length 15, at 21355 and 21370, so they are two separate
        /// ranges.
        /// </summary>
        public static string GetString645() => Cache[645] ?? DecodeAndCache(645, 21355, 15);
        public static string GetString646() => Cache[646] ?? DecodeAndCache(646, 21370, 15);
        public static string GetString647() => Cache[647] ?? DecodeAndCache(647, 21385, 46);
        /// <summary>
        /// Slots 648, 649 and 650 are each 5 long, at 21436 - 5, 21436 and 21441. Slot 651 follows
        /// at 21446.
        /// </summary>
        public static string GetString648() => Cache[648] ?? DecodeAndCache(648, 21431, 5);
        public static string GetString649() => Cache[649] ?? DecodeAndCache(649, 21436, 5);
        public static string GetString650() => Cache[650] ?? DecodeAndCache(650, 21441, 5);
        public static string GetString651() => Cache[651] ?? DecodeAndCache(651, 21446, 50);
        public static string GetString652() => Cache[652] ?? DecodeAndCache(652, 21496, 15);
        public static string GetString653() => Cache[653] ?? DecodeAndCache(653, 21511, 44);
        public static string GetString654() => Cache[654] ?? DecodeAndCache(654, 21555, 36);
        public static string GetString655() => Cache[655] ?? DecodeAndCache(655, 21591, 30);
        /// <summary>
        /// Slot 656 starts at 21621. 21621 + 143 = 21764, which is where slot 657 starts.
        /// </summary>
        public static string GetString656() => Cache[656] ?? DecodeAndCache(656, 21621, 143);
        public static string GetString657() => Cache[657] ?? DecodeAndCache(657, 21764, 16);
        public static string GetString658() => Cache[658] ?? DecodeAndCache(658, 21780, 35);
        public static string GetString659() => Cache[659] ?? DecodeAndCache(659, 21815, 22);
        public static string GetString660() => Cache[660] ?? DecodeAndCache(660, 21837, 33);
        public static string GetString661() => Cache[661] ?? DecodeAndCache(661, 21870, 39);
        public static string GetString662() => Cache[662] ?? DecodeAndCache(662, 21909, 46);
        public static string GetString663() => Cache[663] ?? DecodeAndCache(663, 21955, 19);
        public static string GetString664() => Cache[664] ?? DecodeAndCache(664, 21974, 52);
        public static string GetString665() => Cache[665] ?? DecodeAndCache(665, 22026, 36);
        public static string GetString666() => Cache[666] ?? DecodeAndCache(666, 22062, 34);
        public static string GetString667() => Cache[667] ?? DecodeAndCache(667, 22096, 8);
        public static string GetString668() => Cache[668] ?? DecodeAndCache(668, 22104, 47);
        public static string GetString669() => Cache[669] ?? DecodeAndCache(669, 22151, 12);
        public static string GetString670() => Cache[670] ?? DecodeAndCache(670, 22163, 53);
        public static string GetString671() => Cache[671] ?? DecodeAndCache(671, 22216, 15);
        public static string GetString672() => Cache[672] ?? DecodeAndCache(672, 22231, 31);
        public static string GetString673() => Cache[673] ?? DecodeAndCache(673, 22262, 17);
        public static string GetString674() => Cache[674] ?? DecodeAndCache(674, 22279, 46);
        public static string GetString675() => Cache[675] ?? DecodeAndCache(675, 22325, 16);
        public static string GetString676() => Cache[676] ?? DecodeAndCache(676, 22341, 44);
        public static string GetString677() => Cache[677] ?? DecodeAndCache(677, 22385, 23);
        public static string GetString678() => Cache[678] ?? DecodeAndCache(678, 22408, 46);
        public static string GetString679() => Cache[679] ?? DecodeAndCache(679, 22454, 10);
        public static string GetString680() => Cache[680] ?? DecodeAndCache(680, 22464, 60);
        public static string GetString681() => Cache[681] ?? DecodeAndCache(681, 22524, 16);
        public static string GetString682() => Cache[682] ?? DecodeAndCache(682, 22540, 45);
        public static string GetString683() => Cache[683] ?? DecodeAndCache(683, 22585, 22);
        public static string GetString684() => Cache[684] ?? DecodeAndCache(684, 22607, 27);
        public static string GetString685() => Cache[685] ?? DecodeAndCache(685, 22634, 54);
        public static string GetString686() => Cache[686] ?? DecodeAndCache(686, 22688, 13);
        public static string GetString687() => Cache[687] ?? DecodeAndCache(687, 22701, 73);
        public static string GetString688() => Cache[688] ?? DecodeAndCache(688, 22774, 36);
        public static string GetString689() => Cache[689] ?? DecodeAndCache(689, 22810, 31);
        public static string GetString690() => Cache[690] ?? DecodeAndCache(690, 22841, 55);
        public static string GetString691() => Cache[691] ?? DecodeAndCache(691, 22896, 54);
        public static string GetString692() => Cache[692] ?? DecodeAndCache(692, 22950, 76);
        public static string GetString693() => Cache[693] ?? DecodeAndCache(693, 23026, 53);
        public static string GetString694() => Cache[694] ?? DecodeAndCache(694, 23079, 23);
        public static string GetString695() => Cache[695] ?? DecodeAndCache(695, 23102, 70);
        public static string GetString696() => Cache[696] ?? DecodeAndCache(696, 23172, 15);
        public static string GetString697() => Cache[697] ?? DecodeAndCache(697, 23187, 39);
        public static string GetString698() => Cache[698] ?? DecodeAndCache(698, 23226, 71);
        public static string GetString699() => Cache[699] ?? DecodeAndCache(699, 23297, 26);
        public static string GetString700() => Cache[700] ?? DecodeAndCache(700, 23323, 95);
        public static string GetString701() => Cache[701] ?? DecodeAndCache(701, 23418, 59);
        public static string GetString702() => Cache[702] ?? DecodeAndCache(702, 23477, 36);
        public static string GetString703() => Cache[703] ?? DecodeAndCache(703, 23513, 45);
        public static string GetString704() => Cache[704] ?? DecodeAndCache(704, 23558, 10);
        public static string GetString705() => Cache[705] ?? DecodeAndCache(705, 23568, 38);
        public static string GetString706() => Cache[706] ?? DecodeAndCache(706, 23606, 16);
        public static string GetString707() => Cache[707] ?? DecodeAndCache(707, 23622, 20);
        public static string GetString708() => Cache[708] ?? DecodeAndCache(708, 23642, 16);
        public static string GetString709() => Cache[709] ?? DecodeAndCache(709, 23658, 26);
        public static string GetString710() => Cache[710] ?? DecodeAndCache(710, 23684, 36);
        public static string GetString711() => Cache[711] ?? DecodeAndCache(711, 23720, 34);
        public static string GetString712() => Cache[712] ?? DecodeAndCache(712, 23754, 9);
        public static string GetString713() => Cache[713] ?? DecodeAndCache(713, 23763, 26);
        public static string GetString714() => Cache[714] ?? DecodeAndCache(714, 23789, 26);
        public static string GetString715() => Cache[715] ?? DecodeAndCache(715, 23815, 9);
        public static string GetString716() => Cache[716] ?? DecodeAndCache(716, 23824, 10);
        public static string GetString717() => Cache[717] ?? DecodeAndCache(717, 23834, 6);
        public static string GetString718() => Cache[718] ?? DecodeAndCache(718, 23840, 8);
        /// <summary>
        /// Slot 719 starts at 23848 with length 123, so slot 720 starts at 23971.
        /// </summary>
        public static string GetString719() => Cache[719] ?? DecodeAndCache(719, 23848, 123);
        public static string GetString720() => Cache[720] ?? DecodeAndCache(720, 23971, 29);
        public static string GetString721() => Cache[721] ?? DecodeAndCache(721, 24000, 14);
        public static string GetString722() => Cache[722] ?? DecodeAndCache(722, 24014, 10);
        public static string GetString723() => Cache[723] ?? DecodeAndCache(723, 24024, 14);
        public static string GetString724() => Cache[724] ?? DecodeAndCache(724, 24038, 19);
        public static string GetString725() => Cache[725] ?? DecodeAndCache(725, 24057, 11);
        public static string GetString726() => Cache[726] ?? DecodeAndCache(726, 24068, 12);
        public static string GetString727() => Cache[727] ?? DecodeAndCache(727, 24080, 8);
        public static string GetString728() => Cache[728] ?? DecodeAndCache(728, 24088, 17);
        public static string GetString729() => Cache[729] ?? DecodeAndCache(729, 24105, 11);
        public static string GetString730() => Cache[730] ?? DecodeAndCache(730, 24116, 24);
        public static string GetString731() => Cache[731] ?? DecodeAndCache(731, 24140, 20);
        public static string GetString732() => Cache[732] ?? DecodeAndCache(732, 24160, 30);
        public static string GetString733() => Cache[733] ?? DecodeAndCache(733, 24190, 36);
        public static string GetString734() => Cache[734] ?? DecodeAndCache(734, 24226, 38);
        public static string GetString735() => Cache[735] ?? DecodeAndCache(735, 24264, 12);
        public static string GetString736() => Cache[736] ?? DecodeAndCache(736, 24276, 31);
        public static string GetString737() => Cache[737] ?? DecodeAndCache(737, 24307, 30);
        public static string GetString738() => Cache[738] ?? DecodeAndCache(738, 24337, 13);
        public static string GetString739() => Cache[739] ?? DecodeAndCache(739, 24350, 9);
        public static string GetString740() => Cache[740] ?? DecodeAndCache(740, 24359, 13);
        public static string GetString741() => Cache[741] ?? DecodeAndCache(741, 24372, 10);
        public static string GetString742() => Cache[742] ?? DecodeAndCache(742, 24382, 12);
        public static string GetString743() => Cache[743] ?? DecodeAndCache(743, 24394, 48);
        public static string GetString744() => Cache[744] ?? DecodeAndCache(744, 24442, 18);
        public static string GetString745() => Cache[745] ?? DecodeAndCache(745, 24460, 13);
        public static string GetString746() => Cache[746] ?? DecodeAndCache(746, 24473, 16);
        public static string GetString747() => Cache[747] ?? DecodeAndCache(747, 24489, 13);
        public static string GetString748() => Cache[748] ?? DecodeAndCache(748, 24502, 15);
        public static string GetString749() => Cache[749] ?? DecodeAndCache(749, 24517, 16);
        /// <summary>
        /// Slot 750 is one unit at 24533, and slot 751 follows at 24534.
        /// </summary>
        public static string GetString750() => Cache[750] ?? DecodeAndCache(750, 24533, 1);
        public static string GetString751() => Cache[751] ?? DecodeAndCache(751, 24534, 75);
        public static string GetString752() => Cache[752] ?? DecodeAndCache(752, 24609, 14);
        /// <summary>
        /// Slot 753 is the last accessor here. It ends at 24623 + 5 = 24628. An entry appended
        /// after it would start at 24628 and, to keep the layout unbroken, use slot 754.
        /// </summary>
        public static string GetString753() => Cache[753] ?? DecodeAndCache(753, 24623, 5);
    }
}
