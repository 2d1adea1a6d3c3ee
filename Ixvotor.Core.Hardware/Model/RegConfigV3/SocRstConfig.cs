using Ixvotor.Core.Hardware.Utils;

namespace Ixvotor.Core.Hardware.Model.RegConfigV3
{
    /// <summary>
    /// SOC reset register. Its bytes complete a register write
    /// <c>0x0E 0xE6 0x18 0x00 0xAA k7</c> (see <see cref="HardwareOpcodes.CONFIG_WRITE"/>).
    /// </summary>
    public class SocRstConfig
    {
        /// <summary>
        /// 1 holds the SOC in reset, 0 releases it.
        /// </summary>
        public ushort ResInf { get; set; }

        /// <summary>
        /// 0x00, address <see cref="HardwareOpcodes.ADDR_SOC_RESET"/>, value high, value low.
        /// </summary>
        public byte[] GetBytes()
        {
            return new CmdBuilder().U8(0x00).U8(HardwareOpcodes.ADDR_SOC_RESET).U16(ResInf).ToArray();
        }
    }
}
