using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Ixvotor.Core.Tests.Pattern
{
    public class DebugTests
    {
        private readonly ITestOutputHelper _out;
        public DebugTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Debug()
        {
            using var bench = new TestBench(fill: PatternLoadTests.TwoK7, prepare: (catalog, root) =>
                CompiledPattern.Add(catalog, root, "P1", 1, new[] { "IO1", "IO2" }, new[] { "01", "HL*3", "10" }));
            foreach (var c in bench.Board.Commands) _out.WriteLine(c.ToString() + " len=" + c.Bytes.Length + " reply=" + (c.Reply == null ? "null" : BitConverter.ToString(c.Reply)));
            _out.WriteLine(System.IO.File.ReadAllText(System.IO.Path.Combine(bench.Root, "Pattern", "Summary", "PatternCrc_Slot1.txt")));
            _out.WriteLine(System.IO.File.ReadAllText(System.IO.Path.Combine(bench.Root, "Pattern", "Summary", "PatternCrc_Slot1.xml")));
        }
    }
}
