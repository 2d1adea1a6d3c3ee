/*
 * Collects ADC acquisition settings into one ADCInfo through chained setters and, on Execute, has
 * the context's mix-signal command factory encode them into bytes that the communicator sends.
 * Pins are turned into a signal group by the context's flow catalog at the moment SetPin is
 * called. Settings persist after Execute, so executing again resends them together with any
 * changes made since.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Primitives.Interface;



namespace Ixvotor.Core.Primitives.Service.MixSignal
{
    public class ADCBatch : IADCBatch
    {

        /// <summary>
        /// Supplies the flow catalog for pin lookup and the mix-signal command factory used by
        /// Execute.
        /// </summary>
        private readonly IFlowRunnerContext _context;

        private ADCInfo _ADCInfo;
        /// <summary>
        /// Transport that receives the encoded command bytes.
        /// </summary>
        private ICommunicate _Communicator;

        public ADCBatch(IFlowRunnerContext context, ICommunicate communicator)
        {
            // Fresh settings object, so anything never set keeps the ADCInfo defaults when
            // encoded.
            _ADCInfo = new ADCInfo();
            _context = context;
            _Communicator = communicator;
        }

        public IADCBatch SetPin(params string[] pins)
        {
            // Null and empty arrays are both rejected before the catalog is used, leaving any
            // earlier signal group in place.
            if (pins == null || pins.Length == 0)
            {
                throw new ArgumentNullException("pin array is null or empty!");
            }
            _ADCInfo.SignalGroup = _context.FlowCatalog.CreateDummySignalGroup(pins);
            return this;
        }

        public IADCBatch SetADCFilterRange(ADCFilterRange adcFilterRange)
        {
            _ADCInfo.ADCFilterRange = adcFilterRange;
            return this;
        }

        public IADCBatch SetADCNum(int adcNun)
        {
            _ADCInfo.ADCNum = adcNun;
            return this;
        }

        public IADCBatch SetAverageNum(double averageNum)
        {
            _ADCInfo.AverageNum = averageNum;
            return this;
        }

        public IADCBatch SetCouplingMode(CouplingMode couplingMode)
        {
            _ADCInfo.CouplingMode = couplingMode;
            return this;
        }

        public IADCBatch SetFrequency(double frequency)
        {
            _ADCInfo.Frequency = frequency;
            return this;
        }

        public IADCBatch SetGainRange(GainRange gainRange)
        {
            _ADCInfo.GainRange = gainRange;
            return this;
        }

        public IADCBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit romWaveFrequencyUnit)
        {
            _ADCInfo.RomWaveFrequencyUnit = romWaveFrequencyUnit;
            return this;
        }

        public IADCBatch SetSampleDepth(double sampleDepth)
        {
            _ADCInfo.SampleDepth = sampleDepth;
            return this;
        }

        public IADCBatch SetSampleDepthUnit(SampleDepthUnit sampleDepthUnit)
        {
            _ADCInfo.SampleDepthUnit = sampleDepthUnit;
            return this;
        }

        public IADCBatch SetSampleFrequency(double sampleFrequency)
        {
            _ADCInfo.SampleFrequency = sampleFrequency;
            return this;
        }

        public IADCBatch SetSampleMode(SampleMode sampleMode)
        {
            _ADCInfo.SampleMode = sampleMode;
            return this;
        }

        public IADCBatch SetSampleUnit(SampleUnit sampleUnit)
        {
            _ADCInfo.SampleUnit = sampleUnit;
            return this;
        }

        public IADCBatch SetTriggerMode(TriggerMode triggerMode)
        {
            _ADCInfo.TriggerMode = triggerMode;
            return this;
        }

        public IADCBatch Execute()
        {
            // Encodes the settings as they stand now; a setter called after this only affects the
            // next Execute.
            List<byte> cmdBuffer = _context.MixSignal.CommandFactory.GetADCConfigCmdByInfo(_ADCInfo);
            _Communicator.Send(cmdBuffer);
            return this;
        }

        public IADCBatch Set(ADCInfo adcInfo)
        {
            // Replaces all settings gathered so far, including the pin group, so individual
            // setters must come after it.
            _ADCInfo = adcInfo;
            return this;
        }
    }
}
