/*
 * Checks the pattern pre-handle. GetOrignList turns an ATP source into pin names, a loop flag,
 * child patterns and a stored cycle index that maps each cycle to its source line and back. The
 * start re-pre-handles, in the background, only those sources whose write time differs from the
 * cached info.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Xunit;

namespace Ixvotor.Core.Tests.Pattern
{
    /// <summary>
    /// The auto pre-handle shares one cancel flag among all flows (every flow's end sets it), so
    /// these tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(PrehandleTests), DisableParallelization = true)]
    public class PrehandleCollection
    {
    }

    /// <summary>
    /// nameof gives "PrehandleTests", the same name BurstTests joins by string, so those tests also
    /// run in this non-parallel collection.
    /// </summary>
    [Collection(nameof(PrehandleTests))]
    public class PrehandleTests
    {
        private const string FLAT = "vector ($tset, IO1, IO2)\n{\n> TS1 0 1;\nREPEAT 3 > TS1 1 0;\n> TS1 H L;\nHALT > TS1 X X;\n}";

        private const string LOOP = "vector ($tset, IO1, IO2)\n{\nstart: > TS1 0 1;\nlp: LOOP 2\nREPEAT 2 > TS1 1 0;\n> TS1 H L;\nend_lp\nstop: > TS1 L H;\nHALT > TS1 X X;\n}";

        // A leading repeat block: its cycles 0 and 1 were put on lines 5 and 6 before the mend.
        private const string LEAD = "vector ($tset, IO1, IO2)\n{\nstart: REPEAT 3 > TS1 H L;\nlp: LOOP 2\n> TS1 0 1;\nend_lp\nstop: > TS1 L H;\nHALT > TS1 X X;\n}";

        [Theory]
        [InlineData(LEAD, true, new[] { 3, 3, 3, 5, 5, 7 }, 3, new[] { 0, 1, 2 })]
        [InlineData(FLAT, false, new[] { 3, 4, 4, 4, 5 }, 4, new[] { 1, 2, 3 })]
        [InlineData(LOOP, true, new[] { 3, 5, 5, 6, 5, 5, 6, 8 }, 5, new[] { 1, 2, 4, 5 })]
        public void GetOrignList_IndexesEachCycleToItsSourceLine(string source, bool hasLoop, int[] lineOfCycle, int line, int[] cyclesOfLine)
        {
            using var bench = new TestBench();
            var pattern = new PatternInfo("PAT", Path.Combine(bench.Root, "PAT.atp"), 1);
            File.WriteAllText(pattern.Path, source);

            var pre = bench.Flow.PatternContext.PatternFileCheckDomain.GetOrignList(pattern);

            var storage = bench.Flow.PatternContext.PatternStorageService;
            var index = storage.LoadPatternCycleIndexEx("PAT");
            Assert.Equal(hasLoop, pre.HasLoop);
            Assert.Equal(new[] { "IO1", "IO2" }, pre.PinNames);
            Assert.Equal(lineOfCycle, Enumerable.Range(0, lineOfCycle.Length).Select(t => storage.GetErrorLineFormCycle("PAT", t, index)));
            Assert.Equal(cyclesOfLine, storage.GetCycleFormLine("PAT", line, index).OrderBy(t => t));
            Assert.Equal(lineOfCycle.Length - 1, pre.PatternLineMsgs.Max(t => t.Cycle));
            Assert.Equal(hasLoop ? new[] { "PAT_Child_start_stop" } : new string[0], pre.Childs.Select(t => t.PatternName));
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void Start_ReprehandlesOnlySourcesWhoseWriteTimeChanged()
        {
            // KEEP's file gets exactly the cached LastWriteTime and NEW's gets one day more, so
            // only NEW counts as changed.
            var cached = new DateTime(2020, 1, 1);
            using var bench = new TestBench(prepare: (catalog, root) =>
            {
                var storage = CompiledPattern.Repository(root);
                foreach (string name in new[] { "KEEP", "NEW" })
                {
                    string path = storage.GetPatternFilePath() + name + ".atp";
                    File.WriteAllText(path, FLAT);
                    File.SetLastWriteTime(path, name == "KEEP" ? cached : cached.AddDays(1));
                    storage.SavePatternPreHandleInfo(new PatternPreHandleInfo(name) { LastWriteTime = cached, PinNames = { "CACHED" } });
                    catalog.Update(catalog.GetAll<PatternInfo>().Append(new PatternInfo(name, path, 1)).ToList());
                }
            });
            var storage = bench.Flow.PatternContext.PatternStorageService;

            // The pre-handle finishes after the start returns, so this polls for up to 10 s until
            // NEW's info carries the new write time.
            Assert.True(SpinWait.SpinUntil(() => storage.LoadPatternPreHandleInfo("NEW")?.LastWriteTime == cached.AddDays(1), 10000));

            Assert.Equal(new[] { "CACHED" }, storage.LoadPatternPreHandleInfo("KEEP").PinNames);
            Assert.Equal(new[] { "IO1", "IO2" }, storage.LoadPatternPreHandleInfo("NEW").PinNames);
            Assert.True(File.Exists(Path.Combine(bench.Root, "Pattern", "PatternData", "NEW", "PatternCycleIndex", "PatternCycleIndex.json")));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
