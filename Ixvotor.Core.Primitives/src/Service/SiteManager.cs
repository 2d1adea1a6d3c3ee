/*
 * Runs a test-case callback with a chosen set of sites enabled and every other site marked, then
 * puts the site states back. Start snapshots LastSiteState, CurrentSiteState and IsMarked of the
 * channel map's sites. It enables the requested unmarked sites, marks the rest and pushes the
 * Judger's fail channels to relay marking. It then invokes the callback, and in finally restores
 * the snapshot and applies relay marking again. The class changes the SiteInfo objects that the
 * channel map provider returns. Any error is logged and rethrown as a critical IxvotorException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    public class SiteManager : ISiteManager
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 当前机台正在运行的flowcontext
        /// </summary>
        private IFlowRunnerContext _Context;
        public SiteManager(IFlowRunnerContext context)
        {
            _Context = context;
        }

        #region check site status

        /// <summary>
        /// 获取此次要运行的所有的site、标识为failnghavefail的site
        /// </summary>
        /// <returns></returns>
        private int[] GetEnableFailSites()
        {
            // Sites whose LastSiteState is false; GetPassSites returns the others.
            return _Context.ChannelMapProvider.GetAllSiteInfos()
                .Where(t => t.LastSiteState == false).Select(t=>t.No).ToArray();
        }

        /// <summary>
        /// 恢复之前site状态
        /// </summary>
        /// <param name="beforEnableSiteInfoStatus"></param>
        private void RecoverSiteStatus(IEnumerable<SiteInfo> beforEnableSiteInfoStatus)
        {
            bool isStopOnFailCheckOpen = _Context.FlowConfiguration.StopOnFail;
            // Taken before the restore loop, so these are the sites that failed during the run,
            // not in the snapshot.
            var enableFailSites = GetEnableFailSites();
            var memberSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos();
            var hsdMemberSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(true);
            // HSD sites are appended after the regular ones, so a snapshot number matching both
            // resolves to the regular site through FirstOrDefault.
            memberSiteInfos.AddRange(hsdMemberSiteInfos);

            foreach (var beforSiteInfo in beforEnableSiteInfoStatus)
            {
                // Snapshot entries whose number matches no current site are skipped.
                var updateSiteInfo = memberSiteInfos.FirstOrDefault(t => t.No == beforSiteInfo.No);
                if (updateSiteInfo != null)
                {
                    updateSiteInfo.LastSiteState = beforSiteInfo.LastSiteState;
                    updateSiteInfo.CurrentSiteState = beforSiteInfo.CurrentSiteState;
                    updateSiteInfo.IsMarked= beforSiteInfo.IsMarked;
                }
            }
            //根据为了控制资源所发起的stop on fail 的site来更新judger和stopsite
            if (isStopOnFailCheckOpen)
            {
                _Context.Judger.UpdateSiteState(enableFailSites, null);
                // GetPassSites is read after the restore, so the Judger gets the run's fail sites
                // first and then the restored pass sites.
                _Context.Judger.UpdateSiteState(null, GetPassSites());
            }
        }

        /// <summary>
        /// 备份当前site信息
        /// </summary>
        /// <returns></returns>
        private List<SiteInfo> CloneSiteStatus()
        {
            // Only the regular site list is snapshotted; HSD sites are not included here.
            var newSlotSiteInfoList = _Context.ChannelMapProvider.GetAllSiteInfos();
            List<SiteInfo> result = new List<SiteInfo>();
            foreach (var item in newSlotSiteInfoList)
            {
                var siteInfo = item.Clone();
                // The three state fields are copied explicitly after Clone, so the snapshot holds
                // them whatever Clone itself copies.
                siteInfo.CurrentSiteState = item.CurrentSiteState;
                siteInfo.LastSiteState = item.LastSiteState;
                siteInfo.IsMarked = item.IsMarked;
                result.Add(siteInfo);
            }
            return result;
        }
        /// <summary>
        /// 获取site状况为通过的site
        /// </summary>
        /// <returns></returns>
        private int[] GetPassSites()
        {
            var beforeSlotSiteInfoList = _Context.ChannelMapProvider.GetAllSiteInfos();
            return beforeSlotSiteInfoList.Where(t => t.LastSiteState != false).Select(t => t.No).ToArray();
        }
        #endregion

        /// <summary>
        /// 控制继电器和磁珠的site状态
        /// </summary>
        /// <param name="enableSiteInfos"></param>
        private void EnableSiteRelay(IEnumerable<SiteInfo> enableSiteInfos)
        {
            StringBuilder sb = new StringBuilder();
            IEnumerable<int> enableSiteNos = enableSiteInfos.Select(t => t.No);
            var slotSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos();
            sb.AppendLine($"SlotNo={_Context.SlotNo} SiteManager site status:");

            foreach (var siteInfo in slotSiteInfos)
            {
                // A site is enabled only if it is requested and not already marked. For example,
                // with sites 1, 2 and 3, a request for {1, 2} and site 2 already marked, site 1 is
                // enabled while sites 2 and 3 are set false and marked.
                if (enableSiteNos.Contains(siteInfo.No) && siteInfo.IsMarked == false)
                {
                    if (logger.IsDebugEnabled)
                    {
                        sb.AppendLine($"enable Site={siteInfo.No}");
                    }
                    siteInfo.LastSiteState = true;
                    siteInfo.CurrentSiteState = true;
                }
                else
                {
                    if (logger.IsDebugEnabled)
                    {
                        sb.AppendLine($"mark Site={siteInfo.No}");
                    }
                    siteInfo.LastSiteState = false;
                    siteInfo.CurrentSiteState = false;
                    siteInfo.IsMarked = true;
                }
            }
            // The header line is always written; per-site lines exist only when debug logging is
            // on.
            logger.Debug(sb.ToString());
        }
        private void SetRelayMarkStatus()
        {
            // Clears old marks first, so the relay marking reflects only the Judger's current HSD
            // and pin fail channels.
            _Context.RelayStateRecorder.ClearMarkRelayStatus();
            var hsdFailSite = _Context.Judger.GetFailNGSiteChannel(AllSignalType.Hsd);
            var pinsFailSite = _Context.Judger.GetFailNGSiteChannel(AllSignalType.Pin);
            _Context.Relay.CommandFactory.SiteMannagerMarkByRelay(hsdFailSite, pinsFailSite);
        }

        /// <summary>
        /// 启动siteMannager
        /// </summary>
        /// <returns></returns>
        /// <exception cref="IxvotorException"></exception>
        public ISiteManager Start(IEnumerable<SiteInfo> enableSiteInfos, Action<IFlowRunnerContext> testCaseCallBack)
        {
            logger.Debug("Enter siteMannager start Slot={0}", _Context.SlotNo);
            try
            {
                // A null list is treated as empty, which marks every site.
                if (enableSiteInfos == null)
                    enableSiteInfos = new List<SiteInfo>();

                //flow start site初始配置
                //是stop on fail的情况下，此次应该会测的site应该做都标识为fail
                //记录开始前的site状态 单constext实例提供容错
                var beforEnableSiteInfoStatus = CloneSiteStatus();//备份site状态
                EnableSiteRelay(enableSiteInfos);//磁珠和site全打开，site标记checkFail修正
                SetRelayMarkStatus();//site fail设置
                try
                {
                    // A null callback is allowed; sites are still enabled and then restored.
                    if (testCaseCallBack != null)
                        testCaseCallBack(_Context);
                }
                finally
                {
                    //还原sitestate配置
                    RecoverSiteStatus(beforEnableSiteInfoStatus);
                    // Relay marking is applied again so relays follow the restored site states.
                    SetRelayMarkStatus();
                }
                return this;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Any failure, including one thrown by the callback, is rethrown as a critical
                // IxvotorException. A callback failure arrives here after the site states are restored.
                throw new IxvotorException(Level.Critical, Module.FlowInterface, "_70141", null, ex.Message);
            }
            finally
            {
                logger.Debug("Exit siteMannager start Slot={0}", _Context.SlotNo);
            }
        }

        public ISiteManager Start(IEnumerable<int> enableSiteNos, Action<IFlowRunnerContext> testCaseCallBack)
        {
            List<SiteInfo> enableSiteInfos = new List<SiteInfo>();
            // A null or empty list leaves enableSiteInfos empty, so the other overload marks every
            // site.
            if (enableSiteNos != null && enableSiteNos.Count() != 0)
            {
                // Numbers that match no site are ignored, and already marked sites are dropped
                // here before EnableSiteRelay checks IsMarked again.
                enableSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos().Where(t => enableSiteNos.Contains(t.No) && t.IsMarked == false).ToList();
            }
            Start(enableSiteInfos, testCaseCallBack);
            return this;
        }
    }
}
