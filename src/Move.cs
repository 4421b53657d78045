/*
 * Represents a chess move as two squares on a board 12 squares wide, where the playing area starts
 * at offset 2 in both file and rank, so a1 is 26 and h8 is 117. ParseMove and ParseDestination
 * check coordinate strings such as "e2e4" or "e7e8q", and ParseFrom, ParseTo and ParsePromotion
 * then convert them. The Description overloads turn squares and promotions back into text. Compare
 * matches only squares and promotion, so Evaluation does not affect equality.
 */
using System;
using System.Linq;

namespace X3
{
    internal class Move
    {
        /// <summary>
        /// Squares use the 12-wide encoding described above, not 0–63.
        /// </summary>
        public short To;
        public short From;
        /// <summary>
        /// Constructors without an evaluation argument set -20000 or -2000, and the string
        /// constructor leaves it at 0 when parsing succeeds.
        /// </summary>
        public int Evaluation;
        public FigureType Promotion;

        /// <summary>
        /// Lowercase only: ParseDestination matches against these arrays, so uppercase files are
        /// rejected.
        /// </summary>
        static public char[] FileNames = new char[8] { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h' };
        static public char[] RankNames = new char[8] { '1', '2', '3', '4', '5', '6', '7', '8' };

        /// <summary>
        /// Both squares are 0, and Description renders 0 as empty text.
        /// </summary>
        public Move()
        {
            From = 0;
            To = 0;
            Evaluation = -20000;
            Promotion = FigureType.Unknown;
        }

        public Move(Int16 from, Int16 to, int evaluation)
        {
            From = from;
            To = to;
            Evaluation = evaluation;

            Promotion = FigureType.Unknown;
        }

        public Move(Int16 from, Int16 to, int evaluation, FigureType promotion)
        {
            From = from;
            To = to;
            Evaluation = evaluation;
            Promotion = promotion;
        }

        public Move(Int16 from, Int16 to)
        {
            From = from;
            To = to;
            Evaluation = -2000;

            Promotion = FigureType.Unknown;
        }

        /// <summary>
        /// Squares are read only after ParseMove accepts the text. A promotion is looked for only
        /// when the destination is on rank 1 or rank 8.
        /// </summary>
        public Move(string move)
        {
            if (ParseMove(move))
            {
                From = ParseFrom(move);
                To = ParseTo(move);

                // 110–117 is rank 8 (12*9+2 to 12*9+9) and 26–33 is rank 1; for example, "e7e8q"
                // gives To = 4+2+12*9 = 114, so the q is parsed.
                if ((To > 109 && To < 118) || (To > 25 && To < 34))
                    Promotion = ParsePromotion(move);
            }
            else
            {
                // Rejected text leaves both squares at 0, and Promotion keeps the enum's default
                // value.
                From = 0;
                To = 0;
                Evaluation = -2000;
            }
        }
        /// <summary>
        /// Gives the same text as Description(Move); for example, From 42 and To 66 give "e2e4".
        /// </summary>
        public string Anot
        {
            get
            {
                return Description(From) + Description(To) + Description(Promotion);
            }
        }

        public static FigureType ParsePromotion(string move)
        {
            // Only a five-character string carries a promotion letter, and it is matched without
            // regard to case; anything else yields Unknown.
            string s = ((move.Length == 5)) ? move.Substring(4, 1).ToUpper() : "";
            switch (s)
            {
                case "B":
                    {
                        return FigureType.Bishop;
                    }
                case "N":
                    {
                        return FigureType.Knight;
                    }
                case "Q":
                    {
                        return FigureType.Queen;
                    }
                case "R":
                    {
                        return FigureType.Rook;
                    }
            }
            return FigureType.Unknown;
        }

        public static bool Compare(Move m1, Move m2)
        {
            return m1.From == m2.From && m1.To == m2.To && m1.Promotion == m2.Promotion;
        }

        /// <summary>
        /// The column is the file index plus 2, the row is the rank index plus 2, and each row is
        /// 12 wide: "e2" gives 4 + 2 + 12 * 3 = 42. It expects text that ParseMove has accepted.
        /// </summary>
        public static Int16 ParseFrom(string move)
        {
            string fileNames = "abcdefgh";
            string rankNames = "12345678";

            return (Int16)((fileNames.IndexOf(move.Substring(0, 1))) + 2 +
                12 * ((rankNames.IndexOf(move.Substring(1, 1))) + 2));
        }

        /// <summary>
        /// Uses the same arithmetic as ParseFrom, applied to characters 2 and 3.
        /// </summary>
        public static Int16 ParseTo(string move)
        {
            string fileNames = "abcdefgh";
            string rankNames = "12345678";

            return (Int16)((fileNames.IndexOf(move.Substring(2, 1))) + 2 +
                12 * ((rankNames.IndexOf(move.Substring(3, 1))) + 2));
        }

        /// <summary>
        /// Reverses the encoding: rank is square / 12 - 1 and the file index is square mod 12 minus
        /// 2. For 66 this gives 5 - 1 = 4 and 66 - 60 - 2 = 4, so the result is "e4". A file index
        /// outside 0–7, as for square 0, throws inside the try and yields an empty string.
        /// </summary>
        public static string Description(Int16 square)
        {
            string description;
            try
            {
                Int16 rank = (Int16)(((square) / 12) - 1);
                description = FileNames[square - ((square / 12) * 12) - 2].ToString() + rank.ToString();
            }
            catch
            {
                description = "";
            }

            return description;
        }

        /// <summary>
        /// Returns the lowercase letter used as the fifth character of the coordinate form; Unknown
        /// and any other type give an empty string.
        /// </summary>
        public static string Description(FigureType promotion)
        {
            switch (promotion)
            {
                case FigureType.Bishop:
                    {
                        return "b";
                    }
                case FigureType.Knight:
                    {
                        return "n";
                    }
                case FigureType.Queen:
                    {
                        return "q";
                    }
                case FigureType.Rook:
                    {
                        return "r";
                    }
            }
            return "";
        }

        public static string Description(Move move)
        {
            string s = Description(move.From);
            s += Description(move.To);
            s += Description(move.Promotion);
            return s;
        }

        /// <summary>
        /// Accepts exactly four characters (two squares) or five (two squares plus q, r, b or n in
        /// either case); every other length returns false. It checks only the text format, not
        /// whether the squares differ or the move is legal.
        /// </summary>
        public static bool ParseMove(string move)
        {
            switch (move.Length)
            {
                case 4:
                    if (ParseDestination(move.Substring(0, 2)))
                        if (ParseDestination(move.Substring(2, 2)))
                            return true;
                    break;
                case 5:
                    if (ParseDestination(move.Substring(0, 2)))
                        if (ParseDestination(move.Substring(2, 2)))
                            if (((move.Substring(4, 1).ToUpper() == "Q") ||
                                 (move.Substring(4, 1).ToUpper() == "R") ||
                                 (move.Substring(4, 1).ToUpper() == "B") ||
                                 (move.Substring(4, 1).ToUpper() == "N")))
                                return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// True only for a lowercase file a–h followed by a digit 1–8.
        /// </summary>
        public static bool ParseDestination(string move)
        {
            if (move.Length == 2)
                if ((move.Substring(0, 1).IndexOfAny(FileNames)) != -1)
                    if ((move.Substring(1, 1).IndexOfAny(RankNames)) != -1)
                        return true;
            return false;
        }
    };
}
