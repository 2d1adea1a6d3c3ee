/*
 * Holds settings for a high-speed DAC output: sample rate, common voltage, waveform type, filter
 * and gain ranges, trigger mode, amplitude and ROM wave frequency, each numeric value with its own
 * unit property. Defaults come from property initializers.
 */
using Ixvotor.Core.Model.Flow;
using Newtonsoft.Json;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    public class HPDACConfigInfo
    {
        /// <summary>
        /// Read together with SampleFrequency, so the default rate is 768 kHz.
        /// </summary>
        public FrequencyUnit SampleUnit { get; set; } = FrequencyUnit.KHz;
        /// <summary>
        /// 采样率
        /// </summary>
        public int SampleFrequency { get; set; } = 768;
        /// <summary>
        /// 共模电压
        /// </summary>
        public int CommonVoltage { get; set; }
        public WaveformType WaveformType { get; set; } = WaveformType.RomSin;
        /// <summary>
        /// 最小量程  0=25MHz; 1=100MHz
        /// </summary>
        public DACFilterRange_HP DACFilterRange_HP { get; set; } = DACFilterRange_HP._25KHz;

        /// <summary>
        /// 用于设置最小量程下的电压范围  1=1V 2=2V 3=5V 4=10V
        /// </summary>
        public DACGainRange_HP DACGainRange_HP { get; set; } = DACGainRange_HP._1;

        /// <summary>
        /// 高速DAC  触发模式
        /// </summary>
        public TriggerMode_HP TriggerMode_HP { get; set; }

        /// <summary>
        /// CommonVoltage has no initializer, so by default it is 0 mV.
        /// </summary>
        public VoltageUnit CommonVoltageUnit { get; set; } = VoltageUnit.mV;
        public VoltageUnit StaticVoltageOrRomSinAmplitudeUnit { get; set; } = VoltageUnit.mV;
        /// <summary>
        /// Read with the unit above, the default is 2500 mV.
        /// </summary>
        public int StaticVoltageOrRomSinAmplitude { get; set; } = 2500;
        /// <summary>
        /// 白噪声频率单位
        /// </summary>
        public RomWaveFrequencyUnit RomWaveFrequencyUnit { get; set; } = RomWaveFrequencyUnit.KHZ;
        /// <summary>
        /// 白噪声频率
        /// </summary>
        public int RomWaveFrequency { get; set; } = 1;
    }
}
