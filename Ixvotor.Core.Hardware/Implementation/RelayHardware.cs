/*
 * Encodes relay commands as byte lists: each method opens a CmdBuilder with one relay opcode,
 * appends its fields in a fixed order and returns ToList. The only state is ChannelRange, set by
 * the constructor.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Instrument relay encoder (opcodes 0x61-0x64 of <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class RelayHardware : IRelayHardware
    {
        /// <param name="channelCount">Relay channels of the board (one per pin channel).</param>
        public RelayHardware(int channelCount)
        {
            // Channels count from 1, so 8 channels give 1 to 8; channelCount is not checked.
            ChannelRange = new RangeInt { Min = 1, Max = channelCount };
        }

        public RangeInt ChannelRange { get; }

        public List<byte> GetRelayCmd(int[] channels, RelayState[] relayStates, bool enable)
        {
            var builder = new CmdBuilder(HardwareOpcodes.RELAY_SET).Bool(enable).U16(channels.Length);
            for (int i = 0; i < channels.Length; i++)
            {
                // relayStates is read at the same index, so it must be at least as long as
                // channels or this throws; for channels {3, 5} the flag is followed by count 2,
                // then 3 with its state and 5 with its state.
                builder.U16(channels[i]).Enum(relayStates[i]);
            }
            return builder.ToList();
        }

        public List<byte> GetRelayCmdByPerPin(int[] channels, RelayMode mode)
        {
            return new CmdBuilder(HardwareOpcodes.RELAY_PER_PIN).Enum(mode).Channels(channels).ToList();
        }

        public List<byte> GetStopOnFailCmd(int[] ppmuChannels, int[] dpsChannels)
        {
            return new CmdBuilder(HardwareOpcodes.RELAY_STOP_ON_FAIL).Channels(ppmuChannels).Channels(dpsChannels).ToList();
        }

        public List<byte> GetOSOrLeakageMarkCmd(int[] channels, bool stopOnFail)
        {
            // A null list becomes an empty array before it reaches the builder.
            return new CmdBuilder(HardwareOpcodes.RELAY_OS_LEAKAGE_MARK).Bool(stopOnFail).Channels(channels ?? new int[0]).ToList();
        }
    }
}
