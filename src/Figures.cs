namespace X3 {
	internal class Figures {
		public bool KingSideCastleAvailable, QueenSideCastleAvailable;
		public Figure[] Figure;
		public Figures(FigureColour Colour) {
			KingSideCastleAvailable = false;
			QueenSideCastleAvailable = false;
			// Eighteen slots are filled: slot 0 gets Value 17 but no colour.
			Figure = new Figure[18];
			Figure[0] = new Figure();
			Figure[0].Value = 17;
			// Slots 1 to 17 each take the constructor's colour.
			for (int i = 1; i < 18; i++) {
				Figure[i] = new Figure();
				Figure[i].Colour = Colour;
			}
		}
	}
}
