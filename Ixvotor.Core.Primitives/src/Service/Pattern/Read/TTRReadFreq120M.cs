/*
 * Builds one request command for a list of channels. It writes a two-byte header, then the channel
 * count as two bytes in reversed host byte order, then one zero-based byte per channel. No size
 * limit is applied, so all channels always go into a single command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    public class TTRReadFreq120M
    {
        public TTRReadFreq120M(List<ChannelInfo> channels)
        {
            this.Channels = channels;
        }

        public List<ChannelInfo> Channels { get; set; }

        private byte[] HeadBytes { get { return new byte[] { 0x0F, 0x08 }; } }

        public List<byte> GetBytes()
        {
            List<byte> cmds = new List<byte>();
            cmds.AddRange(HeadBytes);
            cmds.AddRange(GetUshortBytes((ushort)Channels.Count));
            Channels.ForEach(channel =>
            {
                // Channel 1 is sent as byte 0.
                cmds.Add((byte)(channel.No - 1));
            });
            return cmds;
        }

        private byte[] GetUshortBytes(ushort ushortValue)
        {
            var buf = BitConverter.GetBytes(ushortValue);
            Array.Reverse(buf);

            return buf;
        }
    }
}
