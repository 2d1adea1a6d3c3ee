using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    /// <summary>
    /// Settings for the high-speed ADC; defaults give 1 sample, 2048 in KHz units and an average of
    /// 8.
    /// </summary>
    public class HPADCConfigInfo
    {
        /// <summary>
        /// 高速ADC通道采样点数
        /// </summary>
        public int ADCSampleCount { get; set; } = 1;


        /// <summary>
        /// Unit for SampleFrequency; the two must be read together.
        /// </summary>
        public FrequencyUnit SampleUnit { get; set; } = FrequencyUnit.KHz;

        /// <summary>
        /// 高速ADC采样频率
        /// </summary>
        public int SampleFrequency { get; set; } = 2048;


        /// <summary>
        /// 采样模式
        /// </summary>
        public SampleMode SampleMode { get; set; } = SampleMode.Average;

        /// <summary>
        /// 高速ADC采样周期
        /// </summary>
        public int AverageNum { get; set; } = 8;

        /// <summary>
        /// Unit for SampleDepth, so the default depth is 64 in units of 1K.
        /// </summary>
        public SampleDepthUnit SampleDepthUnit { get; set; } = SampleDepthUnit._1K;
        /// <summary>
        /// 采样深度
        /// </summary>
        public int SampleDepth { get; set; } = 64;
        /// <summary>
        /// 滤波范围
        /// </summary>
        public HPADCFilterRange HPADCFilterRange { get; set; } = HPADCFilterRange._250KHz;
        /// <summary>
        /// 最小量程  1=1V, 2=2V, 3=5V, 4=10V
        /// </summary>
        public ADCGainRange_HP HPADCGainRange { get; set; } = ADCGainRange_HP._1;
        /// <summary>
        /// 耦合模式
        /// </summary>
        public CouplingMode CouplingMode { get; set; } = CouplingMode.DC;
        /// <summary>
        /// 高速ADC  触发模式
        /// </summary>
        public TriggerMode_HP HPTriggerMode { get; set; }

    }
}
