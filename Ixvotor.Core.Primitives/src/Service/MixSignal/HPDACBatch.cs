/*
 * Gathers HPDAC waveform settings through chained setters, such as waveform type, gains, common
 * voltage and ROM sine parameters, and then Execute sends them with the pin list as one
 * configuration command. The pins must be set first, since Execute throws on a missing list.
 * Settings persist in one HPDACConfigInfo for the batch's lifetime, so later Executes reuse
 * anything set before.
 */
using System.Linq;
using System.Collections.Generic;

using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Service.MixSignal
{
    class HPDACBatch : IHPDACBatch
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private ICommunicate _Communicator;
        private IFlowRunnerContext _Context;
        /// <summary>
        /// Each unit and its value live in separate fields, such as CommonVoltageUnit and
        /// CommonVoltage, so setting one leaves the other as it was.
        /// </summary>
        private HPDACConfigInfo _ConfigInfo;
        private string[] _PinNames;
        private IMixSignalCommandFactory _CommandFactory;

        public HPDACBatch(IFlowRunnerContext Context, ICommunicate communicator, IMixSignalCommandFactory commandFactory)
        {
            _Context = Context;
            _ConfigInfo = new HPDACConfigInfo();
            _Communicator = communicator;
            _CommandFactory = commandFactory;
        }
        public IHPDACBatch SetPins(string[] pins)
        {
            // Rejects null or empty input with error _50025 before touching _PinNames, so a failed
            // call keeps the previous pins.
            if (pins == null || pins.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Serious, Module.Runner, "_50025", null, "PinNames");
                logger.Error(ex);
                throw ex;
            }

            // The stored names come from the group's AllPins, not straight from the argument.
            var groupInfo = _Context.FlowCatalog.CreateDummySignalGroup(pins);

            _PinNames = groupInfo.AllPins.Select(t => t.Name).ToArray();
            return this;
        }
        public IHPDACBatch SetSampleUnit(FrequencyUnit sampleUnit)
        {
            _ConfigInfo.SampleUnit = sampleUnit;

            return this;
        }
        public IHPDACBatch SetSampleFrequency(int sampleFrequency)
        {
            _ConfigInfo.SampleFrequency = sampleFrequency;

            return this;
        }
        public IHPDACBatch SetWaveformType(WaveformType waveformType)
        {
            _ConfigInfo.WaveformType = waveformType;

            return this;
        }
        public IHPDACBatch SetHPDACFilterRange(DACFilterRange_HP hpDACFilterRange)
        {
            _ConfigInfo.DACFilterRange_HP = hpDACFilterRange;

            return this;
        }
        public IHPDACBatch SetHPDACGainRange(DACGainRange_HP hpDACGainRange)
        {
            _ConfigInfo.DACGainRange_HP = hpDACGainRange;

            return this;
        }
        public IHPDACBatch SetCommonVoltageUnit(VoltageUnit unit)
        {
            _ConfigInfo.CommonVoltageUnit = unit;

            return this;
        }
        public IHPDACBatch SetCommonVoltage(int commonVoltage)
        {
            _ConfigInfo.CommonVoltage = commonVoltage;

            return this;
        }
        public IHPDACBatch SetHPTriggerMode(TriggerMode_HP hpTriggerMode)
        {
            _ConfigInfo.TriggerMode_HP = hpTriggerMode;

            return this;
        }
        public IHPDACBatch SetStaticVoltageOrRomSinAmplitudeUnit(VoltageUnit unit)
        {
            _ConfigInfo.StaticVoltageOrRomSinAmplitudeUnit = unit;

            return this;
        }
        /// <summary>
        /// The amplitude is stored as an int, and its unit is set separately through
        /// SetStaticVoltageOrRomSinAmplitudeUnit.
        /// </summary>
        public IHPDACBatch SetStaticVoltageOrRomSinAmplitude(int StaticVoltageOrRomSinAmplitude)
        {
            _ConfigInfo.StaticVoltageOrRomSinAmplitude = StaticVoltageOrRomSinAmplitude;

            return this;
        }
        public IHPDACBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit unit)
        {
            _ConfigInfo.RomWaveFrequencyUnit = unit;

            return this;
        }
        public IHPDACBatch SetRomWaveFrequency(int romWaveFrequency)
        {
            _ConfigInfo.RomWaveFrequency = romWaveFrequency;

            return this;
        }

        /// <summary>
        /// Only the pin list is checked; the config values pass unvalidated to the command factory,
        /// which turns the pins into channel numbers before the bytes are sent.
        /// </summary>
        public IHPDACBatch Execute()
        {
            if (_PinNames == null || _PinNames.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Serious, Module.Runner, "_50025", null, "PinNames");
                logger.Error(ex);
                throw ex;
            }
            // A single command carries all channels at once, and each call sends a fresh one built
            // from the current settings.
            List<byte> cmd = _CommandFactory.GetHPDACConfigCmd(_PinNames, _ConfigInfo);
            _Communicator.Send(cmd);
            return this;
        }
    }
}
