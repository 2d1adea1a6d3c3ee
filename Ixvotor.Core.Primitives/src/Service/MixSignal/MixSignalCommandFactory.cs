/*
 * Resolves pin names to analog channel numbers and delegates each mix-signal command to the
 * hardware layer, returning the raw bytes for the caller to send. It also keeps the waveform list
 * from the last GetWaveConfigSpaceCmd call, which numbers the waveforms and lets
 * GetStartDACOrADCCmd find a waveform's index by name. The space must therefore be configured
 * before a start command names a waveform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.MixSignal
{
    public class MixSignalCommandFactory : IMixSignalCommandFactory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public IMixSignalHardware Hardware { get; }
        public IFlowRunnerContext Context { get; }


        /// <summary>
        /// Starts empty and is replaced, not merged, by each GetWaveConfigSpaceCmd call; until then
        /// every name lookup throws.
        /// </summary>
        List<WaveformConfigInfo> _waveformConfigInfos = new List<WaveformConfigInfo>();

        public MixSignalCommandFactory(IFlowRunnerContext context, IMixSignalHardware mixSignalHardware)
        {
            this.Context = context;
            this.Hardware = mixSignalHardware;
        }

        public List<byte> GetConfigSimulationParaCmd(DeepUnit deepUnit, int deep)
        {
            return Hardware.GetConfigSimulationParaCmd(deepUnit, deep);
        }


        public List<byte> GetEnterTestModeCmd()
        {
            return this.Hardware.GetEnterTestModeCmd();
        }

        public List<byte> GetExitTestMode()
        {
            return this.Hardware.GetExitTestModeCmd();
        }

        /// <summary>
        /// Builds one command per analog channel, each using that channel's own mode; pins that map
        /// to non-analog channels are dropped by the OfType filter.
        /// </summary>
        public List<List<byte>> GetReadTestDataCmd(string[] pinNames)
        {
            List<List<byte>> cmds = new List<List<byte>>();
            var channelInfos = GetChnnelInfos(pinNames);
            foreach (var chnnelInfo in channelInfos)
            {
                var mode = chnnelInfo.Type.GetAnalogMode();
                var cmd = Hardware.GetReadTestDataCmd(mode, chnnelInfo.No);
                cmds.Add(cmd);
            }
            return cmds;
        }

        public List<byte> GetResetCmd()
        {
            return Hardware.GetResetCmd();
        }

        public List<byte> GetStartCmd(AnalogMode mode)
        {
            return Hardware.GetStartCmd(mode);
        }

        public List<byte> GetConnectCmdByMode(string[] pinNames, ConnectionMode connectionMode )
        {
            // Non-analog channel infos are filtered out, and the analog mode comes from the first
            // remaining channel and is used for every index sent.
            IEnumerable<AnalogChannelInfo> analogChannelInfos = Context.ChannelMapProvider.GetChannelInfos(pinNames).OfType<AnalogChannelInfo>();
            var mode = analogChannelInfos.FirstOrDefault().Type.GetAnalogMode();
            int[] digitalChannelIndices = analogChannelInfos.Select(t => t.No).ToArray();

            return Hardware.GetConnectCmdByMode(digitalChannelIndices, mode, connectionMode);
        }

        private IEnumerable<AnalogChannelInfo> GetChnnelInfos(string[] pinNames)
        {
            // OfType keeps only AnalogChannelInfo entries, so digital pins drop out of every
            // command built from this list without any error.
            return Context.ChannelMapProvider.GetChannelInfos(pinNames).OfType<AnalogChannelInfo>();
        }

        public List<byte> GetHPDACConfigCmd(string[] pinNames, HPDACConfigInfo hpDACConfigInfo)
        {
            int[] digitalChannelIndices = GetChnnelInfos(pinNames).Select(t => t.No).ToArray();

            return Hardware.GetHPDACConfigCmd(digitalChannelIndices, hpDACConfigInfo);
        }

        public List<byte> GetHPADCConfigCmd(string[] pinNames, HPADCConfigInfo hpADCConfigInfo)
        {
            int[] digitalChannelIndices = GetChnnelInfos(pinNames).Select(t => t.No).ToArray();

            return Hardware.GetHPADCConfigCmd(digitalChannelIndices, hpADCConfigInfo);
        }

        public List<byte> GetStartDACOrADCCmd(string[] pinNames, string waveformName, DACOrADCSel dacOrADCSel, RunState runState)
        {
            var channelInfos = GetChnnelInfos(pinNames);
            int[] digitalChannelIndices = channelInfos.Select(t => t.No).ToArray();

            // Looks the waveform up in the last configured list; an unknown name throws _90004
            // before any command is built.
            int waveIndex = GetWaveConfigInfoByName(waveformName).Index;

            // As in the connect command, the first channel's mode stands for all the channels.
            var analogMode = channelInfos.FirstOrDefault().Type.GetAnalogMode();

            return Hardware.GetStartDACOrADCCmd(digitalChannelIndices, analogMode, waveIndex, dacOrADCSel, runState);
        }

        /// <summary>
        /// Like the test-data read, this builds one command per analog channel, in the order the
        /// provider returns them.
        /// </summary>
        public List<List<byte>> GetADCReadCmd(string[] pinNames, ReadDataType readDataType)
        {
            var channelInfos = GetChnnelInfos(pinNames);
            List<List<byte>> cmds = new List<List<byte>>();
            foreach (var chnnelInfo in channelInfos)
            {
                var mode = chnnelInfo.Type.GetAnalogMode();
                var cmd = Hardware.GetADCReadCmd(chnnelInfo.No, mode, readDataType);
                cmds.Add(cmd);
            }
            return cmds;
        }

        public List<byte> GetWaveConfigSpaceCmd(WaveMode waveMode, AnalogMode analogMode, List<WaveformConfigInfo> waveformConfigInfos)
        {
            // The caller's list is kept by reference and its items' Index values are rewritten, so
            // the caller sees the new numbers too.
            _waveformConfigInfos = waveformConfigInfos;
            int index = 0;
            foreach (var mixSignalWaveInfo in waveformConfigInfos)
            {
                // Numbering starts at 1 in list order: three waveforms get 1, 2 and 3, and any
                // earlier Index is overwritten.
                index++;
                mixSignalWaveInfo.Index = index;
            }
            return Hardware.GetWaveConfigSpaceCmd(waveMode, analogMode, waveformConfigInfos);
        }

        public List<byte> GetWaveLoadConfigCmd(WaveformConfigInfo waveformConfigInfo)
        {
            return Hardware.GetWaveLoadConfigCmd(waveformConfigInfo);
        }

        public List<byte> GetDUTTriggerCmd(DUTTriggerMode dutTriggerMode)
        {
            return Hardware.GetDUTTriggerCmd(dutTriggerMode);
        }

        public WaveformConfigInfo GetWaveConfigInfoByName(string name)
        {
            // Names must match exactly and case-sensitively; if names are duplicated, the first
            // one in the list wins.
            var waveInfo = _waveformConfigInfos.FirstOrDefault(t => t.Name == name);
            if (waveInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Serious, Module.MixSignal, "_90004", null, name);
                logger.Error(ex);
                throw ex;
            }
            return waveInfo;
        }
    }
}
