/*
 * Builds the byte commands for a capture request over a list of cycle numbers and a list of
 * channels. GetBytes first collapses Cycles into runs of consecutive numbers with
 * SplitCyclesGroups. It then estimates the payload as the cycle count divided by eight, times the
 * channel count. When that estimate exceeds TCP_MAX_CMD_LEN, ChunkList splits the channels so that
 * each command carries only some of them. Every command repeats the same header and the full run
 * list, with GetIntBytes and GetUshortBytes supplying the numeric fields in reversed byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    public class TTRCapInfo120M
    {
        /// <summary>
        /// Upper bound for the estimated size of one command; above it, the channels are spread
        /// over several commands.
        /// </summary>
        const int TCP_MAX_CMD_LEN = 1446;

        public TTRCapInfo120M(List<long> cycles, List<ChannelInfo> channels)
        {
            this.Cycles = cycles;
            this.Channels = channels;
        }

        public List<long> Cycles { get; set; }

        public List<ChannelInfo> Channels { get; set; }

        private byte[] HeadBytes { get { return new byte[] { 0x0F, 0x07 }; } }

        public List<List<byte>> GetBytes()
        {
            List<List<byte>> cmds = new List<List<byte>>();
            int countCycle = Cycles.Count;
            // Integer division: 100 cycles and 20 channels give 12 * 20 = 240, which fits in one
            // command. Fewer than eight cycles give 0, so that case always takes the
            // single-command branch.
            int length = countCycle / 8 * Channels.Count;
            var cycleSegments = SplitCyclesGroups(Cycles);
            if (length <= TCP_MAX_CMD_LEN)
            {
                // 一条命令传完
                List<byte> bytes = new List<byte>();
                bytes.AddRange(HeadBytes);
                // The run count is written as a single byte, followed by each run's first and last
                // cycle as four-byte fields.
                bytes.Add((byte)cycleSegments.Count);
                cycleSegments.ForEach(cycles =>
                {
                    int start = (int)cycles.First();
                    int end = (int)cycles.Last();
                    bytes.AddRange(GetIntBytes(start));
                    bytes.AddRange(GetIntBytes(end));
                });
                bytes.AddRange(GetUshortBytes((ushort)Channels.Count));
                Channels.ForEach(channel =>
                {
                    // Channel numbers are sent zero-based, so channel 1 goes out as byte 0.
                    bytes.Add((byte)(channel.No - 1));
                });
                cmds.Add(bytes);
            }
            else
            {
                // This branch runs only when length exceeded the limit, so countCycle / 8 is at
                // least 1 and the divisor cannot be zero. For example, 4000 cycles give 500 per
                // channel, and 1446 / 500 = 2 channels per command, so four channels become two
                // commands. Math.Max keeps at least one channel per command when a single channel
                // alone exceeds the limit.
                int divideChannelCount = Math.Max(1, TCP_MAX_CMD_LEN / (countCycle / 8));
                var channelGroups = ChunkList(Channels, divideChannelCount);
                foreach (var grouChannels in channelGroups)
                {
                    List<byte> bytes = new List<byte>();
                    bytes.AddRange(HeadBytes);
                    bytes.Add((byte)cycleSegments.Count);
                    cycleSegments.ForEach(cycles =>
                    {
                        int start = (int)cycles.First();
                        int end = (int)cycles.Last();
                        bytes.AddRange(GetIntBytes(start));
                        bytes.AddRange(GetIntBytes(end));
                    });
                    // Each command carries its own chunk's channel count, not the total.
                    bytes.AddRange(GetUshortBytes((ushort)grouChannels.Count));
                    grouChannels.ForEach(channel =>
                    {
                        bytes.Add((byte)(channel.No - 1));
                    });
                    cmds.Add(bytes);
                }
            }
            return cmds;
        }

        /// <summary>
        /// 将列表中的顺序数字分组
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<List<long>> SplitCyclesGroups(List<long> list)
        {
            // A run breaks whenever a value is not exactly one more than the previous one. So
            // [3,4,5,9,10] gives [[3,4,5],[9,10]], a duplicate such as [5,5] gives two runs, and
            // descending input gives one run per value.
            List<List<long>> globalList = new List<List<long>>();

            //判断传入的列表是否为空
            if (list == null || list.Count == 0)
            {
                // An empty list yields no runs, so GetBytes writes a run count of 0 and no cycle
                // fields.
                return globalList;
            }

            List<long> localList = new List<long> { list[0] };

            //顺序遍历列表
            for (int j = 1; j < list.Count; j++)
            {
                //与上一个数相比
                if (list[j] == list[j - 1] + 1L)
                {
                    //连续，加入相同子列表
                    localList.Add(list[j]);
                }
                else
                {
                    //不连续，加入全局序列，开辟新的子序列
                    globalList.Add(localList);
                    localList = new List<long>() { list[j] };
                }
            }
            // The last run is still open when the loop ends; without this line it would be
            // dropped.
            globalList.Add(localList);

            return globalList;
        }

        /// <summary>
        /// Splits the channels in order into chunks of the given size, and the last chunk may be
        /// smaller: five channels with size 2 give chunks of 2, 2 and 1.
        /// </summary>
        private List<List<ChannelInfo>> ChunkList(List<ChannelInfo> source, int size)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / size)
                .Select(group => group.Select(v => v.Value).ToList())
                .ToList();
        }

        private byte[] GetIntBytes(int intValue)
        {
            // BitConverter uses the host byte order, so reversing it gives big-endian output on a
            // little-endian host.
            var buf = BitConverter.GetBytes(intValue);
            Array.Reverse(buf);

            return buf;
        }

        private byte[] GetUshortBytes(ushort ushortValue)
        {
            // Two-byte counterpart of GetIntBytes, with the same reversed byte order.
            var buf = BitConverter.GetBytes(ushortValue);
            Array.Reverse(buf);

            return buf;
        }
    }
}
