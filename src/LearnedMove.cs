/*
 * Pairs a move's text with a popularity count that Position updates.
 */
namespace X3
{
    public class LearnedMove
    {
        public string Anot;
        public int Popularity;

        public LearnedMove(string move, int popularity)
        {
            Anot = move;
            Popularity = popularity;
        }
    }
}
