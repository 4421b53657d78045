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
        /// A populatity of -1 adds one to an existing move or starts a new one at 1. Any other
        /// value replaces the count exactly as given.
        /// </summary>
        public void AdjustMove(string move, int populatity)
        {
            if (LearnedMoves.Contains(move))
                if (populatity == -1)
                    ((LearnedMove)LearnedMoves[move]).Popularity++;
                else
                    ((LearnedMove)LearnedMoves[move]).Popularity = populatity;
            else
            {
                LearnedMove lm;
                if (populatity == -1)
                {
                    lm = new LearnedMove(move, 1);
                    LearnedMoves.Add(move, lm);
                }
                else
                {
                    lm = new LearnedMove(move, populatity);
                    LearnedMoves.Add(move, lm);
                }

            }
        }

    }
}
