/*
 * Builds the byte commands for a capture request over one inclusive cycle range and a list of
 * channels. GetBytes writes a header, the start and end cycles as four-byte fields, a two-byte
 * channel count and one zero-based byte per channel. When the estimated payload exceeds
 * TCP_MAX_CMD_LEN, it uses ChunkList to spread the channels over several commands, and each
 * command repeats the same range.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    public class TTRCapInfo50M
    {
        const int TCP_MAX_CMD_LEN = 1446;

        public TTRCapInfo50M(int start, int end, List<ChannelInfo> channels)
        {
            this.StartCycle = start;
            this.EndCycle = end;
            this.Channels = channels;
        }

        public int StartCycle { get; set; }

        public int EndCycle { get; set; }

        public List<ChannelInfo> Channels { get; set; }

        private byte[] HeadBytes { get { return new byte[] { 0x0F, 0x06 }; } }

        public List<List<byte>> GetBytes()
        {
            List<List<byte>> cmds = new List<List<byte>>();
            // Both ends are inclusive, so cycles 0 to 999 count as 1000, and 1000 / 8 = 125 per
            // channel.
            int countCycle = EndCycle - StartCycle + 1;
            int length = countCycle / 8 * Channels.Count;
            // With 12 channels that is 1500, which is above the limit, so the split branch runs. A
            // range shorter than eight cycles gives 0 and always fits in one command.
            if (length <= TCP_MAX_CMD_LEN)
            {
                // 一条命令传完
                List<byte> bytes = new List<byte>();
                bytes.AddRange(HeadBytes);
                bytes.AddRange(GetIntBytes(StartCycle));
                bytes.AddRange(GetIntBytes(EndCycle));
                bytes.AddRange(GetUshortBytes((ushort)Channels.Count));
                Channels.ForEach(channel =>
                {
                    bytes.Add((byte)(channel.No - 1));
                });
                cmds.Add(bytes);
            }
            else
            {
                // The divisor cannot be zero here because length exceeded the limit. In the
                // example above, 1446 / 125 = 11, giving two commands of 11 and 1 channels.
                int divideChannelCount = Math.Max(1, TCP_MAX_CMD_LEN / (countCycle / 8));
                var channelGroups = ChunkList(Channels, divideChannelCount);
                foreach (var grouChannels in channelGroups)
                {
                    List<byte> bytes = new List<byte>();
                    bytes.AddRange(HeadBytes);
                    bytes.AddRange(GetIntBytes(StartCycle));
                    bytes.AddRange(GetIntBytes(EndCycle));
                    bytes.AddRange(GetUshortBytes((ushort)grouChannels.Count));
                    grouChannels.ForEach(channel =>
                    {
                        // Each channel number is sent zero-based in one byte.
                        bytes.Add((byte)(channel.No - 1));
                    });
                    cmds.Add(bytes);
                }
            }
            return cmds;
        }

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
            // Reversing BitConverter's host-order bytes gives big-endian output on a little-endian
            // host.
            var buf = BitConverter.GetBytes(intValue);
            Array.Reverse(buf);

            return buf;
        }

        private byte[] GetUshortBytes(ushort ushortValue)
        {
            var buf = BitConverter.GetBytes(ushortValue);
            Array.Reverse(buf);

            return buf;
        }
    }
}
