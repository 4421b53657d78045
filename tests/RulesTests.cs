/*
 * Checks move generation and game rules through engine commands: perft counts, illegal moves,
 * castling, en passant, promotion, taking moves back, key consistency, FEN parsing and game
 * results. Most tests first turn thinking off, so the engine plays no reply and each position is
 * exactly what the test played.
 */
using Xunit;

namespace X3.Tests
{
    public class RulesTests : EngineTest
    {
        private const string Start = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
        private const string Kiwipete = "r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1";
        private const string Promotions = "rnbq1k1r/pp1Pbppp/2p5/8/2B5/8/PPP1NnPP/RNBQK2R w KQ - 1 8";

        [Fact]
        public void XboardIsAnsweredWithTheFeatures()
        {
            string output = Run("xboard");
            Assert.Contains("feature setboard=1", output);
            Assert.Contains("feature done=1", output);
        }

        [Theory]
        [InlineData(Start, 3, 8902)]
        [InlineData(Kiwipete, 3, 97862)]
        [InlineData("8/2p5/3p4/KP5r/1R3p1k/8/4P1P1/8 w - - 0 1", 4, 43238)]
        [InlineData(Promotions, 3, 62379)]
        public void PerftCountsTheLeafNodes(string fen, int depth, int nodes)
        {
            // Carriage returns are dropped so the expected newline matches either line ending.
            Assert.Contains("Nodes = " + nodes + "\n", Run("setboard " + fen, "perft " + depth).Replace("\r", ""));
        }

        [Fact]
        public void AnIllegalMoveIsRejected()
        {
            Assert.Contains("Illegal move", Run("e2e5"));
            Assert.Equal(Start, Fen);
        }

        [Fact]
        public void CastlingIsNeitherOutOfNorThroughCheck()
        {
            Run("thinking off", "setboard k4r2/8/8/8/8/8/8/R3K2R w KQ - 0 1");
            // The f8 rook attacks f1, which the king would cross on its way to g1.
            Assert.Contains("Illegal move", Run("e1g1"));
            Run("e1c1");
            // Castling queenside crosses no attacked square, so it is accepted; both castling
            // rights go and the halfmove clock becomes 1.
            Assert.Equal("k4r2/8/8/8/8/8/8/2KR3R b - - 1 1", Fen);
            Run("setboard k3r3/8/8/8/8/8/8/R3K2R w KQ - 0 1");
            // The e8 rook gives check, so castling is refused even though the rook's path is free.
            Assert.Contains("Illegal move", Run("e1c1"));
        }

        [Fact]
        public void EnPassantTakesThePawnThatPassed()
        {
            Run("thinking off", "setboard k7/8/8/3pP3/8/8/8/K7 w - d6 0 1", "e5d6");
            // The capturing pawn lands on d6 and the d5 pawn is removed; the halfmove clock stays
            // 0.
            Assert.Equal("k7/8/3P4/8/8/8/8/K7 b - - 0 1", Fen);
        }

        [Fact]
        public void APawnPromotesToTheGivenPieceOrAQueen()
        {
            Run("thinking off", "setboard k7/4P3/8/8/8/8/8/K7 w - - 0 1", "e7e8n");
            Assert.Equal("k3N3/8/8/8/8/8/8/K7 b - - 0 1", Fen);
            // undo brings the pawn back to e7; with no piece letter the promotion is to a queen.
            Run("undo", "e7e8");
            Assert.Equal("k3Q3/8/8/8/8/8/8/K7 b - - 0 1", Fen);
        }

        [Fact]
        public void UndoAndRemoveTakeMovesBack()
        {
            Run("thinking off", "e2e4", "e7e5");
            string afterTwo = Fen;
            // undo takes back one ply and remove takes back two, so each returns to the position
            // after e7e5.
            Run("g1f3", "undo");
            Assert.Equal(afterTwo, Fen);
            Run("g1f3", "b8c6", "remove");
            Assert.Equal(afterTwo, Fen);
            Run("remove");
            Assert.Equal(Start, Fen);
        }

        [Fact]
        public void TheKeptKeyMatchesTheFenAndSurvivesMakeAndUnmake()
        {
            foreach (string fen in new string[] { Kiwipete, Promotions })
                Assert.Contains(" 0 faults", Run("setboard " + fen, "test"));
            Run("setboard " + Kiwipete, "thinking off", "e1g1", "h3g2", "d5e6");
            string[] lines = Run("hash").Split('\n');
            // After castling, a capture and a pawn advance, the two numbers printed by hash must
            // agree.
            Assert.Equal(lines[0].Split('=')[1].Trim(), lines[1].Split('=')[1].Trim());
            long key = Board.ZobristKey;
            // Running gh must leave the static key as it was.
            Run("gh");
            Assert.Equal(key, Board.ZobristKey);
        }

        [Fact]
        public void ATextThatIsNoFenLeavesThePosition()
        {
            // The first text has an unknown piece letter and the second has no white king on its
            // first rank; both are refused and the start position stays.
            Run("setboard x7/8/8/8/8/8/8/K6k w - - 0 1", "setboard rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQ1BNR w - - 0 1");
            Assert.Equal(Start, Fen);
            // Only the placement field is given, so the rest becomes White to move, no castling,
            // no en passant square, and counts 0 and 1.
            Run("setboard 8/8/8/8/8/8/8/K6k");
            Assert.Equal("8/8/8/8/8/8/8/K6k w - - 0 1", Fen);
        }

        /// <summary>
        /// Eight knight moves bring the start position back a third time, and from a halfmove clock
        /// of 99 one quiet king move reaches 100.
        /// </summary>
        [Theory]
        [InlineData(Start, "f2f3 e7e5 g2g4 d8h4", "0-1 {Black mates}")]
        [InlineData("k7/8/2K5/8/8/8/8/1Q6 w - - 0 1", "b1b6", "1/2-1/2 {Stalemate}")]
        [InlineData(Start, "g1f3 g8f6 f3g1 f6g8 g1f3 g8f6 f3g1 f6g8", "1/2-1/2 {Draw by repetition}")]
        [InlineData("k7/8/8/8/8/8/8/K6R w - - 99 80", "a1b1", "1/2-1/2 {Draw by fifty moves rule}")]
        public void TheGameEndsWithItsResult(string fen, string moves, string result)
        {
            Run("thinking off", "setboard " + fen);
            // Each move is a separate command, and the only output expected is the result line
            // after the last one.
            string output = Run(moves.Split(' '));
            Assert.Equal(result, output.Trim());
        }
    }
}
