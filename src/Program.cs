/*
 * Starts the program: Configure fills a table of defaults, the first argument picks an Action, and
 * Settings loads registry values over the defaults. For Load, and for Learn and BookCleanUp, which
 * Settings reports as Load, Game feeds each standard input line to ChessEngine.PerformAction until
 * Quit. Afterwards, if loading succeeded, Main writes the table back to the registry through an
 * Install.
 */
using System;
using System.Collections;
namespace X3
{
    class Program
    {
        /// <summary>
        /// The defaults: the start position, and each gene that DNA reads at DNA's own value.
        /// </summary>
        static void Configure(Hashtable d)
        {
            // An empty table makes Settings skip the registry read; it exists only to hand DNA a
            // Settings object.
            Settings none = new Settings(MyName(), new Hashtable());
            DNA dna = new DNA(ref none);
            d.Add("FEN", Board.INITIAL_POSITION);
            // Each name is read by reflection as a field of DNA and stored as an Int32 via Int16,
            // so Settings treats it as an int value. A name with no matching field makes GetField
            // return null and the call throw.
            foreach (string gene in new string[] { "_KING", "_QUEEN", "_ROOK", "_BISHOP", "_KNIGHT", "_PAWN",
                "_WHITE_KING", "_WHITE_QUEEN", "_WHITE_ROOK", "_WHITE_BISHOP", "_WHITE_KNIGHT", "_WHITE_PAWN",
                "_BLACK_KING", "_BLACK_QUEEN", "_BLACK_ROOK", "_BLACK_BISHOP", "_BLACK_KNIGHT", "_BLACK_PAWN",
                "_DOUBLED_PAWN_PENALTY", "_ISOLATED_PAWN_PENALTY", "_BACKWARDS_PAWN_PENALTY", "_ROOK_SEMI_OPEN_FILE_BONUS",
                "_ROOK_OPEN_FILE_BONUS", "_ROOK_ON_SEVENTH_BONUS", "_TWO_BISHOPS", "_IN_CHECK", "_ENDGAME_PHASE",
                "_LATE_MIDDLEGAME_PHASE", "_ENDGAME_PAWN_FACTOR", "_ENDGAME_PAWN_SPEED", "_QUEEN_SIDE_CASTLE_BONUS",
                "_KING_SIDE_CASTLE_BONUS", "_ENPASSANT_BONUS", "_KING_ATTACK_BONUS", "_CHECK_REMOVAL",
                "_KILLER1_BONUS", "_KILLER2_BONUS" })
                d.Add(gene, (int)(Int16)typeof(DNA).GetField(gene).GetValue(dna));
        }

        /// <summary>
        /// A letter counts only at index 0 or 1 of the trimmed, lowercased argument, so "i" and
        /// "-i" both mean Install. Later checks override earlier ones, so "cu" gives BookCleanUp.
        /// No match, or no argument, gives Load.
        /// </summary>
        static Action GetAction(string param)
        {
            Action action = Action.Load;
            if (!String.IsNullOrEmpty(param))
            {
                if ((param.ToLower().Trim().IndexOf('i') < 2) && (param.ToLower().Trim().IndexOf('i') > -1))
                    action = Action.Install;
                if ((param.ToLower().Trim().IndexOf('u') < 2) && (param.ToLower().Trim().IndexOf('u') > -1))
                    action = Action.Uninstall;
                if ((param.ToLower().Trim().IndexOf('l') < 2) && (param.ToLower().Trim().IndexOf('l') > -1))
                    action = Action.Learn;
                if ((param.ToLower().Trim().IndexOf('c') < 2) && (param.ToLower().Trim().IndexOf('c') > -1))
                    action = Action.BookCleanUp;
            }
            return action;
        }

        static string MyName()
        {
            // The friendly name must contain ".exe"; otherwise IndexOf returns -1 and Substring
            // throws.
            return AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.IndexOf(".exe"));
        }
        
        static void BookCleanUp(ref Settings settings)
        {
            ChessEngine engine = new ChessEngine(ref settings);
        }

        static void Game(ref Settings settings)
        {
            ChessEngine engine = new ChessEngine(ref settings);
            // In book clean-up mode the engine is built but no commands are read.
            if (!settings.BookCleanUp)
            {
                engine.Info("3.21 (Remove)");
                do
                    Console.Out.Write(engine.PerformAction(Console.In.ReadLine()));
                while (engine.Active);
            }
        }

        static void Main(string[] args)
        {
            Settings settings;
            Hashtable details = new Hashtable();
            Configure(details);
            string param = string.Empty;
            if (args.Length > 0)
                param = args[0];

            settings = new Settings(MyName(), details, GetAction(param));

            // Install and Uninstall have already done their work inside the Settings constructor,
            // so only Load needs a case here.
            switch (settings.Action)
            {
                case Action.Load:
                    Game(ref settings);
                    if (settings.Status != Status.Failure)
                        new Settings(MyName(), settings, Action.Install);
                    break;
            }
        }
    }
}
