using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Which channels of a slot run a free-running clock and which keep their driven state
    /// (keep-alive), and the register writes that switch them.
    /// <para>Channels are numbered from 1, 64 per K7 (channel 65 is the first channel of the second
    /// K7). Each K7 holds one enable bit per channel in four 16-bit words of a register
    /// (<see cref="REG_FREE_RUNNING"/> or <see cref="REG_KEEP_ALIVE"/>), word w at address w, bit j
    /// of word w for channel w*16+j+1 of the K7; a write is a K7/FPGA register write
    /// (<see cref="HardwareOpcodes.CONFIG_REGISTER"/>) addressed to the K7 by its one-hot bit.</para>
    /// <para>The commands carry the whole new state of each K7 touched; the callers record the new
    /// state in <see cref="FreeRunningState"/> and <see cref="KeepAliveState"/> once they are
    /// sent.</para>
    /// </summary>
    public class FreeRunningStateManager
    {
        /// <summary>
        /// Register of the free-running clock enable bits.
        /// </summary>
        public const byte REG_FREE_RUNNING = 0xCD;

        /// <summary>
        /// Register of the keep-alive enable bits.
        /// </summary>
        public const byte REG_KEEP_ALIVE = 0xCE;

        private const int K7_CHANNEL_COUNT = 64;
        private const int WORD_BITS = 16;

        /// <summary>
        /// Free-running state by channel number (index 0 is unused).
        /// </summary>
        public bool[] FreeRunningState { get; }

        /// <summary>
        /// Keep-alive state by channel number (index 0 is unused).
        /// </summary>
        public bool[] KeepAliveState { get; }

        public FreeRunningStateManager(int k7Count)
        {
            FreeRunningState = new bool[k7Count * K7_CHANNEL_COUNT + 1];
            KeepAliveState = new bool[k7Count * K7_CHANNEL_COUNT + 1];
        }

        /// <summary>
        /// Register writes that switch the free-running clock of these channels on or off.
        /// </summary>
        public List<byte[]> FreeRunning(int[] channels, bool isEnable)
        {
            return GetRegisterCmds(REG_FREE_RUNNING, FreeRunningState, channels, isEnable);
        }

        /// <summary>
        /// Register writes that switch keep-alive of these channels on or off.
        /// </summary>
        public List<byte[]> KeepAlive(int[] channels, bool isEnable)
        {
            return GetRegisterCmds(REG_KEEP_ALIVE, KeepAliveState, channels, isEnable);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("FreeRunning channels: ").AppendLine(string.Join(",", GetEnabledChannels(FreeRunningState)));
            sb.Append("KeepAlive channels: ").Append(string.Join(",", GetEnabledChannels(KeepAliveState)));
            return sb.ToString();
        }

        private static IEnumerable<int> GetEnabledChannels(bool[] state)
        {
            return Enumerable.Range(1, state.Length - 1).Where(t => state[t]);
        }

        private static List<byte[]> GetRegisterCmds(byte register, bool[] state, int[] channels, bool isEnable)
        {
            var newState = (bool[])state.Clone();
            foreach (var channel in channels)
            {
                newState[channel] = isEnable;
            }

            var cmds = new List<byte[]>();
            foreach (var k7 in channels.Select(t => (t - 1) / K7_CHANNEL_COUNT).Distinct().OrderBy(t => t))
            {
                byte k7Bit = (byte)(1 << k7);
                for (int word = 0; word < K7_CHANNEL_COUNT / WORD_BITS; word++)
                {
                    int value = 0;
                    for (int bit = 0; bit < WORD_BITS; bit++)
                    {
                        if (newState[k7 * K7_CHANNEL_COUNT + word * WORD_BITS + bit + 1])
                        {
                            value |= 1 << bit;
                        }
                    }
                    cmds.Add(new byte[]
                    {
                        HardwareOpcodes.HEAD, HardwareOpcodes.CONFIG_WRITE, HardwareOpcodes.CONFIG_REGISTER, 0x00,
                        register, k7Bit, 0x00, (byte)word, (byte)(value >> 8), (byte)value
                    });
                }
            }
            return cmds;
        }
    }
}
