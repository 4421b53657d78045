/*
 * Holds the four castling rights, one flag per colour and wing; the default constructor clears all
 * four, and MovesHistory keeps one per recorded move.
 */
namespace X3
{
    class Castling
    {
        #region Public Variables
        public bool WhiteQueenSide;
        public bool WhiteKingSide;
        public bool BlackQueenSide;
        public bool BlackKingSide;
        #endregion

        #region Constructor
        public Castling()
        {
            WhiteKingSide = false;
            WhiteQueenSide = false;
            BlackKingSide = false;
            BlackQueenSide = false;
        }
        /// <summary>
        /// Arguments come king side first for each colour, unlike the field order.
        /// </summary>
        public Castling(bool wk, bool wq, bool bk, bool bq)
        {
            WhiteKingSide = wk;
            WhiteQueenSide = wq;
            BlackKingSide = bk;
            BlackQueenSide = bq;
        }
        #endregion
    }
}
