using System.Collections.Generic;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Heads of the level-slot commands (<see cref="HardwareOpcodes.DCL_TTR_PRELOAD"/>,
    /// <see cref="HardwareOpcodes.DCL_TTR_START"/>); the factory appends the fields.
    /// </summary>
    public static class DcLevelTTRHardware
    {
        /// <summary>
        /// Slot the levels sent directly by the API are stored in.
        /// </summary>
        public const int API_SLOT = 255;

        public static byte[] CMD_HEAD => new byte[] { HardwareOpcodes.HEAD, HardwareOpcodes.DCL_TTR_PRELOAD };

        public static byte[] START_CMD_HEAD => new byte[] { HardwareOpcodes.HEAD, HardwareOpcodes.DCL_TTR_START };

        /// <summary>
        /// Applies the API slot.
        /// </summary>
        public static List<byte> DEFAULT_START_TTR_CMD => new List<byte>(START_CMD_HEAD) { 0x00, 0x00, 0x00, (byte)API_SLOT };
    }
}
