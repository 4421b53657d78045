/*
 * Declares the enums the program shares: actions, board directions as index offsets, game results,
 * piece colours and kinds, game phases, hash-entry flags, operation status, and the XBoard feature
 * and command names. It also declares the TranspositionEntry record. Enum members without explicit
 * values number from 0 in declaration order.
 */
using System;

namespace X3
{
    public enum Action                  { Load, Install, Uninstall, Learn, BookCleanUp }
    /// <summary>
    /// Offsets assume a board index twelve squares wide: North adds 12 and East adds 1, so
    /// NorthEast is 12+1 = 13 and the knight step NorthNorthEast is 2*12+1 = 25.
    /// </summary>
    public enum Direction               { All=0,
                                          North=+12, NorthNorthEast=+25, NorthEast=+13,
                                          EastNorthEast=+14, East=+1, EastSouthEast=-10, SouthEast=-11,
                                          SouthSouthEast=-23, South=-12, SouthSouthWest=-25, SouthWest=-13,
                                          WestSouthWest=-14, West=-1, WestNorthWest=+10,
                                          NorthWest=+11, NorthNorthWest=+23 }
    public enum GameResult              { Unknown, Win, Lose, Draw }
    public enum GeneratorType           { Basic, Incremental }
    /// <summary>
    /// White and Black are the separate bits 1 and 2, and Opposite equals their combination, 3.
    /// </summary>
    public enum FigureColour            { Unknown=0, White=1, Black=2, Opposite=3 }
    public enum FigureType              { Unknown=0, King=1, Queen=2, Rook=3, Bishop=4, Knight=5, Pawn=6, Head=7, KingSideCastle=8, QueenSideCastle=9 }
    public enum GamePhase               { Oppening, Middlegame, LateMiddlegame, Endgame, LateEndGame }
    /// <summary>
    /// Members after Unknown count on from it: Exact is 1, Alpha 2, Beta 3 and Cut 4.
    /// </summary>
    public enum HashFlag                { Unknown = 0, Exact, Alpha, Beta, Cut}
    public enum Status                  { Successful = 0, Failure = 1}                          // operation status

	public enum XBoardAcceptedFeature   {
                                            Ping, Setboard, Playother, San, Usermove, 
                                            Time, Draw, Sigint, Sigterm, Reuse, 
                                            Analyze, Myname, Variants, Colours, Ics, Name, Pause, Done
                                        }

    public enum XBoardProtocolCommandType{
                                            Noop, Xboard, Protover, Accepted, Rejected, New, Quit, 
                                            Random, GenHash, Hash, Force, Go, White, Black, Time, Otim,
                                            Move, Undo, Umove, Draw, Result, Setboard, Print, Perft, 
                                            Moves, Unknown, Error, Test, Speed, Level, Post, Hard, Easy,
                                            Computer, Thinking, Convert, Evaluate, Remove, See
                                        }
    /// <summary>
    /// A default TranspositionEntry has all fields zero, which makes its Flag HashFlag.Unknown.
    /// </summary>
    struct TranspositionEntry 
    { 
	    public Int16 Value; 
        public HashFlag Flag; 
        public Int16 Depth; 
        public Int64 Key; 
    } 
}
