/*
 * Parses text lines of the XBoard engine protocol and keeps protocol settings. XBoardProtocolState
 * is a plain holder of feature flags, the engine name, the variants and counters, with defaults
 * set in its constructor. XBoardProtocolCommand takes one raw line, classifies it as an
 * XBoardProtocolCommandType by keyword, and stores parameter strings alongside the unchanged Text.
 * It dispatches on the number of space-separated words, and every keyword test is a substring
 * match, so the order of the checks decides which type wins.
 */
using System;

namespace X3
{
    /// <summary>
    /// Each property reads or writes its backing field without any validation.
    /// </summary>
    class XBoardProtocolState
    {
        //features
        private bool _ping;
        private bool _setboard;
        private bool _playother;
        private bool _san;
        private bool _usermove;
        private bool _time;
        private bool _draw;
        private bool _sigint;
        private bool _sigterm;
        private bool _reuse;
        private bool _analyze;
        private string _myname;
        private string _variants;
        private bool _colours;
        private bool _ics;
        private bool _name;
        private bool _pause;

        private int _done;
        private bool _active;

        /// <summary>
        /// Not assigned in the constructor, so it starts at the int default of 0.
        /// </summary>
        private int _otim;

        public XBoardProtocolState()
        {
            _ping = false;
            _setboard = false;
            _playother = false;
            _san = false;
            _usermove = false;
            _time = true;
            _draw = true;
            _sigint = false;
            _sigterm = false;
            _reuse = true;
            _analyze = false;
            _myname = "X3";
            _variants = "normal";
            _colours = true;
            _ics = false;
            _name = false;
            _pause = false;

            _done = 0;
            _active = false;
        }

        public bool Ping { get { return _ping; } set { _ping = value; } }
        public bool Setboard { get { return _setboard; } set { _setboard = value; } }
        public bool Playother { get { return _playother; } set { _playother = value; } }
        public bool San { get { return _san; } set { _san = value; } }
        public bool Usermove { get { return _usermove; } set { _usermove = value; } }
        public bool Time { get { return _time; } set { _time = value; } }
        public bool Draw { get { return _draw; } set { _draw = value; } }
        public bool Sigint { get { return _sigint; } set { _sigint = value; } }
        public bool Sigterm { get { return _sigterm; } set { _sigterm = value; } }
        public bool Reuse { get { return _reuse; } set { _reuse = value; } }
        public bool Analyze { get { return _analyze; } set { _analyze = value; } }
        public string Myname { get { return _myname; } set { _myname = value; } }
        public string Variants { get { return _variants; } set { _variants = value; } }
        public bool Colours { get { return _colours; } set { _colours = value; } }
        public bool Ics { get { return _ics; } set { _ics = value; } }
        public bool Name { get { return _name; } set { _name = value; } }
        public bool Pause { get { return _pause; } set { _pause = value; } }

        public int Done { get { return _done; } set { _done = value; } }
        public int Otim { get { return _otim; } set { _otim = value; } }
        public bool Active { get { return _active; } set { _active = value; } }


    }

    /// <summary>
    /// One parsed protocol line: Type records what was recognised, and FirstParameter usually holds
    /// the argument text.
    /// </summary>
    class XBoardProtocolCommand
    {
        /// <summary>
        /// Keywords are matched as substrings of lowercased words; print, new, quit, thinking and
        /// setboard also accept their first letter alone.
        /// </summary>
        private const string KeyWordUndo = "undo";
        private const string KeyWordGenHash = "gh";
        private const string KeyWordHash = "hash";
        private const string KeyWordXboard = "xboard";
        private const string KeyWordRejected = "rejected";
        private const string KeyWordNew = "new";
        private const string KeyWordQuit = "quit";
        private const string KeyWordRandom = "random";
        private const string KeyWordForce = "force";
        private const string KeyWordPost = "post";
        private const string KeyWordHard = "hard";
        private const string KeyWordEasy = "easy";
        private const string KeyWordComputer = "computer";
        private const string KeyWordGo = "go";
        private const string KeyWordWhite = "white";
        private const string KeyWordBlack = "black";
        private const string KeyWordDraw = "draw";
        private const string KeyWordPrint = "print";
        private const string KeyWordMoves = "moves";
        private const string KeyWordTest = "test";
        private const string KeyWordConvert = "convert";
        private const string KeyWordEvaluate = "eval";
        private const string KeyWordRemove = "remove";
        private const string KeyWordPerft = "perft";
        private const string KeyWordSpeed = "speed";
        private const string KeyWordThinking = "thinking";
        private const string KeyWordSee = "see";


        private const string KeyWordAccepted = "accepted";
        private const string KeyWordFeature = "feature";
        private const string KeyWordSetboard = "setboard";
        private const string KeyWordProtover = "protover";
        private const string KeyWordTime = "time";
        private const string KeyWordOtim = "otim";
        private const string KeyWordMove = "move";
        private const string KeyWordUMove = "umove";
        private const string KeyWordResult = "result";
        private const string KeyWordLevel = "level";

        private string _text;
        private string _firstParameter;
        private string _secondParameter;
        private string _thirdParameter;
        private XBoardProtocolCommandType _commandType;

        public string FirstParameter
        {
            get
            {
                return _firstParameter;
            }
            set { _firstParameter = value; }
        }

        public string SecondParameter
        {
            get
            {
                return _secondParameter;
            }
            set
            {
                _secondParameter = value;
            }
        }

        public string ThirdParameter
        {
            get { return _thirdParameter; }
            set { _thirdParameter = value; }
        }
        public XBoardProtocolCommandType Type
        {
            get
            {
                return _commandType;
            }
            set
            {
                _commandType = value;
            }
        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }


        public XBoardProtocolCommand()
        {
            Type = XBoardProtocolCommandType.Noop;
            FirstParameter = String.Empty;
            SecondParameter = String.Empty;
            ThirdParameter = String.Empty;
            Text = String.Empty;
        }

        /// <summary>
        /// Parameters are reset to empty before parsing because each Parse overload assigns only
        /// the parameters it uses.
        /// </summary>
        public XBoardProtocolCommand(string command)
        {
            FirstParameter = String.Empty;
            SecondParameter = String.Empty;
            ThirdParameter = String.Empty;
            Text = command;
            Type = ParseCommand(command);
        }

        /// <summary>
        /// Null or empty input gives Noop. The trimmed, lowercased copy is used only for keyword
        /// matching; parameters cut with Substring come from the original command, so a FEN or
        /// other argument keeps its case.
        /// </summary>
        private XBoardProtocolCommandType ParseCommand(string command)
        {
            if (string.IsNullOrEmpty(command)) return XBoardProtocolCommandType.Noop;

            string c = command.Trim();
            c = c.ToLower();

            string[] words = c.Split(' ');
            // Any line whose original text contains "result" and has more than one word passes
            // only its second word as the parameter: "result 1-0 {White mates}" gives Result with
            // FirstParameter "1-0". This test runs on the unlowered text, so it is case-sensitive.
            if ((command.IndexOf(KeyWordResult) != -1) && (words.Length > 1))
                return Parse(words[0], words[1]);

            // Two words and five or more both pass everything after the first space as one
            // parameter, which keeps a multi-field argument such as "setboard <FEN>" whole. Three
            // words always end as Unknown, and four words are recognised only as level.
            switch (words.Length)
            {
                case 1:
                    return Parse(words[0]);
                case 2:
                    return Parse(words[0], command.Substring(command.IndexOf(' ') + 1));
                case 3:
                    return Parse(words[0], words[1], words[2]);
                case 4:
                    return Parse(words[0], words[1], words[2], words[3]);
                default:
                    return Parse(words[0], command.Substring(command.IndexOf(' ') + 1));
            }
        }

        /// <summary>
        /// Returns the type of the first keyword found, in the order listed, so a word that
        /// contains a keyword maps to it: "evaluate" contains "eval" and becomes Evaluate.
        /// </summary>
        private XBoardProtocolCommandType Parse(string command)
        {
            if (command.IndexOf(KeyWordRemove) != -1)
                return XBoardProtocolCommandType.Remove;
            if (command.IndexOf(KeyWordEvaluate) != -1)
                return XBoardProtocolCommandType.Evaluate;
            if (command.IndexOf(KeyWordConvert) != -1)
                return XBoardProtocolCommandType.Convert;
            if (command.IndexOf(KeyWordUndo) != -1)
                return XBoardProtocolCommandType.Undo;
            if (command.IndexOf(KeyWordHash) != -1)
                return XBoardProtocolCommandType.Hash;
            if (command.IndexOf(KeyWordGenHash) != -1)
                return XBoardProtocolCommandType.GenHash;
            if (command.IndexOf(KeyWordForce) != -1)
                return XBoardProtocolCommandType.Force;
            if (command.IndexOf(KeyWordRandom) != -1)
                return XBoardProtocolCommandType.Random;
            if (command.IndexOf(KeyWordPost) != -1)
                return XBoardProtocolCommandType.Post;
            if (command.IndexOf(KeyWordHard) != -1)
                return XBoardProtocolCommandType.Hard;
            if (command.IndexOf(KeyWordEasy) != -1)
                return XBoardProtocolCommandType.Easy;
            if (command.IndexOf(KeyWordComputer) != -1)
                return XBoardProtocolCommandType.Computer;
            // A bare "speed" or "perft" gets a default depth of "1" in FirstParameter.
            if (command.IndexOf(KeyWordSpeed) != -1)
            {
                FirstParameter = "1";
                return XBoardProtocolCommandType.Speed;
            }
            if (command.IndexOf(KeyWordPerft) != -1)
            {
                FirstParameter = "1";
                return XBoardProtocolCommandType.Perft;
            }
            // The single letters "p", "n" and "q" act as short forms of print, new and quit.
            if ((command.IndexOf(KeyWordPrint) != -1) || (command.ToLower() == KeyWordPrint.Substring(0, 1).ToLower()))
                return XBoardProtocolCommandType.Print;

            if (command.IndexOf(KeyWordBlack) != -1)
                return XBoardProtocolCommandType.Black;
            if (command.IndexOf(KeyWordGo) != -1)
                return XBoardProtocolCommandType.Go;
            if (command.IndexOf(KeyWordWhite) != -1)
                return XBoardProtocolCommandType.White;
            if ((command.IndexOf(KeyWordNew) != -1) || (command.ToLower() == KeyWordNew.Substring(0, 1).ToLower()))
                return XBoardProtocolCommandType.New;
            if (command.IndexOf(KeyWordXboard) != -1)
                return XBoardProtocolCommandType.Xboard;
            if ((command.IndexOf(KeyWordQuit) != -1) || (command.ToLower() == KeyWordQuit.Substring(0, 1).ToLower()))
                return XBoardProtocolCommandType.Quit;
            if (command.IndexOf(KeyWordMoves) != -1)
                return XBoardProtocolCommandType.Moves;
            if (command.IndexOf(KeyWordTest) != -1)
                return XBoardProtocolCommandType.Test;
            // Reached only when no keyword matched. A coordinate word such as "e2e4" becomes Move,
            // and the word itself is the parameter; it comes from the lowercased line, which suits
            // ParseMove's lowercase-only squares.
            if (Move.ParseMove(command))
            {
                FirstParameter = command;
                return XBoardProtocolCommandType.Move;
            }

            return XBoardProtocolCommandType.Unknown;
        }

        /// <summary>
        /// FirstParameter is set before any check, so Unknown and Error results still carry the
        /// argument text.
        /// </summary>
        private XBoardProtocolCommandType Parse(string command, string parameter)
        {
            FirstParameter = parameter;

            if (command.IndexOf(KeyWordResult) != -1)
                return XBoardProtocolCommandType.Result;
            // "t" alone also counts as thinking.
            if ((command.IndexOf(KeyWordThinking) != -1) || (command.ToLower() == KeyWordThinking.Substring(0, 1).ToLower()))
                return XBoardProtocolCommandType.Thinking;

            if (command.IndexOf(KeyWordProtover) != -1)
                return XBoardProtocolCommandType.Protover;
            // For example, "time 300" gives Time with FirstParameter "300".
            if (command.IndexOf(KeyWordTime) != -1)
                return XBoardProtocolCommandType.Time;
            if (command.IndexOf(KeyWordOtim) != -1)
                return XBoardProtocolCommandType.Otim;
            if (command.IndexOf(KeyWordAccepted) != -1)
                return XBoardProtocolCommandType.Accepted;
            if (command.IndexOf(KeyWordSpeed) != -1)
            {
                short d;
                // Like perft, the depth must fit in Int16.
                if (Int16.TryParse(parameter, out d))
                    return XBoardProtocolCommandType.Speed;
                return XBoardProtocolCommandType.Error;
            }

            // Must run before the move check, because "umove" contains "move" and would otherwise
            // be classified as Move.
            if (command.IndexOf(KeyWordUMove) != -1)
                if (Move.ParseMove(parameter)) return XBoardProtocolCommandType.Umove;
                else return XBoardProtocolCommandType.Error;

            // The argument is a single square, so "a1" is prepended to reuse the four-character
            // validator. "see e4" validates "a1e4" and replaces the parameter with ParseTo's
            // result, "66".
            if (command.IndexOf(KeyWordSee) != -1)
                if (Move.ParseMove("a1" + parameter))
                {
                    FirstParameter = Move.ParseTo("a1" + parameter).ToString();
                    return XBoardProtocolCommandType.See;
                }
                else return XBoardProtocolCommandType.Error;

            // Also matches longer words that contain "move": "usermove e2e4" becomes Move with
            // FirstParameter "e2e4".
            if (command.IndexOf(KeyWordMove) != -1)
                if (Move.ParseMove(parameter)) return XBoardProtocolCommandType.Move;
                else return XBoardProtocolCommandType.Error;

            // "perft 5" gives Perft with "5"; "perft deep" gives Error, and FirstParameter still
            // holds "deep".
            if (command.IndexOf(KeyWordPerft) != -1)
            {
                short d;
                if (Int16.TryParse(parameter, out d))
                    return XBoardProtocolCommandType.Perft;
                return XBoardProtocolCommandType.Error;
            }

            // "s" alone also counts as setboard; the whole remainder of the line, such as a FEN,
            // stays in FirstParameter.
            if ((command.IndexOf(KeyWordSetboard) != -1) || (command.ToLower() == KeyWordSetboard.Substring(0, 1).ToLower())) return XBoardProtocolCommandType.Setboard;
            return XBoardProtocolCommandType.Unknown;
        }


        /// <summary>
        /// Lines of three words are not classified: they return Unknown, and all parameters stay
        /// empty.
        /// </summary>
        private XBoardProtocolCommandType Parse(string command, string parameter1, string parameter2)
        {
            return XBoardProtocolCommandType.Unknown;
        }

        private XBoardProtocolCommandType Parse(string command, string parameter1, string parameter2, string parameter3)
        {
            // "level 40 5 0" becomes Level, but its three values are not copied into the parameter
            // properties, so they remain only in Text.
            if (command.IndexOf(KeyWordLevel) != -1)
                return XBoardProtocolCommandType.Level;

            return XBoardProtocolCommandType.Unknown;
        }
    };
}
