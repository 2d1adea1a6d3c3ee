using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Judger of one slot. Measured values go into the channels; a value outside the limits of
    /// the BinningInfo fails its site (CurrentSiteState false, with StopOnFail also
    /// LastSiteState false) and the judged sites are binned through the bin handler. A null
    /// binning judges nothing.
    /// </summary>
    public class FlowRunnerJudger : IFlowRunnerJudger
    {
        private readonly IFlowRunnerContext _Context;

        private IChannelMapProvider ChannelMap => _Context.ChannelMapProvider;

        public FlowRunnerJudger(IFlowRunnerContext context)
        {
            _Context = context;
        }

        #region Site state

        public void InitMeasurePin()
        {
            ChannelMap.GetAllChannelInfos().ForEach(t => t.IsMeasured = false);
        }

        public bool IsAllSiteFail()
        {
            return ChannelMap.GetAllSiteInfos().All(t => t.CurrentSiteState == false);
        }

        public int[] GetFailSite()
        {
            return ChannelMap.GetAllSiteInfos().Where(t => t.CurrentSiteState == false).Select(t => t.No).ToArray();
        }

        /// <summary>
        /// Channel numbers of the given type whose sites (marked ones included) all failed; a
        /// channel shared with a site still running is left out.
        /// </summary>
        public int[] GetFailNGSiteChannel(AllSignalType type)
        {
            return ChannelMap.GetAllChannelInfos()
                .Where(t => type == AllSignalType.ALL || t.Type == type)
                .GroupBy(t => t.No)
                .Where(g => g.All(t => t.SiteInfo?.CurrentSiteState == false))
                .Select(g => g.Key)
                .OrderBy(t => t)
                .ToArray();
        }

        /// <summary>
        /// A passing result does not turn a site back from failed.
        /// </summary>
        public void UpdateSiteStateByChannelInfo(ChannelInfo channelInfo, bool resultPF)
        {
            var siteInfo = channelInfo.SiteInfo;
            if (siteInfo == null)
            {
                return;
            }
            if (!resultPF)
            {
                UpdateSiteState(new[] { siteInfo.No }, null);
            }
            else if (siteInfo.CurrentSiteState != false)
            {
                siteInfo.CurrentSiteState = true;
            }
        }

        /// <summary>
        /// Passing sites first, then failing ones, so a site in both fails. With StopOnFail a site
        /// already stopped (LastSiteState false) stays failed.
        /// </summary>
        public void UpdateSiteState(int[] failSites, int[] passSites)
        {
            bool stopOnFail = _Context.FlowCatalog.Configuration.StopOnFail;
            foreach (var siteInfo in GetSiteInfos(passSites))
            {
                if (!(stopOnFail && siteInfo.LastSiteState == false))
                {
                    siteInfo.CurrentSiteState = true;
                }
            }
            foreach (var siteInfo in GetSiteInfos(failSites))
            {
                siteInfo.CurrentSiteState = false;
                if (stopOnFail)
                {
                    siteInfo.LastSiteState = false;
                }
            }
        }

        #endregion

        #region Channel results

        /// <summary>
        /// With as many values as channels they pair by position; otherwise the values are one
        /// per board channel (as the read replies give them) and channel n takes value n-1.
        /// </summary>
        public List<SiteInfo> UpdateChannelResult(double[] values, IEnumerable<ChannelInfo> target)
        {
            return SetResults(values, target, (channel, value) => channel.SetResult(value));
        }

        public List<SiteInfo> UpdateChannelResult(double[] values, IEnumerable<ChannelInfo> channels, MeasureType measureType)
        {
            return SetResults(values, channels, (channel, value) => channel.SetResult(value, measureType));
        }

        /// <summary>
        /// Each target channel takes the result of the source channel with the same number and
        /// type; a target without one keeps its result.
        /// </summary>
        public List<SiteInfo> UpdateChannelResult(IEnumerable<ChannelInfo> source, IEnumerable<ChannelInfo> target)
        {
            var targets = target.ToList();
            foreach (var channel in targets)
            {
                var from = source.FirstOrDefault(t => t.No == channel.No && t.Type == channel.Type);
                if (from != null)
                {
                    channel.SetResult(from.Result);
                }
            }
            return GetSites(targets);
        }

        private static List<SiteInfo> SetResults(double[] values, IEnumerable<ChannelInfo> channels, Action<ChannelInfo, double> setResult)
        {
            var targets = channels.ToList();
            for (int i = 0; i < targets.Count; i++)
            {
                int index = values.Length == targets.Count ? i : targets[i].No - 1;
                if (index >= 0 && index < values.Length)
                {
                    setResult(targets[i], values[index]);
                }
            }
            return GetSites(targets);
        }

        #endregion

        #region Judge

        public void JudgePat(Result result, uint testNo)
        {
            JudgePat(result, _Context.BinHandler.GetBinningByTestNo(testNo));
        }

        /// <summary>
        /// Takes the pass and fail sites of the pattern result.
        /// </summary>
        public void JudgePat(Result result, BinningInfo binningInfo)
        {
            UpdateSiteState(result.FailSites, result.PassSites);
            _Context.BinHandler.Binning(GetSiteInfos(result.FailSites.Concat(result.PassSites)), binningInfo ?? result.BinningInfo);
        }

        public void JudgeMeasure(IEnumerable<ChannelInfo> channelInfos, uint testNo)
        {
            JudgeMeasure(channelInfos, _Context.BinHandler.GetBinningByTestNo(testNo));
        }

        /// <summary>
        /// Judges each channel's result, converted from its unit into the binning's; a site fails
        /// when one of its channels fails.
        /// </summary>
        public void JudgeMeasure(IEnumerable<ChannelInfo> channelInfos, BinningInfo binningInfo)
        {
            if (binningInfo == null)
            {
                return;
            }
            var channels = channelInfos.Where(t => t.SiteInfo != null).ToList();
            var failSites = channels.Where(t => !binningInfo.JudgePF(binningInfo.Convert(t.Result, t.Unit))).Select(t => t.SiteNo).Distinct().ToArray();
            var passSites = channels.Select(t => t.SiteNo).Distinct().Except(failSites).ToArray();
            UpdateSiteState(failSites, passSites);
            _Context.BinHandler.Binning(GetSites(channels), binningInfo);
        }

        public void JudgeMeasure(IEnumerable<SiteInfo> siteInfos, IEnumerable<string> pins, BinningInfo binningInfo)
        {
            JudgeMeasure(siteInfos.SelectMany(s => pins.Select(p => s[p])).Where(t => t != null).ToList(), binningInfo);
        }

        public void JudgeMeasure(int site, double value, BinningInfo binningInfo)
        {
            var siteInfo = ChannelMap.GetSiteInfo(site);
            if (binningInfo == null || siteInfo == null)
            {
                return;
            }
            bool pass = binningInfo.JudgePF(binningInfo.Convert(value));
            UpdateSiteState(pass ? null : new[] { site }, pass ? new[] { site } : null);
            _Context.BinHandler.Binning(siteInfo, binningInfo);
        }

        public void JudgeMeasure(ChannelInfo channelInfo, BinningInfo binningInfo)
        {
            JudgeMeasure(new[] { channelInfo }, binningInfo);
        }

        public void JudgeMeasure(double[] values, IEnumerable<ChannelInfo> channelInfos, BinningInfo binningInfo)
        {
            JudgeMeasure(UpdateChannelResultAndGetChannels(values, channelInfos), binningInfo);
        }

        public void JudgeMeasure(double[] values, IEnumerable<ChannelInfo> channelInfos, uint testNo)
        {
            JudgeMeasure(UpdateChannelResultAndGetChannels(values, channelInfos), testNo);
        }

        /// <summary>
        /// The same pass or fail for every listed site.
        /// </summary>
        public void JudgeFunc(List<int> siteNos, bool resultPF, BinningInfo binningInfo)
        {
            var sites = siteNos.ToArray();
            UpdateSiteState(resultPF ? null : sites, resultPF ? sites : null);
            _Context.BinHandler.Binning(sites, binningInfo);
        }

        #endregion

        private List<ChannelInfo> UpdateChannelResultAndGetChannels(double[] values, IEnumerable<ChannelInfo> channelInfos)
        {
            var channels = channelInfos.ToList();
            UpdateChannelResult(values, channels);
            return channels;
        }

        private List<SiteInfo> GetSiteInfos(IEnumerable<int> siteNos)
        {
            return (siteNos ?? Enumerable.Empty<int>()).Distinct().Select(t => ChannelMap.GetSiteInfo(t)).Where(t => t != null).ToList();
        }

        private static List<SiteInfo> GetSites(IEnumerable<ChannelInfo> channels)
        {
            return channels.Select(t => t.SiteInfo).Where(t => t != null).Distinct().ToList();
        }
    }
}
