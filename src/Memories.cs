/*
 * Keeps learned moves per position: a Hashtable maps each FEN string to a Position, whose
 * LearnedMoves hold popularity counts. AdjustPosition creates the Position on first sight and then
 * adjusts one move, GetBestMove picks the most popular move, and Deserialize and Serialize read
 * and write a text file of a header line followed by pairs of lines: a FEN, then space-separated
 * "move{count}" tokens. With cleanUp, Serialize drops positions whose counts total less than four.
 */
using System.Collections;
using System.IO;
using System;
namespace X3
{
    public class Memories
    {
        private const string _LEARNING_FILE_HEADER = "[Excelsior 3.18.1 Learning File]";
        private Hashtable _positions;
        /// <summary>
        /// Holds the split lines of the last Deserialize call.
        /// </summary>
        private string[] lines;
        #region Constructor
        public Memories()
        {
            _positions = new Hashtable();
        }
        #endregion
        #region Public Functions
        public void AdjustPosition(string fen, string move)
        {
            // A popularity of -1 makes Position.AdjustMove add one to the count.
            AdjustPosition(fen, move, -1);
        }
        public void AdjustPosition(string fen, string move, int popularity)
        {
            if (_positions.Contains(fen))
                ((Position)_positions[fen]).AdjustMove(move, popularity);
            else
            {
                Position p = new Position(fen);
                p.AdjustMove(move, popularity);
                _positions.Add(fen, p);
            }
        }
        /// <summary>
        /// Uses &gt;=, so among equal counts the one met last in Hashtable order wins. maxPop
        /// starts at 0, so a move counted 0 can still be chosen. Returns an empty string when the
        /// FEN is unknown.
        /// </summary>
        public string GetBestMove(string fen, short randomLevel)
        {
            if (_positions.Contains(fen))
            {
                int maxPop = 0;
                string bestMove = "";
                foreach (DictionaryEntry lm in ((Position)_positions[fen]).LearnedMoves)
                    if (((LearnedMove)lm.Value).Popularity >= maxPop)
                    {
                        maxPop = ((LearnedMove)lm.Value).Popularity;
                        bestMove = ((LearnedMove)lm.Value).Anot;
                    }
                return bestMove;
            }
            return string.Empty;
        }
        #endregion
        #region Serialize / Deserialize
        /// <summary>
        /// Loading is additive: counts read here replace matching entries in memory, and other
        /// entries stay.
        /// </summary>
        public bool Deserialize(string name)
        {
            try
            {
                char[] delimiters = new char[] { '\r', '\n' };
                string text;
                using (TextReader reader = new StreamReader(name))
                    text = reader.ReadToEnd();
                // Splitting on both CR and LF with empty entries removed drops blank lines, so
                // Windows and Unix line ends give the same pairs.
                lines = text.Split(delimiters,  StringSplitOptions.RemoveEmptyEntries );
                // After the header, a FEN line and then its line of "move{popularity}" tokens.
                for (int index = 1; index + 1 < lines.Length; index += 2)
                    foreach (string token in lines[index + 1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        AdjustPosition(lines[index], token.Substring(0, token.IndexOf('{')), Int32.Parse(token.Substring(token.IndexOf('{') + 1).TrimEnd('}')));

                // The header line is skipped without being checked, and a final FEN with no move
                // line after it is ignored. Each token's count is passed explicitly, so "e2e4{5}"
                // sets e2e4 to 5 rather than adding to it.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.ToString() + ": " + ex.Message);
                return false;
            }
        }

        public bool Serialize(string name, bool cleanUp)
        {
            int min = 4; // minimal times a move must have been done
            int total;
            string moves;
            TextWriter writer;
            try
            {
                // Starting total at min lets every position pass the check when cleanUp is false.
                total = min; // initial value
                writer = new StreamWriter(name);
                writer.WriteLine(_LEARNING_FILE_HEADER);
                foreach (DictionaryEntry de in _positions)
                {
                    if (cleanUp)
                    {
                        // With cleanUp, a position is kept only if its counts sum to at least
                        // four: counts 2 and 1 drop it, counts 3 and 1 keep it.
                        total = 0;
                        foreach (DictionaryEntry lm in ((Position)de.Value).LearnedMoves)
                            total += ((LearnedMove)lm.Value).Popularity;
                    }
                    if (total >= min)
                    {
                        writer.WriteLine(((Position)de.Value).FEN);
                        moves = string.Empty;
                        foreach (DictionaryEntry lm in ((Position)de.Value).LearnedMoves)
                            moves += ((LearnedMove)lm.Value).Anot + '{' + ((LearnedMove)lm.Value).Popularity + "} ";
                        // The trailing space after the last token is removed.
                        writer.WriteLine(moves.Substring(0, moves.Length -1));
                    }
                }
                writer.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.ToString() + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes every position, with no cleanup.
        /// </summary>
        public bool Serialize(string name)
        {
            return (Serialize(name, false));
        }
        #endregion
    }
}
