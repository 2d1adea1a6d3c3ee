/*
 * Encodes AC timing settings as tester commands with CmdBuilder. The three GetDDSConfigCmd
 * overloads all funnel into Dds, which builds a single AC_DDS command and fills the arguments an
 * overload lacks with zero, false or the one coefficient given twice. GetFPGABuffer emits drive
 * (AC_CHX) and compare (AC_CPX) commands only for infos whose send flags are set, clearing those
 * flags as it goes, then one AC_CLK command per clock info. The system clock and sync phase
 * methods each build one CONFIG_WRITE register command through RegisterWrite.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// AC timing encoder (opcodes 0x80-0x83 and the clock registers of
    /// <see cref="HardwareOpcodes.CONFIG_REGISTER"/>).
    /// </summary>
    public class ActimingHardware : IActimingHardware
    {
        public List<List<byte>> GetDDSConfigCmd(double period, ushort coefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, int idelayToTap)
        {
            // The single coefficient fills both coefficient fields; singleEdgePeriod goes out as 0
            // and enableL2FreqCoef as false.
            return Dds(period, coefficient, coefficient, startK7Type, isVersion2, frequencyDoubling, 0, idelayToTap, false);
        }

        public List<List<byte>> GetDDSConfigCmd(double period, ushort coefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, double singleEdgePeriod, int idelayToTap)
        {
            // As the overload above, but with the caller's singleEdgePeriod.
            return Dds(period, coefficient, coefficient, startK7Type, isVersion2, frequencyDoubling, singleEdgePeriod, idelayToTap, false);
        }

        public List<List<byte>> GetDDSConfigCmd(double period, ushort firstCoefficient, ushort secondCoefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, double singleEdgePeriod, bool enableL2FreqCoef)
        {
            // This form sends idelayToTap as 0.
            return Dds(period, firstCoefficient, secondCoefficient, startK7Type, isVersion2, frequencyDoubling, singleEdgePeriod, 0, enableL2FreqCoef);
        }

        /// <summary>
        /// Output order is every CHX, then CPX, then CLK command; because flags are cleared, a
        /// second call on unchanged infos yields only the AC_CLK commands.
        /// </summary>
        public LinkedList<byte[]> GetFPGABuffer(List<FPGACHXInfo> chxInfos, List<FPGACPXInfo> cpxInfos, List<FPGACLKInfo> clkInfos, K7Type startK7Type, double singleEdgePeriod)
        {
            var cmds = new LinkedList<byte[]>();
            foreach (var chx in chxInfos)
            {
                if (chx.IsSend)
                {
                    cmds.AddLast(ResultChx(chx));
                    chx.IsSend = false;
                }
            }
            foreach (var cpx in cpxInfos)
            {
                // Either flag triggers the command, and both are cleared together, so a compare
                // info is encoded once even when both were set.
                if (cpx.IsSend || cpx.IsDriverSend)
                {
                    cmds.AddLast(new CmdBuilder(HardwareOpcodes.AC_CPX)
                        .U16(cpx.ChannelInfo.No).F64(cpx.Period).Enum(cpx.CompareMode)
                        .Enum(cpx.Open).Enum(cpx.Close).Enum(cpx.DriverOn)
                        .U32(cpx.Cross).F64(cpx.Coefficient)
                        .ToArray());
                    cpx.IsSend = false;
                    cpx.IsDriverSend = false;
                }
            }
            foreach (var clk in clkInfos)
            {
                // Clock infos have no send flag, so they are encoded on every call, all with the
                // same singleEdgePeriod argument.
                cmds.AddLast(new CmdBuilder(HardwareOpcodes.AC_CLK)
                    .Enum(clk.TapsType).Enum(clk.DriverData).Enum(clk.DriverReturn)
                    .F64(clk.Coefficient).F64(singleEdgePeriod)
                    .ToArray());
            }
            return cmds;
        }

        public byte[] ResultChx(FPGACHXInfo chx)
        {
            // Neither reads nor clears IsSend; GetFPGABuffer handles the flag around this call.
            return new CmdBuilder(HardwareOpcodes.AC_CHX)
                .U16(chx.ChannelInfo.No).F64(chx.Period).Enum(chx.Fmt).Enum(chx.CompareMode)
                .Enum(chx.DriverOn).Enum(chx.DriverData).Enum(chx.DriverReturn)
                .Enum(chx.DriverOff).Enum(chx.Open).Enum(chx.TapsType).Bool(chx.KeepAlive)
                .F64(chx.DriveOnValue).F64(chx.DriverDataValue).F64(chx.DriveReturnValue).F64(chx.Coefficient)
                .ToArray();
        }

        public byte[] GetSystemClkConfigCmd(int divider, K7Type k7Type)
        {
            // The divider goes to address 0x00 of the system clock register.
            return RegisterWrite(HardwareOpcodes.REG_SYSTEM_CLOCK, k7Type, 0x00, divider);
        }

        public byte[] GetSlvSyncPhaseCfgCmd(ushort phase, K7Type k7Type)
        {
            // The phase goes to address 0x01 of the slave sync phase register.
            return RegisterWrite(HardwareOpcodes.REG_SLV_SYNC_PHASE, k7Type, 0x01, phase);
        }

        private static List<List<byte>> Dds(double period, ushort firstCoefficient, ushort secondCoefficient, K7Type startK7Type, bool isVersion2,
            int frequencyDoubling, double singleEdgePeriod, int idelayToTap, bool enableL2FreqCoef)
        {
            // Returned as a one-element list of List<byte>, the form the packing helpers take.
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.AC_DDS)
                    .F64(period).U16(firstCoefficient).U16(secondCoefficient).Enum(startK7Type).Bool(isVersion2)
                    .U32(frequencyDoubling).F64(singleEdgePeriod).U32(idelayToTap).Bool(enableL2FreqCoef)
                    .ToList()
            };
        }

        /// <summary>
        /// <c>0x0E 0xE6 0x18 0x00 register k7 0x00 address value(u16)</c>.
        /// </summary>
        private static byte[] RegisterWrite(byte register, K7Type k7Type, byte address, int value)
        {
            // Example: register 0xA2, address 0x01 and value 300 end in 0xA2, the K7 byte, 0x00,
            // 0x01, 0x01, 0x2C, with the value big-endian.
            return new CmdBuilder(HardwareOpcodes.CONFIG_WRITE)
                .U8(HardwareOpcodes.CONFIG_REGISTER).U8(0x00).U8(register).Enum(k7Type).U8(0x00).U8(address).U16(value)
                .ToArray();
        }
    }
}
