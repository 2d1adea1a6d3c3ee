/*
 * Builds load-board relay commands: header bytes 14, 37 followed by a four-byte channel mask. The
 * first overload turns slot-wide channel numbers into slot-local 1–8 and updates RelayEnable on
 * the channel map's load board infos. It then reads those flags back and passes the matching
 * channel numbers to HandleBit, which places each one through MarkInArray. The second overload
 * does the same for UT channels picked by pin name, via UTRelayMode, and the reverse modes invert
 * only the last mask byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.Enums;
using Newtonsoft.Json;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;

using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Gramar;
using Ixvotor.Core.Hardware;

using Ixvotor.Core.Model.ACTiming;
using static Ixvotor.Core.Primitives.Global;
using Ixvotor.Core.Model;
using Ixvotor.Core.Primitives.Service.System;
using NLog;

namespace Ixvotor.Core.Primitives.Service.System

{
    public class LoadBoardRelayCommandFactory : ILoadBoardRelayCommandFactory
    {
        /// <summary>
        /// Channels per mask byte and the largest slot-local channel accepted.
        /// </summary>
        const int MAXCHANNEL = 8;

        /// <summary>
        /// Index of the last mask byte; HandleBit builds RELAY_INDEX + 1 bytes.
        /// </summary>
        const int RELAY_INDEX = 3;

        const int LOADBOARD_CHANNEL_COUNT = 8;

        public IFlowRunnerContext Context { get; }

        public LoadBoardRelayCommandFactory(IFlowRunnerContext context) { Context = context; }


        public List<byte> GetLoadBoardRelayCmd(LoadBoardRelayMode loadBoardRelayMode, int[] channels)
        {
            if (loadBoardRelayMode == LoadBoardRelayMode.Sets || loadBoardRelayMode == LoadBoardRelayMode.SetReverse)
            {
                channels = GetLoadBoardChannelsBySlotNo(channels, Context.SlotNo);
                Array.Sort(channels);
                // The length test keeps Max from throwing when no requested channel belongs to
                // this slot.
                if (channels.Length != 0 && channels.Max() > MAXCHANNEL)
                {
                    throw new ArgumentOutOfRangeException($"GetLoadBoardCmd通道值不能大于{MAXCHANNEL}!");
                }
            }

            var relayCmd = new byte[] { 14, 37, 0, 0, 0, 0 };
            var loadBoardInfos = Context.ChannelMapProvider.GetLoadBoardInfos();
            List<byte> bytes = new List<byte>();
            switch (loadBoardRelayMode)
            {
                    // Off marks every relay flag enabled and sends an all-ones mask; On clears
                    // them all and sends zeros.
                    case LoadBoardRelayMode.Off:
                        loadBoardInfos.ForEach(t => { t.RelayEnable = true; });
                        relayCmd[2] = 255;
                        relayCmd[3] = 255;
                        relayCmd[4] = 255;
                        relayCmd[5] = 255;
                        bytes = new List<byte>(relayCmd);
                        break;

                    case LoadBoardRelayMode.On:
                        loadBoardInfos.ForEach(t => { t.RelayEnable = false; });
                        bytes = new List<byte>(relayCmd);
                        break;

                    case LoadBoardRelayMode.Sets:
                        // Encodes every info marked enabled, not only the channels passed in.
                        // Example: enabled {1, 3} give 0x80 | 0x20, so the result is 14, 37, 0, 0,
                        // 0, 0xA0.
                        loadBoardInfos.Where(t => channels.Contains(t.No)).ToList().ForEach(t => { t.RelayEnable = true; });
                        int[] operatingChannels = loadBoardInfos.Where(t => t.RelayEnable).Select(t => t.No).Distinct().OrderBy(t => t).Select(t => t).ToArray();
                        bytes = new List<byte>();
                        bytes.Add(14);
                        bytes.Add(37);
                        bytes.AddRange(HandleBit(operatingChannels, BitConvert.ZeroToOne));

                        break;
                    case LoadBoardRelayMode.SetReverse:
                        loadBoardInfos.Where(t => channels.Contains(t.No)).ToList().ForEach(t => { t.RelayEnable = false; });
                        // Example: only channel 2 disabled gives 0x40, inverted below to 0xBF, so
                        // disabled channels read as 0: 14, 37, 0, 0, 0, 0xBF.
                        int[] operatingChannels2 = loadBoardInfos.Where(t => !t.RelayEnable).Select(t => t.No).Distinct().OrderBy(t => t).Select(t => t).ToArray();
                        bytes = new List<byte>();
                        var bytes2 = HandleBit(operatingChannels2, BitConvert.ZeroToOne);
                        // The header is added only inside this test; HandleBit returns four bytes,
                        // so it passes.
                        if (bytes2.Length >= RELAY_INDEX)
                        {
                            bytes2[RELAY_INDEX] = (byte)~bytes2[RELAY_INDEX];
                            bytes.Add(14);
                            bytes.Add(37);
                            bytes.AddRange(bytes2);
                        }
                        break;
            }
            return bytes;
        }

        /// <summary>
        /// Pins whose channel info is not a UTChannelInfo are skipped; the filter below matches all
        /// the rest, since each was just given this mode.
        /// </summary>
        public List<byte> GetLoadBoardRelayCmd(string[] pinNames, UTRelayMode utRelayMode)
        {
            List<byte> cmds = new List<byte> { 14, 37 };
            var chanels = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).OfType<UTChannelInfo>().ToList();
            chanels.ForEach(t => t.UTRelayMode = utRelayMode);
            int[] operatingChannels = chanels.Where(t => t.UTRelayMode == utRelayMode).Select(t => t.No).Distinct().OrderBy(t => t).Select(t => t).ToArray();
            byte[] bytes = HandleBit(operatingChannels, BitConvert.ZeroToOne);
            // Any mode other than Connect or Reverse returns only the header.
            switch (utRelayMode)
            {
                case UTRelayMode.UTRelayConnect:
                    cmds.AddRange(bytes);
                    break;
                case UTRelayMode.UTRelayReverse:
                    if (bytes.Length >= RELAY_INDEX)
                    {
                        bytes[RELAY_INDEX] = (byte)~bytes[RELAY_INDEX];
                        cmds.AddRange(bytes);
                    }
                    break;
            }
            return cmds;
        }

        /// <summary>
        /// ORs each channel's bit into its byte, so a duplicate channel has no extra effect.
        /// </summary>
        private byte[] HandleBit(int[] channel, BitConvert bitConvert)
        {
            var bytes = new byte[RELAY_INDEX + 1];
            var Byte_Data = 0;
            IndexAndValue iv = new IndexAndValue();
            var convert = 0;
            if (bitConvert == BitConvert.ZeroToOne)
            {
                convert = 0;
                Byte_Data = 0x00;
            }
            else if (bitConvert == BitConvert.OneToZero)
            {
                convert = 1;
                Byte_Data = 0xff; 
            }

            for (var i = 0; i < channel.Length; i++)
            {
                iv = MarkInArray(channel[i], Byte_Data, convert);
                bytes[iv.Index] = Convert.ToByte(bytes[iv.Index] | iv.Value);
            }
            return bytes;
        }

        /// <summary>
        /// Channels 1–8 go to the last byte, 9–16 to the one before, with the lowest channel of
        /// each group in bit 7. Example: 3 gives offset 5, value 0x20, index 3; 8 gives bit 0 of
        /// index 3; 9 gives 0x80 at index 2.
        /// </summary>
        private IndexAndValue MarkInArray(int channel, int byteData, int convert)
        {
            IndexAndValue o = new IndexAndValue();
            o.Index = 0;
            o.Value = 0;
            int offset = 0;
            if (channel % MAXCHANNEL == 0)
            {
                o.Index = channel / MAXCHANNEL - 1;
                channel = MAXCHANNEL;
                offset = 0;
            }
            else
            {
                o.Index = channel / MAXCHANNEL;
                channel = channel % MAXCHANNEL;
                offset = MAXCHANNEL - channel;
            }

            if (convert == 0)
            {
                o.Value = byteData | (1 << offset);
            }
            else if (convert == 1)
            {
                o.Value = byteData & ~(1 << offset);
            }
            else
            {
                o.Value = byteData;
            }
            // Counts from the end so low channels sit in the last byte.
            o.Index = RELAY_INDEX - o.Index;
            return o;
        }

        /// <summary>
        /// Slot n owns channels (n−1)·8+1 to n·8; each is reduced to 1–8 and the others are
        /// dropped. Example: slot 2 maps 9 → 1 and 16 → 8 and drops 17.
        /// </summary>
        private int[] GetLoadBoardChannelsBySlotNo(int[] channels, int slotNo)
        {
            var ret = new List<int>();
            foreach(var ch in channels)
            {
                if (((slotNo - 1) * LOADBOARD_CHANNEL_COUNT < ch) && (ch <= slotNo * LOADBOARD_CHANNEL_COUNT))
                {
                    var y = ch % LOADBOARD_CHANNEL_COUNT;
                    var x = (y == 0) ? LOADBOARD_CHANNEL_COUNT : y;
                    ret.Add(x);
                }
            }
            return ret.ToArray();
        }
    }
}
