/*
 * Declares the judging interface a flow runner uses on top of IJudger. It tracks per-site pass and
 * fail state, turns raw measured values or source channels into per-channel SiteInfo results, and
 * judges measurements against a BinningInfo or a test number.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IFlowRunnerJudger : IJudger
    {
        void InitMeasurePin();
        bool IsAllSiteFail();
        int[] GetFailSite();
        int[] GetFailNGSiteChannel(AllSignalType type);
        void UpdateSiteStateByChannelInfo(ChannelInfo channelInfo, bool resultPF);
        void UpdateSiteState(int[] failSites, int[] passSites);
        List<SiteInfo> UpdateChannelResult(double[] values, IEnumerable<ChannelInfo> target);
        List<SiteInfo> UpdateChannelResult(double[] values, IEnumerable<ChannelInfo> channels, MeasureType measureType);
        List<SiteInfo> UpdateChannelResult(IEnumerable<ChannelInfo> source, IEnumerable<ChannelInfo> target);
        /// <summary>
        /// The BinningInfo and uint testNo overloads mirror the two IDPS.Measure overloads that
        /// take the same judging argument.
        /// </summary>
        void JudgeMeasure(ChannelInfo channelInfo,BinningInfo binningInfo);
        void JudgeMeasure(double[] values, IEnumerable<ChannelInfo> channelInfos, BinningInfo binningInfo);
        void JudgeMeasure(double[] values, IEnumerable<ChannelInfo> channelInfos, uint testNo);
    }
}
