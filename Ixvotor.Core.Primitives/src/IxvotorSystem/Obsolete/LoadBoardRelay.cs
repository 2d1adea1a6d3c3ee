/*
 * Builds the six-byte load-board relay command, a 0x0E 0x25 header followed by four relay-bit
 * bytes, and sends it over context.Communicator when tcpEnable is set. GetLoadBoardCmd chooses the
 * content by mode. For the single-channel modes it first reduces global channel numbers to the
 * current slot's 1–8 range, then sets RelayEnable on the LoadBoardInfo entries from the channel
 * map provider. The data bytes are built from every entry whose flag matches, not only from the
 * channels passed in. HandleBit does this encoding and asks MarkInArray where each channel's bit
 * lives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Primitives.Service.System;

namespace Ixvotor.Core.Primitives.IxvotorSystem.Obsolete
{
    [System.Obsolete]
    public static class LoadBoardRelay
    {
        private const int MAXCHANNEL = 8;      //最大通道有效值
        private const int RELAY_INDEX = 3;     //矩阵码对应的索引

        /// <summary>
        /// 处理单个通道
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="bitConvert"></param>
        /// <returns></returns>
        private static byte[] HandleBit(int[] channel, BitConvert bitConvert)
        {
            // Starts from four zero bytes and ORs in one mask per channel. With ZeroToOne each
            // channel sets its single bit, so channels 1 and 3 give cmd[3] = 0x80 | 0x20 = 0xA0. A
            // BitConvert value other than the two handled keeps the ZeroToOne settings.
            byte[] cmd = new byte[4] { 0, 0, 0, 0 };
            int byteData = 0;
            IndexAndValue indexAndValue = new IndexAndValue();
            int convert = 0;
            if (bitConvert == BitConvert.ZeroToOne) //将0转为1
            {
                convert = 0;
                byteData = 0;
            }
            else if (bitConvert == BitConvert.OneToZero)
            {
                convert = 1;
                byteData = 255;
            }

            for (int i = 0; i < channel.Length; i++)
            {
                indexAndValue = MarkInArray(channel[i], byteData, convert);
                cmd[indexAndValue.Index] = Convert.ToByte(cmd[indexAndValue.Index] | indexAndValue.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Maps a channel to a byte index and a bit: channels 1–8 land in cmd[3], 9–16 in cmd[2],
        /// and so on, with the lower channel on the higher bit. Valid channels are 1 to 32; any
        /// other number gives an index outside the four data bytes.
        /// </summary>
        private static IndexAndValue MarkInArray(int channel, int byteData, int convert)
        {
            IndexAndValue indexAndValue = new IndexAndValue()
            {
                Index = 0,
                Value = 0
            };
            int valuebit = 0;
            // A multiple of 8 is the last channel of its block, so it takes bit 0 of the previous
            // block: channel 16 gives index 1 and bit 0 (0x01).
            if (channel % MAXCHANNEL == 0)
            {
                indexAndValue.Index = channel / MAXCHANNEL - 1;
                channel = MAXCHANNEL;
                valuebit = 0;
            }
            else
            {
                indexAndValue.Index = channel / MAXCHANNEL;
                channel %= MAXCHANNEL;
                // Otherwise the bit is 8 minus the position in the block: channel 10 is position
                // 2, so it gets bit 6 (0x40) at index 1.
                valuebit = MAXCHANNEL - channel;
            }

            if (convert == 0) //将0转为1
            {
                indexAndValue.Value = byteData | (1 << valuebit);
            }
            else if (convert == 1)
            {
                // OneToZero clears the channel's bit from 255, so the mask is all ones except that
                // bit.
                indexAndValue.Value = byteData & ~(1 << valuebit);
            }
            else
            {
                indexAndValue.Value = byteData;
            }
            // Turns the block number into a position from the end, so block 0 (channels 1–8) is
            // written to cmd[3] and block 3 to cmd[0].
            indexAndValue.Index = RELAY_INDEX - indexAndValue.Index;
            return indexAndValue;
        }

        /// <summary>
        /// Keeps only channels in the slot's block of eight, ((slotNo-1)*8, slotNo*8], and
        /// renumbers them 1–8. For slot 2, channel 9 becomes 1 and 16 becomes 8, while 8 and 17 are
        /// dropped.
        /// </summary>
        private static int[] GetLoadBoardChannelsBySlotNo(int[] channels, int slotNo)
        {
            List<int> channelList = new List<int>();
            foreach (int c in channels)
            {
                if (((slotNo - 1) * LOADBOARD_CHANNEL_COUNT < c) && (c <= slotNo * LOADBOARD_CHANNEL_COUNT))
                {
                    int x = c % LOADBOARD_CHANNEL_COUNT;

                    int channel = x == 0 ? LOADBOARD_CHANNEL_COUNT : x;
                    channelList.Add(channel);
                }
            }
            return channelList.ToArray();
        }


        #region LoadBoard继电器命令

        /// <summary>
        /// Channels per slot, used to split global channel numbers into per-slot blocks.
        /// </summary>
        private const int LOADBOARD_CHANNEL_COUNT = 8;

        public static byte[] GetLoadBoardCmd(LoadBoardRelayMode loadBoardRelayMode, int[] channels, bool tcpEnable
            , IFlowRunnerContext context)
        {
            if (loadBoardRelayMode == LoadBoardRelayMode.SINGLE_CHANNEL_ACTIVE || loadBoardRelayMode == LoadBoardRelayMode.SINGLE_CHANNEL_INACTIVE)
            {
                // From here on channels holds slot-local numbers, which are compared with
                // LoadBoardInfo.No below.
                channels = GetLoadBoardChannelsBySlotNo(channels, context.SlotNo);

                Array.Sort(channels);
                if (channels.Length != 0)
                {
                    if (channels.Max() > LOADBOARD_CHANNEL_COUNT)
                    {
                        throw new ArgumentOutOfRangeException($"GetLoadBoardCmd通道值不能大于{LOADBOARD_CHANNEL_COUNT}!");
                    }
                }
            }
            // Default frame of header plus four zero data bytes, reused unchanged for
            // ALL_RELAY_OPEN.
            byte[] cmd = new byte[] { 0x0E, 0x25, 0x00, 0x00, 0x00, 0x00 };
            List<LoadBoardInfo> loadBoardInfo = context.ChannelMapProvider.GetLoadBoardInfos();

            List<byte> recvbytes = new List<byte>();
            switch (loadBoardRelayMode)
            {
                // Marks every entry enabled and sets all 32 relay bits.
                case LoadBoardRelayMode.ALL_RELAY_CLOSE:
                    loadBoardInfo.ForEach(t => t.RelayEnable = true);
                    cmd[2] = 0xff;
                    cmd[3] = 0xff;
                    cmd[4] = 0xff;
                    cmd[5] = 0xff;
                    recvbytes = new List<byte>(cmd);
                    break;

                case LoadBoardRelayMode.ALL_RELAY_OPEN:
                    loadBoardInfo.ForEach(t => t.RelayEnable = false);
                    recvbytes = new List<byte>(cmd);
                    break;

                case LoadBoardRelayMode.SINGLE_CHANNEL_ACTIVE:
                    // Sets the requested channels enabled, then encodes every entry currently
                    // flagged enabled, so entries already enabled stay in the set.
                    loadBoardInfo.Where(t => channels.Contains(t.No)).ToList().ForEach(t => t.RelayEnable = true);
                    int[] activeChanels = loadBoardInfo.Where(t => t.RelayEnable == true).Select(t => t.No).Distinct().OrderBy(t => t).Select(t => t).ToArray();
                    recvbytes = new List<byte>();
                    recvbytes.Add(0X0E);
                    recvbytes.Add(0X25);
                    recvbytes.AddRange(HandleBit(activeChanels, BitConvert.ZeroToOne));
                    break;

                case LoadBoardRelayMode.SINGLE_CHANNEL_INACTIVE:
                    loadBoardInfo.Where(t => channels.Contains(t.No)).ToList().ForEach(t => t.RelayEnable = false);
                    // Sets the requested channels disabled, then encodes the bits of every entry
                    // currently flagged disabled.
                    int[] inactiveChanels = loadBoardInfo.Where(t => t.RelayEnable == false).Select(t => t.No).Distinct().OrderBy(t => t).Select(t => t).ToArray();
                    recvbytes = new List<byte>();
                    byte[] cmdData = HandleBit(inactiveChanels, BitConvert.ZeroToOne);
                    //修改LoadBoard闭路异常，控制器端控制
                    if (cmdData.Length >= 3)
                    {
                        // Inverting only cmdData[3] makes the channels 1–8 byte hold a set bit per
                        // enabled channel, while the other three bytes keep a set bit per disabled
                        // channel. cmdData always has four bytes, so this branch always runs.
                        cmdData[3] = (byte)~(cmdData[3]);
                        recvbytes.Add(0X0E);
                        recvbytes.Add(0X25);
                        recvbytes.AddRange(cmdData);
                    }
                    break;
            }

            // A mode outside the four cases leaves recvbytes empty, so an empty array is returned
            // and, with tcpEnable, sent.
            byte[] sendbyte = recvbytes.ToArray();
            // The bytes are returned whether or not they are sent.
            if (tcpEnable)
            {
                context.Communicator.Send(sendbyte);
            }
            return sendbyte;
        }

        #endregion LoadBoard继电器命令
    }
}
