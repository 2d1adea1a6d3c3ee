/*
 * Copies instrument settings from flow data objects onto the per-channel status records held by
 * the channel map, so the flow context reflects what was last forced or set on each pin. Each
 * Update method resolves its target channels, either every channel of a type in force-all modes or
 * the channels named in the info. It filters them to the matching channel class and overwrites the
 * relevant status fields. Only the DPS path also pushes relay state through the DPS command
 * factory, while the relay path writes to the relay state recorder instead of channel records.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Core.Primitives.Service.Extension
{
    public static class FlowStatusExtensionMethods
    {
        public static  void UpdateFlowDPSStatus(this DpsInfo info,IFlowRunnerContext context)
        {
            var targets = new List<SupplyChannelInfo>();

            // In force-all mode every DPS channel is updated regardless of the listed signals;
            // otherwise only named signals that resolve to supply channels are kept.
            if (info.Mode.IsForceAll())
            {
                targets = context.ChannelMapProvider.GetChannelInfos(AllSignalType.Dps,false).OfType<SupplyChannelInfo>().ToList();
            }
            else
            {
                targets = context.ChannelMapProvider.GetChannelInfos(info.Signals.Select(t => t.Name),false).OfType<SupplyChannelInfo>().ToList();
            }

            foreach (var t in targets)
            {
                var dps = t.DPSStatusInfo;
                dps.DpsMode = info.Mode;
                dps.DpsRange = info.IRange;
                dps.VRange = info.VRange;
                dps.Force = info.Force;
            }

            // The relay update comes after the status fields are written and is skipped when
            // nothing matched; every listed channel number gets the same relay mode, derived from
            // the current range.
            if(targets.Count ==0) return;
            
            {
                var pinNo = targets.Select(t => t.No).ToArray();
                context.DPS.CommandFactory.UpdateRelayStatus(pinNo, info.IRange.GetDpsRelayMode());
            }
            
        }

        public static void UpdateFlowPPMUStatus(this PpmuInfo info, IFlowRunnerContext context)
        {
            // Left lazy, so the channel lookup and type filter run while the loop enumerates;
            // unlike the DPS path, no relay state is updated.
            IEnumerable<IOChannelInfo> targets;

            if (info.Mode.IsForceAll())
            {
                targets = context.ChannelMapProvider.GetChannelInfos(AllSignalType.Ppmu, false).OfType<IOChannelInfo>();
            }
            else
            {
                targets = context.ChannelMapProvider
                    .GetChannelInfos(info.Signals.Select(t => t.Name), false)
                    .OfType<IOChannelInfo>();
            }

            foreach (var t in targets)
            {
                var ppmu = t.PPMUStatusInfo;
                ppmu.PpmuMode = info.Mode;
                ppmu.PpmuRange = info.IRange;
                ppmu.VRange = info.VRange;
                ppmu.Force = info.Force;
                
            }
        }

        public static void UpdateFlowDCLevelStatus(this DCLevelInfo info,IFlowRunnerContext context)
        {
            var targets = new List<IOChannelInfo>();
            
            // Force-all selects channels through the PPMU signal type, then keeps only IO
            // channels.
            if (info.Mode == DCLevelMode.Force_All)
            {
                targets = context.ChannelMapProvider.GetChannelInfos(AllSignalType.Ppmu,false).OfType<IOChannelInfo>().ToList();
            }
            else
            {
                targets = context.ChannelMapProvider.GetChannelInfos(info.Signals.Select(t => t.Name),false)
                    .OfType<IOChannelInfo>().ToList();
            }

            foreach (var t in targets)
            {
                var level = t.DCLevelStatusInfo;
                level.VIH = info.VIH;
                level.VIL = info.VIL;
                level.VOH = info.VOH;
                level.VOL = info.VOL;
            }
        }

        

        public static  void UpdateFlowACTimingStatus(this ACTimingInfo info, IFlowRunnerContext context)
        {
            // Matching is by exact channel name against the signal names, and every channel in the
            // map is scanned; names with no matching channel are ignored.
            var pinNames = info.Signals.Select(t => t.Name);
            {
                var targets = context.ChannelMapProvider.GetAllChannelInfos()
                    .Where(t => pinNames.Contains(t.Name))
                    .OfType<IOChannelInfo>();

                foreach (var t in targets)
                {
                    var timing = t.ACTimingStatusInfo;
                    timing.Period = info.Period;
                    timing.Open = info.Open;
                }        
            }
        }

        /// <summary>
        /// Works like the ACTimingInfo overload but takes pin names from PinName and the open edge
        /// from EdgeInfo.
        /// </summary>
        public static  void UpdateFlowACTimingStatus(this ACTimingSetting info,IFlowRunnerContext context)
        {
            var pinNames = info.PinName;

            var targets =
                context.ChannelMapProvider.GetAllChannelInfos()
                    .Where(t => pinNames.Contains(t.Name))
                    .OfType<IOChannelInfo>();
            
            foreach (var t in targets)
            {
                var timing = t.ACTimingStatusInfo;
                timing.Period = info.Period;
                timing.Open = info.EdgeInfo.Open;
            }

        }


        public static  void UpdateFlowRelayStatus(this RelayInfo info, IFlowRunnerContext context)
        {
            // No channel-type filter is applied here, so every channel the names resolve to gets
            // the relay state derived from the relay mode.
            var pinNo = context.ChannelMapProvider.GetChannelInfos(info.Signals.Select(t => t.Name), false).Select(t => t.No).ToArray();
            context.RelayStateRecorder.UpdateInstrumentRelayStateArray(pinNo, info.Mode.GetRelayStasus());
        }
        
        
        /// <summary>
        /// Writes the same four DPS fields as UpdateFlowDPSStatus for channels the caller has
        /// already chosen, without touching relays.
        /// </summary>
        public static void UpdateModeIRangeVRange(this IEnumerable<SupplyChannelInfo> channelInfos , DpsMode mode, DpsIRange range, VRange vRange, double force)
        {
            foreach (var t in channelInfos)
            {
                var dps = t.DPSStatusInfo;
                dps.DpsMode = mode;
                dps.DpsRange = range;
                dps.VRange = vRange;
                dps.Force = force;
            }
        }

        public static void UpdateModeIRangeVRange(this IEnumerable<IOChannelInfo> channelInfos, PpmuMode mode, PpmuIRange range, VRange vRange, double force)
        {
            foreach (var t in channelInfos)
            {
                var ppmu = t.PPMUStatusInfo;
                ppmu.PpmuMode = mode;
                ppmu.PpmuRange = range;
                ppmu.VRange = vRange;
                ppmu.Force = force;
            }
        }

        /// <summary>
        /// isHigh picks which clamp string is overwritten; the clamp mode is written in both cases,
        /// so the last call decides it for both clamps.
        /// </summary>
        public static void UpdatePPMUClampStatus(this IEnumerable<IOChannelInfo> channelInfos, string clamp, bool isHigh, PpmuMode ppmuClampMode)
        {
            foreach (var t in channelInfos)
            {
                var ppmu = t.PPMUStatusInfo;
                if (isHigh)
                    ppmu.HighClampValue = clamp;
                else
                    ppmu.LowClampValue = clamp;

                ppmu.PpmuClampMode = ppmuClampMode;
            }
        }

        public static void Initialize(this IEnumerable<IOChannelInfo> channels)
        {
            foreach (var t in channels)
            {
                t.Initialize();
            }
        }

        /// <summary>
        /// Writes one DC level value per channel; the type argument chooses which level each
        /// channel updates.
        /// </summary>
        public static void Update(this IEnumerable<IOChannelInfo> channels, DCLevelValueType dcLevelValueType,double value)
        {
            foreach (var t in channels)
            {
               t.UpdateDCLevelValueByType(value, dcLevelValueType);
            }
        }


        /// <summary>
        /// Copies one of the stored results into each channel's result: the average for None,
        /// Average, HardwareJudge and SoftwareJudge, and the maximum or minimum for those types.
        /// Any other value leaves results as they are.
        /// </summary>
        public static void SetResultByMeasureType(this List<ChannelInfo> channelInfos,JudgeType judgeType)
        {
            foreach (var t in channelInfos)
            {
                switch (judgeType)
                {
                    case JudgeType.None:
                    case JudgeType.Average:
                    case JudgeType.HardwareJudge:
                    case JudgeType.SoftwareJudge:
                        {
                            t.SetResult(t.AverageResult);
                            break;
                        }
                    case JudgeType.Maximum:
                        {
                            t.SetResult(t.MaxResult);
                            break;
                        }
                    case JudgeType.Minimum:
                        {
                            t.SetResult(t.MinResult);
                            break;
                        }
                    default:break;
                }
                
            }

        }
        
    }
}
