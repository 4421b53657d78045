/*
 * Holds one chess position in static state and plays on it. Read parses a FEN into a Diagram,
 * Setup lays it on the padded 144-square array and computes its Zobrist key, and Make and Unmake
 * change the position move by move, keeping the key, castling rights, en passant square and clocks
 * in step through a history stack. Pseudo lists moves along the figures' paths, and Legal keeps
 * those that leave the mover's king unattacked once made. ComputerMove asks the learning memories
 * and the opening book first, then Think runs an iterative-deepening alpha-beta Search, with a
 * transposition table, killer moves and a captures-only Quiesce, over Evaluate's DNA-weighted
 * score. The position is static, so every Board instance shares it, and each Make must be undone
 * by one Unmake in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace X3
{
    /// <summary>
    /// The position, its rules and the engine's play. The board is 12 squares wide with two
    /// squares of padding on every side: square = file + 2 + 12 * (rank + 2), so a1 = 26, e2 = 42
    /// and h8 = 117. The position is static state that each new Board sets afresh.
    /// </summary>
    class Board
    {
        #region Definitions
        public const string INITIAL_POSITION = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
        private const string LEARNING_FILE = "bookl.txt";
        /// <summary>
        /// Indexed by the FigureType number. Slot 0 is a space for Unknown, so Letter maps types 1
        /// to 6 to the letters k to p, and Read rejects any letter whose index is not above 0.
        /// </summary>
        private const string FIGURE_LETTERS = " kqrbnp";
        /// <summary>
        /// A fixed seed, so GenerateRandomNumbers draws the same keys each run and book keys match
        /// between runs.
        /// </summary>
        private const int HASH_SEED = 20071224;
        /// <summary>
        /// Scores beyond MATE - MAX_PLY mean a forced mate. Search returns -MATE + ply for the side
        /// that is mated, and Think stops deepening once such a score appears.
        /// </summary>
        private const int MATE = 30000;
        private const int MAX_DEPTH = 7;
        /// <summary>
        /// Bounds both the recursion depth of Search and Quiesce and the first dimension of the
        /// killer table.
        /// </summary>
        private const int MAX_PLY = 64;
        /// <summary>
        /// 262144 entries, handed to a new TranspositionTable at the start of each Think.
        /// </summary>
        private const int TABLE_SIZE = 1 << 18;

        /// <summary>
        /// All eight directions. They serve as the king's single steps, the queen's slides and the
        /// rays Attacker scans.
        /// </summary>
        private static readonly short[] KingSteps = { (short)Direction.North, (short)Direction.NorthEast, (short)Direction.East, (short)Direction.SouthEast,
                                                      (short)Direction.South, (short)Direction.SouthWest, (short)Direction.West, (short)Direction.NorthWest };
        private static readonly short[] RookSteps = { (short)Direction.North, (short)Direction.East, (short)Direction.South, (short)Direction.West };
        private static readonly short[] BishopSteps = { (short)Direction.NorthEast, (short)Direction.SouthEast, (short)Direction.SouthWest, (short)Direction.NorthWest };
        private static readonly short[] KnightSteps = { (short)Direction.NorthNorthEast, (short)Direction.EastNorthEast, (short)Direction.EastSouthEast, (short)Direction.SouthSouthEast,
                                                        (short)Direction.SouthSouthWest, (short)Direction.WestSouthWest, (short)Direction.WestNorthWest, (short)Direction.NorthNorthWest };
        /// <summary>
        /// Queen first, so AddPawnMove emits the queen promotion before the under-promotions.
        /// </summary>
        private static readonly FigureType[] Promotions = { FigureType.Queen, FigureType.Rook, FigureType.Bishop, FigureType.Knight };

        /// <summary>
        /// A position read from a FEN, before it is set up on the board.
        /// </summary>
        private class Diagram
        {
            /// <summary>
            /// Indexed by board square, like _board. Unknown marks an empty square.
            /// </summary>
            public FigureType[] Types = new FigureType[144];
            public FigureColour[] Colours = new FigureColour[144];
            /// <summary>
            /// Stays true when the FEN has no side field.
            /// </summary>
            public bool White = true;
            public Castling Castle = new Castling();
            public short EnPassant;
            public int FiftyMovesRule;
            /// <summary>
            /// Defaults to 1 when the FEN has no move number field.
            /// </summary>
            public int FullMove = 1;
        }
        #endregion

        #region Position
        /// <summary>
        /// Holds the evaluation weights, piece values, phase thresholds and the fallback FEN. It is
        /// created in the constructor before anything reads a value.
        /// </summary>
        private static DNA _dna;
        /// <summary>
        /// Learned moves keyed by FEN text. They are loaded from and saved to LEARNING_FILE.
        /// </summary>
        private static Memories _memories;
        /// <summary>
        /// null is an empty square, _edge stands on every padding square.
        /// </summary>
        private static Figure[] _board = new Figure[144];
        /// <summary>
        /// One shared object marks padding. Because it is not null, scans along a ray stop on it,
        /// and a knight jump from any board square lands at most two squares out, which stays
        /// inside the two-square padding.
        /// </summary>
        private static readonly Figure _edge = new Figure();
        /// <summary>
        /// Each side's figures by slot. Slot 1 is always the king (see Setup and KingSquare), and
        /// captured figures stay in their slot.
        /// </summary>
        private static Figures _white, _black;
        /// <summary>
        /// Forfeit changes its fields in place, which is why Make stores a copy in the history
        /// instead of this object.
        /// </summary>
        private static Castling _castle = new Castling();
        /// <summary>
        /// The square a pawn passed over on its double step, or 0 when there is none. Square 0 is
        /// padding, so 0 can never be a real target.
        /// </summary>
        private static short _enPassant;
        private static int _fullMove;
        /// <summary>
        /// One entry per Make, popped by Unmake. Repeated also scans it for earlier keys.
        /// </summary>
        private static List<MovesHistory> _history = new List<MovesHistory>();

        /// <summary>
        /// Indexed [colour, type, square]. Colour 1 and 2 and types 1 to 6 are filled; index 0
        /// stays zero.
        /// </summary>
        private static long[,,] _hashFigures = new long[3, 7, 144];
        private static long _hashSide;
        private static long[] _hashCastle = new long[4];
        /// <summary>
        /// One key per square, though only squares on the third or sixth rank are used.
        /// </summary>
        private static long[] _hashEnPassant = new long[144];

        /// <summary>
        /// True when White is to move.
        /// </summary>
        public static bool Side;
        /// <summary>
        /// Counts Make calls minus Unmake calls since the last Setup.
        /// </summary>
        public static int HalfMoveClock;
        /// <summary>
        /// Half moves since the last capture or pawn move. 100 means fifty moves by each side,
        /// which MakeUserMove treats as the end of the game.
        /// </summary>
        public static int FiftyMovesRule;
        /// <summary>
        /// Set by MakeUserMove when the current key already occurred twice earlier. Cleared by
        /// UnmakeMove and Setup.
        /// </summary>
        public static bool ThreeFold;
        public static bool GameEnded;
        public static bool Xboard;
        /// <summary>
        /// Kept up to date by Make, restored by Unmake from the history, and recomputed from the
        /// Diagram by Setup.
        /// </summary>
        public static long ZobristKey;
        public static GamePhase Phase;
        #endregion

        #region Play
        private Settings _settings;
        public bool Thinking = true;
        public bool PlayWhite = false;
        /// <summary>
        /// Centiseconds, as the time and otim commands give them.
        /// </summary>
        public int TimeLeft = 90000;
        public int OpponentTime = 90000;

        private TranspositionTable _table;
        /// <summary>
        /// Two quiet moves per ply that caused a beta cutoff. Slot 0 holds the newer one.
        /// </summary>
        private Move[,] _killers;
        /// <summary>
        /// Set by Search at ply 0 whenever a move beats the best score so far. Think reads it after
        /// each depth.
        /// </summary>
        private Move _rootBest;
        private long _nodes;
        /// <summary>
        /// Milliseconds allowed for Think. 0 means no time limit.
        /// </summary>
        private long _limit;
        private int _iteration;
        /// <summary>
        /// Once set, every Search and Quiesce frame returns 0 at once, and Think drops the
        /// unfinished depth.
        /// </summary>
        private bool _stop;
        private Stopwatch _watch;
        #endregion

        #region Constructor
        public Board(ref Settings settings)
        {
            // The order of these steps matters: the DNA supplies values, the hash numbers must
            // exist before Setup computes a key, and the memories must be loaded before Setup's
            // RecognisePhase asks KnownMove for a learned move.
            _settings = settings;
            _dna = new DNA(ref settings);
            GenerateRandomNumbers();
            _memories = new Memories();
            if (System.IO.File.Exists(LEARNING_FILE))
                _memories.Deserialize(LEARNING_FILE);
            // Rewrites the learning file at once with the cleanup flag set, right after it has
            // been read.
            if (settings.BookCleanUp)
                _memories.Serialize(LEARNING_FILE, true);
            // Falls back to the DNA's FEN when the configured text does not parse. Setup leaves
            // the position untouched on failure, so the fallback starts from a clean state.
            if (!Setup(settings["FEN"] as string))
                Setup(_dna._FEN);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The current position as a six-field FEN; setting it works as Init.
        /// </summary>
        public static string Position
        {
            get
            {
                StringBuilder fen = new StringBuilder();
                // FEN lists rank 8 first. Each run of empty squares becomes one digit; for
                // example, three empties, a white pawn and four empties give "3P4".
                for (int rank = 7; rank >= 0; rank--)
                {
                    int empty = 0;
                    for (int file = 0; file < 8; file++)
                    {
                        Figure f = _board[Square(file, rank)];
                        if (f == null)
                            empty++;
                        else
                        {
                            // Flushes the empty count before the figure letter, then restarts the
                            // count.
                            if (empty > 0)
                                fen.Append(empty);
                            empty = 0;
                            fen.Append(Letter(f));
                        }
                    }
                    if (empty > 0)
                        fen.Append(empty);
                    if (rank > 0)
                        fen.Append('/');
                }
                fen.Append(Side ? " w " : " b ");
                // The rights are always written in KQkq order, and "-" stands in when none is
                // left.
                string castle = (_castle.WhiteKingSide ? "K" : "") + (_castle.WhiteQueenSide ? "Q" : "") + (_castle.BlackKingSide ? "k" : "") + (_castle.BlackQueenSide ? "q" : "");
                fen.Append(castle.Length == 0 ? "-" : castle);
                fen.Append(' ').Append(_enPassant == 0 ? "-" : Move.Description(_enPassant));
                fen.Append(' ').Append(FiftyMovesRule).Append(' ').Append(_fullMove);
                return fen.ToString();
            }
            set { Setup(value); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets up a FEN; a text that is no FEN leaves the position as it was and returns false.
        /// </summary>
        public bool Init(string fen)
        {
            return Setup(fen);
        }

        public void ResetGame()
        {
            Setup(INITIAL_POSITION);
            PlayWhite = false;
        }

        public List<Move> Generator()
        {
            return Legal();
        }

        public void MakeMove(Move move)
        {
            Make(move);
        }

        /// <summary>
        /// Plays the legal move with the same From and To, promoting to the given piece or to a
        /// queen, then tells whether the game has ended.
        /// </summary>
        public void MakeUserMove(Move move)
        {
            // A move without a promotion piece asks for a queen. For an ordinary move no candidate
            // has that promotion, so moves[0], the only match, is played.
            FigureType promotion = (move.Promotion == FigureType.Unknown) ? FigureType.Queen : move.Promotion;
            // Only From and To are compared, so the caller's move just picks among the generated
            // legal moves. An illegal request matches nothing and plays nothing.
            List<Move> moves = Legal().FindAll(delegate(Move m) { return (m.From == move.From) && (m.To == move.To); });
            if (moves.Count == 0)
                return;
            Move played = moves.Find(delegate(Move m) { return m.Promotion == promotion; }) ?? moves[0];
            // The FEN is taken before Make so that the learning memory links the move to the
            // position it was played from.
            string fen = Position;
            Make(played);
            if (_settings.LearnMode)
            {
                _memories.AdjustPosition(fen, played.Anot);
                _memories.Serialize(LEARNING_FILE);
            }
            // Repeated(2) means the current key stood twice before in the reversible stretch,
            // making three occurrences with the current one.
            ThreeFold = Repeated(2);
            // An empty legal move list ends the game, whether it is mate or stalemate.
            GameEnded = ThreeFold || (FiftyMovesRule >= 100) || (Legal().Count == 0);
        }

        public void UnmakeMove()
        {
            // Unmake does nothing when the history is empty, so an extra call is harmless to the
            // position, but the flags are still cleared.
            Unmake();
            ThreeFold = false;
            GameEnded = false;
        }

        public static bool InCheck()
        {
            // The king of the side to move, attacked by any figure of the other colour. The first
            // attacker found is enough, so least is false.
            return Attacker(KingSquare(Side), Colour(!Side), false) != 0;
        }

        /// <summary>
        /// The key of a FEN's position, computed from its text; 0 when the text is no FEN.
        /// </summary>
        public static long CalculateHash(string fen)
        {
            Diagram d = Read(fen);
            // Hash works on the parsed Diagram, not on the board, so Test can compare the key Make
            // kept with one built from scratch.
            return (d == null) ? 0 : Hash(d);
        }

        /// <summary>
        /// The hash numbers come from a fixed seed, so keys are the same on every run.
        /// </summary>
        public void GenerateRandomNumbers()
        {
            Quick random = new Quick(HASH_SEED);
            // Colour runs over 1 and 2 and type over 1 to 6, leaving index 0 of both unfilled. The
            // order of the draws fixes which number each entry gets, so changing the loop order
            // changes every key.
            for (int colour = 1; colour < 3; colour++)
                for (int type = 1; type < 7; type++)
                    for (int square = 0; square < 144; square++)
                        _hashFigures[colour, type, square] = Random64(random);
            _hashSide = Random64(random);
            for (int index = 0; index < 4; index++)
                _hashCastle[index] = Random64(random);
            for (int square = 0; square < 144; square++)
                _hashEnPassant[square] = Random64(random);
            // Before the first Setup the board holds no kings, Read refuses the FEN built from it,
            // and the key becomes 0 until Setup computes the real one.
            ZobristKey = CalculateHash(Position);
        }

        public static void Print()
        {
            for (int rank = 7; rank >= 0; rank--)
            {
                // Rank numbers are printed 1 to 8 while rank runs 0 to 7, so a file letter row at
                // the bottom lines the board up.
                StringBuilder line = new StringBuilder((rank + 1).ToString());
                for (int file = 0; file < 8; file++)
                {
                    Figure f = _board[Square(file, rank)];
                    line.Append(' ').Append(f == null ? '.' : Letter(f));
                }
                Console.Out.WriteLine(line);
            }
            Console.Out.WriteLine("  a b c d e f g h");
            Console.Out.WriteLine(Side ? "White to move" : "Black to move");
        }

        public static void Print(Move move, bool board)
        {
            Console.Out.WriteLine(Move.Description(move));
            if (board)
                Print();
        }

        public void TestMoves()
        {
            List<Move> moves = Legal();
            Console.Out.WriteLine(string.Join(" ", moves.ConvertAll(delegate(Move m) { return m.Anot; }).ToArray()));
            Console.Out.WriteLine("Moves = {0}", moves.Count);
        }

        public void TestPerft(short depth, bool divide)
        {
            long total = 0;
            // In divide mode each root move is printed with the size of its subtree. Otherwise
            // only the total is printed.
            if (divide && (depth > 0))
                foreach (Move m in Legal())
                {
                    Make(m);
                    long nodes = Perft(depth - 1);
                    Unmake();
                    total += nodes;
                    Console.Out.WriteLine("{0} {1}", m.Anot, nodes);
                }
            else
                total = Perft(depth);
            Console.Out.WriteLine("Nodes = {0}", total);
        }

        /// <summary>
        /// For every legal move: the kept key must equal the key computed from the FEN, and
        /// taking the move back must restore the FEN and the key.
        /// </summary>
        public void Test()
        {
            int faults = 0;
            List<Move> moves = Legal();
            foreach (Move m in moves)
            {
                string fen = Position;
                long key = ZobristKey;
                Make(m);
                // A mismatch shows that Make's XOR updates and Hash build the key from different
                // parts.
                if (ZobristKey != CalculateHash(Position))
                {
                    faults++;
                    Console.Out.WriteLine("{0}: key {1} differs from {2}", m.Anot, ZobristKey, CalculateHash(Position));
                }
                Unmake();
                // Both the FEN and the key must come back, which checks Unmake's board, rights,
                // clocks and the key taken from HashBefore.
                if ((Position != fen) || (ZobristKey != key))
                {
                    faults++;
                    Console.Out.WriteLine("{0}: taken back to {1}", m.Anot, Position);
                }
            }
            Console.Out.WriteLine("Test: {0} moves, {1} faults", moves.Count, faults);
        }
        #endregion

        #region Search
        /// <summary>
        /// The engine's move, not yet played, or null when there is none. In the opening the
        /// learned move and the book come before the search.
        /// </summary>
        public Move ComputerMove()
        {
            List<Move> moves = Legal();
            if (moves.Count == 0)
                return null;
            // Only while Phase is Oppening are the learned and book moves tried. A known move is
            // returned without any search.
            if (Phase == GamePhase.Oppening)
            {
                Move known = KnownMove(moves);
                if (known != null)
                    return known;
            }
            // TimeLeft is in centiseconds, so times 10 gives milliseconds, and dividing by 30
            // spends a thirtieth of it. For example, 90000 cs is 900000 ms, which gives 30000 ms.
            // The floor of 1 keeps the limit from becoming 0, which would mean no limit.
            return Think(MAX_DEPTH, Math.Max(1, TimeLeft * 10L / 30));
        }

        public void SpeedTest(short depth)
        {
            // A limit of 0 lets every depth run to the end. _watch is set by Think, so the timing
            // below covers the whole search.
            Move best = Think(depth, 0);
            long ms = _watch.ElapsedMilliseconds;
            Console.Out.WriteLine("Best move = {0} ({1})", (best == null) ? "none" : best.Anot, (best == null) ? 0 : best.Evaluation);
            Console.Out.WriteLine("Nodes = {0}, Time = {1} ms, Speed = {2} nodes/s", _nodes, ms, _nodes * 1000 / Math.Max(1, ms));
        }

        /// <summary>
        /// Iterative deepening to maxDepth, stopping after limit milliseconds (0: no limit); the
        /// best move of the last depth finished, with its Evaluation set.
        /// </summary>
        private Move Think(int maxDepth, long limit)
        {
            // The table and killers start fresh for each call, so nothing carries over from the
            // last move. The killers are filled with empty Moves so that Move.Compare never gets
            // null.
            _table = new TranspositionTable(TABLE_SIZE);
            _killers = new Move[MAX_PLY, 2];
            for (int ply = 0; ply < MAX_PLY; ply++)
            {
                _killers[ply, 0] = new Move();
                _killers[ply, 1] = new Move();
            }
            _nodes = 0;
            _limit = limit;
            _stop = false;
            _watch = Stopwatch.StartNew();
            Move best = null;
            for (_iteration = 1; _iteration <= maxDepth; _iteration++)
            {
                _rootBest = null;
                // The best move of the previous depth is passed as first, so Order puts it at the
                // top of the root list.
                int score = Search(_iteration, -MATE - 1, MATE + 1, 0, best);
                // A depth cut by the clock is thrown away and the previous depth's move kept.
                // Stopped only sets the flag past the first iteration, so the first depth always
                // runs to its end.
                if (_stop || (_rootBest == null))
                    break;
                best = _rootBest;
                best.Evaluation = score;
                // Once a mate score is found, deeper search gives no better choice, so deepening
                // stops.
                if (Math.Abs(score) > MATE - MAX_PLY)
                    break;
            }
            return best;
        }

        private int Search(int depth, int alpha, int beta, int ply, Move first)
        {
            int stored;
            // The root skips the draw and table checks, so it always searches its moves and sets
            // _rootBest.
            if (ply > 0)
            {
                // A single earlier occurrence of the key counts as a draw inside the search, which
                // is stricter than the three-fold test for the real game.
                if ((FiftyMovesRule >= 100) || Repeated(1))
                    return 0;
                if (_table.Retrieve(ZobristKey, Side, depth, alpha, beta, out stored))
                    return stored;
            }
            // A position in check is searched one ply deeper, so forced replies are not cut off by
            // the depth limit.
            bool check = InCheck();
            if (check)
                depth++;
            // The ply bound keeps the killer table index and the recursion below MAX_PLY.
            if ((depth <= 0) || (ply >= MAX_PLY - 1))
                return Quiesce(alpha, beta, ply);
            if (Stopped())
                return 0;

            List<Move> moves = Pseudo(false);
            Order(moves, ply, first, check);
            int best = -MATE - 1;
            int legal = 0;
            HashFlag flag = HashFlag.Alpha;
            foreach (Move m in moves)
            {
                // Decided before Make, because after Make the target square holds the mover. An en
                // passant capture lands on an empty square and so counts as quiet.
                bool quiet = (_board[m.To] == null) && (m.Promotion == FigureType.Unknown);
                Make(m);
                // Pseudo moves may leave the own king attacked. Such moves are undone and skipped,
                // and they do not count toward legal.
                if (Exposed())
                {
                    Unmake();
                    continue;
                }
                legal++;
                // Negamax: the child's score is from the opponent's view, so the window is swapped
                // and negated, and the result is negated back.
                int value = -Search(depth - 1, -beta, -alpha, ply + 1, null);
                Unmake();
                // The child's value is not reliable after a stop, so 0 is returned and Think
                // discards the depth.
                if (_stop)
                    return 0;
                if (value > best)
                {
                    best = value;
                    if (ply == 0)
                        _rootBest = m;
                }
                if (value > alpha)
                {
                    alpha = value;
                    flag = HashFlag.Exact;
                }
                // Beta cutoff. A quiet move that caused it becomes killer 0 and the old killer 0
                // moves to slot 1, unless it already is killer 0, so the two slots never hold the
                // same move twice in a row.
                if (alpha >= beta)
                {
                    if (quiet && !Move.Compare(m, _killers[ply, 0]))
                    {
                        _killers[ply, 1] = _killers[ply, 0];
                        _killers[ply, 0] = m;
                    }
                    // Stored as a lower bound at the depth after any check extension.
                    _table.Store(ZobristKey, Side, depth, alpha, HashFlag.Beta);
                    return alpha;
                }
            }
            if (legal == 0)
                return check ? -MATE + ply : 0;
            // Exact when some move raised alpha. Otherwise Alpha, an upper bound, because all
            // moves failed low.
            _table.Store(ZobristKey, Side, depth, best, flag);
            return best;
        }

        /// <summary>
        /// Captures only, from the side to move's view; captures that lose material are left out.
        /// </summary>
        private int Quiesce(int alpha, int beta, int ply)
        {
            if (Stopped())
                return 0;
            // Evaluate favours White, so it is negated for Black to get the side to move's view.
            // Standing pat lets the side decline every capture.
            int stand = Side ? Evaluate() : -Evaluate();
            if ((stand >= beta) || (ply >= MAX_PLY - 1))
                return stand;
            if (stand > alpha)
                alpha = stand;
            // Captures only, including pawn captures that promote and en passant. Quiet pushes,
            // even promoting ones, are left out.
            List<Move> moves = Pseudo(true);
            Order(moves, ply, null, InCheck());
            foreach (Move m in moves)
            {
                // After Order the list is sorted by Evaluation, and captures that lose in Exchange
                // have a negative score. The first negative one ends the loop, so every later
                // capture is skipped too.
                if (m.Evaluation < 0)
                    break;
                Make(m);
                if (Exposed())
                {
                    Unmake();
                    continue;
                }
                // The same negamax swap as in Search. There is no draw check or table here.
                int value = -Quiesce(-beta, -alpha, ply + 1);
                Unmake();
                if (_stop)
                    return 0;
                if (value >= beta)
                    return value;
                if (value > alpha)
                    alpha = value;
            }
            return alpha;
        }

        private bool Stopped()
        {
            // The clock is read only once every 1024 nodes, only with a limit, and only past the
            // first iteration.
            if ((++_nodes % 1024 == 0) && (_limit > 0) && (_iteration > 1) && (_watch.ElapsedMilliseconds >= _limit))
                _stop = true;
            return _stop;
        }

        /// <summary>
        /// Sorts the moves best first, their score in Evaluation: the previous best, captures by
        /// their exchange value, the killers, promotions, and the capture of a checking piece.
        /// </summary>
        private void Order(List<Move> moves, int ply, Move first, bool check)
        {
            // The square of one checking figure, so that a move capturing it can get the
            // CHECK_REMOVAL bonus.
            short checker = check ? Attacker(KingSquare(Side), Colour(!Side), false) : (short)0;
            foreach (Move m in moves)
            {
                int score = 0;
                if (_board[m.To] != null)
                {
                    // A capture scores its exchange result. Even or winning captures get 2000
                    // more, which lifts them above losing captures; losing captures keep their
                    // negative score, which Quiesce relies on. For example, an exchange of +100
                    // scores 2100.
                    score = Exchange(m.To, m.From);
                    if (score >= 0)
                        score += 2000;
                }
                else if (Move.Compare(m, _killers[ply, 0]))
                    score = _dna._KILLER1_BONUS;
                else if (Move.Compare(m, _killers[ply, 1]))
                    score = _dna._KILLER2_BONUS;
                if (m.Promotion != FigureType.Unknown)
                    score += Math.Abs(Value(m.Promotion, FigureColour.White));
                if ((checker != 0) && (m.To == checker))
                    score += _dna._CHECK_REMOVAL;
                if ((first != null) && Move.Compare(m, first))
                    score += 100000;
                m.Evaluation = score;
            }
            // Descending by Evaluation. The scores stay in the Moves and Quiesce reads them.
            moves.Sort(delegate(Move a, Move b) { return b.Evaluation.CompareTo(a.Evaluation); });
        }
        #endregion

        #region Evaluation
        /// <summary>
        /// The static evaluation, positive for White, from the DNA's weights.
        /// </summary>
        public int Evaluate()
        {
            int score = 0;
            // The arrays are indexed [colour, file]. Colour 1 is White and 2 is Black, as the sign
            // test below and Setup use them, and index 0 is unused.
            int[,] pawns = new int[3, 10];
            int[,] lowest = new int[3, 10];
            int[,] highest = new int[3, 10];
            int[] bishops = new int[3];
            int[] rooks = new int[3];
            for (int file = 0; file < 10; file++)
            {
                // A lowest of 8 and a highest of -1 mean the file has no pawn, so the comparisons
                // below treat an empty file as having no pawn ahead or behind.
                lowest[1, file] = lowest[2, file] = 8;
                highest[1, file] = highest[2, file] = -1;
            }
            // Files are counted from 1 here, so that both neighbours of a and h exist.
            foreach (Figure f in Alive(_white, _black))
            {
                int c = (int)f.Colour, file = File(f.Square) + 1, rank = Rank(f.Square);
                // Material is the sum of the stored values, which Value takes per colour from the
                // DNA.
                score += f.Value;
                if (f.Type == FigureType.Pawn)
                {
                    pawns[c, file]++;
                    lowest[c, file] = Math.Min(lowest[c, file], rank);
                    highest[c, file] = Math.Max(highest[c, file], rank);
                }
                if (f.Type == FigureType.Bishop)
                    bishops[c]++;
                if (f.Type == FigureType.Rook)
                    rooks[c]++;
            }
            bool endgame = (Phase == GamePhase.Endgame) || (Phase == GamePhase.LateEndGame);
            foreach (Figure f in Alive(_white, _black))
            {
                // them = 3 - c gives the other colour index. sign turns each White bonus into a
                // Black one. relative counts ranks from the figure's own side, so a Black pawn on
                // rank index 1 has relative 6.
                int c = (int)f.Colour, them = 3 - c, sign = (c == 1) ? 1 : -1;
                int file = File(f.Square) + 1, rank = Rank(f.Square), relative = (c == 1) ? rank : 7 - rank;
                switch (f.Type)
                {
                    case FigureType.Pawn:
                        // Each pawn on a file with more than one own pawn is penalised, so a
                        // doubled pair costs twice the penalty.
                        if (pawns[c, file] > 1)
                            score -= sign * _dna._DOUBLED_PAWN_PENALTY;
                        if ((pawns[c, file - 1] == 0) && (pawns[c, file + 1] == 0))
                            score -= sign * _dna._ISOLATED_PAWN_PENALTY;
                        else if ((c == 1) ? ((lowest[c, file - 1] > rank) && (lowest[c, file + 1] > rank)) : ((highest[c, file - 1] < rank) && (highest[c, file + 1] < rank)))
                            score -= sign * _dna._BACKWARDS_PAWN_PENALTY;
                        // Passed, for White: the highest enemy pawn on the three files stands no
                        // higher than this pawn, with -1 when a file is empty. For Black the
                        // lowest enemy pawn must be no lower, with 8 when empty.
                        bool passed = (c == 1) ? (Math.Max(highest[them, file - 1], Math.Max(highest[them, file], highest[them, file + 1])) <= rank)
                                               : (Math.Min(lowest[them, file - 1], Math.Min(lowest[them, file], lowest[them, file + 1])) >= rank);
                        if (endgame && passed)
                        {
                            // The bonus grows with the distance covered, and sharply near
                            // promotion. For relative 5, distance is 2 and the bonus is FACTOR*5/6
                            // + SPEED/4; for relative 6 it is FACTOR + SPEED.
                            int distance = Math.Max(1, 7 - relative);
                            score += sign * (_dna._ENDGAME_PAWN_FACTOR * relative / 6 + _dna._ENDGAME_PAWN_SPEED / (distance * distance));
                        }
                        break;
                    case FigureType.Rook:
                        // No own pawn on the rook's file: the file is open when no enemy pawn is
                        // there either, and semi-open otherwise.
                        if (pawns[c, file] == 0)
                            score += sign * ((pawns[them, file] == 0) ? _dna._ROOK_OPEN_FILE_BONUS : _dna._ROOK_SEMI_OPEN_FILE_BONUS);
                        if (relative == 6)
                            score += sign * _dna._ROOK_ON_SEVENTH_BONUS;
                        break;
                    case FigureType.King:
                        // Before the endgame, a king on its own rank on a wing has castled: its
                        // bonus, and the pawns before it.
                        if (!endgame && (relative == 0) && ((file <= 3) || (file >= 7)))
                        {
                            score += sign * ((file >= 7) ? _dna._KING_SIDE_CASTLE_BONUS : _dna._QUEEN_SIDE_CASTLE_BONUS);
                            for (int step = -1; step <= 1; step++)
                            {
                                // sign * 12 is one rank ahead for either colour, and the step from
                                // -1 to 1 covers the three files in front of the king.
                                Figure p = _board[f.Square + sign * 12 + step];
                                if ((p != null) && (p.Colour == f.Colour) && (p.Type == FigureType.Pawn))
                                    score += sign * _dna._KINGS_PAWN;
                            }
                        }
                        foreach (short step in KingSteps)
                            if ((_board[f.Square + step] != _edge) && (Attacker((short)(f.Square + step), (FigureColour)them, false) != 0))
                                score -= sign * _dna._KING_ATTACK_BONUS;
                        break;
                }
            }
            // Each pair bonus is given once per side, however many bishops or rooks there are
            // beyond two.
            if (bishops[1] > 1)
                score += _dna._TWO_BISHOPS;
            if (bishops[2] > 1)
                score -= _dna._TWO_BISHOPS;
            if (rooks[1] > 1)
                score += _dna._TWO_TOWERS;
            if (rooks[2] > 1)
                score -= _dna._TWO_TOWERS;
            int toMove = Side ? 1 : -1;
            score += toMove * _dna._ON_MOVE;
            if (InCheck())
                score -= toMove * _dna._IN_CHECK;
            if (_enPassant != 0)
                for (int step = -1; step <= 1; step += 2)
                {
                    // The square behind the en passant target, seen from the side to move, is
                    // where the double-stepped pawn stands. Its two neighbours are checked for own
                    // pawns able to capture. For example, White to move with target e6 (90) checks
                    // d5 (77) and f5 (79).
                    Figure p = _board[_enPassant - toMove * 12 + step];
                    if ((p != null) && (p.Colour == Colour(Side)) && (p.Type == FigureType.Pawn))
                        score += toMove * _dna._ENPASSANT_BONUS;
                }
            return score;
        }

        /// <summary>
        /// The side to move capturing on the square, least valuable attacker first: positive
        /// when it wins material, 0 when it cannot capture there.
        /// </summary>
        public static int See(short square)
        {
            Figure target = _board[square];
            // Only an enemy figure can be captured, so empty squares, padding and own figures give
            // 0.
            if ((target == null) || (target == _edge) || (target.Colour == Colour(Side)))
                return 0;
            short from = Attacker(square, Colour(Side), true);
            return (from == 0) ? 0 : Exchange(square, from);
        }

        /// <summary>
        /// The figure on from captures on square, then each side recaptures with its least
        /// valuable attacker while it pays.
        /// </summary>
        private static int Exchange(short square, short from)
        {
            // The gain list can hold up to 34 entries.
            int[] gain = new int[34];
            int depth = 0;
            List<Figure> removed = new List<Figure>();
            Figure attacker = _board[from];
            FigureColour side = attacker.Colour;
            // gain[0] is what the first capture wins, which is the size of the figure on the
            // square.
            gain[0] = (_board[square] == null) ? 0 : Math.Abs(_board[square].Value);
            while (true)
            {
                removed.Add(attacker);
                // The attacker is lifted from the board so that Attacker, scanning past empty
                // squares, finds the figures lined up behind it. The figure keeps its Square so it
                // can be put back.
                _board[attacker.Square] = null;
                side ^= FigureColour.Opposite;
                short next = Attacker(square, side, true);
                if (next == 0)
                    break;
                depth++;
                // Recapturing wins the previous attacker's size, minus what the other side had
                // gained so far.
                gain[depth] = Math.Abs(attacker.Value) - gain[depth - 1];
                attacker = _board[next];
            }
            // Every lifted figure is put back, so the board is unchanged when Exchange returns.
            foreach (Figure f in removed)
                _board[f.Square] = f;
            for (; depth > 0; depth--)
                gain[depth - 1] = -Math.Max(-gain[depth - 1], gain[depth]);
            return gain[0];
        }

        /// <summary>
        /// Oppening while the learning file or the book holds a move for the position; after that
        /// the material of both sides, kings left out, against the DNA's thresholds.
        /// </summary>
        public static void RecognisePhase(ref Move move)
        {
            // The move is not read; the phase comes from the position alone.
            RecognisePhase();
        }

        private static void RecognisePhase()
        {
            // The phase stays Oppening as long as a learned or book move exists. Only Setup sets
            // Oppening, so once left it does not come back.
            if ((Phase == GamePhase.Oppening) && (KnownMove(Legal()) != null))
                return;
            int material = 0;
            foreach (Figure f in Alive(_white, _black))
                if (f.Type != FigureType.King)
                    material += Math.Abs(f.Value);
            short[] thresholds = { _dna._LATE_ENDGAME_PHASE, _dna._ENDGAME_PHASE, _dna._LATE_MIDDLEGAME_PHASE, _dna._MIDDLEGAME_PHASE };
            GamePhase[] phases = { GamePhase.LateEndGame, GamePhase.Endgame, GamePhase.LateMiddlegame, GamePhase.Middlegame };
            Phase = GamePhase.Middlegame;
            // The loop runs from the Middlegame threshold down to the LateEndGame one, and every
            // threshold the material is at or under overwrites Phase. The last match, the lowest
            // index, wins. Material above every threshold keeps Middlegame.
            for (int index = thresholds.Length - 1; index >= 0; index--)
                if (material <= thresholds[index])
                    Phase = phases[index];
        }
        #endregion

        #region Private Methods
        private static short Square(int file, int rank)
        {
            // For example, file 4 and rank 1 give 4 + 2 + 12 * 3 = 42, which is e2.
            return (short)(file + 2 + 12 * (rank + 2));
        }

        private static int File(short square)
        {
            // Padding squares give files -2, -1, 8 or 9. Setup uses that to place _edge.
            return square % 12 - 2;
        }

        private static int Rank(short square)
        {
            // Padding squares give ranks outside 0 to 7, just as File does for files.
            return square / 12 - 2;
        }

        private static FigureColour Colour(bool white)
        {
            return white ? FigureColour.White : FigureColour.Black;
        }

        private static char Letter(Figure f)
        {
            char letter = FIGURE_LETTERS[(int)f.Type];
            return (f.Colour == FigureColour.White) ? char.ToUpper(letter) : letter;
        }

        private static short Value(FigureType type, FigureColour colour)
        {
            bool white = (colour == FigureColour.White);
            switch (type)
            {
                case FigureType.King: return white ? _dna._WHITE_KING : _dna._BLACK_KING;
                case FigureType.Queen: return white ? _dna._WHITE_QUEEN : _dna._BLACK_QUEEN;
                case FigureType.Rook: return white ? _dna._WHITE_ROOK : _dna._BLACK_ROOK;
                case FigureType.Bishop: return white ? _dna._WHITE_BISHOP : _dna._BLACK_BISHOP;
                case FigureType.Knight: return white ? _dna._WHITE_KNIGHT : _dna._BLACK_KNIGHT;
                case FigureType.Pawn: return white ? _dna._WHITE_PAWN : _dna._BLACK_PAWN;
            }
            // Unknown, or any other type, has no value.
            return 0;
        }

        private static long Random64(Quick random)
        {
            // Three draws are shifted by 33, 11 and 0 and XORed to spread them across the 64-bit
            // key.
            return ((long)random.Next() << 33) ^ ((long)random.Next() << 11) ^ random.Next();
        }

        private static short KingSquare(bool white)
        {
            // Relies on Setup putting each side's king in slot 1.
            return (white ? _white : _black).Figure[1].Square;
        }

        /// <summary>
        /// The figures on the board: a captured figure keeps its square, where another one stands.
        /// </summary>
        private static IEnumerable<Figure> Alive(params Figures[] sides)
        {
            foreach (Figures side in sides)
                for (int index = 1; index < side.Figure.Length; index++)
                    if (_board[side.Figure[index].Square] == side.Figure[index])
                        yield return side.Figure[index];
        }

        /// <summary>
        /// The learned move for the position, else the book's, when it is one of the moves.
        /// </summary>
        private static Move KnownMove(List<Move> moves)
        {
            // The learned move, picked by the memories with the DNA's random setting, comes first.
            // The book's move, keyed by the Zobrist key, is the fallback. A suggestion that
            // matches no legal move is ignored.
            return Find(moves, _memories.GetBestMove(Position, _dna._RANDOM)) ?? Find(moves, Openings.GetMove(ZobristKey));
        }

        private static Move Find(List<Move> moves, string text)
        {
            // The text must end with the move's notation, so text with a prefix before the move
            // still matches.
            return moves.Find(delegate(Move m) { return text.EndsWith(m.Anot, StringComparison.Ordinal); });
        }

        /// <summary>
        /// The FEN's position, or null when the text is no FEN. The castling, en passant and clock
        /// fields may be missing.
        /// </summary>
        private static Diagram Read(string fen)
        {
            string[] fields = (fen ?? string.Empty).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The placement field must have exactly 8 ranks, and text with no fields gives null.
            if ((fields.Length == 0) || (fields[0].Split('/').Length != 8))
                return null;
            Diagram d = new Diagram();
            string[] ranks = fields[0].Split('/');
            int[] kings = new int[3];
            int[] figures = new int[3];
            for (int rank = 0; rank < 8; rank++)
            {
                int file = 0;
                // FEN lists rank 8 first, so rank 0 reads the last segment.
                foreach (char c in ranks[7 - rank])
                {
                    int type = FIGURE_LETTERS.IndexOf(char.ToLower(c));
                    // A digit skips that many empty squares. A letter must be a piece letter and
                    // find room on the rank. Anything else, including 0 and 9, rejects the FEN.
                    if ((c >= '1') && (c <= '8'))
                        file += c - '0';
                    else if ((type > 0) && (file < 8))
                    {
                        short square = Square(file++, rank);
                        d.Types[square] = (FigureType)type;
                        d.Colours[square] = char.IsUpper(c) ? FigureColour.White : FigureColour.Black;
                        figures[(int)d.Colours[square]]++;
                        if (type == (int)FigureType.King)
                            kings[(int)d.Colours[square]]++;
                    }
                    else
                        return null;
                }
                // Each rank must add up to exactly 8 squares. Too few, or digits that run past the
                // end, reject it.
                if (file != 8)
                    return null;
            }
            // Exactly one king per colour and at most 17 figures per colour. Setup puts the king
            // in slot 1 and the others in the slots from 2 on.
            if ((kings[1] != 1) || (kings[2] != 1) || (figures[1] > 17) || (figures[2] > 17))
                return null;
            if ((fields.Length > 1) && (fields[1] != "w") && (fields[1] != "b"))
                return null;
            d.White = (fields.Length < 2) || (fields[1] == "w");
            if (fields.Length > 2)
                foreach (char c in fields[2])
                    switch (c)
                    {
                        case 'K': d.Castle.WhiteKingSide = true; break;
                        case 'Q': d.Castle.WhiteQueenSide = true; break;
                        case 'k': d.Castle.BlackKingSide = true; break;
                        case 'q': d.Castle.BlackQueenSide = true; break;
                        case '-': break;
                        default: return null;
                    }
            // The en passant square must parse and lie on rank index 5 when White is to move or 2
            // when Black is. For example, "e3" is accepted only with Black to move.
            if ((fields.Length > 3) && (fields[3] != "-"))
            {
                if (!Move.ParseDestination(fields[3]) || (Rank(Move.ParseFrom(fields[3])) != (d.White ? 5 : 2)))
                    return null;
                d.EnPassant = Move.ParseFrom(fields[3]);
            }
            if ((fields.Length > 4) && !Int32.TryParse(fields[4], out d.FiftyMovesRule))
                return null;
            if ((fields.Length > 5) && !Int32.TryParse(fields[5], out d.FullMove))
                return null;
            return d;
        }

        private static bool Setup(string fen)
        {
            Diagram d = Read(fen);
            if (d == null)
                return false;
            // Everything below runs only after Read succeeded, so a rejected FEN never leaves a
            // half-built position. Both sides get new Figures objects, and old Figure references
            // become stale.
            _white = new Figures(FigureColour.White);
            _black = new Figures(FigureColour.Black);
            // The king takes slot 1 of its side, the other figures the slots after it.
            int[] next = { 0, 2, 2 };
            for (short square = 0; square < 144; square++)
            {
                // Every square is rewritten: padding gets _edge, the board area null, and then any
                // figure from the Diagram.
                _board[square] = ((File(square) < 0) || (File(square) > 7) || (Rank(square) < 0) || (Rank(square) > 7)) ? _edge : null;
                if (d.Types[square] != FigureType.Unknown)
                {
                    int c = (int)d.Colours[square];
                    // next is indexed by colour. Each non-king figure takes the next free slot
                    // from 2 upward.
                    Figure f = ((c == 1) ? _white : _black).Figure[(d.Types[square] == FigureType.King) ? 1 : next[c]++];
                    f.Type = d.Types[square];
                    f.Square = square;
                    f.Value = Value(f.Type, f.Colour);
                    _board[square] = f;
                }
            }
            Side = d.White;
            // The Diagram's Castling object becomes the live one. Make copies it into the history
            // before Forfeit changes it.
            _castle = d.Castle;
            _enPassant = d.EnPassant;
            FiftyMovesRule = d.FiftyMovesRule;
            _fullMove = d.FullMove;
            HalfMoveClock = 0;
            // The history is cleared, so Unmake cannot step back past a Setup, and repetition
            // counting starts over.
            _history.Clear();
            ThreeFold = false;
            GameEnded = false;
            ZobristKey = Hash(d);
            // Oppening is set first so that RecognisePhase checks for a known move before falling
            // back to material.
            Phase = GamePhase.Oppening;
            RecognisePhase();
            return true;
        }

        private static long Hash(Diagram d)
        {
            // The key XORs the same parts that Make updates: the castling rights, each figure on
            // its square, the side when Black is to move, and the en passant square.
            long key = CastleHash(d.Castle);
            for (int square = 0; square < 144; square++)
                if (d.Types[square] != FigureType.Unknown)
                    key ^= _hashFigures[(int)d.Colours[square], (int)d.Types[square], square];
            if (!d.White)
                key ^= _hashSide;
            if (d.EnPassant != 0)
                key ^= _hashEnPassant[d.EnPassant];
            return key;
        }

        private static long CastleHash(Castling castle)
        {
            return (castle.WhiteKingSide ? _hashCastle[0] : 0) ^ (castle.WhiteQueenSide ? _hashCastle[1] : 0) ^
                   (castle.BlackKingSide ? _hashCastle[2] : 0) ^ (castle.BlackQueenSide ? _hashCastle[3] : 0);
        }

        private static long FigureHash(Figure f)
        {
            return _hashFigures[(int)f.Colour, (int)f.Type, f.Square];
        }

        /// <summary>
        /// The square of a figure of the given colour that attacks the square (the least valuable
        /// one when least is set), or 0 when none does.
        /// </summary>
        private static short Attacker(short square, FigureColour by, bool least)
        {
            short found = 0;
            int foundValue = int.MaxValue;
            // A pawn attacks diagonally forward, so it stands one rank behind the square.
            int behind = (by == FigureColour.White) ? -12 : 12;
            foreach (short step in KingSteps)
            {
                short at = square;
                int distance = 0;
                // The ray runs until the first non-null square. That is either a figure or _edge,
                // which always sits within two steps of the board.
                do
                {
                    at += step;
                    distance++;
                } while (_board[at] == null);
                Figure f = _board[at];
                // _edge is checked first because its Colour is not a real colour.
                if ((f == _edge) || (f.Colour != by))
                    continue;
                bool diagonal = (Array.IndexOf(BishopSteps, step) >= 0);
                // A queen hits along any ray, a rook along straight ones and a bishop along
                // diagonal ones. A king or pawn hits only from the next square, and the pawn only
                // from one rank behind, one file aside.
                bool hits = (f.Type == FigureType.Queen) || ((f.Type == FigureType.Rook) && !diagonal) || ((f.Type == FigureType.Bishop) && diagonal) ||
                            ((distance == 1) && ((f.Type == FigureType.King) || ((f.Type == FigureType.Pawn) && diagonal && (Math.Abs(step - behind) == 1))));
                // Without least the first hit is returned, so the result depends on the order of
                // KingSteps.
                if (hits && !least)
                    return at;
                if (hits && (Math.Abs(f.Value) < foundValue))
                {
                    found = at;
                    foundValue = Math.Abs(f.Value);
                }
            }
            foreach (short step in KnightSteps)
            {
                // Knights are looked up directly, without a ray. The two-square padding keeps
                // every jump inside the array.
                Figure f = _board[square + step];
                if ((f != null) && (f != _edge) && (f.Colour == by) && (f.Type == FigureType.Knight))
                {
                    if (!least)
                        return (short)(square + step);
                    if (Math.Abs(f.Value) < foundValue)
                    {
                        found = (short)(square + step);
                        foundValue = Math.Abs(f.Value);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// The move just made left the mover's king attacked.
        /// </summary>
        private static bool Exposed()
        {
            // Make has already flipped Side, so !Side is the side that just moved, and Side is the
            // attacker.
            return Attacker(KingSquare(!Side), Colour(Side), false) != 0;
        }

        private static List<Move> Legal()
        {
            List<Move> legal = new List<Move>();
            foreach (Move m in Pseudo(false))
            {
                // Each pseudo move is made, tested and undone, so the position is the same
                // afterwards.
                Make(m);
                if (!Exposed())
                    legal.Add(m);
                Unmake();
            }
            return legal;
        }

        private static long Perft(int depth)
        {
            if (depth < 1)
                return 1;
            List<Move> moves = Legal();
            // At depth 1 the legal moves are counted without making them.
            if (depth == 1)
                return moves.Count;
            long nodes = 0;
            foreach (Move m in moves)
            {
                Make(m);
                nodes += Perft(depth - 1);
                Unmake();
            }
            return nodes;
        }

        /// <summary>
        /// The moves of the side to move that follow the figures' paths, before the test that the
        /// own king is left safe; castling is tested here not to start from or pass through check.
        /// </summary>
        private static List<Move> Pseudo(bool capturesOnly)
        {
            List<Move> moves = new List<Move>(48);
            FigureColour us = Colour(Side);
            // Twelve squares is one rank, so forward is one rank toward the opponent.
            short forward = (short)(Side ? 12 : -12);
            foreach (Figure f in Alive(Side ? _white : _black))
            {
                short from = f.Square;
                switch (f.Type)
                {
                    case FigureType.Pawn:
                        short to = (short)(from + forward);
                        if (!capturesOnly && (_board[to] == null))
                        {
                            AddPawnMove(moves, from, to);
                            // A double step only from the starting rank (index 1 for White, 6 for
                            // Black) and only when both squares are empty. It never promotes, so
                            // it is added directly.
                            if ((Rank(from) == (Side ? 1 : 6)) && (_board[to + forward] == null))
                                moves.Add(new Move(from, (short)(to + forward)));
                        }
                        for (short side = -1; side <= 1; side += 2)
                        {
                            Figure target = _board[to + side];
                            // A diagonal step takes an enemy figure, or lands on the empty en
                            // passant square. Make then removes the pawn behind it.
                            if (((target != null) && (target != _edge) && (target.Colour != us)) || ((to + side == _enPassant) && (target == null)))
                                AddPawnMove(moves, from, (short)(to + side));
                        }
                        break;
                    case FigureType.Knight:
                        AddSteps(moves, from, KnightSteps, false, capturesOnly);
                        break;
                    case FigureType.Bishop:
                        AddSteps(moves, from, BishopSteps, true, capturesOnly);
                        break;
                    case FigureType.Rook:
                        AddSteps(moves, from, RookSteps, true, capturesOnly);
                        break;
                    case FigureType.Queen:
                        AddSteps(moves, from, KingSteps, true, capturesOnly);
                        break;
                    case FigureType.King:
                        AddSteps(moves, from, KingSteps, false, capturesOnly);
                        // 30 is e1 and 114 is e8.
                        short home = (short)(Side ? 30 : 114);
                        // Castling is refused while in check. Only the square the king crosses is
                        // tested for attack; the landing square is left to Exposed after Make.
                        if (!capturesOnly && (from == home) && !InCheck())
                        {
                            if ((Side ? _castle.WhiteKingSide : _castle.BlackKingSide) && (_board[home + 1] == null) && (_board[home + 2] == null) &&
                                IsOwnRook(home + 3) && (Attacker((short)(home + 1), Colour(!Side), false) == 0))
                                moves.Add(new Move(home, (short)(home + 2)));
                            // Queen side needs b, c and d empty, though the king only crosses d
                            // and lands on c.
                            if ((Side ? _castle.WhiteQueenSide : _castle.BlackQueenSide) && (_board[home - 1] == null) && (_board[home - 2] == null) &&
                                (_board[home - 3] == null) && IsOwnRook(home - 4) && (Attacker((short)(home - 1), Colour(!Side), false) == 0))
                                moves.Add(new Move(home, (short)(home - 2)));
                        }
                        break;
                }
            }
            return moves;
        }

        private static bool IsOwnRook(int square)
        {
            Figure f = _board[square];
            return (f != null) && (f.Colour == Colour(Side)) && (f.Type == FigureType.Rook);
        }

        private static void AddPawnMove(List<Move> moves, short from, short to)
        {
            // A move onto the last rank on either side adds four moves, one per Promotions entry.
            // Only pawns reach it moving forward, so rank 0 is only ever reached by Black.
            if ((Rank(to) == 0) || (Rank(to) == 7))
                foreach (FigureType promotion in Promotions)
                    moves.Add(new Move(from, to, 0, promotion));
            else
                moves.Add(new Move(from, to));
        }

        private static void AddSteps(List<Move> moves, short from, short[] steps, bool slide, bool capturesOnly)
        {
            FigureColour us = _board[from].Colour;
            foreach (short step in steps)
            {
                short to = from;
                while (true)
                {
                    to += step;
                    Figure target = _board[to];
                    // _edge ends the ray. An empty square is added unless only captures are
                    // wanted, and a figure ends the ray after an enemy one is added as a capture.
                    if (target == _edge)
                        break;
                    if (target == null)
                    {
                        if (!capturesOnly)
                            moves.Add(new Move(from, to));
                    }
                    else
                    {
                        if (target.Colour != us)
                            moves.Add(new Move(from, to));
                        break;
                    }
                    // Knights and kings take a single step along each direction.
                    if (!slide)
                        break;
                }
            }
        }

        /// <summary>
        /// The position's key appears times times or more among the positions before it since the
        /// last capture or pawn move.
        /// </summary>
        private static bool Repeated(int times)
        {
            int count = 0;
            // Only the last FiftyMovesRule entries are checked, because positions before a capture
            // or pawn move cannot come back. HashBefore of each entry is the key of the position
            // before that move. For example, after Nf3 Nf6 Ng1 Ng8 the counter is 4, and the entry
            // for Nf3 holds the current key.
            for (int index = _history.Count - 1; (index >= 0) && (index >= _history.Count - FiftyMovesRule); index--)
                if (_history[index].HashBefore == ZobristKey)
                    count++;
            return count >= times;
        }

        /// <summary>
        /// Castling rights are lost when the king or a rook leaves its square, or a rook is taken
        /// there.
        /// </summary>
        private static void Forfeit(short square)
        {
            switch (square)
            {
                // The home squares: e1 = 30, a1 = 26, h1 = 33, e8 = 114, a8 = 110 and h8 = 117.
                // Make calls this with both From and To, so moving from a corner and being
                // captured on it both cost the right.
                case 30: _castle.WhiteKingSide = false; _castle.WhiteQueenSide = false; break;
                case 26: _castle.WhiteQueenSide = false; break;
                case 33: _castle.WhiteKingSide = false; break;
                case 114: _castle.BlackKingSide = false; _castle.BlackQueenSide = false; break;
                case 110: _castle.BlackQueenSide = false; break;
                case 117: _castle.BlackKingSide = false; break;
            }
        }

        private static void Make(Move m)
        {
            MovesHistory h = new MovesHistory();
            h.Move = m;
            // A copy, because Forfeit below changes _castle in place, and Unmake needs the rights
            // as they were.
            h.Castle = new Castling(_castle.WhiteKingSide, _castle.WhiteQueenSide, _castle.BlackKingSide, _castle.BlackQueenSide);
            h.EnPassant = _enPassant;
            h.FiftyMovesRule = (short)FiftyMovesRule;
            h.HashBefore = ZobristKey;
            short forward = (short)(Side ? 12 : -12);
            Figure f = _board[m.From];
            bool pawn = (f.Type == FigureType.Pawn);
            // An en passant capture takes the pawn one rank behind To, not the figure on To, which
            // is empty.
            Figure captured = (pawn && (m.To == _enPassant)) ? _board[m.To - forward] : _board[m.To];
            h.To = captured;
            long key = ZobristKey;
            // The captured figure is removed by its own square, which differs from To for en
            // passant. It keeps that Square so Unmake can put it back there.
            if (captured != null)
            {
                _board[captured.Square] = null;
                key ^= FigureHash(captured);
            }
            // The mover's key is XORed out at From. After promotion and the square change, it is
            // XORed in with its new type at To.
            key ^= FigureHash(f);
            _board[m.From] = null;
            if (m.Promotion != FigureType.Unknown)
            {
                f.Type = m.Promotion;
                f.Value = Value(f.Type, f.Colour);
            }
            f.Square = m.To;
            _board[m.To] = f;
            key ^= FigureHash(f);
            // A king moving two files is castling. The rook from h (+3) or a (-4) goes to the
            // square the king crossed. For example, e1 to g1 (30 to 32) moves the rook from 33 to
            // 31.
            if ((f.Type == FigureType.King) && (Math.Abs(m.To - m.From) == 2))
            {
                Figure rook = _board[(m.To > m.From) ? m.From + 3 : m.From - 4];
                key ^= FigureHash(rook);
                _board[rook.Square] = null;
                rook.Square = (short)((m.From + m.To) / 2);
                _board[rook.Square] = rook;
                key ^= FigureHash(rook);
            }
            // The old rights are XORed out and the new ones in, so the key matches Hash whatever
            // Forfeit cleared.
            key ^= CastleHash(_castle);
            Forfeit(m.From);
            Forfeit(m.To);
            key ^= CastleHash(_castle);
            if (_enPassant != 0)
                key ^= _hashEnPassant[_enPassant];
            // A pawn moving 24 squares, two ranks, sets the en passant target to the square it
            // passed over. Any other move clears it.
            _enPassant = (short)((pawn && (Math.Abs(m.To - m.From) == 24)) ? m.From + forward : 0);
            if (_enPassant != 0)
                key ^= _hashEnPassant[_enPassant];
            FiftyMovesRule = (pawn || (captured != null)) ? 0 : FiftyMovesRule + 1;
            // The full move number goes up after Black's move.
            if (!Side)
                _fullMove++;
            Side = !Side;
            key ^= _hashSide;
            HalfMoveClock++;
            ZobristKey = key;
            h.HashAfter = key;
            _history.Add(h);
        }

        private static void Unmake()
        {
            if (_history.Count == 0)
                return;
            MovesHistory h = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            Move m = h.Move;
            Figure f = _board[m.To];
            // Flipping first makes Side the mover again, and !Side then means Black moved, so the
            // full move number goes back down.
            Side = !Side;
            if (!Side)
                _fullMove--;
            HalfMoveClock--;
            if (m.Promotion != FigureType.Unknown)
            {
                // A promoted figure is the same object as the pawn, so it just becomes a pawn
                // again.
                f.Type = FigureType.Pawn;
                f.Value = Value(f.Type, f.Colour);
            }
            // To is cleared before the mover goes back, and the captured figure is restored
            // afterwards. For en passant the captured pawn returns to its own square, and To stays
            // empty.
            _board[m.To] = null;
            _board[m.From] = f;
            f.Square = m.From;
            if ((f.Type == FigureType.King) && (Math.Abs(m.To - m.From) == 2))
            {
                Figure rook = _board[(m.From + m.To) / 2];
                _board[rook.Square] = null;
                // The rook returns from the square between From and To to its corner, +3 or -4
                // from the king's home.
                rook.Square = (short)((m.To > m.From) ? m.From + 3 : m.From - 4);
                _board[rook.Square] = rook;
            }
            if (h.To != null)
                _board[h.To.Square] = h.To;
            // The snapshots replace the current state outright, and the key is restored from
            // HashBefore instead of being recomputed.
            _castle = h.Castle;
            _enPassant = h.EnPassant;
            FiftyMovesRule = h.FiftyMovesRule;
            ZobristKey = h.HashBefore;
        }
        #endregion
    }
}
