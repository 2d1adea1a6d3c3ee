/*
 * Builds one hardware command byte list per DPS channel to configure streaming current measurement
 * on a burn-in board. The channels come from explicit channel numbers if given; otherwise every
 * channel from 1 to the configured maximum when no pin names are given; otherwise the pin names
 * mapped through the channel map. For each channel, the protective and Vo init values from the
 * shared init data manager become the warning and low levels. These are passed to the hardware
 * with the current range, the voltage range and a resistance value.
 */
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Primitives.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Primitives.Service.Dps
{
    public class DpsCommandFactoryBurnin : DpsCommandFactoryBase
    {
        public DpsCommandFactoryBurnin(IFlowRunnerContext context, IDpsHardware hardware)
            : base(context, hardware)
        {
        }

        /// <summary>
        /// //流式量测
        /// </summary>
        /// <param name="dpsCurrentMonitorConfigInfo"></param>
        /// <returns></returns>
        public override List<List<byte>> GetDPSCurrentMonitoringConfigCmd(DpsCurrentMonitorConfigInfo dpsCurrentMonitorConfigInfo)
        {
            var cmdLists = new List<List<byte>>();
            AllPinInitDataManager manager = this.Context.AllPinInitDataManager;
            //Burnin 流式量测DPS能力范围
            int[] DPSChannelArr = new int[0];

            if (dpsCurrentMonitorConfigInfo.Channels != null)
            {
                DPSChannelArr = dpsCurrentMonitorConfigInfo.Channels;
            }
            else if (dpsCurrentMonitorConfigInfo.PinNames == null)
            {
                // Channels takes priority over PinNames; with both null and a Max of 4, this gives
                // channels 1, 2, 3, 4.
                DPSChannelArr = Enumerable.Range(1, this.Context.FlowConfiguration.DpsChannelRange.Max).ToArray();
            }
            else
            {
                DPSChannelArr = this.Context.ChannelMapProvider.GetChannelInfos(dpsCurrentMonitorConfigInfo.PinNames, false).Select(t => t.No).ToArray();
            }

            DpsIRange range = dpsCurrentMonitorConfigInfo.Range;

            VRange vRange = dpsCurrentMonitorConfigInfo.VRange;

            // Computed once per call from the current range and the configured burn-in 60 mA
            // resistance, then shared by every channel.
            double ResValue = range.GetResistanceValue(this.Context.FlowContext.FlowConfiguration.BurninDps60MaResistance);
            foreach (int ch in DPSChannelArr)
            {
                // These doubles are cast to int below, which truncates toward zero, so 12.9
                // becomes 12.
                double warnLevel= manager.GetInitValueByChannelNo(DpsMode.Protective, range, vRange, ch);
                double lowLevel= manager.GetInitValueByChannelNo(DpsMode.Vo, range, vRange, ch);

                var cmdList = this.Hardware.GetDpsCurrentMonitorConfigCmd(ch, range,vRange, dpsCurrentMonitorConfigInfo, (int)warnLevel, (int)lowLevel, ResValue);
                cmdLists.Add(cmdList);
            }
            // The outer list follows the order of the channel array, and an empty channel array
            // gives an empty list.
            return cmdLists;
        }
    }
}
