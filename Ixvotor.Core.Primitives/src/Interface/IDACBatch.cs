/*
 * Declares the fluent builder for one DAC stimulus configuration, mirroring the ADC batch: pins,
 * sample rate, waveform, filter, gain, common and static voltage, amplitude, trigger and frequency
 * are set by chained calls that each return the same batch, and the collected settings are encoded
 * and sent as one command on execution.
 */
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDACBatch : IBatch<IDACBatch>
    {
        /// <summary>
        /// Replaces all collected settings at once, so call it before the individual setters or
        /// their values are dropped.
        /// </summary>
        IDACBatch Set(DACInfo dacInfo);

        /// <summary>
        /// 设置对应的DAC通道
        /// </summary>
        /// <param name="pins"></param>
        IDACBatch SetPin(params string[] pins);

        /// <summary>
        /// 发送DAC激励参数 
        /// SetSampleUnit(unit)
        ///.SetFrequency(Freq)
        ///.SetGainRange(Range)
        ///.SetDACFilterRange(Filter)
        ///.SetWaveformType(WaveType)
        ///.SetStaticVoltage(staV)
        ///.SetStaticVoltageUnit(staUnit)
        ///.Execute();
        /// </summary>
        IDACBatch SetSampleUnit(SampleUnit sampleUnit);
        IDACBatch SetSampleFrequency(double sampleFrequency);
        IDACBatch SetWaveformType(WaveformType waveformType);
        IDACBatch SetDACFilterRange(DACFilterRange dacFilterRange);
        IDACBatch SetGainRange(GainRange gainRange);
        /// <summary>
        /// Each voltage and its unit are set by separate calls, so both belong to the same setting.
        /// </summary>
        IDACBatch SetCommonVoltageUnit(VoltageUnit voltageUnit);
        IDACBatch SetCommonVoltage(double commonVoltage);
        IDACBatch SetTriggerMode(TriggerMode triggerMode);


        IDACBatch SetStaticVoltageUnit(VoltageUnit voltageUnit);
        IDACBatch SetAmplitudeUnit(VoltageUnit voltageUnit);
        IDACBatch SetStaticVoltage(double staticVoltage);
        IDACBatch SetAmplitude(double amplitude);
        IDACBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit romWaveFrequencyUnit);
        IDACBatch SetFrequency(double frequency);
    }
}
