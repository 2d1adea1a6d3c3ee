/*
 * Builds and sends relay commands that isolate failed channels, both for the stop-on-fail flow and
 * for explicit marking requested by a site manager. Both methods first call SlotResourceMultiples
 * when the context's system is a SystemService. They then collect DPS relay commands from the DPS
 * command factory and one PPMU command from the base class's GetRelayCmd. They send the collected
 * list through the context communicator when it is not empty, and return it.
 */
namespace Ixvotor.Core.Primitives.Service.Relay
{
    using global::System.Collections.Generic;
    using Ixvotor.Core.Communicate;
    using Ixvotor.Core.Hardware.Interface;
    using Ixvotor.Core.Model.ChannelMap;
    using Ixvotor.Core.Model.Relay;

    public class RelayCommandFactory : RelayCommandFactoryBase
    {
        public RelayCommandFactory(IFlowRunnerContext context, IRelayHardware hardware) : base(context, hardware)
        {
        }

        /// <inheritdoc />
        public override List<List<byte>> ExeStopOnFailByRelay()
        {
            bool stopOnFail = this.Context.FlowConfiguration.StopOnFail;// 是否需要停止
            var cmds = new List<List<byte>>();
            RelayCommandFactory.logger.Debug("stop on fail status={0}", stopOnFail);

            if (this.Context.System is SystemService)
            {
                (this.Context.System as SystemService).SlotResourceMultiples();
            }

            // With stop-on-fail off, nothing is built or sent and an empty list is returned.
            if (stopOnFail)
            {
                var sitestatemanage = Context.RelayStateRecorder;
                var dpsFailChannelperSite = this.Context.Judger.GetFailNGSiteChannel(AllSignalType.DPS);
                var ppmuFailChannelperSite = this.Context.Judger.GetFailNGSiteChannel(AllSignalType.PPMU);
                // DPS commands are added only when the judger reports failed DPS channels and the
                // relay state recorder's CheckDpsStateChange returns false for those channels and
                // the mark state. The recorder is not updated on this path.
                if (dpsFailChannelperSite.Length != 0 && !sitestatemanage.CheckDpsStateChange(dpsFailChannelperSite, Model.Dps.DpsRelayState.DUT_FParameter_FasterMark))
                {
                    var dps = Context.DPS.CommandFactory.GetDpsRelayCmdsByChannel(dpsFailChannelperSite, Model.Dps.DpsRelayState.DUT_FParameter_FasterMark);
                    cmds.AddRange(dps);
                }

                if (RelayCommandFactory.logger.IsDebugEnabled)
                {
                    var dpsFailChannelperSiteStringBuilder = GetPrintf(dpsFailChannelperSite);
                    var ppmuFailChannelperSiteStringBuilder = GetPrintf(ppmuFailChannelperSite);
                    RelayCommandFactory.logger.Debug("DPS mark channels {0} PPMU mark channels {1}", dpsFailChannelperSiteStringBuilder, ppmuFailChannelperSiteStringBuilder);
                }

                // 同一块卡上面，存在DPS和PPMU Mark的情况
                if (ppmuFailChannelperSite.Length != 0)
                {
                    // GetRelayCmd encodes the recorder's whole channel and state table rather than
                    // only these channels. As a result, the command also carries every state
                    // recorded by earlier calls.
                    var mark = GetRelayCmd(ppmuFailChannelperSite, RelayState.S_Point_F_Channel_Mark, true);
                    cmds.Add(mark);
                }

                if (cmds.Count != 0)
                {
                    this.Context.Communicator.Send(cmds);
                }
            }

            return cmds;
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
            // Unlike ExeStopOnFailByRelay, this path writes the DPS mark into the recorder before
            // building the DPS commands, with no CheckDpsStateChange test.
            commandList.AddRange(this.Context.DPS.CommandFactory.GetDpsRelayCmdsByChannel(dpsMarkChannels, Model.Dps.DpsRelayState.DUT_FParameter_FasterMark));

            // 点固化 PPMU,CDE读写
            var mark = GetRelayCmd(ppmuMarkChanenls, RelayState.S_Point_F_Channel_Mark);
            // The PPMU command is added even when ppmuMarkChanenls is empty, so commandList always
            // has at least one entry and the send below always happens.
            commandList.Add(mark);

            if (RelayCommandFactory.logger.IsDebugEnabled)
            {
                var dpsMarkChannelsSringBuilder = GetPrintf(dpsMarkChannels);
                var ppmuMarkChanenlsSringBuilder = GetPrintf(ppmuMarkChanenls);
                RelayCommandFactory.logger.Debug("SiteMannagerMarkByRelay: DPS mark channels {0} PPMU mark channels {1}", dpsMarkChannelsSringBuilder, ppmuMarkChanenlsSringBuilder);
            }

            if (commandList.Count != 0)
            {
                this.Context.Communicator.Send(commandList);
            }

            return commandList;
        }
    }
}
