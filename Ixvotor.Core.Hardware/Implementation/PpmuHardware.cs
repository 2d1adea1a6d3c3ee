/*
 * Encodes PPMU force, clamp, setting, trigger and read commands, and parses the raw replies. All
 * three setting-measure overloads go through SettingMeasure, which writes a group count and one
 * channel list per group. Fields an overload does not take are filled with the 0xFF marker NONE.
 * The parsers only cut and reshape bytes: they strip an echo, split fixed-size average entries, or
 * pass analog replies to AnalogReplySplitter. Signal generator and digitiser commands come from
 * the PpmuAnalogHardware instance exposed as a property.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// PPMU encoder (opcodes 0x31 and 0x50-0x5B of <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class PpmuHardware : IPpmuHardware
    {
        /// <summary>
        /// An optional enum field that is not given.
        /// </summary>
        private const byte NONE = 0xFF;

        /// <summary>
        /// Length of the command echo that starts the reply of a setting command.
        /// </summary>
        private const int ECHO_LENGTH = 2;

        /// <summary>
        /// Bytes per channel in an average reply: u16 mean code, u32 sum.
        /// </summary>
        private const int AVERAGE_ENTRY_LENGTH = 6;

        /// <summary>
        /// Each PpmuHardware creates its own analog encoder when it is constructed.
        /// </summary>
        public IPpmuAnalogHardware PpmuAnalogHardware { get; } = new PpmuAnalogHardware();

        public List<byte> GetPpmuCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double clampHigh, double clampLow, byte regFlag, bool offset, int repeatCount, int delayNanoSec, double repeatOffset)
        {
            // In force-all modes the channel list is replaced by null, so any channels passed in
            // are not sent.
            return new CmdBuilder(HardwareOpcodes.PPMU_FORCE)
                .Enum(mode).Enum(range).Enum(vRange).F64(force).F64(clampHigh).F64(clampLow).U8(regFlag).Bool(offset)
                .U16(repeatCount).U32(delayNanoSec).F64(repeatOffset)
                .Channels(mode.IsForceAll() ? null : channels)
                .ToList();
        }

        public List<List<byte>> GetPpmuClampCmd(int[] channels, PpmuMode mode, PpmuIRange range, VRange vRange, double clampValue, bool isClampHigh, bool isOSPinToPin)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.PPMU_CLAMP)
                    .Enum(mode).Enum(range).Enum(vRange).Bool(isClampHigh).Bool(isOSPinToPin).F64(clampValue).Channels(channels)
                    .ToList()
            };
        }

        public List<List<byte>> GetPpmuClampCmd(PpmuClampMode clampMode, double clampValue)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.PPMU_CLAMP_VALUE).Enum(clampMode).F64(clampValue).ToList()
            };
        }

        public List<byte> GetPPMUReadCmd()
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_READ).ToList();
        }

        public List<byte> GetReadAverageCmd(int times, double intervalTime, bool updateAPI)
        {
            // The interval is truncated to a whole number before it is encoded as u16, so 2.7 is
            // sent as 2.
            return new CmdBuilder(HardwareOpcodes.PPMU_READ_AVERAGE).U8(times).U16((int)intervalTime).Bool(updateAPI).ToList();
        }

        public List<byte> GetPpmuSettingMarkCmd(int[] failChannels, bool stopOnFail)
        {
            // Null fail channels are sent as an empty list instead of null.
            return new CmdBuilder(HardwareOpcodes.PPMU_SETTING_MARK).Bool(stopOnFail).Channels(failChannels ?? new int[0]).ToList();
        }

        public List<byte> GetPpmuSettingCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, double delayUs)
        {
            // Wraps the channels as a single group. vRange, measure mode and test mode are all
            // sent as NONE, and the other-pin voltage as 0.
            return SettingMeasure(OneGroup(channels), mode, force, range, NONE, NONE, delayUs, NONE, 0);
        }

        public List<byte> GetPpmuSettingCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, PpmuSettingMeasureMode measureMode, double delayUs)
        {
            // Works like the overload above, but puts the measure mode's numeric value, cast to a
            // byte, in place of NONE.
            return SettingMeasure(OneGroup(channels), mode, force, range, NONE, (byte)Convert.ToInt32(measureMode), delayUs, NONE, 0);
        }

        public List<byte> GetPPMUSettingCmd(List<List<int>> channelGroups, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double delayUs, TestMode testMode, double otherPinVoltage)
        {
            // Uses the groups as given and sends vRange and test mode as bytes, while the measure
            // mode stays NONE.
            return SettingMeasure(channelGroups, mode, force, range, (byte)Convert.ToInt32(vRange), NONE, delayUs, (byte)Convert.ToInt32(testMode), otherPinVoltage);
        }

        public List<byte> GetPinToPinPpmuSettingCmd(int[] channels, PpmuMode mode, double value, PpmuIRange range, double delayUs)
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_PIN_TO_PIN_MEASURE)
                .Enum(mode).Enum(range).F64(value).F64(delayUs).Channels(channels)
                .ToList();
        }

        public List<byte> GetPpmuTriggerCmd(int[] channels, int averageCount, int delay)
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_TRIGGER_SETTING).U16(averageCount).U32(delay).Channels(channels).ToList();
        }

        public List<byte> GetPpmuTriggerReadCmd()
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_TRIGGER_READ).ToList();
        }

        public List<byte> GetPPMUReadAnalogCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType, int readGroup)
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_READ_ANALOG)
                .Enum(measureType).U16(readTimes).U16(readInterval).U16(readGroup).Channels(channels)
                .ToList();
        }

        public List<byte> GetForceOffsetConfigCmd(ushort delayUs)
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_FORCE_OFFSET_CONFIG).U16(delayUs).ToList();
        }

        public List<byte> GetForceOffsetReadConfigCmd(ushort averageTimes, ushort averageDelayUs)
        {
            return new CmdBuilder(HardwareOpcodes.PPMU_FORCE_OFFSET_READ_CONFIG).U16(averageTimes).U16(averageDelayUs).ToList();
        }

        public byte[] ParseMeasureRawData(byte[] data, bool isReadReply = true)
        {
            // A read reply is copied whole. Any other reply drops its two-byte echo first, so a
            // 6-byte setting reply yields its last 4 bytes.
            int start = isReadReply ? 0 : ECHO_LENGTH;
            var codes = new byte[Math.Max(0, data.Length - start)];
            Array.Copy(data, start, codes, 0, codes.Length);
            return codes;
        }

        public (byte[] rawData, double[] values) ParseAverageMeasureRawData(byte[] data)
        {
            // Each channel takes 6 bytes, and trailing bytes that do not fill an entry are
            // ignored: 14 bytes give 2 entries.
            int count = data.Length / AVERAGE_ENTRY_LENGTH;
            var codes = new byte[count * 2];
            var sums = new double[count];
            for (int i = 0; i < count; i++)
            {
                int entry = i * AVERAGE_ENTRY_LENGTH;
                codes[i * 2] = data[entry];
                codes[i * 2 + 1] = data[entry + 1];
                // The two code bytes are kept in reply order, and the sum is read big-endian. The
                // uint cast keeps the sum positive when its top byte is 0x80 or more. Bytes 00 00
                // 01 00 give a sum of 256.
                sums[i] = (uint)(data[entry + 2] << 24 | data[entry + 3] << 16 | data[entry + 4] << 8 | data[entry + 5]);
            }
            return (codes, sums);
        }

        public (List<byte[]> RawData, List<MeasureType> MeasureType) ParserAnalogRawData(byte[] data, int[] channels, MeasureType measureType)
        {
            // Only the data and the measure type reach the splitter.
            return AnalogReplySplitter.Split(data, measureType);
        }

        private static List<List<int>> OneGroup(int[] channels)
        {
            // A null channel array becomes one empty group, so the group count is 1, not 0.
            return new List<List<int>> { new List<int>(channels ?? new int[0]) };
        }

        private static List<byte> SettingMeasure(List<List<int>> channelGroups, PpmuMode mode, double force, PpmuIRange range, byte vRange,
            byte measureMode, double delayUs, byte testMode, double otherPinVoltage)
        {
            // Byte-valued enums are written with U8 so that NONE can take their place. The fixed
            // fields come before the u16 group count.
            var builder = new CmdBuilder(HardwareOpcodes.PPMU_SETTING_MEASURE)
                .Enum(mode).Enum(range).U8(vRange).F64(force).U8(measureMode).F64(delayUs).U8(testMode).F64(otherPinVoltage)
                .U16(channelGroups.Count);
            foreach (var group in channelGroups)
            {
                // The groups are written through Channels one after another, in list order.
                builder.Channels(group);
            }
            return builder.ToList();
        }
    }
}
