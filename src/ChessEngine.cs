/*
 * Drives the engine from text commands. PerformAction wraps each input line in an
 * XBoardProtocolCommand, switches on its type and acts on the shared Board, printing replies to
 * standard output and returning only error text for the caller to echo. After a legal user move,
 * Thinking searches for the reply, plays and announces it with a "move" line, and prints the
 * result once the side to move has no moves left. The board field is static and each constructor
 * call replaces it, so every engine instance uses the last Board built. Quit clears Active, which
 * ends Program's read loop.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace X3
{
    class ChessEngine
    {
        #region Class members
        protected const string Name = "Excelsior";
        #endregion
        #region Private variables
        private XBoardProtocolCommand _XBoardCommand = null;
        private static Board _chessBoard;
        private bool _active;
        private bool _learnMode;
        private bool _cleanUp;
        Settings _settings = null;

        #endregion 
        #region Public variables and properties
        public bool CleanUp
        {
            get { return _cleanUp; }
            set { _cleanUp = value; }
        }
        public bool LearnMode
        {
            get { return _learnMode; }
            set { _learnMode = value; }
        }
        public bool Active
        {
            get { return _active; }
        }
        /// <summary>
        /// Forwards to the static Board.Position, so it reads or sets the position without an
        /// engine instance.
        /// </summary>
        public static string ForsythEdwardsNotation
        {
            get { return Board.Position; }
            set { Board.Position = value; }
        }
        #endregion
        #region Public methods
        private Status ParseFEN(string FEN)
        {
            return Status.Failure;
        }

        /// <summary>
        /// Keeps the same Settings object Program holds, so Setboard's write to "FEN" lands in the
        /// table that Program later saves.
        /// </summary>
        public ChessEngine(ref Settings settings)
        {
            _settings = settings;
            _chessBoard = new Board(ref settings);
            _active = true;
            _learnMode = false;
        }
        /// <summary>
        /// Does nothing unless Board.Thinking was switched on by the Thinking command. A position
        /// with exactly one legal move is played without calling the search.
        /// </summary>
        public void Thinking()
        {
            if (_chessBoard.Thinking)
            {
                List<Move> myMoves = _chessBoard.Generator();
                if (myMoves.Count > 0)
                {
                    Move ComputerMove;
                    if (myMoves.Count == 1)
                        ComputerMove = myMoves[0];
                    else
                        ComputerMove = _chessBoard.ComputerMove();
                    Console.Out.WriteLine("move " + Move.Description(ComputerMove));
                    _chessBoard.MakeUserMove(ComputerMove);
                    myMoves.Clear();
                    Board.Print(ComputerMove, true);
                    Board.RecognisePhase(ref ComputerMove);
                    // Moves are generated again for the opponent; an empty list ends the game, and
                    // PrintResult then tells mate from stalemate.
                    myMoves = _chessBoard.Generator();
                    if (myMoves.Count == 0)
                        Board.GameEnded = true;
                    if (Board.GameEnded)
                    {
                        PrintResult();
                    }
                }
                else
                {
                    // The side to move had no legal moves before playing, so only the result is
                    // printed.
                    PrintResult();
                }
            }
        }
        /// <summary>
        /// Handled commands return an empty string; only Noop, Error and Unknown return text, which
        /// Program writes out as is.
        /// </summary>
        public string PerformAction(string command)
        {
            _XBoardCommand = new XBoardProtocolCommand(command);
            switch (_XBoardCommand.Type)
            {
                case XBoardProtocolCommandType.Result:
                    _chessBoard.ResetGame();
                    break;
                case XBoardProtocolCommandType.See:
                    Console.Out.WriteLine(Board.See(Int16.Parse(_XBoardCommand.FirstParameter)));
                    break;
                case XBoardProtocolCommandType.Remove:
                    // Takes back both sides' last moves, and does nothing when Board.HalfMoveClock
                    // is below 2.
                    if (Board.HalfMoveClock >= 2)
                    {
                        _chessBoard.UnmakeMove();
                        _chessBoard.UnmakeMove();
                    }
                    break;
                // Reads bookl.txt twice: once to count lines for the progress display, then again
                // to write one book line per move line to x3-book.txt.
                case XBoardProtocolCommandType.Convert:
                    TextReader reader = null;
                    TextWriter writer = null;
                    try
                    {
                        reader = new StreamReader("bookl.txt");
                        writer = new StreamWriter("x3-book.txt");

                        int count = 0;
                        int total = 0;
                        int curr = 0;
                        int max = 0;
                        string text = null;
                        long key = 0;
                        // The line count is halved on the assumption that each FEN line is
                        // followed by one move line. For example, 400 lines give a total of 200,
                        // so at count 50 the progress shows 25 %.
                        while ((text = reader.ReadLine()) != null)
                            total++;
                        reader.Close();
                        total = total / 2;
                        reader = new StreamReader("bookl.txt");
                        while ((text = reader.ReadLine()) != null)
                        {
                            // A '/' after the first character marks a FEN line; its hash stays in
                            // key for the move line that follows.
                            if (text.IndexOf('/') > 0)
                            {
                                key = Board.CalculateHash(text);
                            }
                            else
                            {
                                // Move lines must contain '{' after the first character and be
                                // longer than three characters; other lines are skipped.
                                if ((text.IndexOf('{') > 0) && (text.Length > 3))
                                {
                                    string[] arr = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    string str = string.Empty;
                                    // max restarts for each move line, so ordering compares counts
                                    // within one position only.
                                    max = 0;
                                    foreach (string s in arr)
                                    {

                                        // The count is taken from the brace onward with braces
                                        // turned into spaces, e.g. "e2e4{5}" becomes " 5 ", which
                                        // Int32.Parse reads as 5. A token without '{' throws and
                                        // ends the conversion through the catch.
                                        curr = Int32.Parse(s.Substring(s.IndexOf('{')).Replace('{', ' ').Replace('}', ' '));
                                        // Only the first four characters of each token are kept. A
                                        // count at or above the current max goes to the front, and
                                        // others are appended. For example, "e2e4{5} d2d4{3} g1f3{7}"
                                        // produces ,"<key>.g1f3.e2e4.d2d4", the key in the unsigned
                                        // form that Openings.GetMove compares.
                                        if (curr < max)
                                            str += s.Substring(0, 4) + ".";
                                        else
                                        {
                                            str = s.Substring(0, 4) + "." + str;
                                            max = curr;
                                        }

                                    }
                                    // The last character of str, always a trailing '.', is
                                    // dropped. The unchecked cast prints a negative key as a large
                                    // unsigned number, e.g. -1 as 18446744073709551615.
                                    writer.WriteLine(",\"" + unchecked((ulong)key) + "." + str.Substring(0, str.Length - 1) + "\"");
                                    count++;
                                    if (count % 10 == 0)
                                    {
                                        // Progress is printed every tenth written entry.
                                        Console.WriteLine("Progress = {0} % ({1}/{2})", (double)100 * count / total, count, total);
                                    }
                                }
                            }
                        }
                        reader.Close();
                        writer.Close();
                    }
                    catch (Exception ex)
                    {
                        // A missing or malformed bookl.txt ends the conversion, not the program.
                        Console.WriteLine(this.ToString() + ": " + ex.Message);
                        if (reader != null) reader.Close();
                        if (writer != null) writer.Close();
                    }
                    break;
                case XBoardProtocolCommandType.GenHash:
                    _chessBoard.GenerateRandomNumbers();
                    break;

                case XBoardProtocolCommandType.Hash:
                    // Prints the key computed from the position string next to the one maintained
                    // move by move, so a mismatch between them shows at once.
                    Console.Out.WriteLine("setboard    = " + Board.CalculateHash(Board.Position));
                    Console.Out.WriteLine("incremental = " + Board.ZobristKey);
                    break;
                case XBoardProtocolCommandType.Time:
                    int val;
                    // A missing or non-numeric parameter falls back to 30000; Otim below does the
                    // same.
                    if (!Int32.TryParse(_XBoardCommand.FirstParameter, out val)) val = 30000;
                    _chessBoard.TimeLeft = val;
                    break;
                case XBoardProtocolCommandType.Otim:
                    int otim;
                    if (!Int32.TryParse(_XBoardCommand.FirstParameter, out otim)) otim = 30000;
                    _chessBoard.OpponentTime = otim;
                    break;
                case XBoardProtocolCommandType.Go:
                    // Go acts only while the engine plays White. During the opening phase the
                    // chosen move goes through MakeUserMove, later through MakeMove.
                    if (_chessBoard.PlayWhite)
                    {
                        Move ComputerMove = _chessBoard.ComputerMove();
                        if (ComputerMove != null)
                        {
                            Console.Out.WriteLine("move " + Move.Description(ComputerMove));
                            if (Board.Phase == GamePhase.Oppening)
                                _chessBoard.MakeUserMove(ComputerMove);
                            else
                            _chessBoard.MakeMove(ComputerMove);
                        }
                    }
                    break;
                case XBoardProtocolCommandType.White:
                    _chessBoard.PlayWhite = true;
                    break;
                case XBoardProtocolCommandType.Black:
                    _chessBoard.PlayWhite = false;
                    break;
                case XBoardProtocolCommandType.Xboard:
                    // These lines announce protocol features: setboard=1 lets the interface send
                    // positions with setboard, and sigint=0 and sigterm=0 ask it not to send those
                    // signals.
                    Console.Out.WriteLine("feature setboard=1");
                    Console.Out.WriteLine("feature sigint=0");
                    Console.Out.WriteLine("feature sigterm=0");
                    Console.Out.WriteLine("feature myname=\"Excelsior 3.21\"");
                    Console.Out.WriteLine("feature done=1");
                    // Once set, the Move case no longer resets TimeLeft after each user move.
                    Board.Xboard = true;
                    break;
                case XBoardProtocolCommandType.Thinking:
                    // The comparison ignores case; any parameter other than "on" turns thinking
                    // off.
                    _chessBoard.Thinking = (_XBoardCommand.FirstParameter.ToLower() == "on");
                    break;
                case XBoardProtocolCommandType.Move:
                    Move userMove = new Move(_XBoardCommand.FirstParameter);
                    // Legality is judged by matching only From and To against the generated moves.
                    if (_chessBoard.Generator().Exists(delegate(Move move) { return ((move.From == userMove.From) && (move.To == userMove.To)); }))
                    {
                        _chessBoard.MakeUserMove(userMove);
                        if (!Board.Xboard)
                            _chessBoard.TimeLeft = 90000;
                        Board.RecognisePhase(ref userMove);
                        if (Board.GameEnded)
                            PrintResult();
                        else
                        {
                            // The engine replies here only when thinking is on.
                            Thinking();
                        }
                    }
                    else
                    {
                        // A rejected move leaves the board unchanged; it is printed with the move,
                        // then "Illegal move".
                        Board.Print(userMove, false);
                        Console.Out.WriteLine("Illegal move");
                    }
                    break;
                case XBoardProtocolCommandType.Umove:
                    _chessBoard.UnmakeMove();
                    break;
                case XBoardProtocolCommandType.Moves:
                    _chessBoard.TestMoves();
                    break;
                case XBoardProtocolCommandType.Print:
                    Board.Print();
                    break;
                case XBoardProtocolCommandType.Setboard:
                    // The FEN is stored in settings before Init, so Program's final Install writes
                    // this position back to the registry.
                    _settings["FEN"]=_XBoardCommand.FirstParameter;
                    _chessBoard.Init(_XBoardCommand.FirstParameter);
                    break;

                case XBoardProtocolCommandType.Noop:
                    // Noop, Error and Unknown return their text instead of printing it.
                    return ("No operation.\n");

                case XBoardProtocolCommandType.Error:
                    return ("Wrong parameter(s).\n");

                case XBoardProtocolCommandType.Unknown:
                    return ("Error (unknown command): " + command + "\n");

                case XBoardProtocolCommandType.Perft:
                    // Perft prints the starting position before the count so the output shows what
                    // was tested.
                    Console.WriteLine(Board.Position);
                    _chessBoard.TestPerft(short.Parse(_XBoardCommand.FirstParameter), true); 
                    break;
                case XBoardProtocolCommandType.Quit:
                    // Clearing Active ends Program's do-while loop after this command.
                    _active = false;
                    break;
                case XBoardProtocolCommandType.Test:
                    _chessBoard.Test();
                    break;
                case XBoardProtocolCommandType.New:
                    _chessBoard.ResetGame();
                    break;
                case XBoardProtocolCommandType.Undo:
                    _chessBoard.UnmakeMove();
                    break;
                case XBoardProtocolCommandType.Speed:
                    _chessBoard.SpeedTest(short.Parse(_XBoardCommand.FirstParameter));
                    break;
                case XBoardProtocolCommandType.Evaluate:
                    Console.WriteLine("Eval = {0}", _chessBoard.Evaluate());
                    Console.WriteLine("Phase = {0}", Board.Phase);
                    break;
            }

            return String.Empty;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Checks run in a fixed order: repetition, then fifty-move count, then stalemate when not
        /// in check, and otherwise checkmate.
        /// </summary>
        private void PrintResult()
        {
            string result;
            if (Board.ThreeFold)
                result = " 1/2-1/2 {Draw by repetition}";
            else
                if (Board.FiftyMovesRule == 100)
                   result = "1/2-1/2 {Draw by fifty moves rule}";
                else
                    if (!Board.InCheck())
                       result = "1/2-1/2 {Stalemate}";
                    else
                        if (Board.Side)
                           result = "0-1 {Black mates}";
                        else
                           result = "1-0 {White mates}";
            Console.Out.WriteLine(result);
        }

        public void Info( string V)
        {
            Console.Out.WriteLine(Name + ' ' +  V + " Copyright (c) 2007-2008 by Nortario");
        }
        public void Print()
        {
            Board.Print();
        }
        public void Test()
        {
            _chessBoard.Test();
        }
        #endregion

        #region Private functions
        private XBoardProtocolCommandType Parse(string command)
        {
            return XBoardProtocolCommandType.Noop;
        }

        #endregion
    }
}
