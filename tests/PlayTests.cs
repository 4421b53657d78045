/*
 * Drives a ChessEngine through typed commands to check that it answers moves, finds simple tactics
 * and reports evaluation, exchange and search figures, with state kept in the shared engine and
 * the static board.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace X3.Tests
{
    public class PlayTests : EngineTest
    {
        private int Evaluation(string fen)
        {
            // Sets the position, then parses the number after "Eval = " from the combined output
            // of both commands.
            return int.Parse(Regex.Match(Run("setboard " + fen, "eval"), "Eval = (-?[0-9]+)").Groups[1].Value);
        }

        [Fact]
        public void AUserMoveIsAnsweredWithALegalMove()
        {
            string output = Run("xboard", "time 100", "e2e4");
            Match reply = Regex.Match(output, "^move ([a-h][1-8][a-h][1-8])", RegexOptions.Multiline);
            Assert.True(reply.Success, output);
            // White to move again with all castling rights means e2e4 was accepted and the engine
            // answered it.
            Assert.Contains(" w KQkq ", Fen);
        }

        [Fact]
        public void GoFindsTheMateInOne()
        {
            Assert.Contains("move a1a8", Run("setboard 6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1", "white", "go"));
        }

        [Fact]
        public void GoTakesAHangingQueen()
        {
            Assert.Contains("move d1d5", Run("xboard", "time 100", "setboard 6k1/5ppp/8/3q4/8/8/5PPP/3R2K1 w - - 0 1", "white", "go"));
        }

        [Fact]
        public void EvalIsPositiveForWhiteAndWeighsTheMaterial()
        {
            Assert.Equal(8, Evaluation("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1"));
            // The same start position scores 8 with White to move and -8 with Black to move.
            Assert.Equal(-8, Evaluation("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR b KQkq - 0 1"));
            Assert.InRange(Evaluation("rnbqkbnr/pppppppp/8/8/8/3Q4/PPPPPPPP/RNBQKBNR w KQkq - 0 1"), 800, 1000);
        }

        [Fact]
        public void SeeWinsAnUndefendedPawnAndLosesAQueenForADefendedOne()
        {
            Assert.Equal("100", Run("setboard k7/8/8/3p4/4P3/8/8/K7 w - - 0 1", "see d5").Trim());
            // The queen wins the pawn for 100, then the e6 pawn takes the queen for 900, which
            // gives 100 - 900 = -800.
            Assert.Equal("-800", Run("setboard k7/8/4p3/3p4/8/8/8/K2Q4 w - - 0 1", "see d5").Trim());
            // This runs on the last position set, where e4 is empty, so nothing is won.
            Assert.Equal("0", Run("see e4").Trim());
        }

        [Fact]
        public void ThePhaseFollowsTheMaterial()
        {
            Assert.Contains("Phase = LateMiddlegame", Run("thinking off", "setboard rr1q3k/8/8/8/8/8/8/RR1Q3K w - - 0 1", "eval"));
            // With thinking off no reply is played, so the queen capture alone moves the phase to
            // Endgame.
            Assert.Contains("Phase = Endgame", Run("d1d8", "eval"));
        }

        [Fact]
        public void SpeedPrintsTheBestMoveAndItsFigures()
        {
            string output = Run("speed 2");
            Assert.Contains("Best move = ", output);
            Assert.Matches("Nodes = [1-9][0-9]*, Time = [0-9]+ ms", output);
            // A parameter that is not a number gets exactly this message and nothing else.
            Assert.Equal("Wrong parameter(s).\n", Run("speed x"));
        }
    }
}
