using System;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.LoadBoard;
using Xunit;
using static Ixvotor.Core.Tests.Model.ModelTestCatalog;

namespace Ixvotor.Core.Tests.SystemJobs
{
    public class LoadBoardRelayTests
    {
        /// <summary>
        /// UT1 on load-board channels 1 (site 1) and 2 (site 2), UT2 on 7 and 8.
        /// </summary>
        private static TestBench UtBench()
        {
            return new TestBench(fill: c => Benches.AddRows(c,
                Row("UT1", 1, 1, 1, AllSignalType.UT), Row("UT1", 1, 2, 2, AllSignalType.UT), Row("UT2", 1, 1, 7, AllSignalType.UT), Row("UT2", 1, 2, 8, AllSignalType.UT)));
        }

        [Theory]
        [InlineData(UTRelayMode.UTRelayConnect, new[] { 0, 0, 0, 0xC0 })]
        [InlineData(UTRelayMode.UTRelayReverse, new[] { 0, 0, 0, 0x3F })]
        public void UtPinsSetTheirChannelBits(UTRelayMode mode, int[] expected)
        {
            using var bench = UtBench();

            // IO1 is named too, but it is an IO pin on channels 1 and 2, so it adds nothing beyond
            // UT1's own channels 1 and 2.
            bench.Ctx.System.LoadBoardRelay.SetLoadBoard(mode, new[] { "UT1", "IO1" });

            // Channels 1 and 2 are the top two bits of the last byte, so Connect gives 0x80 | 0x40
            // = 0xC0. Reverse gives 0x3F, the other six bits of that byte.
            Assert.Equal(expected.Select(t => (byte)t), bench.Board.LoadBoardRelays);
            Assert.All(bench.Ctx.ChannelMapProvider.GetChannelInfos(new[] { "UT1" }).Cast<UTChannelInfo>(), t => Assert.Equal(mode, t.UTRelayMode));
            // UT2 was not named in the call, so its channels keep Relay_Off.
            Assert.Equal(UTRelayMode.Relay_Off, bench.Ctx.ChannelMapProvider.GetChannelInfos(new[] { "UT2" }).Cast<UTChannelInfo>().First().UTRelayMode);
            Assert.Empty(bench.StandIn.Errors);
        }

        /// <summary>
        /// Calls "mode:channels" in order, then the bitmap of the last one (channel 1 = MSB of the
        /// last byte; slot 1 keeps the global channels 1..8).
        /// </summary>
        [Theory]
        [InlineData("Off:", new[] { 0xFF, 0xFF, 0xFF, 0xFF })]
        [InlineData("Sets:1,3|On:", new[] { 0, 0, 0, 0 })]
        [InlineData("Sets:1,3|Sets:8,9", new[] { 0, 0, 0, 0xA1 })]
        [InlineData("Sets:1,3,8|SetReverse:3", new[] { 0, 0, 0, 0x81 })]
        public void ChannelFormSendsTheUnionOfEnabledChannels(string calls, int[] expected)
        {
            using var bench = new TestBench();

            // Each entry splits into a mode name and a channel list. "Off:" yields an empty list
            // because empty entries are dropped.
            foreach (var call in calls.Split('|').Select(t => t.Split(':')))
            {
                var channels = call[1].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
#pragma warning disable CS0618
                // The channel overload is marked obsolete, so warning CS0618 is silenced around
                // it.
                bench.Ctx.System.LoadBoardRelay.SetLoadBoard(Enum.Parse<LoadBoardRelayMode>(call[0]), channels);
#pragma warning restore CS0618
            }

            // "Sets:1,3|Sets:8,9" gives 0xA1 = 0x80 (channel 1) + 0x20 (channel 3) + 0x01 (channel
            // 8). Channel 9 is outside slot 1 and sets no bit. "Sets:1,3,8|SetReverse:3" drops
            // channel 3, giving 0x81.
            Assert.Equal(expected.Select(t => (byte)t), bench.Board.LoadBoardRelays);
            Assert.Equal(new byte[] { 0x0E, 0x25 }, bench.Board.Commands.Last().Bytes.Take(2));
            Assert.Empty(bench.StandIn.Errors);
        }
    }
}
