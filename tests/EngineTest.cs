using System;
using System.Collections;
using System.IO;
using Xunit;

// The Board's position is static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace X3.Tests
{
    /// <summary>
    /// Types commands into a new ChessEngine, as Program.Game does, and returns what it printed.
    /// </summary>
    public abstract class EngineTest
    {
        internal ChessEngine Engine;

        protected EngineTest()
        {
            Settings settings = new Settings("X3Tests", new Hashtable());
            Engine = new ChessEngine(ref settings);
        }

        protected string Run(params string[] commands)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (string command in commands)
                    output.Write(Engine.PerformAction(command));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static string Fen
        {
            get { return ChessEngine.ForsythEdwardsNotation; }
        }
    }
}
