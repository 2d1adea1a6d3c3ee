/*
 * Encodes the DPS commands as byte lists, each an opcode from HardwareOpcodes followed by fields
 * that CmdBuilder appends in call order. That order is the wire layout, so reordering, adding or
 * dropping a chained call changes the command the device receives. The only state is the channel
 * count given at construction. Splitting analog replies is left to AnalogReplySplitter. The
 * methods that return a list of commands wrap a single command, so the result fits the batch Send
 * that takes a list of byte lists.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Measure;

namespace Ixvotor.Core.Hardware.Dps
{
    /// <summary>
    /// DPS encoder (opcodes 0x32 and 0x40-0x46 of <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class DpsHardware : IDpsHardware
    {
        /// <summary>
        /// No clamp mode given: all four clamps.
        /// </summary>
        private const byte ALL_CLAMPS = 0xFF;

        /// <summary>
        /// Sense resistor of the 60 mA range the continuous read-back runs in.
        /// </summary>
        private const int CONTINUOUS_READBACK_RESISTANCE = 10;

        private readonly int _channelCount;

        /// <param name="channelCount">DPS channels of the board.</param>
        public DpsHardware(int channelCount)
        {
            _channelCount = channelCount;
        }

        public List<byte> GetDPSCmd(int[] channels, DpsMode mode, double force, DpsIRange range, VRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            // When mode.IsForceAll() is true, null is passed in place of the channel array, so the
            // given channels are not encoded. The remaining fields always go in this order: mode,
            // current range, voltage range, force value, offset flag, repeat count, delay and
            // repeat offset.
            return new CmdBuilder(HardwareOpcodes.DPS_FORCE)
                .Enum(mode).Enum(range).Enum(vRange).F64(force).Bool(offset).U16(repeatCount).U32(delayNanoSec).F64(repeatOffset)
                .Channels(mode.IsForceAll() ? null : channels)
                .ToList();
        }

        public List<byte> GetDPSClampCmd(int[] channels, DpsMode mode, DpsIRange range, VRange vRange, double value, bool isHigh)
        {
            // The isHigh flag goes ahead of the value, so one opcode serves both the high and the
            // low clamp.
            return new CmdBuilder(HardwareOpcodes.DPS_CLAMP)
                .Enum(mode).Enum(range).Enum(vRange).Bool(isHigh).F64(value).Channels(channels)
                .ToList();
        }

        public List<byte> GetDPSClampCmd(double clampValue)
        {
            // Sends the same opcode as the mode-based overload below, but writes ALL_CLAMPS where
            // that overload writes the clamp-mode byte.
            return new CmdBuilder(HardwareOpcodes.DPS_CLAMP_VALUE).U8(ALL_CLAMPS).F64(clampValue).ToList();
        }

        public List<List<byte>> GetDPSClampCmdByValueAndMode(DpsClampMode dpsClampMode, double clampValue)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.DPS_CLAMP_VALUE).Enum(dpsClampMode).F64(clampValue).ToList()
            };
        }

        public List<List<byte>> GetDPSRelayCmd(int[] channels, DpsRelayState dpsRelayState)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.DPS_RELAY).Enum(dpsRelayState).Channels(channels).ToList()
            };
        }

        public List<byte> GetReadAverageCmd(int times, double intervalTime)
        {
            // The cast truncates intervalTime toward zero before U16 writes it, so 2.9 is sent as
            // 2.
            return new CmdBuilder(HardwareOpcodes.DPS_READ_AVERAGE).U8(times).U16((int)intervalTime).ToList();
        }

        public List<byte> GetReadDPSAnalogDataCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType)
        {
            return new CmdBuilder(HardwareOpcodes.DPS_READ_ANALOG)
                .Enum(measureType).U16(readTimes).U16(readInterval).Channels(channels)
                .ToList();
        }

        public (List<byte[]> RawData, List<MeasureType> MeasureType) ParserAnalogRawData(byte[] data, int[] channels, MeasureType measureType)
        {
            // The reply is split into raw pieces, each paired with its measure type, using only
            // the reply bytes and the requested measure type.
            return AnalogReplySplitter.Split(data, measureType);
        }

        public List<byte> GetDPSContinuousReadBackCmd(double startVoltage, double endVoltage, double stepVoltage, double startSleepTime, double stepSleepTime, MeasureMode measureMode, int[] channels, out int resistance)
        {
            // The out value is the same for every call, whatever the voltages, times or channels.
            resistance = CONTINUOUS_READBACK_RESISTANCE;
            return new CmdBuilder(HardwareOpcodes.DPS_CONTINUOUS_READBACK)
                .F64(startVoltage).F64(endVoltage).F64(stepVoltage).F64(startSleepTime).F64(stepSleepTime).Enum(measureMode).Channels(channels)
                .ToList();
        }

        public List<byte> GetDpsCurrentMonitorConfigCmd(int channel, DpsIRange range, VRange vRange, DpsCurrentMonitorConfigInfo info, int warnLevel, int lowLevel, double resistance)
        {
            // Unlike the other commands, this one addresses one channel as a U16 value, not a
            // channel list. The fields of info sit between the ranges and the warning and low
            // levels, in the order shown.
            return new CmdBuilder(HardwareOpcodes.DPS_CURRENT_MONITOR)
                .U16(channel).Enum(range).Enum(vRange).Bool(info.EnSample).Bool(info.ClearDPSError).U32(info.SampleIntervalsMs)
                .F64(info.OverVoltageThresholdValue).F64(info.UnderVoltageThresholdValue).F64(info.CurrentThresholdValue)
                .U32(warnLevel).U32(lowLevel).F64(resistance)
                .ToList();
        }

        public int GetMaxDPSChannel()
        {
            // Returns the count passed to the constructor; nothing here checks channel numbers
            // against it.
            return _channelCount;
        }
    }
}
