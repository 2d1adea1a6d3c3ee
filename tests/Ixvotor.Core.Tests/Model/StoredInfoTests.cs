/*
 * Runs round trips of stored pattern, shmoo and result data in a temporary folder that Dispose
 * deletes. PatternInfoStorage saves infos per slot into one JSON file per slot, named by its
 * prefix and slot number. ShmooInfoStorage writes and reads result JSON and returns null for a bad
 * or absent file. The last two tests check the vector text written for a pre-handled pattern and
 * the report text built for a pattern result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Shmoo;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public sealed class StoredInfoTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ixvotor-model-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void TrimInfosRoundTripPerSlotThroughTheirJsonFiles()
        {
            var saved = new PatternInfoStorage<TrimOrder>("TTRTrimInfoJson");
            var trim = new TrimOrder { PatternName = "P1", SignalNames = new List<string> { "A", "B" } };
            // The head text is parsed into the head stored under key 0 before saving.
            trim.DicPatHead[0] = trim.HandlePatternHeadCmd("12 3A BC D5 6F 12 34 56");
            // The info is stored under slot 2 only.
            saved.UpdateInfos(trim, 2);
            saved.SaveInfos(_folder);
            PatternInfoStorage<TrimOrder>.SaveToBin(_folder, "P1", new byte[] { 1, 2, 3 });

            var loaded = new PatternInfoStorage<TrimOrder>("TTRTrimInfoJson");
            loaded.LoadInfos(2, _folder);
            // Slot 3 has no file, so loading it returns normally and GetInfo then gives null for
            // that slot.
            loaded.LoadInfos(3, _folder);

            Assert.True(File.Exists(Path.Combine(_folder, "TTRTrimInfoJson_2.json")));
            var head = loaded.GetInfo("P1", 2).DicPatHead[0];
            // Each parsed head field comes back unchanged after the JSON round trip.
            Assert.Equal((1, 2, 3, 0xABCD, 0x56, 0xF123456), (head.misc_cfg, head.pattern_rate, head.cycle_cfg, head.cycle_num, head.cpld_index, head.repeat_num));
            Assert.Equal(new[] { "A", "B" }, loaded.GetInfo("P1", 2).SignalNames);
            Assert.Null(loaded.GetInfo("P1", 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_folder, "P1.bin")));
        }

        [Fact]
        public void ShmooResultsRoundTripAndUnreadableFilesGiveNothing()
        {
            // The results dictionary is keyed by double, and its values come back after the JSON
            // is read.
            ShmooInfoStorage.SaveToJson(_folder, "Vmin", new VMinVMaxSiteResult { PointsResults = new Dictionary<double, uint> { [1.5] = 0, [1.6] = 3 } });
            File.WriteAllText(Path.Combine(_folder, "Bad.json"), "{ not json");

            var loaded = ShmooInfoStorage.LoadFromJson<VMinVMaxSiteResult>(Path.Combine(_folder, "Vmin.json"));

            Assert.Equal(3u, loaded.PointsResults[1.6]);
            // Unparseable JSON and a missing file both give null instead of an exception.
            Assert.Null(ShmooInfoStorage.LoadFromJson<VMinVMaxSiteResult>(Path.Combine(_folder, "Bad.json")));
            Assert.Null(ShmooInfoStorage.LoadFromJson<VMinVMaxSiteResult>(Path.Combine(_folder, "None.json")));
        }

        [Fact]
        public void PreHandledPatternIsWrittenAsVectorText()
        {
            var pattern = new PatternPreHandleInfo("P1") { PinNames = new List<string> { "A", "B" } };
            pattern.PatternLineMsgs.Add(new PatternLineMsg { Msg = new List<char> { '0', '1' }, RowIndex = 0 });
            pattern.PatternLineMsgs.Add(new PatternLineMsg { PatternKeyWord = OpCode.REPEAT, KeyWordValue = 3, CapValue = "", Msg = new List<char> { 'H', 'L' }, RowIndex = 1 });
            pattern.PatternLineMsgs.Add(new PatternLineMsg { PatternKeyWord = OpCode.CAP, CapValue = "caplcm()", Msg = new List<char> { 'X', 'X' }, RowIndex = 2 });
            var path = Path.Combine(Directory.CreateDirectory(_folder).FullName, "P1.vec");

            pattern.ToFile(path);

            // The header lists the pins, then each row becomes one line ending in //row index. A
            // plain row starts with two spaces, REPEAT writes its keyword and count, and CAP
            // writes the CapValue text in place of a keyword.
            Assert.Equal(new[] { "vector ($tset,A,B)", "{", "  >TS1 0 1; //0", "REPEAT 3 >TS1 H L; //1", "caplcm() >TS1 X X; //2", "}" }, File.ReadAllLines(path));
        }

        [Fact]
        public void PatternResultReportListsSitesAndErrorLines()
        {
            var catalog = ModelTestCatalog.TwoSites();
            var error = new ReadErrorMsg(5, catalog.GetChannelInfo(1, 1, "IO1")) { Errorline = 7 };
            var result = new Result(new PatternRecordLoad { PatternName = "P1", Cycle = 128 }, new BinningInfo { TestNo = 100, TestName = "FT_P1" }, false,
                new[] { 2 }, new[] { 1 }, new List<ReadErrorMsg> { error, new ReadErrorMsg(9, error.ChannelInfo) { Errorline = 11 } },
                new Dictionary<ReadMemoryFlag, uint>(), new Dictionary<int, bool>(), new Dictionary<int, List<string>>());

            var report = result.ToString();

            Assert.Contains("       100   P      2   P1", report);
            Assert.Contains("       100  *F*     1   P1", report);
            Assert.Contains("FT_P1", report);
            Assert.Contains("   1  *F*  IO1                    7,11", report);
            // The error line is printed with two digits.
            Assert.Equal("Site:1\tChannel:1_IO1\tErrorLine:07\tFail" + Environment.NewLine, error.GetErrorMsg());
        }
    }
}
