/*
 * Records one move for taking it back: the Move, a Figure named To, castling rights, en-passant
 * square, fifty-move counter and hashes before and after.
 */
namespace X3
{
    class MovesHistory
    {
        #region Class members
        public Move Move;
        public Figure To;
        public Castling Castle;
        public short EnPassant;
        public short FiftyMovesRule;
        public long HashAfter;
        public long HashBefore;
        #endregion
        #region Constructor
        public MovesHistory()
        {
            this.Move = new Move();
            this.To = new Figure();
            this.Castle = new Castling();
        }
        #endregion
    }
}
