/*
 * Runs PPMU measurements on IO channels resolved from pin names. Each public method resets the
 * judger's measured pins and prepares slot resources, then does its hardware work inside
 * StartSlotResourceMultiples. That work sends commands through Context.Communicator, parses the
 * reply with Hardware, converts it with CalcValueByPpmuStatusInfo, stores results via
 * UpdateChannelResult, and judges against binning when judge is set. Force_N_Measure handles
 * channels in four groups by channel number modulo four, switches each group's relays to the PPMU,
 * and sets all relays to isolation afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Globalization;
using ValueTuple = System.ValueTuple;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class PPMUOriginService : PPMUServiceBase
    {
        public PPMUOriginService(IPpmuCommandFactory commandFactory) : base(commandFactory)
        {
        }

        /// <summary>
        /// Number of groups in Force_N_Measure; a channel belongs to the group given by its No % 4.
        /// </summary>
        private const int PPMU_CHANNEL_FOUR_SHARE_ONE = 4;
        public override List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int stepCount = 1, double internalTime = 0)
        {
            Context.Judger.InitMeasurePin();
            StartSlotResourceMultiples();
            var channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                // Only the first resolved channel's PPMUStatusInfo is used, so every channel's
                // data is scaled with that one channel's mode and ranges.
                var channelInfo = channelInfos.FirstOrDefault();
                double[] results = new double[] { };
                // A single step reads once. Any other stepCount asks the hardware for an averaged
                // read over stepCount samples spaced by internalTime.
                if (stepCount == 1)
                {
                    var readCmd = CommandFactory.GetPPMUReadCmd();
                    byte[] replayBytes = Context.Communicator.Send(readCmd);
                    var data = this.Hardware.ParseMeasureRawData(replayBytes);
                    results = CalcValueByPpmuStatusInfo(data, channelInfo.PPMUStatusInfo);
                }
                else
                {
                    var readCmd = CommandFactory.GetReadAverageCmd(stepCount, internalTime, false);
                    byte[] replayBytes = Context.Communicator.Send(readCmd);
                    (byte[] rawData, double[] values) = this.Hardware.ParseAverageMeasureRawData(replayBytes);
                    // When the averaged parse yields computed values, they are scaled with
                    // stepCount; when values is null, the raw bytes are converted like a single
                    // read.
                    if (values != null)
                    {
                        results = CalcValueByPpmuStatusInfo(values, stepCount, channelInfo.PPMUStatusInfo);
                    }
                    else
                    {
                        results = CalcValueByPpmuStatusInfo(rawData, channelInfo.PPMUStatusInfo);
                    }
                }

                Context.Judger.UpdateChannelResult(results, channelInfos);

                if (judge)
                {
                    this.Context.Judger.JudgeMeasure(channelInfos, binning);
                }
            });
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        public override List<SiteInfo> Force_N_Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, VRange vRange, double force, double delayUs, BinningInfo binning)
        {
            Context.Judger.InitMeasurePin();
            StartSlotResourceMultiples();
            var channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                var relay = Context.Relay.CommandFactory;
                var psutsStatusInfo = new PPMUStatusInfo
                { PpmuMode = mode, PpmuRange = iRange, VRange = vRange, Force = force };

                // Range(1, 4) gives 1, 2, 3, 4, and 4 maps to remainder 0, so groups are visited
                // in remainder order 1, 2, 3, 0. For example, channels 5 and 8 have remainders 1
                // and 0, so 5 is forced and read on the first pass and 8 on the last.
                foreach (int group in Enumerable.Range(1, PPMU_CHANNEL_FOUR_SHARE_ONE))
                {
                    int shareGroupNo = group == PPMU_CHANNEL_FOUR_SHARE_ONE ? 0 : group;
                    List<IOChannelInfo> infos = channelInfos.Where(t => (t.No % PPMU_CHANNEL_FOUR_SHARE_ONE) == shareGroupNo).ToList();

                    // A group containing none of the requested channels sends no commands.
                    if (infos.Count() == 0)
                        continue;

                    relay.GetRelayCmdByAll(RelayMode.RelayIsolation);
                    int[] nos = infos.Select(t => t.No).ToArray();
                    // The force commands and the relay switch to PPMU for this group's channels go
                    // out in one Send.
                    var forceCmds = CommandFactory.GetForceCmdsByChannel(nos, mode, force, iRange, vRange);
                    var switchCmd = relay.GetRelayCmdByChannel(nos, RelayState.PPMU);
                    forceCmds.Add(switchCmd);
                    Context.Communicator.Send(forceCmds);

                    // The delay is sent as a separate flow command only when it is nonzero; the
                    // cast drops any fraction of a microsecond.
                    if (delayUs != 0)
                    {
                        var delayCmd = DefaultCmd.FlowDelay((int)delayUs);
                        Context.Communicator.Send(delayCmd);
                    }
                    var readCmd = CommandFactory.GetPPMUReadCmd();
                    byte[] replayBytes = Context.Communicator.Send(readCmd);
                    var data = this.Hardware.ParseMeasureRawData(replayBytes);
                    double[] results = CalcValueByPpmuStatusInfo(data, psutsStatusInfo);
                    // Each read's results are stored against this group's channels only.
                    Context.Judger.UpdateChannelResult(results, infos);
                }

                // Judging runs once, after every group has stored its results.
                if (judge)
                {
                    this.Context.Judger.JudgeMeasure(channelInfos, binning);
                }
            });
            // Relays are set back to isolation after the measuring block returns, outside
            // StartSlotResourceMultiples.
            Context.Relay.SwitchMode(RelayMode.RelayIsolation);
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange, VRange vRange, string clampL, string clampH, TestMode testMode, double delayUs, double otherPinVoltage, BinningInfo binning)
        {
            SetClamp(pinNames, mode, iRange, vRange, clampH, clampL);
            Context.Judger.InitMeasurePin();
            StartSlotResourceMultiples();
            var channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);
            // The AC timing command is issued after channel lookup and before any mark or setting
            // command is sent.
            this.CheckACTiming();
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            var _connector = Context.Communicator;
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                var psutsStatusInfo = new PPMUStatusInfo
                { PpmuMode = mode, PpmuRange = iRange, VRange = vRange, Force = force };
                var forceCmd = CommandFactory.GetPpmuSettingMarkCmd();
                var readCmds = CommandFactory.GetPPMUSettingCmd(pinNames, mode, force, iRange, vRange, delayUs, testMode, otherPinVoltage).ToArray();

                _connector.Send(forceCmd.ToArray());

                byte[] replayBytes = _connector.Send(readCmds);
                var data = this.Hardware.ParseMeasureRawData(replayBytes, false);
                double[] results = CalcValueByPpmuStatusInfo(data, psutsStatusInfo);
                Context.Judger.UpdateChannelResult(results, channelInfos);

                if (judge)
                {
                    this.Context.Judger.JudgeMeasure(channelInfos, binning);
                }
            });
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }

        private void CheckACTiming()
        {
            var timingCmd = this.Context.Pattern.ACTiming.CommandFactory;
            // Calls SetAc4M_NR on the AC timing command factory reached through Context.Pattern;
            // nothing is returned or checked.
            timingCmd.SetAc4M_NR();
        }
    }
}
