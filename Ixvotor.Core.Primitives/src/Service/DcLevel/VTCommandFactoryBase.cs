/*
 * Base class for VT command factories. It holds the VT hardware and declares the voltage,
 * resistance and TMUX relay command builders that each hardware variant implements. Its one shared
 * helper records a TMUX relay mode for each channel in the flow catalog and returns every channel
 * now in that mode. Subclasses then send relay commands for every channel sharing the mode, not
 * only for the channels just changed, which keeps the shared relay consistent across channels.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public abstract class VTCommandFactoryBase : IVTCommandFactory
    {
        public IVTHardware Hardware { get; }

        public VTCommandFactoryBase(IVTHardware hardware)
        {
            Hardware = hardware;
        }

        public abstract List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTChannelMode channelMode, VTTMUXRelayMode tmuxRelayMode, int[] channels);
        public abstract List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTTMUXRelayMode tmuxRelayMode, string[] pinNames);

        public abstract List<List<byte>> GetVTResistanceCmdsByAll(IFlowRunnerContext context, VTResistanceMode mode, double resistance);

        public abstract List<List<byte>> GetVTResistanceCmdsByChannel(IFlowRunnerContext context, VTResistanceMode mode,
            int[] channels, double resistance);

        public abstract List<List<byte>> GetVTResistanceCmdsByPinName(IFlowRunnerContext context, VTResistanceMode mode,
            double resistance, string[] pinNames);

        public abstract List<List<byte>> GetVTVoltageCmdsAll(IFlowRunnerContext context, double voltage);

        public abstract List<List<byte>> GetVTVoltageCmdsByChannel(IFlowRunnerContext context, double voltage,
          int[] channels);

        public abstract List<List<byte>> GetVTVoltageCmdsByPinName(IFlowRunnerContext context, double voltage, string[] pinNames);


        /// <summary>
        /// 由于VTTMUXRelay是资源共享，需要保持所有通道处于相同的状态，一旦Molex设定,Endura通道则不能设定，反之亦然
        /// </summary>
        /// <param name="catalog">通道状态缓存</param>
        /// <param name="slotNo"></param>
        /// <param name="channels">需要设定状态的通道（共享后的所有）</param>
        /// <param name="vtTmuxRelayMode"> Molex/Endura/None</param>
        /// <returns></returns>
        protected int[] SetVTRelayStatus(IFlowCatalog catalog, int slotNo, int[] channels, VTTMUXRelayMode vtTmuxRelayMode)
        {
            //更新状态
            foreach (var channelInfo in catalog.GetChannelInfos(slotNo, channels, AllSignalType.VALID, false).OfType<IOChannelInfo>())
            {
                // Only IO channels among the valid requested channels store the mode; other
                // channel types are skipped.
                channelInfo.DCLevelStatusInfo.VtTmuxRelayMode = vtTmuxRelayMode;
            }

            //需要设定的所有通道
            var relayStateSet = catalog.GetChannelInfos(slotNo).OfType<IOChannelInfo>()
                 .Where(t => t.DCLevelStatusInfo.VtTmuxRelayMode == vtTmuxRelayMode)
                 .Select(t => t.No).ToArray();
            // The result includes channels set to this mode by earlier calls; with 1 and 2 already
            // Molex, setting 3 to Molex returns 1, 2 and 3, while a channel switched to another
            // mode drops out of this set.
            return relayStateSet;
        }
    }
}
