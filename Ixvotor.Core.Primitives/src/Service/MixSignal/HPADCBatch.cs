/*
 * Collects HPADC settings through chained setters and, on Execute, turns the pin list and settings
 * into one configuration command sent through the communicator. SetPins must run before Execute,
 * because Execute refuses an empty pin list. The setters only write to one HPADCConfigInfo that
 * lives as long as the batch, so values set earlier carry over into every later Execute.
 */
using NLog;
using System.Linq;
using System.Collections.Generic;

using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.MixSignal
{
    class HPADCBatch : IHPADCBatch
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private ICommunicate _Communicator;
        private IFlowRunnerContext _Context;
        /// <summary>
        /// Created once in the constructor and never replaced, so each setter overwrites one field
        /// while the rest keep their defaults or earlier values.
        /// </summary>
        private HPADCConfigInfo _ConfigInfo;
        /// <summary>
        /// Stays null until SetPins succeeds, and holds the expanded pin names rather than the
        /// names passed in.
        /// </summary>
        private string[] _PinNames;
        private IMixSignalCommandFactory _CommandFactory;

        public HPADCBatch(IFlowRunnerContext Context, ICommunicate communicator, IMixSignalCommandFactory commandFactory)
        {
            _Context = Context;
            _ConfigInfo = new HPADCConfigInfo();
            _Communicator = communicator;
            _CommandFactory = commandFactory;
        }

        public IHPADCBatch SetPins(string[] pins)
        {
            // A null or empty list throws before any state changes, so earlier pins stay in place.
            if (pins == null || pins.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Serious, Module.Runner, "_50025", null);
                logger.Error(ex);
                throw ex;
            }

            // The stored list is the group's pins as CreateDummySignalGroup returns them, not the
            // input array itself.
            var groupInfo = _Context.FlowCatalog.CreateDummySignalGroup(pins);

            _PinNames = groupInfo.AllPins.Select(t => t.Name).ToArray();
            return this;
        }

        public IHPADCBatch SetADCSampleCount(int adcSampleCount)
        {
            _ConfigInfo.ADCSampleCount = adcSampleCount;

            return this;
        }
        public IHPADCBatch SetSampleUnit(FrequencyUnit sampleUnit)
        {
            _ConfigInfo.SampleUnit = sampleUnit;

            return this;
        }
        public IHPADCBatch SetSampleFrequency(int sampleFrequency)
        {
            _ConfigInfo.SampleFrequency = sampleFrequency;

            return this;
        }
        public IHPADCBatch SetSampleMode(SampleMode sampleMode)
        {
            _ConfigInfo.SampleMode = sampleMode;

            return this;
        }
        public IHPADCBatch SetAverageNum(int averageNum)
        {
            _ConfigInfo.AverageNum = averageNum;

            return this;
        }
        public IHPADCBatch SetSampleDepthUnit(SampleDepthUnit sampleDepthUnit)
        {
            _ConfigInfo.SampleDepthUnit = sampleDepthUnit;

            return this;
        }
        public IHPADCBatch SetSampleDepth(int sampleDepth)
        {
            _ConfigInfo.SampleDepth = sampleDepth;

            return this;
        }
        public IHPADCBatch SetHPADCFilterRange(HPADCFilterRange hpADCFilterRange)
        {
            _ConfigInfo.HPADCFilterRange = hpADCFilterRange;

            return this;
        }
        public IHPADCBatch SetHPADCGainRange(ADCGainRange_HP hpADCGainRange)
        {
            _ConfigInfo.HPADCGainRange = hpADCGainRange;

            return this;
        }
        public IHPADCBatch SetCouplingMode(CouplingMode couplingMode)
        {
            _ConfigInfo.CouplingMode = couplingMode;

            return this;
        }
        public IHPADCBatch SetHPTriggerMode(TriggerMode_HP hpTriggerMode)
        {
            _ConfigInfo.HPTriggerMode = hpTriggerMode;

            return this;
        }

        /// <summary>
        /// Each call rebuilds and sends the command from the current settings, so calling it twice
        /// sends the configuration twice; only the pin list is checked here, and no setter value
        /// is.
        /// </summary>
        public IHPADCBatch Execute()
        {
            if (_PinNames == null || _PinNames.Length == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Serious, Module.Runner, "_50025", null, "PinNames");
                logger.Error(ex);
                throw ex;
            }
            List<byte> cmd = _CommandFactory.GetHPADCConfigCmd(_PinNames, _ConfigInfo);
            _Communicator.Send(cmd);
            return this;
        }
    }
}
