/*
 * Builds VT command byte sequences for the 88D_A hardware and keeps each IO channel's recorded VT
 * voltage and resistance in step with what is requested. Pin-name overloads turn names into
 * channel numbers through the channel map and call the channel versions. The "all" resistance and
 * voltage methods compare the stored status with the target and return an empty list when every
 * channel already matches. Command building itself is left to the injected IVTHardware.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Service.Extension;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class VTCommandFactory_88D_A : VTCommandFactoryBase
    {

        public VTCommandFactory_88D_A(IVTHardware hardware)
            : base(hardware)
        {
        }

        public override List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTChannelMode tmuxMode, VTTMUXRelayMode tmuxRelayMode, int[] channels)
        {
            // In All mode the passed channels are ignored and replaced by every IO channel number
            // from the channel map.
            if (tmuxMode == VTChannelMode.All)
                channels = context.ChannelMapProvider.GetChannelInfos(AllSignalType.IO).Select(t => t.No).ToArray();

            // The base helper gets the channel list before any ToIO filtering; its result is used
            // only to pick the ToIO channels.
            int[] tempChannels = SetVTRelayStatus(context.FlowCatalog, context.SlotNo, channels, tmuxRelayMode);

            if (tmuxRelayMode == VTTMUXRelayMode.ToIO)
                channels = context.ChannelMapProvider.GetChannelInfos(AllSignalType.IO).Select(t => t.No).Where(t => !tempChannels.Contains(t)).ToArray();

            return Hardware.GetVTMolexTmuxCmds(tmuxMode, tmuxRelayMode, channels);
        }

        public override List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTTMUXRelayMode tmuxRelayMode, string[] pinNames)
        {
            var channels = context.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
            // Pin-based requests always use Single mode, even if the names cover every channel.
            return GetVTMolexTMUXCmds(context, VTChannelMode.Single, tmuxRelayMode, channels);
        }

        public override List<List<byte>> GetVTResistanceCmdsByAll(IFlowRunnerContext context, VTResistanceMode mode, double resistance)
        {
            var iochannels = context.ChannelMapProvider.GetAllChannelInfos().OfType<IOChannelInfo>();
            // Exact double equality; for example with ChannelRange.Max of 64 and all 64 IO
            // channels already at 50, count is 64 and no command is built.
            var count = iochannels.Where(t => t.DCLevelStatusInfo.VTResistance == resistance).Count();

            // Status is updated before the comparison result is used, so it is written whether or
            // not a command is returned.
            iochannels.Update(DCLevelValueType.VTResistance, resistance);

            if (count != Hardware.ChannelRange.Max)
            {
                return Hardware.GetVTResistanceCmdAll(mode, resistance);
            }

            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTResistanceCmdsByChannel(IFlowRunnerContext context, VTResistanceMode mode, int[] channels, double resistance)
        {
            // Commands go to the channels returned by the hardware, while status below is updated
            // only for the requested IO channels.
            var shareChannels = Hardware.GetShareAllChannels(channels);
            context.ChannelMapProvider.GetChannelInfos(channels, AllSignalType.IO).OfType<IOChannelInfo>().ToList().ForEach(t =>
            {
                t.DCLevelStatusInfo.VTResistance = resistance;
            });

            return Hardware.GetVTResistanceCmdByChannel(mode, shareChannels, resistance);
        }

        public override List<List<byte>> GetVTResistanceCmdsByPinName(IFlowRunnerContext context, VTResistanceMode mode, double resistance, string[] pinNames)
        {
            var channels = context.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
            return GetVTResistanceCmdsByChannel(context, mode, channels, resistance);
        }

        public override List<List<byte>> GetVTVoltageCmdsAll(IFlowRunnerContext context, double voltage)
        {
            var iochannels = context.ChannelMapProvider.GetAllChannelInfos().OfType<IOChannelInfo>();

            // Same skip rule as the resistance version, but here status is written only when
            // commands are produced.
            if (iochannels.Where(t => t.DCLevelStatusInfo.VTVoltage == voltage).Count() != Hardware.ChannelRange.Max)
            {
                var cmds = Hardware.GetVTVoltageCmdAll(voltage);
                iochannels.Update(DCLevelValueType.VTVoltage, voltage);
                return cmds;
            }

            return new List<List<byte>>();
        }

        /// <summary>
        /// This records the new voltage in each requested IO channel's status and sends no matter
        /// what the current value is.
        /// </summary>
        public override List<List<byte>> GetVTVoltageCmdsByChannel(IFlowRunnerContext context, double voltage, int[] channels)
        {
            var cmds = new List<List<byte>>();
            // Commands are built before the status loop, so channel status is left unchanged if
            // the hardware call throws.
            cmds.AddRange(Hardware.GetVTVoltageCmdByChannel(voltage, channels));
            context.ChannelMapProvider.GetChannelInfos(channels, AllSignalType.IO).OfType<IOChannelInfo>().ToList().ForEach(t =>
            {
                t.DCLevelStatusInfo.VTVoltage = voltage;
            });
            return cmds;
        }

        public override List<List<byte>> GetVTVoltageCmdsByPinName(IFlowRunnerContext context, double voltage, string[] pinNames)
        {
            var channels = context.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
            return GetVTVoltageCmdsByChannel(context, voltage, channels);
        }



    }
}
