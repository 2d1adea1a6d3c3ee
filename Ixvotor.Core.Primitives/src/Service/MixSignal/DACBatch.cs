/*
 * Gathers DAC stimulus settings into one DACInfo through chained setters and, on Execute, has the
 * context's mix-signal command factory encode them into bytes that the communicator sends. The pin
 * list becomes a signal group through the context's flow catalog as soon as SetPin runs. The class
 * is internal, so code outside its assembly reaches it only through IDACBatch. Settings are kept
 * after Execute, so a later Execute resends them with any changes made since.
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
    internal class DACBatch : IDACBatch
    {
        /// <summary>
        /// Provides the flow catalog for pin lookup and the command factory that Execute encodes
        /// with.
        /// </summary>
        private readonly IFlowRunnerContext _context;

        private DACInfo _DACInfo;
        /// <summary>
        /// Transport that receives the encoded command bytes.
        /// </summary>
        private ICommunicate _Communicator;

        public DACBatch(IFlowRunnerContext context, ICommunicate communicator)
        {
            _Communicator = communicator;
            // Fields never set go out with the DACInfo defaults.
            _DACInfo = new DACInfo();
            _context = context;
        }

        public IDACBatch SetPin(params string[] pins)
        {
            // A null or empty list throws before the catalog is touched, so the previous signal
            // group stays.
            if (pins == null || pins.Length == 0)
            {
                throw new ArgumentNullException("pin array is null or empty!");
            }
            _DACInfo.SignalGroup = _context.FlowCatalog.CreateDummySignalGroup(pins);
            return this;
        }

        public IDACBatch SetCommonVoltage(double commonVoltage)
        {
            _DACInfo.CommonVoltage = commonVoltage;
            return this;
        }

        public IDACBatch SetCommonVoltageUnit(VoltageUnit voltageUnit)
        {
            _DACInfo.CommonVoltageUnit = voltageUnit;
            return this;
        }

        public IDACBatch SetDACFilterRange(DACFilterRange dacFilterRange)
        {
            _DACInfo.DACFilterRange = dacFilterRange;
            return this;
        }

        public IDACBatch SetFrequency(double frequency)
        {
            _DACInfo.Frequency = frequency;
            return this;
        }

        public IDACBatch SetGainRange(GainRange gainRange)
        {
            _DACInfo.GainRange = gainRange;
            return this;
        }

        public IDACBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit romWaveFrequencyUnit)
        {
            _DACInfo.RomWaveFrequencyUnit = romWaveFrequencyUnit;
            return this;
        }

        public IDACBatch SetSampleFrequency(double sampleFrequency)
        {
            _DACInfo.SampleFrequency = sampleFrequency;
            return this;
        }

        public IDACBatch SetSampleUnit(SampleUnit sampleUnit)
        {
            _DACInfo.SampleUnit = sampleUnit;
            return this;
        }

        public IDACBatch SetStaticVoltage(double staticVoltage)
        {
            _DACInfo.StaticVoltage = staticVoltage;
            return this;
        }

        public IDACBatch SetAmplitude(double amplitude)
        {
            _DACInfo.StaticVoltage = amplitude;
            return this;
        }

        public IDACBatch SetAmplitudeUnit(VoltageUnit voltageUnit)
        {
            _DACInfo.StaticVoltageUnit = voltageUnit;
            return this;
        }

        public IDACBatch SetStaticVoltageUnit(VoltageUnit voltageUnit)
        {
            _DACInfo.StaticVoltageUnit = voltageUnit;
            return this;
        }

        public IDACBatch SetTriggerMode(TriggerMode triggerMode)
        {
            _DACInfo.TriggerMode = triggerMode;
            return this;
        }

        public IDACBatch SetWaveformType(WaveformType waveformType)
        {
            _DACInfo.WaveformType = waveformType;
            return this;
        }

        public IDACBatch Execute()
        {
            // Builds the command from the settings at this moment; later setters only affect the
            // next Execute.
            List<byte> cmdBuffer = _context.MixSignal.CommandFactory.GetDACConfigCmdByInfo(_DACInfo);
            _Communicator.Send(cmdBuffer);
            return this;
        }

        public IDACBatch Set(DACInfo dacInfo)
        {
            // Swaps in a whole settings object, discarding earlier setter calls and the pin group.
            _DACInfo = dacInfo;
            return this;
        }
    }
}
