/*
 * Tests the catalog's binning model: looking up soft and hard bins, the query index BuildQuery
 * makes, limit judging with open and closed ends, sibling rules that share a test number, unit
 * conversion and per-pin offsets. Rule builds a BinningInfo whose soft bins are given only by
 * name, plus a dummy signal group made from the pin list. CatalogWithBins adds hard bin HB_LEAK,
 * number 2, and soft bin LEAK_FAIL, number 7, on top of a two-site catalog. BuildQuery is where
 * soft bin names are resolved against the catalog, so the tests call it before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class BinningTests
    {
        /// <summary>
        /// Defaults: closed limits, pins IO1 and VDD, and LEAK_FAIL as the fail bin. An empty pins
        /// string gives a rule with no signals.
        /// </summary>
        private static BinningInfo Rule(FlowCatalog catalog, uint testNo, string suite, float low, float high, string pins = "IO1,VDD",
            BinningLimitFlags flags = BinningLimitFlags.Close, string failBin = "LEAK_FAIL")
        {
            return new BinningInfo
            {
                TestNo = testNo, TestSuite = suite, TestName = suite + "_" + testNo, Unit = "uA", LowLimit = low, HighLimit = high, LimitFlags = flags,
                PassSoftBin = new SoftBinMapInfo { Name = "DEFAULT_SOFT_PASS_BIN" }, FailSoftBin = new SoftBinMapInfo { Name = failBin },
                SignalGroup = catalog.CreateDummySignalGroup(pins.Split(',')),
            };
        }

        private static FlowCatalog CatalogWithBins()
        {
            var catalog = ModelTestCatalog.TwoSites();
            var hard = new HardBinInfo("HB_LEAK", 2, BinType.FAIL, BinMapColor.Purple);
            catalog.Add(hard);
            catalog.Add(new SoftBinMapInfo("LEAK_FAIL", 7, hard));
            return catalog;
        }

        [Fact]
        public void BinMapsFindSoftBinsAndTheirMaximumNumbers()
        {
            var catalog = CatalogWithBins();

            Assert.Equal("HB_LEAK", catalog.GetSoftBinMapInfoByNumber(7).HardBin.Name);
            // The name lookup ignores case: "leak_fail" finds LEAK_FAIL.
            Assert.Equal(7, catalog.GetSoftBinMapInfoByName("leak_fail").Number);
            // The tuple is (soft max, hard max), so (7, 2) here. Once the soft bins are cleared
            // both are 0, even though hard bins remain in the catalog.
            Assert.Equal((7, 2), catalog.GetMaxBinNumber());
            catalog.Clear<SoftBinMapInfo>();
            Assert.Equal((0, 0), catalog.GetMaxBinNumber());
        }

        [Fact]
        public void BuildQueryIndexesRulesBySuiteSignalAndTestNumber()
        {
            var catalog = CatalogWithBins();
            // Rule 200 has no pins. It is found by passing its suite name as the signal, as the
            // Freq query shows.
            catalog.Update(new[] { Rule(catalog, 100, "Leak", -1, 1), Rule(catalog, 200, "Freq", 0, 1, pins: "") });
            // The offset is set on the stored rule and read back by test number through
            // GetBinningOffsetByName.
            catalog.GetAll<BinningInfo>()[0].Offset = 0.25;
            catalog.BuildQuery();
            var query = catalog.BinningQuery;

            Assert.Equal(100u, query.Query("leak").TestNo);
            Assert.Equal(100u, query.Query("Leak", "VDD").TestNo);
            Assert.Equal(200u, query.Query("Freq", "Freq").TestNo);
            Assert.Null(query.Query("Leak", "CLK"));
            // Leak counts 2, one for each of its two pins. A suite that was never indexed gives
            // −1.
            Assert.Equal((2, -1), (query.Count("Leak"), query.Count("Nope")));
            // After BuildQuery, the name-only fail bin on rule 200 is the catalog's own LEAK_FAIL
            // instance.
            Assert.Same(catalog.GetSoftBinMapInfoByName("LEAK_FAIL"), catalog.GetBinningInfo(200).FailSoftBin);
            Assert.Equal(0.25, catalog.GetBinningOffsetByName(100));
            Assert.Null(catalog.GetBinningInfo(101));
        }

        [Fact]
        public void BuildQueryRefusesARuleNamingAnUnknownSoftBin()
        {
            var catalog = CatalogWithBins();
            catalog.Add(Rule(catalog, 100, "Leak", -1, 1, failBin: "NO_SUCH_BIN"));

            // An unresolvable fail bin name makes BuildQuery throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => catalog.BuildQuery());
        }

        /// <summary>
        /// With limits −1..1: a closed end counts its edge as in range, and an open end gives
        /// LowEqual or HighEqual on the edge. A NaN value is judged InRange.
        /// </summary>
        [Theory]
        [InlineData(BinningLimitFlags.Close, 1f, JudgeRangeResult.InRange)]
        [InlineData(BinningLimitFlags.Close, 1.5f, JudgeRangeResult.Higher)]
        [InlineData(BinningLimitFlags.LowOpen, -1f, JudgeRangeResult.LowEqual)]
        [InlineData(BinningLimitFlags.HighOpen, 1f, JudgeRangeResult.HighEqual)]
        [InlineData(BinningLimitFlags.Open, -2f, JudgeRangeResult.Lower)]
        [InlineData(BinningLimitFlags.Open, float.NaN, JudgeRangeResult.InRange)]
        public void JudgeHonoursOpenAndClosedLimits(BinningLimitFlags flags, float value, JudgeRangeResult expected)
        {
            var rule = Rule(new FlowCatalog(), 1, "S", -1, 1, pins: "", flags: flags);

            Assert.Equal(expected, rule.Judge(value).result);
            // A clone must judge the same value the same way.
            Assert.Equal(expected, rule.Clone().Judge(value).result);
            // JudgePF is true exactly when Judge gives InRange.
            Assert.Equal(expected == JudgeRangeResult.InRange, rule.JudgePF(value));
        }

        [Fact]
        public void SiblingsShareATestNumberAndItsGapsPassWithTheDefaultPassBin()
        {
            var catalog = CatalogWithBins();
            // Rules 300 (Bin1, 0..1) and 300 (Bin2, 2..3) are siblings. Rule 301 has a NaN low
            // limit.
            catalog.Update(new[] { Rule(catalog, 300, "Bin1", 0, 1), Rule(catalog, 300, "Bin2", 2, 3), Rule(catalog, 301, "Open", float.NaN, 5) });
            catalog.BuildQuery();
            var rule = catalog.GetBinningInfo(300);

            // Judging through either sibling returns the rule whose range holds the value: 2.5
            // lands in Bin2.
            Assert.Equal("Bin2", rule.Judge(2.5).bin.TestSuite);
            // 1.5 lies between the siblings' ranges, yet it is judged InRange with the default
            // pass soft bin.
            var gap = rule.Judge(1.5);
            Assert.Equal((JudgeRangeResult.InRange, "DEFAULT_SOFT_PASS_BIN"), (gap.result, gap.bin.PassSoftBin.Name));
            Assert.Equal(JudgeRangeResult.Higher, rule.Judge(4).result);
            // A NaN low limit leaves no lower bound, so −1e6 passes with a high limit of 5.
            Assert.True(catalog.GetBinningInfo(301).JudgePF(-1e6));
        }

        [Fact]
        public void ConvertScalesFromTheGivenUnitToTheRuleUnit()
        {
            var rule = new BinningInfo { Unit = "mV" };

            // 1.5 V is 1500 mV. With no unit given, 0.002 is read in the base unit and becomes 2
            // mV.
            Assert.Equal(1500, rule.Convert(1.5, "V"), 9);
            Assert.Equal(2, rule.Convert(0.002), 9);
        }

        [Fact]
        public void BinningOffsetsAreFoundBySuiteAndPinAndMustUseTheRuleUnit()
        {
            var catalog = CatalogWithBins();
            catalog.Add(Rule(catalog, 100, "Leak", -1, 1));
            catalog.BuildQuery();
            var offsets = new Dictionary<(string testSuite, string pinName), BinningOffsetInfo>
            {
                // The offset unit "UA" is accepted against the rule's "uA". Site 2 has no entry,
                // so its offset reads 0.0.
                [("Leak", "IO1")] = new BinningOffsetInfo("Leak", "IO1", true, "UA", new Dictionary<int, double> { [1] = 0.5 }),
            };
            catalog.BinningOffsetQuery.Update(offsets);

            var offset = catalog.BinningOffsetQuery.GetBinningOffsetInfo("Leak", "IO1");
            Assert.Equal((0.5, 0.0), (offset.GetOffsetValue(1), offset.GetOffsetValue(2)));
            Assert.Null(catalog.BinningOffsetQuery.GetBinningOffsetInfo("Leak", "VDD"));

            offsets[("Leak", "VDD")] = new BinningOffsetInfo("Leak", "VDD", true, "mV", new Dictionary<int, double>());
            // A mV offset on the uA rule for Leak fails the whole update, and the message carries
            // _70134.
            var exception = Assert.Throws<IxvotorException>(() => catalog.BinningOffsetQuery.Update(offsets));
            Assert.Contains("_70134", exception.Message);
        }
    }
}
