using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Measure;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the device power supplies (DPS).
    /// </summary>
    public interface IDpsHardware : IHardware
    {
        /// <summary>
        /// Force command; null channels (or a force-all mode) address every channel.
        /// </summary>
        List<byte> GetDPSCmd(int[] channels, DpsMode mode, double force, DpsIRange range, VRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0);

        List<byte> GetDPSClampCmd(int[] channels, DpsMode mode, DpsIRange range, VRange vRange, double value, bool isHigh);

        /// <summary>
        /// Sets every clamp (high/low voltage and current) of all channels to the value.
        /// </summary>
        List<byte> GetDPSClampCmd(double clampValue);

        List<List<byte>> GetDPSClampCmdByValueAndMode(DpsClampMode dpsClampMode, double clampValue);

        List<List<byte>> GetDPSRelayCmd(int[] channels, DpsRelayState dpsRelayState);

        List<byte> GetReadAverageCmd(int times, double intervalTime);

        List<byte> GetReadDPSAnalogDataCmd(int[] channels, int readTimes, int readInterval, MeasureType measureType);

        /// <summary>
        /// Splits the reply of <see cref="GetReadDPSAnalogDataCmd"/> into one code block per measure
        /// type.
        /// </summary>
        (List<byte[]> RawData, List<MeasureType> MeasureType) ParserAnalogRawData(byte[] data, int[] channels, MeasureType measureType);

        List<byte> GetDPSContinuousReadBackCmd(double startVoltage, double endVoltage, double stepVoltage, double startSleepTime, double stepSleepTime, MeasureMode measureMode, int[] channels, out int resistance);

        List<byte> GetDpsCurrentMonitorConfigCmd(int channel, DpsIRange range, VRange vRange, DpsCurrentMonitorConfigInfo info, int warnLevel, int lowLevel, double resistance);

        int GetMaxDPSChannel();
    }
}
