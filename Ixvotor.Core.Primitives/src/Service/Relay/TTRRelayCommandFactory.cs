/*
 * Relay command factory in which stop-on-fail and site marking are encoded by the hardware as one
 * command built from both the failed PPMU and DPS channels, rather than separate DPS and PPMU
 * commands. Named relay functions on pins are encoded per pin from the channels and mode after the
 * state is recorded, instead of from the recorder's whole table. The global-group path and the
 * other GetRelayCmd-based overloads come from the base class unchanged.
 */
namespace Ixvotor.Core.Primitives.Service.Relay
{
    using global::System;
    using global::System.Collections.Generic;
    using Ixvotor.Core.Communicate;
    using Ixvotor.Core.Globalization;
    using Ixvotor.Core.Hardware.Interface;
    using Ixvotor.Core.Model.ChannelMap;
    using Ixvotor.Core.Model.Relay;

    public class TTRRelayCommandFactory : RelayCommandFactoryBase
    {
        public TTRRelayCommandFactory(IFlowRunnerContext context, IRelayHardware hardware) : base(context, hardware)
        {
        }

        /// <inheritdoc />
        public override List<List<byte>> ExeStopOnFailByRelay()
        {
            bool stopOnFail = this.Context.FlowConfiguration.StopOnFail;
            var cmds = new List<List<byte>>();
            RelayCommandFactory.logger.Debug("stop on fail status={0}", stopOnFail);

            if (this.Context.System is SystemService)
            {
                (this.Context.System as SystemService).SlotResourceMultiples();
            }

            // Unlike the other factory, this path neither checks nor updates the DPS state
            // recorder.
            if (stopOnFail)
            {
                var dpsFailChannelperSite = this.Context.Judger.GetFailNGSiteChannel(AllSignalType.DPS);
                var ppmuFailChannelperSite = this.Context.Judger.GetFailNGSiteChannel(AllSignalType.PPMU);
                if (RelayCommandFactory.logger.IsDebugEnabled)
                {
                    var dpsFailChannelperSiteStringBuilder = GetPrintf(dpsFailChannelperSite);
                    var ppmuFailChannelperSiteStringBuilder = GetPrintf(ppmuFailChannelperSite);
                    RelayCommandFactory.logger.Debug("DPS mark channels {0} PPMU mark channels {1}", dpsFailChannelperSiteStringBuilder, ppmuFailChannelperSiteStringBuilder);
                }

                // One combined command is built when either list has channels. With both lists
                // empty, nothing is sent and an empty list is returned.
                if (ppmuFailChannelperSite.Length != 0 || dpsFailChannelperSite.Length != 0)
                {
                    var commandsForOneBoard = Hardware.GetStopOnFailCmd(ppmuFailChannelperSite, dpsFailChannelperSite);
                    cmds.Add(commandsForOneBoard);
                }

                if (cmds.Count != 0)
                {
                    this.Context.Communicator.Send(cmds);
                }
            }

            return cmds;
        }

        /// <inheritdoc />
        public override List<byte> GetRelayCmdByName(string functionName, Action<RelayInfo> callBack)
        {
            var info = this.Context.FlowCatalog.GetByName<RelayInfo>(functionName);
            if (info == null)
            {
                throw new IxvotorException(Level.Error, Module.Primitives, "_70083", null, functionName);
            }

            if (callBack != null)
            {
                callBack(info);
            }

            // The global group still takes the base module path through GetRelayCmd, so the
            // stop-on-fail mark is reapplied there.
            if (info.SignalGroup.Name == SignalGroupType.Group_Global.ToString())
            {
                return this.GetRelayCmdByAll(info.Mode);
            }
            else
            {
                var pinNames = info.GetSignalNames();
                var channels = GetChannelsByPinNames(pinNames);
                // The state is recorded so later full-table commands stay in step. This command
                // itself is encoded per pin through Context.Relay.CommandFactory.Hardware, and
                // unlike GetRelayCmd it does not reapply the stop-on-fail mark.
                this.UpdateRelayStatus(channels, info.Mode.GetRelayStasus());
                return Context.Relay.CommandFactory.Hardware.GetRelayCmdByPerPin(channels, info.Mode);
            }
        }

        /// <inheritdoc />
        public override List<List<byte>> SiteMannagerMarkByRelay(int[] dpsMarkChannels, int[] ppmuMarkChanenls)
        {
            var commandList = new List<List<byte>>();
            if (this.Context.System is SystemService)
            {
                (this.Context.System as SystemService).SlotResourceMultiples();
            }

            // 点固化 DPS cde command
            this.Context.RelayStateRecorder.UpdateDpsStateArray(dpsMarkChannels, Model.Dps.DpsRelayState.DUT_FParameter_FasterMark, true);
            if (RelayCommandFactory.logger.IsDebugEnabled)
            {
                var dpsMarkChannelsSringBuilder = GetPrintf(dpsMarkChannels);
                var ppmuMarkChanenlsSringBuilder = GetPrintf(ppmuMarkChanenls);
                RelayCommandFactory.logger.Debug("SiteMannagerMarkByRelay:DPS mark channels {0} PPMU mark channels {1}", dpsMarkChannelsSringBuilder, ppmuMarkChanenlsSringBuilder);
            }

            // Both arrays must be non-null because Length is read. The hardware call takes PPMU
            // channels first and DPS channels second, the same order as in ExeStopOnFailByRelay.
            if (dpsMarkChannels.Length != 0 || ppmuMarkChanenls.Length != 0)
            {
                var commandsForOneBoard = this.Hardware.GetStopOnFailCmd(ppmuMarkChanenls, dpsMarkChannels);
                commandList.Add(commandsForOneBoard);
            }

            if (commandList.Count != 0)
            {
                this.Context.Communicator.Send(commandList);
            }

            return commandList;
        }
    }
}
