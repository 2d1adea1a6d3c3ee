namespace Ixvotor.Core.Communicate
{
    /// <summary>
    /// One reply of the DPS current monitoring (burn-in). Index i of every array is DPS channel
    /// i+1; bit i of every alarm code is DPS channel i+1.
    /// </summary>
    public class CurrentMonitorReplyData
    {
        /// <summary>
        /// Current range of each channel: 0..5 = 2uA, 20uA, 200uA, 2mA, 20mA, 60mA.
        /// </summary>
        public byte[] DpsRanges { get; set; } = new byte[0];

        /// <summary>
        /// Voltage ADC code of each channel.
        /// </summary>
        public int[] DpsChannelVoltageAdc { get; set; } = new int[0];

        /// <summary>
        /// Current ADC code of each channel.
        /// </summary>
        public int[] DpsChannelCurAdc { get; set; } = new int[0];

        public int DpsOverVoltageAlarmCode { get; set; }

        public int DpsUnderVoltageAlarmCode { get; set; }

        public int DpsOverCurAlarmCode { get; set; }

        public override string ToString()
        {
            return $"Ranges=[{string.Join(",", DpsRanges)}] VoltageAdc=[{string.Join(",", DpsChannelVoltageAdc)}] " +
                   $"CurrentAdc=[{string.Join(",", DpsChannelCurAdc)}] OverVoltage=0x{DpsOverVoltageAlarmCode:X} " +
                   $"UnderVoltage=0x{DpsUnderVoltageAlarmCode:X} OverCurrent=0x{DpsOverCurAlarmCode:X}";
        }
    }
}
