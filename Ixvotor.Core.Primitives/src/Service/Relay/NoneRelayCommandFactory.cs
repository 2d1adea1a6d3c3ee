/*
 * Builds and sends relay commands for a setup without relay commands of its own. The stop-on-fail
 * and site-mark paths still switch DPS relays to Mark through the DPS command factory and send
 * them on the communicator. Every per-channel, per-pin and per-name relay builder returns an empty
 * byte list, and UpdateRelayStatus does nothing. Both DPS paths first call SlotResourceMultiples
 * when the context's system is a SystemService, then return the commands they sent.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Primitives.Management;

namespace Ixvotor.Core.Primitives.Service.Relay
{
    public class NoneRelayCommandFactory : RelayCommandFactoryBase
    {
        public NoneRelayCommandFactory(IFlowRunnerContext context, Ixvotor.Core.Hardware.Interface.IRelayHardware hardware) : base(context, hardware)
        {
        }

        /// <summary>
        /// Returns an empty list and sends nothing when StopOnFail is off, although
        /// SlotResourceMultiples has already run before that check.
        /// </summary>
        public override List<List<byte>> ExeStopOnFailByRelay()
        {
            bool enableStopOnFail = Context.FlowConfiguration.StopOnFail;
            List<List<byte>> cmds = new List<List<byte>>();
            logger.Debug("stop on fail status={0}", enableStopOnFail);
            if (Context.System is SystemService systemService)
            {
                systemService.SlotResourceMultiples();
            }
            if (enableStopOnFail)
            {
                RelayStateRecorder recorder = Context.RelayStateRecorder;
                // Only channels failing the DPSVS judgement are marked. The command is skipped
                // when the recorder's CheckDpsStateChange returns true for these channels in the
                // Mark state, and an empty array adds nothing.
                int[] failChannels = Context.Judger.GetFailNGSiteChannel(AllSignalType.DPSVS);
                if (failChannels.Length != 0 && !recorder.CheckDpsStateChange(failChannels, DpsRelayState.Mark))
                {
                    cmds.AddRange(Context.DPS.CommandFactory.GetDpsRelayCmdsByChannel(failChannels, DpsRelayState.Mark));
                }

                if (logger.IsDebugEnabled)
                {
                    StringBuilder sb = GetPrintf(failChannels);
                    logger.Debug("DPS mark channels {0}.", sb);
                }

                // Send is skipped for an empty list, so the communicator never gets an empty
                // batch.
                if (cmds.Count != 0)
                {
                    Context.Communicator.Send(cmds);
                }
            }
            return cmds;
        }

        /// <summary>
        /// Marks the given DPS channels without consulting StopOnFail or the relay state recorder;
        /// ppmuMarkChanenls is not read.
        /// </summary>
        public override List<List<byte>> SiteMannagerMarkByRelay(int[] dpsMarkChannels, int[] ppmuMarkChanenls)
        {
            if (Context.System is SystemService systemService)
            {
                systemService.SlotResourceMultiples();
            }
            List<List<byte>> cmds = new List<List<byte>>();
            cmds.AddRange(Context.DPS.CommandFactory.GetDpsRelayCmdsByChannel(dpsMarkChannels, DpsRelayState.Mark));

            if (logger.IsDebugEnabled)
            {
                StringBuilder sb = GetPrintf(dpsMarkChannels);
                logger.Debug("SiteMannagerMarkByRelay:DPS mark channels {0}.", sb);
            }

            if (cmds.Count != 0)
            {
                Context.Communicator.Send(cmds);
            }
            return cmds;
        }

        /// <summary>
        /// Each relay-byte builder below returns a new empty list, so a caller that appends its
        /// result adds no relay bytes.
        /// </summary>
        public override List<byte> GetRelayCmd(int[] channels, RelayState relayState, bool enable)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByAll(RelayMode mode)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByChannel(int[] channels, RelayState relayState)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByChannel(int[] ppmuChannels, int[] fpgaChannels)
        {
            return new List<byte> { };
        }


        public override List<byte> GetRelayCmdByInfo(RelayInfo info)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByName(string functionName, Action<RelayInfo> callBack)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByPinName(string[] pinNames, RelayState relayState)
        {
            return new List<byte> { };
        }

        public override List<byte> GetRelayCmdByPinName(string[] ppmuPinNames, string[] fpgaPinNames)
        {
            return new List<byte> { };
        }

        public override void UpdateRelayStatus(int[] channels, RelayState relayState)
        {

        }



    }
}
