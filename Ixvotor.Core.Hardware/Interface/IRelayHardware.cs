using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the instrument relays that connect each pin to the digital card, the PPMU or
    /// nothing.
    /// </summary>
    public interface IRelayHardware : IHardware
    {
        /// <summary>
        /// Relay channels of the board, from 1.
        /// </summary>
        RangeInt ChannelRange { get; }

        /// <summary>
        /// Sets channels[i] to relayStates[i].
        /// </summary>
        List<byte> GetRelayCmd(int[] channels, RelayState[] relayStates, bool enable);

        List<byte> GetRelayCmdByPerPin(int[] channels, RelayMode mode);

        List<byte> GetStopOnFailCmd(int[] ppmuChannels, int[] dpsChannels);

        List<byte> GetOSOrLeakageMarkCmd(int[] channels, bool stopOnFail);
    }
}
