using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Extension
{
    /// <summary>
    /// Records on the channels of a runner the settings just sent to them, as
    /// <see cref="FlowStatusExtensionMethods"/> does for flow steps.
    /// </summary>
    public static class FlowRunnerContextExtensionMethods
    {
        /// <summary>
        /// Period and open edge of the timing become the AC timing status of each IO channel
        /// given; other channels are skipped.
        /// </summary>
        public static void UpdateStatus(this IFlowRunnerContext context, ACTimingInfo info, IEnumerable<ChannelInfo> channelInfos)
        {
            context.UpdateStatus(new ACTimingSetting(info), channelInfos);
        }

        public static void UpdateStatus(this IFlowRunnerContext context, ACTimingSetting info, IEnumerable<ChannelInfo> channelInfos)
        {
            foreach (var t in channelInfos.OfType<IOChannelInfo>())
            {
                var timing = t.ACTimingStatusInfo;
                timing.Period = info.Period;
                timing.Open = info.EdgeInfo.Open;
            }
        }
    }
}
