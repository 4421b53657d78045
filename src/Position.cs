using System.Collections;
namespace X3
{
    /// <summary>
    /// The moves learned for one FEN, keyed by move text.
    /// </summary>
    public class Position
    {
        public Hashtable LearnedMoves;
        public string FEN;

        public Position(string fen)
        {
            LearnedMoves = new Hashtable();
            FEN = fen;
        }

        /// <summary>
        /// A popularity of -1 adds one to an existing move or starts a new one at 1. Any other
        /// value replaces the count exactly as given.
        /// </summary>
        public void AdjustMove(string move, int popularity)
        {
            if (LearnedMoves.Contains(move))
                if (popularity == -1)
                    ((LearnedMove)LearnedMoves[move]).Popularity++;
                else
                    ((LearnedMove)LearnedMoves[move]).Popularity = popularity;
            else
            {
                LearnedMove lm;
                if (popularity == -1)
                {
                    lm = new LearnedMove(move, 1);
                    LearnedMoves.Add(move, lm);
                }
                else
                {
                    lm = new LearnedMove(move, popularity);
                    LearnedMoves.Add(move, lm);
                }

            }
        }

    }
}
