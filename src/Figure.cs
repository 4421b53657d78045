/*
 * Holds one piece's value, type, colour, movement and square in two forms, plus Previous and Next
 * indices starting at 0.
 */
namespace X3
{
    #region Definition of Figure class
    class Figure
    {
        public short Value, Square;
        public long Square64;
        public FigureType Type;
        public FigureColour Colour;
        public Direction Movement;
        public short Previous, Next;
        public Figure()
        {
            Next = 0;
            Previous = 0;
        }
    }
    #endregion
}
