/*
 * Declares the fluent builder for one ADC configuration: a whole ADCInfo or individual pin,
 * sampling, filter, gain, coupling, trigger and frequency values are set by chained calls that
 * each return the same batch, and the implementation turns the collected settings into one command
 * when the batch is executed.
 */
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IADCBatch: IBatch<IADCBatch>
    {
        /// <summary>
        /// Replaces every setting at once; setter calls made afterwards change the replaced
        /// settings.
        /// </summary>
        IADCBatch Set(ADCInfo adcInfo);

        /// <summary>
        /// 设置对应的ADC引脚
        /// </summary>
        /// <param name="pins"></param>
        IADCBatch SetPin(params string[] pins);
        // ADC个数
        IADCBatch SetADCNum(int adcNun);

        // 设置ADC采样参数
        IADCBatch SetSampleUnit(SampleUnit sampleUnit);

        IADCBatch SetSampleFrequency(double sampleFrequency);

        IADCBatch SetSampleMode(SampleMode sampleMode);

        IADCBatch SetAverageNum(double averageNum);

        IADCBatch SetSampleDepthUnit(SampleDepthUnit sampleDepthUnit);

        IADCBatch SetSampleDepth(double sampleDepth);

        IADCBatch SetADCFilterRange(ADCFilterRange adcFilterRange);

        // 设置扫描参数参数
        IADCBatch SetGainRange(GainRange gainRange);

        IADCBatch SetCouplingMode(CouplingMode couplingMode);

        IADCBatch SetTriggerMode(TriggerMode triggerMode);

        IADCBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit romWaveFrequencyUnit);

        IADCBatch SetFrequency(double frequency);
    }
}
