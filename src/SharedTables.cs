/*
 * Declares three static string-to-int dictionaries, which stay null until something assigns them.
 */
using System.Collections.Generic;

internal class SharedTables
{
    internal static Dictionary<string, int> FirstTable;

    internal static Dictionary<string, int> SecondTable;

    internal static Dictionary<string, int> ThirdTable;
}
