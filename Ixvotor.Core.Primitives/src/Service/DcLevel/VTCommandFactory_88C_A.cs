/*
 * Builds VT voltage, resistance and TMUX relay commands for one hardware variant, and keeps each
 * IO channel's last VT voltage and resistance in the flow's channel status. Pin-name methods
 * resolve pins to channel numbers and hand off to the channel methods. The all-channel methods
 * check the cached status and skip commands when every channel already holds the requested value.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Model;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class VTCommandFactory_88C_A : VTCommandFactoryBase
    {
        public VTCommandFactory_88C_A(IVTHardware hardware)
            : base(hardware)
        {
        }

        public override
            List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTChannelMode tmuxMode,
                VTTMUXRelayMode tmuxRelayMode, int[] channels)
        {
            //得到所有有效的Pin通道（IO + Power-IO）
            var all = context.ChannelMapProvider.GetChannelInfos(AllSignalType.VALID, false)
                .Select(t => t.No).ToArray();

            // In Molex mode the requested channels are widened to every channel that shares
            // hardware with them; any other mode applies to all valid channels and ignores the
            // list passed in.
            int[] shareAllChannels = tmuxMode == VTChannelMode.MOLEX ? Hardware.GetShareAllChannels(channels) : all;

            //设定VTTMUXRelay 状态
            int[] tmuxRelayChannels = SetVTRelayStatus(context.FlowCatalog, context.SlotNo, shareAllChannels, tmuxRelayMode);

            return Hardware.GetVTMolexTmuxCmds(tmuxMode, tmuxRelayMode, tmuxRelayChannels);
        }

        public override List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTTMUXRelayMode tmuxRelayMode, string[] pinNames)
        {
            int[] channelNumbers = context.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .Select(t => t.No).ToArray();

            // Pin names always go through Molex mode.
            return GetVTMolexTMUXCmds(context, VTChannelMode.MOLEX, tmuxRelayMode, channelNumbers);
        }

        public override List<List<byte>>
            GetVTResistanceCmdsByAll(IFlowRunnerContext context, VTResistanceMode mode, double resistance)
        {
            var channelInfos = context.ChannelMapProvider.GetAllChannelInfos()
                .OfType<IOChannelInfo>();
            //查看Flow缓存的值
            int resistanceEqualCount = channelInfos
                .Where(t => t.DCLevelStatusInfo.VTResistance == resistance).Count();
            //Update
            channelInfos.Update(DCLevelValueType.VTResistance, resistance);

            //如果所有Channel已经是该设定，那么直接返回空
            if (resistanceEqualCount != Hardware.ChannelRange.Max)
            {
                // Channels count as matching only when the cached value equals the new one
                // exactly; commands are skipped only when that count equals ChannelRange.Max. The
                // cache was already updated above, so it holds the new value whether or not
                // commands are sent.
                return Hardware.GetVTResistanceCmdAll(mode, resistance);
            }

            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTResistanceCmdsByChannel(IFlowRunnerContext context, VTResistanceMode mode,
            int[] channels, double resistance)
        {
            // The command covers every channel that shares hardware with the requested ones, but
            // the cache is updated only for the requested channels.
            int[] shareAllChannels = Hardware.GetShareAllChannels(channels);

            //更新Flow中的设定
            context.ChannelMapProvider.GetChannelInfos(channels, AllSignalType.VALID, false)
                .OfType<IOChannelInfo>().ToList()
                .ForEach(t =>
                {
                    t.DCLevelStatusInfo.VTResistance = resistance;
                });

            return Hardware.GetVTResistanceCmdByChannel(mode, shareAllChannels, resistance);
        }

        public override List<List<byte>> GetVTResistanceCmdsByPinName(IFlowRunnerContext context, VTResistanceMode mode,
            double resistance, string[] pinNames)
        {
            int[] channels = context.ChannelMapProvider.GetChannelInfos(pinNames, false)
                  .Select(t => t.No).ToArray();

            return GetVTResistanceCmdsByChannel(context, mode, channels, resistance);
        }

        public override List<List<byte>> GetVTVoltageCmdsAll(IFlowRunnerContext context, double voltage)
        {
            var channelInfos = context.ChannelMapProvider.GetAllChannelInfos().OfType<IOChannelInfo>();
            //查看Flow缓存的值
            int voltageEqualCount = channelInfos
                .Where(t => t.DCLevelStatusInfo.VTVoltage == voltage).Count();

            //如果DCLevel中对所有Channel进行了设定，那么直接返回空
            if (voltageEqualCount != Hardware.ChannelRange.Max)
            {
                // Unlike resistance, the cached voltage is updated only when commands are actually
                // produced.
                var cmds = Hardware.GetVTVoltageCmdAll(voltage);

                channelInfos.Update(DCLevelValueType.VTVoltage, voltage);

                return cmds;
            }

            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTVoltageCmdsByChannel(IFlowRunnerContext context, double voltage,
            int[] channels)
        {
            //更新Flow中的设定
            context.ChannelMapProvider.GetChannelInfos(channels, AllSignalType.VALID, false)
                .OfType<IOChannelInfo>().ToList()
                .Update(DCLevelValueType.VTVoltage, voltage);

            // Sends to exactly the requested channels with no sharing expansion, and is never
            // skipped based on the cache.
            return Hardware.GetVTVoltageCmdByChannel(voltage, channels);
        }

        public override List<List<byte>> GetVTVoltageCmdsByPinName(IFlowRunnerContext context, double voltage,
           string[] pinNames)
        {
            int[] channels = context.ChannelMapProvider.GetChannelInfos(pinNames, false)
                .Select(t => t.No).ToArray();

            return GetVTVoltageCmdsByChannel(context, voltage, channels);
        }


    }
}
