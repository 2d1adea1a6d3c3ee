using Ixvotor.Core.Hardware.Utils;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Field values of the level-slot command (<see cref="HardwareOpcodes.DCL_TTR_PRELOAD"/>).
    /// </summary>
    public class DCLevelTTRRegParser
    {
        /// <summary>
        /// VIH or VIL times its gain, as f64.
        /// </summary>
        public byte[] GetVIHVILDACRegValue(double value, double gain)
        {
            return new CmdBuilder().F64(value * gain).ToArray();
        }

        /// <summary>
        /// VOH or VOL, as f64.
        /// </summary>
        public byte[] GetVOHVOLDacRegValue(double value)
        {
            return new CmdBuilder().F64(value).ToArray();
        }

        /// <summary>
        /// Each channel as u16 (the caller writes the count before).
        /// </summary>
        public byte[] GetChannlsDataCmd(int[] channels)
        {
            var builder = new CmdBuilder();
            foreach (var channel in channels)
            {
                builder.U16(channel);
            }
            return builder.ToArray();
        }
    }
}
