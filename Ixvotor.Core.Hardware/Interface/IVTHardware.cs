using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the termination voltage (VT) sources and their load resistors.
    /// </summary>
    public interface IVTHardware : IHardware
    {
        /// <summary>
        /// VT channels of the board, from 1.
        /// </summary>
        RangeInt ChannelRange { get; }

        /// <summary>
        /// The channels that share a VT source with any of the given channels.
        /// </summary>
        int[] GetShareAllChannels(int[] channels);

        List<List<byte>> GetVTMolexTmuxCmds(VTChannelMode channelMode, VTTMUXRelayMode relayMode, int[] channels);

        List<List<byte>> GetVTResistanceCmdAll(VTResistanceMode mode, double resistance);

        List<List<byte>> GetVTResistanceCmdByChannel(VTResistanceMode mode, int[] channels, double resistance);

        List<List<byte>> GetVTVoltageCmdAll(double voltage);

        List<List<byte>> GetVTVoltageCmdByChannel(double voltage, int[] channels);
    }
}
