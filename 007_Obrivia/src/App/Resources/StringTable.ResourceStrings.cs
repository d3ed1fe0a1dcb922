namespace App.Resources {
    internal partial class StringTable {
        /// <summary>
        /// Each accessor passes its own index, a start offset and a length; the index must match
        /// the Cache slot read on the same line, or one entry's text is cached under another's
        /// slot. A null slot means the entry has not been decoded yet, so the decode runs on first
        /// use.
        /// </summary>
        public static string ResourceString748() {
            return Cache[748]??DecodeAndCache(748, 41784, 8);
        }

        /// <summary>
        /// Entries sit back to back: each start equals the previous start plus its length, e.g.
        /// 41784 + 8 = 41792. Changing one length means moving every later start by the same
        /// amount.
        /// </summary>
        public static string ResourceString749() {
            return Cache[749]??DecodeAndCache(749, 41792, 195);
        }

        public static string ResourceString750() {
            return Cache[750]??DecodeAndCache(750, 41987, 67);
        }

        public static string ResourceString751() {
            return Cache[751]??DecodeAndCache(751, 42054, 34);
        }

        public static string ResourceString752() {
            return Cache[752]??DecodeAndCache(752, 42088, 100);
        }

        public static string ResourceString753() {
            return Cache[753]??DecodeAndCache(753, 42188, 40);
        }

        public static string ResourceString754() {
            return Cache[754]??DecodeAndCache(754, 42228, 48);
        }

        public static string ResourceString755() {
            return Cache[755]??DecodeAndCache(755, 42276, 8);
        }

        public static string ResourceString756() {
            return Cache[756]??DecodeAndCache(756, 42284, 15);
        }

        public static string ResourceString757() {
            return Cache[757]??DecodeAndCache(757, 42299, 21);
        }

        public static string ResourceString758() {
            return Cache[758]??DecodeAndCache(758, 42320, 5);
        }

        public static string ResourceString759() {
            return Cache[759]??DecodeAndCache(759, 42325, 11);
        }

        public static string ResourceString760() {
            return Cache[760]??DecodeAndCache(760, 42336, 69);
        }

        public static string ResourceString761() {
            return Cache[761]??DecodeAndCache(761, 42405, 22);
        }

        public static string ResourceString762() {
            return Cache[762]??DecodeAndCache(762, 42427, 83);
        }

        public static string ResourceString763() {
            return Cache[763]??DecodeAndCache(763, 42510, 66);
        }

        /// <summary>
        /// This entry spans 328 units, 42576 to 42904, where the next entry begins.
        /// </summary>
        public static string ResourceString764() {
            return Cache[764]??DecodeAndCache(764, 42576, 328);
        }

        public static string ResourceString765() {
            return Cache[765]??DecodeAndCache(765, 42904, 29);
        }

        public static string ResourceString766() {
            return Cache[766]??DecodeAndCache(766, 42933, 19);
        }

        public static string ResourceString767() {
            return Cache[767]??DecodeAndCache(767, 42952, 3);
        }
    }
}
