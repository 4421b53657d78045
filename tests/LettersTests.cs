/*
 * Runs the built program as a separate process, writing commands to its standard input and
 * returning its standard output, to check what outlasts a single start. Each test gets a new
 * temporary folder that serves as the working directory and as the Mono registry root. The
 * constructor creates it, and Dispose deletes it with everything in it. Files and settings written
 * by one start are seen by the next start in the same test but are not shared between tests. A
 * one-letter argument picks a mode; an empty one plays normally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace X3.Tests
{
    /// <summary>
    /// Starts the built X3.exe under Mono, in a folder of its own with its own registry folder.
    /// </summary>
    public class LettersTests : IDisposable
    {
        private const string StartPosition = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "x3-" + Guid.NewGuid().ToString("N"));

        public LettersTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Start(string letter, string input)
        {
            // The program path is quoted so a base directory with spaces stays one argument. An
            // empty letter leaves only a trailing space, so no mode argument is passed.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "X3.exe") + "\" " + letter);
            start.WorkingDirectory = _folder;
            // Mono keeps its emulated registry in files under this path, so every setting lands in
            // the test folder and is removed with it.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_folder, "registry");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing input gives the program end of input. Output is read to its end before
                // waiting, so a full pipe cannot hold up both processes.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string LearningFile
        {
            get { return Path.Combine(_folder, "bookl.txt"); }
        }

        [Fact]
        public void InstallKeepsTheSettingsAcrossStartsAndUninstallRemovesThem()
        {
            const string fen = "6k1/5ppp/8/8/8/8/8/Q5K1 w - - 0 1";
            string branch = Path.Combine(_folder, "registry", "LocalMachine", "software", "x3");
            Start("i", "");
            Assert.True(File.Exists(Path.Combine(branch, "values.xml")));
            Start("", "setboard " + fen + "\nquit\n");
            string output = Start("", "perft 1\neval\nquit\n");
            Assert.Contains(fen, output);
            int before = int.Parse(Regex.Match(output, "Eval = (-?[0-9]+)").Groups[1].Value);

            string values = File.ReadAllText(Path.Combine(branch, "values.xml"));
            // There is one white queen on the board. Raising its value from 900 to 1900 in the
            // stored branch must raise the evaluation by exactly 1000.
            File.WriteAllText(Path.Combine(branch, "values.xml"), Regex.Replace(values, "(name=\"_WHITE_QUEEN\"\\s+type=\"int\">)900<", "${1}1900<"));
            output = Start("", "eval\nquit\n");
            Assert.Equal(before + 1000, int.Parse(Regex.Match(output, "Eval = (-?[0-9]+)").Groups[1].Value));

            // A value missing from the branch is read as its default, and written back after the game.
            File.WriteAllText(Path.Combine(branch, "values.xml"), Regex.Replace(values, "<value name=\"FEN\"[^<]*</value>", ""));
            Start("", "quit\n");
            Assert.Contains(StartPosition, File.ReadAllText(Path.Combine(branch, "values.xml")));

            // The u mode removes the whole x3 branch, not only its values file.
            Start("u", "");
            Assert.False(Directory.Exists(branch));
        }

        [Fact]
        public void TheLearningFileIsWrittenPlayedConvertedAndCleanedUp()
        {
            Assert.Contains("White to move", Start("", "convert\nprint\nquit\n"));
            // Learning mode writes each position's FEN, then the move played there with a count of
            // one. The line before the first position is not checked.
            Start("l", "thinking off\ne2e4\ne7e5\nquit\n");
            string[] lines = File.ReadAllLines(LearningFile);
            Assert.Equal(new string[] { StartPosition, "e2e4{1}", "rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 0 1", "e7e5{1}" },
                         new string[] { lines[1], lines[2], lines[3], lines[4] });

            const string afterD4 = "rnbqkbnr/pppppppp/8/8/3P4/8/PPP1PPPP/RNBQKBNR b KQkq d3 0 1";
            // The start position is given counts of nine for d2d4 and three for e2e4, and the
            // engine playing White answers with d2d4.
            File.WriteAllLines(LearningFile, new string[] { lines[0], StartPosition, "d2d4{9} e2e4{3}", afterD4, "d7d5{2}" });
            Assert.Contains("move d2d4", Start("", "white\ngo\nquit\n"));

            // hash prints the key as a signed number, and the book written by convert stores it
            // unsigned, so a key of -1 would appear as 18446744073709551615 before the move.
            string key = Regex.Match(Start("", "setboard " + afterD4 + "\nhash\nconvert\nquit\n"), "setboard += (-?[0-9]+)").Groups[1].Value;
            Assert.Contains(",\"" + unchecked((ulong)long.Parse(key)) + ".d7d5\"", File.ReadAllLines(Path.Combine(_folder, "x3-book.txt")));

            Start("c", "");
            // After the c mode only the first line and the start position with its moves remain;
            // the position after d2d4 and its reply are gone.
            Assert.Equal(new string[] { lines[0], StartPosition, "d2d4{9} e2e4{3}" }, File.ReadAllLines(LearningFile));
        }
    }
}
