/*
 * Drives PPMU measurement through setting commands. The clamped Measure sets clamps and prepares
 * the judger and slot resources. Then, inside StartSlotResourceMultiples, it sends a setting-mark
 * command followed by the setting commands, parses the reply, and converts it using the requested
 * mode and ranges. It stores per-channel results and judges them when asked. Force_N_Measure and
 * the sample-count Measure only forward to inherited overloads.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class PPMU256Service : PPMUServiceBase
    {
        public PPMU256Service(IPpmuCommandFactory commandFactory) : base(commandFactory)
        {
        }

        /// <summary>
        /// Forces and measures through the setting measure, with the mode, range, force value and
        /// delay given.
        /// </summary>
        public override List<SiteInfo> Force_N_Measure(string[] pinNames, bool judge, PpmuMode mode, PpmuIRange iRange, VRange vRange, double force, double delayUs, BinningInfo binning)
        {
            // No extra step is added here: the mode, ranges, force and delay pass straight to the
            // inherited measure overload of the same shape.
            var results = Measure(pinNames, judge, mode, iRange, vRange, force, delayUs, binning);
            return results;
        }
        public override List<SiteInfo> Measure(string[] pinNames, bool judge, BinningInfo binning, int numberOfSamples = 1, double intervalTimeUs = 0)
        {
            // Judging on selects hardware judging; judging off judges nothing.
            var judgeType = judge ? JudgeType.HardwareJudge : JudgeType.NoJudge;
            var measureType = MeasureType.FMVI_Forces_Iclamps_Measure_V;
            // The cast truncates intervalTimeUs to whole microseconds, so 2.7 becomes 2.
            return this.Measure(pinNames, numberOfSamples, (int)intervalTimeUs, judgeType, measureType, binning);
        }

        public override List<SiteInfo> Measure(string[] pinNames, bool judge, PpmuMode mode, double force, PpmuIRange iRange, VRange vRange, string clampL, string clampH,
            TestMode testMode, double delayUs, double otherPinVoltage, BinningInfo binning)
        {
            // Clamps are set first, before any judger or slot-resource preparation.
            SetClamp(pinNames, mode, iRange, vRange, clampH, clampL);
            Context.Judger.InitMeasurePin();
            StartSlotResourceMultiples();
            var channelInfos = GetChannelInfoByNames<IOChannelInfo>(pinNames);
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            var _connector = Context.Communicator;
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                var psutsStatusInfo = new PPMUStatusInfo
                { PpmuMode = mode, PpmuRange = iRange, VRange = vRange, Force = force };

                var forceCmd = CommandFactory.GetPpmuSettingMarkCmd();
                var readCmds = CommandFactory.GetPPMUSettingCmd(pinNames, mode, force, iRange, vRange, delayUs, testMode, otherPinVoltage).ToArray();

                // The mark command is sent on its own and its reply is ignored; only the reply to
                // the setting commands that follow is parsed.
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
            // Returns every site's info from the channel map, not only the sites of the measured
            // pins.
            return Context.ChannelMapProvider.GetAllSiteInfos();
        }
    }
}
