using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// VT encoder (opcodes 0x68-0x6A of <see cref="HardwareOpcodes"/>). Every channel has its own
    /// VT source and load resistor.
    /// </summary>
    public class VTHardware : IVTHardware
    {
        /// <param name="channelCount">VT channels of the board (one per pin channel).</param>
        public VTHardware(int channelCount)
        {
            ChannelRange = new RangeInt { Min = 1, Max = channelCount };
        }

        public RangeInt ChannelRange { get; }

        /// <summary>
        /// With one source per channel, the channels themselves, each once and in order.
        /// </summary>
        public int[] GetShareAllChannels(int[] channels)
        {
            return channels.Distinct().OrderBy(t => t).ToArray();
        }

        public List<List<byte>> GetVTMolexTmuxCmds(VTChannelMode channelMode, VTTMUXRelayMode relayMode, int[] channels)
        {
            return One(new CmdBuilder(HardwareOpcodes.VT_TMUX).Enum(channelMode).Enum(relayMode).Channels(channels));
        }

        public List<List<byte>> GetVTResistanceCmdAll(VTResistanceMode mode, double resistance)
        {
            return GetVTResistanceCmdByChannel(mode, null, resistance);
        }

        public List<List<byte>> GetVTResistanceCmdByChannel(VTResistanceMode mode, int[] channels, double resistance)
        {
            return One(new CmdBuilder(HardwareOpcodes.VT_RESISTANCE).Enum(mode).F64(resistance).Channels(channels));
        }

        public List<List<byte>> GetVTVoltageCmdAll(double voltage)
        {
            return GetVTVoltageCmdByChannel(voltage, null);
        }

        public List<List<byte>> GetVTVoltageCmdByChannel(double voltage, int[] channels)
        {
            return One(new CmdBuilder(HardwareOpcodes.VT_VOLTAGE).F64(voltage).Channels(channels));
        }

        private static List<List<byte>> One(CmdBuilder builder)
        {
            return new List<List<byte>> { builder.ToList() };
        }
    }
}
