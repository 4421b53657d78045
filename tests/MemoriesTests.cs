/*
 * Writes a Memories store to a file, reads it into a new store, queries it and writes it again to
 * compare both files.
 */
using System.IO;
using Xunit;

namespace X3.Tests
{
    public class MemoriesTests
    {
        [Fact]
        public void DeserializeReadsWhatSerializeWrote()
        {
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            Memories written = new Memories();
            written.AdjustPosition("8/8/8/8/8/8/8/K6k w - - 0 1", "a1b1", 2);
            written.AdjustPosition("8/8/8/8/8/8/8/K6k w - - 0 1", "a1a2", 7);
            written.AdjustPosition("8/8/8/8/8/8/8/1K5k b - - 1 1", "h1g1");
            Assert.True(written.Serialize(first));

            Memories read = new Memories();
            Assert.True(read.Deserialize(first));
            // For this position, a1a2 was stored with weight 7 and a1b1 with weight 2, and a1a2 is
            // returned.
            Assert.Equal("a1a2", read.GetBestMove("8/8/8/8/8/8/8/K6k w - - 0 1", 0));
            read.Serialize(second);
            string[] expected = File.ReadAllLines(first), actual = File.ReadAllLines(second);
            // Both sets of lines are sorted before comparing, so only their content has to match,
            // not their order.
            System.Array.Sort(expected);
            System.Array.Sort(actual);
            Assert.Equal(expected, actual);
            File.Delete(first);
            File.Delete(second);
        }
    }
}
