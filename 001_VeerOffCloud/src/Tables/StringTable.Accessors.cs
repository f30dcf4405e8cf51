/*
 * Answers the components' string lookups with fixed text. DecodeAndCache writes a slot-numbered
 * string into a shared 754-entry array and hands the same string back. Each accessor returns
 * either its own name or a fixed string in GUID form. The accessors depend on no state and on no
 * order of calls.
 */
namespace Tables
{
    /// <summary>
    /// The rest of the string table. The hidden text and its decoder are not part of this source,
    /// so DecodeAndCache caches a placeholder that names the slot, and each accessor the components
    /// call returns its own name; the three component ids are fixed ids of this build, in the form
    /// new Guid(…) reads.
    /// </summary>
    internal partial class StringTable
    {
        /// <summary>
        /// Shared by every caller and indexed by slot, so valid slots run from 0 to 753; the
        /// entries stay null until DecodeAndCache writes them.
        /// </summary>
        private static readonly string[] Cache = new string[754];

        /// <summary>
        /// Any slot outside 0..753 throws IndexOutOfRangeException before anything is stored.
        /// </summary>
        private static string DecodeAndCache(int slot, int offset, int length)
        {
            // The assignment expression yields the stored string, so the caller gets exactly what
            // the cache now holds. For example, slot 12 stores and returns "Cache[12]". Calling
            // again with the same slot overwrites the entry with equal text.
            return Cache[slot] = "Cache[" + slot + "]";
        }

        public static string @as() => nameof(@as);
        public static string BD() => nameof(BD);
        public static string BF() => nameof(BF);
        public static string BH() => nameof(BH);
        public static string Be() => nameof(Be);
        public static string Bf() => nameof(Bf);
        public static string Bh() => nameof(Bh);
        public static string CA() => nameof(CA);
        public static string CB() => nameof(CB);
        public static string CC() => nameof(CC);
        public static string CD() => nameof(CD);
        public static string CE() => nameof(CE);
        public static string CF() => nameof(CF);
        public static string CG() => nameof(CG);
        public static string CH() => nameof(CH);
        public static string Ca() => nameof(Ca);
        public static string Cb() => nameof(Cb);
        public static string Cc() => nameof(Cc);
        public static string Cd() => nameof(Cd);
        public static string Ce() => nameof(Ce);
        /// <summary>
        /// One of three accessors that return fixed GUID-form text instead of their name. The text
        /// must stay in the 8-4-4-4-12 hex layout that new Guid(string) accepts, or parsing it
        /// throws FormatException.
        /// </summary>
        public static string Cf() => "5b94d0e7-c2a8-4f13-8e6b-9d07f1a2c348";
        public static string Cg() => nameof(Cg);
        public static string HL() => nameof(HL);
        public static string aT() => nameof(aT);
        public static string aU() => nameof(aU);
        public static string at() => nameof(at);
        public static string b() => nameof(b);
        public static string bD() => nameof(bD);
        /// <summary>
        /// Another fixed GUID-form string. It must differ from the other two, since ids that
        /// collide would make two components indistinguishable.
        /// </summary>
        public static string bE() => "3f7c2a91-5d4e-4b8a-9c61-2e8f0d7b4a15";
        public static string bF() => nameof(bF);
        public static string bG() => nameof(bG);
        public static string bH() => nameof(bH);
        public static string bI() => nameof(bI);
        public static string bJ() => nameof(bJ);
        public static string bK() => nameof(bK);
        public static string bL() => nameof(bL);
        public static string bM() => nameof(bM);
        public static string bN() => nameof(bN);
        public static string bO() => nameof(bO);
        public static string bP() => nameof(bP);
        public static string bQ() => nameof(bQ);
        public static string bR() => nameof(bR);
        public static string bS() => nameof(bS);
        public static string bT() => nameof(bT);
        public static string bU() => nameof(bU);
        public static string bV() => nameof(bV);
        public static string bW() => nameof(bW);
        public static string bX() => nameof(bX);
        public static string bY() => nameof(bY);
        public static string bZ() => nameof(bZ);
        public static string bd() => nameof(bd);
        public static string be() => nameof(be);
        public static string bf() => nameof(bf);
        public static string bg() => nameof(bg);
        public static string bh() => nameof(bh);
        public static string bi() => nameof(bi);
        public static string bj() => nameof(bj);
        public static string bk() => nameof(bk);
        public static string bl() => nameof(bl);
        public static string bm() => nameof(bm);
        public static string bn() => nameof(bn);
        public static string bo() => nameof(bo);
        public static string bp() => nameof(bp);
        public static string bq() => nameof(bq);
        public static string br() => nameof(br);
        public static string bs() => nameof(bs);
        public static string bt() => nameof(bt);
        public static string bu() => nameof(bu);
        public static string bv() => nameof(bv);
        /// <summary>
        /// The last fixed GUID-form string; the accessors after it go back to returning their own
        /// names.
        /// </summary>
        public static string bw() => "a81e6c3d-0f92-47b5-b2d8-64c1e95f3a70";
        public static string bx() => nameof(bx);
        public static string by() => nameof(by);
        public static string bz() => nameof(bz);
    }
}
