/*
 * Holds a set of Int16 tuning values named for piece worth, pawn structure, rook placement,
 * castling, game-phase thresholds and killer bonuses, each starting from a built-in default. The
 * constructor first derives colour-signed piece values from those defaults, white as given and
 * black negated. It then walks the genotype's key/value entries and overwrites each field whose
 * name matches a key. Because of that order, overriding a base value such as _QUEEN through the
 * genotype leaves _WHITE_QUEEN and _BLACK_QUEEN at their defaults; those change only through their
 * own keys.
 */
using System;
using System.Collections;

namespace X3
{
    /// <summary>
    /// All fields are public and writable, so callers can still read or change any value after the
    /// constructor has run.
    /// </summary>
    class DNA
    {
        /// <summary>
        /// The default of 20001 is above the starting material of one side without its king, 900 +
        /// 2*500 + 2*345 + 2*315 + 8*100 = 4020, and its negation -20001 still fits in Int16.
        /// </summary>
        public Int16 _KING                  = 20001;
        public Int16 _QUEEN                 = 900;
        public Int16 _ROOK                  = 500;
        public Int16 _BISHOP                = 345;
        public Int16 _KNIGHT                = 315;
        public Int16 _PAWN                  = 100;

        public Int16 _DOUBLED_PAWN_PENALTY  = 27;
        public Int16 _ISOLATED_PAWN_PENALTY = 25;
        public Int16 _BACKWARDS_PAWN_PENALTY= 8;
        public Int16 _ROOK_SEMI_OPEN_FILE_BONUS = 6;
        public Int16 _ROOK_OPEN_FILE_BONUS  = 3;
        public Int16 _ROOK_ON_SEVENTH_BONUS = 15;
        public Int16 _TWO_BISHOPS           = 22;
        public Int16 _TWO_TOWERS            = 8;
        public Int16 _KINGS_PAWN            = 40;
        public Int16 _IN_CHECK              = 40;
        public Int16 _ON_MOVE               = 8;

        /// <summary>
        /// Thresholds ascend from 2000 to 5000, but only _ENDGAME_PHASE and _LATE_MIDDLEGAME_PHASE
        /// can be overridden by the genotype, so an override can put them out of this order.
        /// </summary>
        public Int16 _LATE_ENDGAME_PHASE    = 2000;
        public Int16 _ENDGAME_PHASE         = 3000;
        public Int16 _LATE_MIDDLEGAME_PHASE = 4000;
        public Int16 _MIDDLEGAME_PHASE      = 5000;

        public Int16 _ENDGAME_PAWN_FACTOR   = 120;
        public Int16 _ENDGAME_PAWN_SPEED    = 400;

        public Int16 _QUEEN_SIDE_CASTLE_BONUS = 10;
        public Int16 _KING_SIDE_CASTLE_BONUS = 15;
        public Int16 _ENPASSANT_BONUS = 8;

        public Int16 _KING_ATTACK_BONUS     = 10;
        public Int16 _CHECK_REMOVAL         = 80;

        public Int16 _KILLER1_BONUS        = 1103;
        public Int16 _KILLER2_BONUS        = 1002;

        /// <summary>
        /// Colour-signed piece values, filled by the constructor and overridable only by their own
        /// genotype keys.
        /// </summary>
        public Int16 _WHITE_KING;
        public Int16 _WHITE_QUEEN;
        public Int16 _WHITE_ROOK;
        public Int16 _WHITE_BISHOP;
        public Int16 _WHITE_KNIGHT;
        public Int16 _WHITE_PAWN;

        public Int16 _BLACK_KING;
        public Int16 _BLACK_QUEEN;
        public Int16 _BLACK_ROOK;
        public Int16 _BLACK_BISHOP;
        public Int16 _BLACK_KNIGHT;
        public Int16 _BLACK_PAWN;

        /// <summary>
        /// No code here assigns _RANDOM, so it keeps the Int16 default of 0.
        /// </summary>
        public Int16 _RANDOM;
        /// <summary>
        /// No genotype key changes _FEN, so it stays at Board.INITIAL_POSITION.
        /// </summary>
        public String _FEN                  = Board.INITIAL_POSITION;

        /// <summary>
        /// Keys are read as strings and values are unboxed as int, so a non-string key or a value
        /// boxed as any other type, such as a long or an Int16, throws InvalidCastException.
        /// </summary>
        public DNA(ref Settings genotype)
        {

            // Field initializers have already run, so these copies come from the defaults, not
            // from the genotype entries applied below.
            _WHITE_KING                  = _KING;
            _WHITE_QUEEN                 = _QUEEN;
            _WHITE_ROOK                  = _ROOK;
            _WHITE_BISHOP                = _BISHOP;
            _WHITE_KNIGHT                = _KNIGHT;
            _WHITE_PAWN                  = _PAWN;

            // Int16 times int yields int, hence the cast back; with the defaults, _BLACK_QUEEN is
            // 900 * -1 = -900.
            _BLACK_KING                  = (Int16)( _KING   * -1);
            _BLACK_QUEEN                 = (Int16)( _QUEEN  * -1);
            _BLACK_ROOK                  = (Int16)( _ROOK   * -1);
            _BLACK_BISHOP                = (Int16)( _BISHOP * -1);
            _BLACK_KNIGHT                = (Int16)( _KNIGHT * -1);
            _BLACK_PAWN                  = (Int16)( _PAWN   * -1);

            // Keys that match no case are ignored, as are entries for _TWO_TOWERS, _KINGS_PAWN,
            // _ON_MOVE, _LATE_ENDGAME_PHASE, _MIDDLEGAME_PHASE, _RANDOM and _FEN, which have no
            // case.
            foreach (DictionaryEntry candidate in genotype)
            {
                switch ( (String)candidate.Key )
                {
                    // The int is narrowed to Int16; in the default unchecked context a value
                    // outside -32768 to 32767 wraps, so 40000 becomes 40000 - 65536 = -25536.
                    case "_KING":                  _KING                  = (Int16)(int)candidate.Value; break;
                    case "_QUEEN":                 _QUEEN                 = (Int16)(int)candidate.Value; break;
                    case "_ROOK":                  _ROOK                  = (Int16)(int)candidate.Value; break;
                    case "_BISHOP":                _BISHOP                = (Int16)(int)candidate.Value; break;
                    case "_KNIGHT":                _KNIGHT                = (Int16)(int)candidate.Value; break;
                    case "_PAWN":                  _PAWN                  = (Int16)(int)candidate.Value; break;
                    case "_WHITE_KING":            _WHITE_KING            = (Int16)(int)candidate.Value; break;
                    case "_WHITE_QUEEN":           _WHITE_QUEEN           = (Int16)(int)candidate.Value; break;
                    case "_WHITE_ROOK":            _WHITE_ROOK            = (Int16)(int)candidate.Value; break;
                    case "_WHITE_BISHOP":          _WHITE_BISHOP          = (Int16)(int)candidate.Value; break;
                    case "_WHITE_KNIGHT":          _WHITE_KNIGHT          = (Int16)(int)candidate.Value; break;
                    case "_WHITE_PAWN":            _WHITE_PAWN            = (Int16)(int)candidate.Value; break;
                    case "_BLACK_KING" :           _BLACK_KING            = (Int16)(int)candidate.Value; break;
                    case "_BLACK_QUEEN":           _BLACK_QUEEN           = (Int16)(int)candidate.Value; break;
                    case "_BLACK_ROOK":            _BLACK_ROOK            = (Int16)(int)candidate.Value; break;
                    case "_BLACK_BISHOP":          _BLACK_BISHOP          = (Int16)(int)candidate.Value; break;
                    case "_BLACK_KNIGHT":          _BLACK_KNIGHT          = (Int16)(int)candidate.Value; break;
                    case "_BLACK_PAWN":            _BLACK_PAWN            = (Int16)(int)candidate.Value; break;
                    case "_DOUBLED_PAWN_PENALTY":  _DOUBLED_PAWN_PENALTY  = (Int16)(int)candidate.Value; break;
                    case "_ISOLATED_PAWN_PENALTY": _ISOLATED_PAWN_PENALTY = (Int16)(int)candidate.Value; break;
                    case "_BACKWARDS_PAWN_PENALTY":_BACKWARDS_PAWN_PENALTY= (Int16)(int)candidate.Value; break;
                    case "_ROOK_SEMI_OPEN_FILE_BONUS": _ROOK_SEMI_OPEN_FILE_BONUS = (Int16)(int)candidate.Value; break;
                    case "_ROOK_OPEN_FILE_BONUS":  _ROOK_OPEN_FILE_BONUS  = (Int16)(int)candidate.Value; break;
                    case "_ROOK_ON_SEVENTH_BONUS": _ROOK_ON_SEVENTH_BONUS = (Int16)(int)candidate.Value; break;
                    case "_TWO_BISHOPS":           _TWO_BISHOPS           = (Int16)(int)candidate.Value; break;
                    case "_IN_CHECK":              _IN_CHECK              = (Int16)(int)candidate.Value; break;
                    case "_ENDGAME_PHASE":         _ENDGAME_PHASE         = (Int16)(int)candidate.Value; break;
                    case "_LATE_MIDDLEGAME_PHASE": _LATE_MIDDLEGAME_PHASE = (Int16)(int)candidate.Value; break;
                    case "_ENDGAME_PAWN_FACTOR":   _ENDGAME_PAWN_FACTOR   = (Int16)(int)candidate.Value; break;
                    case "_ENDGAME_PAWN_SPEED"  :  _ENDGAME_PAWN_SPEED    = (Int16)(int)candidate.Value; break;
                    case "_QUEEN_SIDE_CASTLE_BONUS": _QUEEN_SIDE_CASTLE_BONUS = (Int16)(int)candidate.Value; break;
                    case "_KING_SIDE_CASTLE_BONUS": _KING_SIDE_CASTLE_BONUS = (Int16)(int)candidate.Value; break;
                    case "_ENPASSANT_BONUS":       _ENPASSANT_BONUS       = (Int16)(int)candidate.Value; break;
                    case "_KING_ATTACK_BONUS":     _KING_ATTACK_BONUS     = (Int16)(int)candidate.Value; break;
                    case "_CHECK_REMOVAL":         _CHECK_REMOVAL         = (Int16)(int)candidate.Value; break;
                    // Both key spellings set the same field; if both are present, the one
                    // enumerated later wins.
                    case "_KIlLER1_BONUS":
                    case "_KILLER1_BONUS":         _KILLER1_BONUS         = (Int16)(int)candidate.Value; break;
                    case "_KILLER2_BONUS":         _KILLER2_BONUS         = (Int16)(int)candidate.Value; break;
                }
            }
        }
    }
}
