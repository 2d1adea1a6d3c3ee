/*
 * Shared relay command building for the relay factories. Every pin-, channel-, name- or
 * module-level request ends in GetRelayCmd. GetRelayCmd writes the requested state into the
 * context's RelayStateRecorder, then asks the hardware to encode the recorder's complete channel
 * and state arrays. The recorder is shared state that accumulates across calls, so each command
 * reflects all earlier updates, not just the channels passed in. Subclasses supply the
 * stop-on-fail and site-marking flows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using NLog;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Service.Relay
{
    public abstract class RelayCommandFactoryBase : IRelayCommandFactory
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommandFactoryBase"/> class.
        /// </summary>
        public RelayCommandFactoryBase(IFlowRunnerContext context, IRelayHardware hardware)
        {
            this.Context = context;
            this.Hardware = hardware;
        }

        /// <inheritdoc />
        public IFlowRunnerContext Context { get; }

        /// <inheritdoc />
        public IRelayHardware Hardware { get; }

        /// <inheritdoc />
        public abstract List<List<byte>> ExeStopOnFailByRelay();

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmd(int[] channels, RelayState relayState, bool enable = true)
        {
            // Order matters. Failed PPMU channels are set to the mark state first and the
            // requested state is written second. A failed channel that is also in channels
            // therefore ends with relayState, while the other failed channels keep the mark.
            this.UpdateRelayMarkStatus();
            this.UpdateRelayStatus(channels, relayState);
            var stateRecorder = Context.RelayStateRecorder;
            var fpgaChannels = stateRecorder.Channels;
            var fpgaStates = stateRecorder.RelayStates;
            // The hardware receives the recorder's full Channels and RelayStates arrays, so the
            // returned command covers every recorded channel.
            var commands = this.Hardware.GetRelayCmd(fpgaChannels, fpgaStates, enable);
            if (RelayCommandFactory.logger.IsTraceEnabled)
            {
                var stringBuilder2 = new StringBuilder();
                stringBuilder2.AppendLine("Instrument Relay State");
                for (int i = 0; i < stateRecorder.InstrumentRelayArray.Length; i++)
                {
                    var status = stateRecorder.InstrumentRelayArray[i];
                    stringBuilder2.AppendLine(string.Format("channel={0}  relayState={1}", status.Channel, status.RelayState));
                }

                logger.Trace(stringBuilder2);
            }

            return commands;
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByInfo(RelayInfo relayInfo)
        {
            // 模块级的Relay指令构造
            if (relayInfo.SignalGroup.Name == SignalGroupType.Group_Global.ToString())
            {
                // The global signal group is handled at module level, which sets every channel
                // that is not a PPMU test point.
                return GetRelayCmdByAll(relayInfo.Mode);
            }

            // 引脚级的Relay命令构建 
            var pinNames = relayInfo.GetSignalNames();
            // The mode is converted to a RelayState, and the signal names are resolved to channels
            // through the channel map.
            var relayState = relayInfo.Mode.GetRelayStasus();
            return GetRelayCmdByPinName(pinNames, relayState);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByName(string functionName, Action<RelayInfo> callBack)
        {
            var info = this.Context.FlowCatalog.GetByName<RelayInfo>(functionName);
            if (info == null)
            {
                // An unknown function name raises IxvotorException with code _70083 and the name
                // as its argument.
                throw new IxvotorException(Level.Error, Module.Primitives, "_70083", null, functionName);
            }

            if (callBack != null)
            {
                // The callback runs on the looked-up info before the command is built from it.
                callBack(info);
            }

            return this.GetRelayCmdByInfo(info);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByChannel(int[] channels, RelayState relayState)
        {
            return this.GetRelayCmd(channels, relayState);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByChannel(int[] ppmuChannels, int[] fpgaChannels)
        {
            // PPMU channels are only recorded here and not passed to GetRelayCmd. They still
            // appear in the command because GetRelayCmd encodes the recorder's full table. A null
            // array skips this step.
            if (ppmuChannels != null)
            {
                this.UpdateRelayStatus(ppmuChannels, RelayState.PPMU);
            }

            return this.GetRelayCmd(fpgaChannels, RelayState.FPGA);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByPinName(string[] ppmuPinNames, string[] fpgaPinNames)
        {
            // Null or unmatched names become empty arrays, so either name list may be null here.
            var ppmuChannels = this.GetChannelsByPinNames(ppmuPinNames);
            var fpgaChannels = this.GetChannelsByPinNames(fpgaPinNames);
            return this.GetRelayCmdByChannel(ppmuChannels, fpgaChannels);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByPinName(string[] pinNames, RelayState relayState)
        {
            // Unlike the two-list overload, this one rejects null or empty names. Names that match
            // no channel still give an empty channel array rather than an error.
            if (pinNames == null || pinNames.Length == 0)
            {
                throw new ArgumentNullException(nameof(pinNames));
            }

            var ppmuChannels = this.GetChannelsByPinNames(pinNames);
            return this.GetRelayCmdByChannel(ppmuChannels, relayState);
        }

        /// <inheritdoc />
        public virtual List<byte> GetRelayCmdByAll(RelayMode mode)
        {
            // Channel numbers of the PPMU entries in the channel map form the set of test-point
            // channels.
            var allChannels = Context.ChannelMapProvider.GetChannelInfos(AllSignalType.PPMU, true)
                .Select(t => t.No).ToHashSet();/// 测试点通道

            // Every other channel from 1 to ChannelRange.Max inclusive gets the mode's state. For
            // example, with Max 8 and PPMU channels {2,5}, channels 1,3,4,6,7,8 are set and
            // channels 2 and 5 keep their recorded state.
            var otherChannels = Enumerable.Range(1, this.Hardware.ChannelRange.Max)
                .Where(t => !allChannels.Contains(t)).ToArray();/// 非测试点通道

            return this.GetRelayCmd(otherChannels, mode.GetRelayStasus());
        }

        /// <inheritdoc />
        public virtual void UpdateRelayStatus(int[] channels, RelayState relayState)
        {
            Context.RelayStateRecorder.UpdateInstrumentRelayStateArray(channels, relayState);
        }

        /// <inheritdoc />
        public abstract List<List<byte>> SiteMannagerMarkByRelay(int[] dpsMarkChannels, int[] ppmuMarkChanenls);

        /// <inheritdoc />
        /// <summary>
        /// 停测台，复位中间继电器状态
        /// </summary>
        public void UpdateRelayMarkStatus()
        {
            // This only acts when stop-on-fail is on; otherwise the recorder's entries are left as
            // they are.
            if (this.Context.FlowConfiguration.StopOnFail)
            {
                var ppmuChannels = this.Context.Judger.GetFailNGSiteChannel(AllSignalType.PPMU);/// PPMU通道测试不通过的测试点
                this.Context.RelayStateRecorder.UpdateInstrumentRelayStateArray(ppmuChannels, RelayState.S_Point_F_Channel_Mark);
            }
        }
        /// <summary>
        /// Formats channels for log messages. For example, {3,7} gives "=3 7 ;", an empty array
        /// gives "=;", and null gives an empty builder.
        /// </summary>
        protected StringBuilder GetPrintf(int[] channels)
        {
            var stringBuilder = new StringBuilder();
            if (channels == null)
            {
                return stringBuilder;
            }

            stringBuilder.Append("=");
            foreach (int value in channels)
            {
                stringBuilder.Append(value.ToString());
                stringBuilder.Append(" ");
            }

            stringBuilder.Append(";");
            return stringBuilder;
        }

        /// <summary>
        /// Always returns an array, never null: a null name list or a null or empty lookup result
        /// gives an empty array, so callers can pass the result straight on.
        /// </summary>
        protected int[] GetChannelsByPinNames(string[] pinNames)
        {
            var channelMapProvider = this.Context.ChannelMapProvider;
            if (pinNames == null)
            {
                return new int[0];
            }

            var results = channelMapProvider.GetChannelInfos(pinNames, false);
            if (results == null || results.Count == 0)
            {
                return new int[0];
            }

            return results.Select(j => j.No).ToArray();
        }
    }

}
