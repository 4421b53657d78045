/*
 * Looks up a move text for a 64-bit key by scanning a fixed table of key-move pairs, returning the
 * empty string when nothing matches.
 */
using System;
namespace X3
{
	internal class Openings
	{
		/// <summary>
		/// Each entry is an unsigned decimal key, a dot, then the move text.
		/// </summary>
		private static string[] Lines = new string[] { "7263482431554172416.Ng1f3", "8309728084012172288.d2d4", "9127763414584279025.Ng8f6", "9127763414849131162.c2c4", "9344016877787918633.Nb1c3", "9485415879044252492.d7d5", "10416416037495142945.e2e4", "10676956264136616811.b7b6", "11132623133296520943.c7c5", "11132623133562385715.d7d5", "12485256466799779304.d2d4", "12669528530040588448.e7e6", "13868762389131839434.e7e6", "14464125995505666259.d2d4", "17426039455895854452.c2c4", "17632272351164766442.d7d5", "18174941822176751231.Nb8c6", "18395627333600477638.e7e5", "642030363262153480.f6" };

		public static string GetMove(long key)
		{
			string move = string.Empty;
			// Negative keys become their unsigned value, e.g. -1 becomes 18446744073709551615,
			// matching the table's form.
			string keyText = unchecked((ulong)key).ToString();
			foreach (string text in Lines)
			{
				string[] array = text.Split(new char[] { '.' });
				if (array[0] == keyText)
				{
					move = array[1];
					// The first matching entry wins.
					break;
				}
			}
			return move;
		}
	}
}
