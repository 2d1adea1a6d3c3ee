using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the per-pin measurement units (PPMU).
    /// </summary>
    public interface IPpmuHardware : IHardware
    {
        IPpmuAnalogHardware PpmuAnalogHardware { get; }

        /// <summary>
        /// Force command; null channels (or a force-all mode) address every channel.
        /// </summary>
        List<byte> GetPpmuCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double clampHigh, double clampLow, byte regFlag, bool offset, int repeatCount, int delayNanoSec, double repeatOffset);

        List<List<byte>> GetPpmuClampCmd(int[] channels, PpmuMode mode, PpmuIRange range, VRange vRange, double clampValue, bool isClampHigh, bool isOSPinToPin);

        List<List<byte>> GetPpmuClampCmd(PpmuClampMode clampMode, double clampValue);

        List<byte> GetPPMUReadCmd();

        List<byte> GetReadAverageCmd(int times, double intervalTime, bool updateAPI);

        List<byte> GetPpmuSettingMarkCmd(int[] failChannels, bool stopOnFail);

        List<byte> GetPpmuSettingCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, double delayUs);

        List<byte> GetPpmuSettingCmd(int[] channels, PpmuMode mode, double force, PpmuIRange range, PpmuSettingMeasureMode measureMode, double delayUs);

        List<byte> GetPPMUSettingCmd(List<List<int>> channelGroups, PpmuMode mode, double force, PpmuIRange range, VRange vRange, double delayUs, TestMode testMode, double otherPinVoltage);

        List<byte> GetPinToPinPpmuSettingCmd(int[] channels, PpmuMode mode, double value, PpmuIRange range, double delayUs);

        List<byte> GetPpmuTriggerCmd(int[] channels, int averageCount, int delay);

        List<byte> GetPpmuTriggerReadCmd();

        List<byte> GetPPMUReadAnalogCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType, int readGroup);

        List<byte> GetForceOffsetConfigCmd(ushort delayUs);

        List<byte> GetForceOffsetReadConfigCmd(ushort averageTimes, ushort averageDelayUs);

        /// <summary>
        /// The ADC codes (2 bytes per channel, channel 1 first) of a measure reply. A reply to a
        /// read command carries only the codes; a reply to a setting command
        /// (<paramref name="isReadReply"/> false) starts with the 2-byte echo of that command.
        /// </summary>
        byte[] ParseMeasureRawData(byte[] data, bool isReadReply = true);

        /// <summary>
        /// Reply of <see cref="GetReadAverageCmd"/>: the mean ADC code of each channel (2 bytes per
        /// channel) and the sum of the codes of each channel.
        /// </summary>
        (byte[] rawData, double[] values) ParseAverageMeasureRawData(byte[] data);

        /// <summary>
        /// Splits the reply of <see cref="GetPPMUReadAnalogCmd"/> into one code block per measure
        /// type.
        /// </summary>
        (List<byte[]> RawData, List<MeasureType> MeasureType) ParserAnalogRawData(byte[] data, int[] channels, MeasureType measureType);
    }
}
