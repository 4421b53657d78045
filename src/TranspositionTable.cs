/*
 * Caches search results per position hash. Store fills the slot for a key only when the new search
 * was deeper, and Retrieve answers from that slot only when it holds the same key searched at
 * least as deep and its flag lets the stored value settle the current alpha-beta window.
 */
namespace X3
{
    /// <summary>
    /// One slot per index, with separate tables for each side to move, indexed by the unsigned key modulo Size.
    /// </summary>
    class TranspositionTable
    {
        #region Private Members
        private TranspositionEntry[] white;
        private TranspositionEntry[] black;
        /// <summary>
        /// Size must stay positive and no larger than the arrays built by the constructor, because
        /// both methods index with the key modulo Size.
        /// </summary>
        private int size;
        #endregion
        #region Public Members and Properties
        public int Size
        {
            get{return size;}
            set { size = value; }
        }
        #endregion
        #region Public Methods
        public TranspositionTable(int initSize)
        {
            size = initSize;
            white = new TranspositionEntry[size];
            black = new TranspositionEntry[size];
            // Every slot starts at depth 0 with flag Unknown and key 0.
            for (int index = 0; index < size; index++)
            {
                white[index].Depth = 0;
                white[index].Flag = HashFlag.Unknown;
                white[index].Key = 0;
                white[index].Value = 0;
                black[index].Depth = 0;
                black[index].Flag = HashFlag.Unknown;
                black[index].Key = 0;
                black[index].Value = 0;
            }
        }
        public void Store(long key, bool whiteOnMove, int depth, int value, HashFlag flag)
        {
            // Casting to ulong keeps the index non-negative: key -1 with Size 1000 gives
            // 18446744073709551615 % 1000 = 615.
            int i = (int)((ulong)key % (ulong)Size);
            if (whiteOnMove)
            {
                // Only a strictly greater depth replaces an entry, so equal depth keeps the older
                // one and depth 0 is never stored. Depth and value are narrowed to short, so
                // callers keep both within Int16 range.
                if (depth > white[i].Depth)
                {
                    white[i].Depth = (short)depth;
                    white[i].Flag = flag;
                    white[i].Key = key;
                    white[i].Value = (short)value;
                }
            }
            else
            {
                if (depth > black[i].Depth)
                {
                    black[i].Depth = (short)depth;
                    black[i].Flag = flag;
                    black[i].Key = key;
                    black[i].Value = (short)value;
                }
            }
            
        }

        public bool Retrieve(long key, bool whiteOnMove, int depth, int alpha, int beta, out int value)
        {
            int i = (int)((ulong)key % (ulong)Size);
            if (whiteOnMove)
            {
                // The entry must carry the same key and a depth at least as great as requested:
                // stored depth 6 answers a request for 4 but not for 7.
                if ((depth <= white[i].Depth) & (key == white[i].Key))
                    switch (white[i].Flag)
                    {
                        // Unknown slots never give a hit, even when key and depth match.
                        case HashFlag.Unknown:
                            value = 0;
                            return false;
                        case HashFlag.Exact:
                            value = white[i].Value;
                            return true;
                        // An Alpha entry is used only when its value is at or below alpha, and a
                        // Beta entry only when at or above beta. With alpha 50, a stored 40 is
                        // returned, while a stored 60 falls through to a miss.
                        case HashFlag.Alpha:
                            if (white[i].Value <= alpha)
                            {
                                value = white[i].Value;
                                return true;
                            }
                            break;
                        case HashFlag.Beta:
                            if (white[i].Value >= beta)
                            {
                                value = white[i].Value;
                                return true;
                            }
                            break;
                    }
            }
            else
            {
                if ((depth <= black[i].Depth) & (key == black[i].Key))
                    switch (black[i].Flag)
                    {
                        case HashFlag.Unknown:
                            value = 0;
                            return false;
                        case HashFlag.Exact:
                            value = black[i].Value;
                            return true;
                        case HashFlag.Alpha:
                            if (black[i].Value <= alpha)
                            {
                                value = black[i].Value;
                                return true;
                            }
                            break;
                        case HashFlag.Beta:
                            if (black[i].Value >= beta)
                            {
                                value = black[i].Value;
                                return true;
                            }
                            break;
                    }
            }
            // Every miss reports value 0 with false.
            value = 0;
            return false;
        }

        #endregion
    }
}
