/*
 * Fluent batch for HPADC sampling. It sets pins, coupling, filter and gain ranges, trigger mode,
 * sample mode, averaging, sample count, depth and frequency, with separate setters for the depth
 * and frequency units, then calls Execute.
 */
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IHPADCBatch : IBatch<IHPADCBatch>
    {
        IHPADCBatch SetADCSampleCount(int adcSampleCount);
        
        IHPADCBatch SetAverageNum(int averageNum);
        
        IHPADCBatch SetCouplingMode(CouplingMode couplingMode);
       
        IHPADCBatch SetHPADCFilterRange(HPADCFilterRange hpADCFilterRange);
       
        IHPADCBatch SetHPADCGainRange(ADCGainRange_HP hpADCGainRange);
        
        IHPADCBatch SetHPTriggerMode(TriggerMode_HP hpTriggerMode);
        
        /// <summary>
        /// Takes a plain string[] rather than params, so callers must pass an array.
        /// </summary>
        IHPADCBatch SetPins(string[] pins);
        
        IHPADCBatch SetSampleDepth(int sampleDepth);
        
        IHPADCBatch SetSampleDepthUnit(SampleDepthUnit sampleDepthUnit);
        
        IHPADCBatch SetSampleFrequency(int sampleFrequency);
      
        IHPADCBatch SetSampleMode(SampleMode sampleMode);

        IHPADCBatch SetSampleUnit(FrequencyUnit sampleUnit);
    }
}
