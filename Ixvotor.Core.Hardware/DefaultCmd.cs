using System.Collections.Generic;
using Ixvotor.Core.Hardware.Utils;

namespace Ixvotor.Core.Hardware
{
    /// <summary>
    /// Fixed commands (layouts in <see cref="HardwareOpcodes"/>). Every property returns a new
    /// array, so callers may change it.
    /// </summary>
    public static class DefaultCmd
    {
        /// <summary>
        /// Device-side wait of <paramref name="delayUs"/> microseconds, placed among other
        /// commands.
        /// </summary>
        public static byte[] FlowDelay(int delayUs)
        {
            return new CmdBuilder(HardwareOpcodes.FLOW_DELAY).U32(delayUs).ToArray();
        }

        public static byte[] SystemReset => new CmdBuilder(HardwareOpcodes.SYSTEM_RESET).ToArray();

        public static byte[] Rst_K7_U1 => ResetK7(0);

        public static byte[] Rst_K7_U2 => ResetK7(1);

        public static byte[] Rst_K7_U3 => ResetK7(2);

        public static byte[] Rst_K7_U4 => ResetK7(3);

        /// <summary>
        /// Resets every K7.
        /// </summary>
        public static byte[] Rst_K7V2 => ResetK7(HardwareOpcodes.ALL_K7);

        /// <summary>
        /// One DPS read: the read-average command with one sample.
        /// </summary>
        public static byte[] DpsRead => new CmdBuilder(HardwareOpcodes.DPS_READ_AVERAGE).U8(1).U16(0).ToArray();

        public static byte[] PpmuRead => new CmdBuilder(HardwareOpcodes.PPMU_READ).ToArray();

        public static byte[] IoLeakage => new CmdBuilder(HardwareOpcodes.IO_LEAKAGE_READ).ToArray();

        public static byte[] ReadArmVersion => ReadVersion(HardwareOpcodes.TARGET_ARM);

        public static byte[] ReadDPSVersion => ReadVersion(HardwareOpcodes.TARGET_DPS);

        public static byte[] ReadPPMUVersion => ReadVersion(HardwareOpcodes.TARGET_PPMU);

        public static byte[] ReadMolexVersion => ReadVersion(HardwareOpcodes.TARGET_MOLEX);

        public static byte[] ReadDpsTemperature => new CmdBuilder(HardwareOpcodes.READ_TEMPERATURE).U8(HardwareOpcodes.TARGET_DPS).ToArray();

        public static byte[] ReadPpmuTemperature => new CmdBuilder(HardwareOpcodes.READ_TEMPERATURE).U8(HardwareOpcodes.TARGET_PPMU).ToArray();

        public static byte[] DpsDACCodeOffsetSetting => new CmdBuilder(HardwareOpcodes.DAC_CODE_OFFSET).U8(HardwareOpcodes.TARGET_DPS).ToArray();

        public static byte[] PpmuDACCodeOffsetSetting => new CmdBuilder(HardwareOpcodes.DAC_CODE_OFFSET).U8(HardwareOpcodes.TARGET_PPMU).ToArray();

        public static byte[] DpsConvertVoltageModeCmd(bool isHighVoltage)
        {
            return new CmdBuilder(HardwareOpcodes.DPS_VOLTAGE_MODE).Bool(isHighVoltage).ToArray();
        }

        /// <summary>
        /// Head of the level-shift command; the caller appends the range byte.
        /// </summary>
        public static byte[] LevelShiftInit => new CmdBuilder(HardwareOpcodes.LEVEL_SHIFT).ToArray();

        public static byte[] VTInit => new CmdBuilder(HardwareOpcodes.VT_INIT).ToArray();

        private static byte[] ResetK7(int k7)
        {
            return new CmdBuilder(HardwareOpcodes.K7_RESET).U8(k7).ToArray();
        }

        private static byte[] ReadVersion(byte target)
        {
            return new CmdBuilder(HardwareOpcodes.READ_VERSION).U8(target).ToArray();
        }
    }
}
