/*
 * A user-style IxvotorCode subclass is injected with a bench context, then calls the DPS, judging
 * and logging helpers as a test program would. Those helpers write the datalog, raw text, report
 * and CSV files into the datalog output folder. The tests read the files back line by line, round
 * the value fields, compare them with exact lines, and check each site's bin state in the channel
 * map.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives;
using Ixvotor.Core.Primitives.Extend;
using Ixvotor.Core.Primitives.Service;
using Xunit;
using DatalogFiles = Ixvotor.Core.Primitives.Datalog;

namespace Ixvotor.Core.Tests.Logging
{
    public class LoggingTests
    {
        /// <summary>
        /// A test program as a user writes it: measure, judge, log.
        /// </summary>
        private sealed class TestProgram : IxvotorCode
        {
            /// <summary>
            /// Forces 1.2 V on VDD, takes a judged measure under the binning's test number, and
            /// logs one PTR line per site from that site's own result.
            /// </summary>
            public List<SiteInfo> Idd(BinningInfo binning)
            {
                DPS.Force(new[] { "VDD" }, 1.2, DpsMode.FVMI, DpsIRange._60mA, VRange.Normal);
                var sites = DPS.Measure(new[] { "VDD" }, true, binning.TestNo);
                sites.ForEach(s => LogNumeric(s.No, "VDD", binning, s["VDD"].Result));
                return sites;
            }

            public void Records(SoftBinMapInfo failBin)
            {
                // The Func binning's test number 200 shows on every FTR line this method writes.
                var func = CreateBooleanBinningInfo(200, "Func", "IO1+IO2", failBin);
                // Both sites are listed as passing, so the pattern-level FTR lines read P for site
                // 1 and site 2.
                var result = new Result { PatternName = "pat", PassSites = new[] { 1, 2 } };
                LOG.LogBoolean(result, func);
                JUDGER.JudgePat(result, func);
                // Per-pin records take a channel from the map, site and pin name; site 2 is logged
                // as failing, so its line also goes to the raw text file.
                LogBoolean(FlowRunnerContext.ChannelMapProvider.GetChannelInfo(1, "IO1"), func, "pat", true);
                LogBoolean(FlowRunnerContext.ChannelMapProvider.GetChannelInfo(2, "IO1"), func, "pat", false);
                // Limits -1 to 1 in uA: 0.5e-6 A logs as 0.5uA and passes, 2e-6 A logs as 2uA and
                // fails.
                var leak = CreateNumericalBinningInfo(300, "Leak", "IO1+IO2-IO1", new RangeFloat { Min = -1, Max = 1 }, "uA", failBin);
                LogNumeric(1, "IO2", leak, 0.5e-6);
                LogNumeric(2, "IO2", leak, 2e-6);
                LogRawText("raw line");
                ((SystemService)SYSTEM).Log.LogRawText("system line");
                LogReportText("report line");
                // The header, body and foot each become one comma-joined CSV line; the body writes
                // the site, the binning's test number and name, and the value.
                PostCsvHeader(new List<string> { "site", "testNo", "test", "value" });
                PostCsvBody(1, leak, "0.5");
                PostCsvFoot(new List<string> { "end" });
            }
        }

        /// <summary>
        /// A file that was never written reads as no lines, so an assertion against it fails on
        /// content rather than on a missing file.
        /// </summary>
        private static string[] Lines(TestBench bench, string file)
        {
            string path = Path.Combine(bench.Ctx.Datalog.GetOutputFolder(), file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void TwoSitesMeasuredAgainstANumericBinningAreLoggedAndBinned()
        {
            using var bench = JudgingTests.Bench();
            // Site 2's VDD load: 1.2 V over 500 ohm is 2.4 mA, above the 2 mA limit, while site 1
            // reads 1.2 mA.
            bench.Board.Dps[2].LoadOhms = 500;
            var program = new TestProgram();
            program.Inject(bench.Ctx);

            program.Idd(bench.Ctx.BinHandler.GetBinningByTestNo(100));

            Assert.Equal(new[]
            {
                "PTR site=1 testNo=100 test=IDD pin=VDD value=1.2mA low=0 high=2 P",
                "PTR site=2 testNo=100 test=IDD pin=VDD value=2.4mA low=0 high=2 F"
            }, Lines(bench, DatalogFiles.DATALOG_FILE).Select(RoundValue));
            // The raw text file keeps only the failing PTR line.
            Assert.Equal(new[] { "PTR site=2 testNo=100 test=IDD pin=VDD value=2.4mA low=0 high=2 F" }, Lines(bench, DatalogFiles.RAW_TEXT_FILE).Select(RoundValue));
            var bins = bench.Ctx.ChannelMapProvider.GetAllSiteInfos().OrderBy(s => s.No).Select(s => s.SiteTestInfo)
                .Select(t => (t.Status, t.SoftBinName, t.SoftBin, t.HardBinName, t.HardBin, t.TestNo));
            // Site 2 falls into SB_FAIL (soft 5) and HB_FAIL (hard 2); site 1 takes the default
            // pass bins, and both carry test number 100.
            Assert.Equal(new[]
            {
                (SiteBinStatus.Pass, "DEFAULT_SOFT_PASS_BIN", (ushort)1, "DEFAULT_HARD_PASS_BIN", (ushort)1, 100u),
                (SiteBinStatus.Fail, "SB_FAIL", (ushort)5, "HB_FAIL", (ushort)2, 100u)
            }, bins);
            Assert.Equal(new[] { 2 }, bench.Ctx.Judger.GetFailSite());
            Assert.Empty(bench.StandIn.Errors);
        }

        [Fact]
        public void TestProgramHelpersWriteEachRecordKind()
        {
            using var bench = new TestBench();
            var program = new TestProgram();
            program.Inject(bench.Ctx);

            program.Records(bench.Catalog.GetSoftBinMapInfoByName("SB_FAIL"));

            Assert.Equal(new[]
            {
                "FTR site=1 testNo=200 test=Func pin= pattern=pat P",
                "FTR site=2 testNo=200 test=Func pin= pattern=pat P",
                "FTR site=1 testNo=200 test=Func pin=IO1 pattern=pat P",
                "FTR site=2 testNo=200 test=Func pin=IO1 pattern=pat F",
                "PTR site=1 testNo=300 test=Leak pin=IO2 value=0.5uA low=-1 high=1 P",
                "PTR site=2 testNo=300 test=Leak pin=IO2 value=2uA low=-1 high=1 F"
            }, Lines(bench, DatalogFiles.DATALOG_FILE).Select(RoundValue));
            Assert.Equal(new[]
            {
                "FTR site=2 testNo=200 test=Func pin=IO1 pattern=pat F",
                "PTR site=2 testNo=300 test=Leak pin=IO2 value=2uA low=-1 high=1 F",
                "raw line",
                "system line"
            }, Lines(bench, DatalogFiles.RAW_TEXT_FILE).Select(RoundValue));
            Assert.Equal(new[] { "report line" }, Lines(bench, DatalogFiles.REPORT_FILE));
            Assert.Equal(new[] { "site,testNo,test,value", "1,300,Leak,0.5", "end" }, Lines(bench, DatalogFiles.CSV_FILE));
            // Both sites stay Pass under test 200, because JudgePat saw a result that passes both
            // sites; the failing log lines did not change the bin state.
            Assert.All(bench.Ctx.ChannelMapProvider.GetAllSiteInfos(), s => Assert.Equal((SiteBinStatus.Pass, 200u), (s.SiteTestInfo.Status, s.SiteTestInfo.TestNo)));
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// The value field rounded to 6 digits, so that ADC steps do not matter.
        /// </summary>
        private static string RoundValue(string line)
        {
            // Matches the number after "value=" and any unit letters, rounds the number to 2
            // decimal places, and puts the unit back, so 2.39999mA becomes 2.4mA and 2.0uA prints
            // as 2uA. The invariant culture keeps the dot as the decimal separator.
            return System.Text.RegularExpressions.Regex.Replace(line, @"value=(-?[0-9.E+-]+)([a-zA-Z]*)",
                m => "value=" + System.Math.Round(double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 2)
                    .ToString(System.Globalization.CultureInfo.InvariantCulture) + m.Groups[2].Value);
        }
    }
}
