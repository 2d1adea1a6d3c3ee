/*
 * Runs a test callback with only the chosen sites active, then puts site marks back. Start
 * snapshots the IsMarked and IsDynamicMark flags of the sites from GetAllSiteInfos(false). It then
 * marks every one of those sites that was not requested or was already marked, runs the callback,
 * and restores the snapshot in a finally block. Any failure is logged and rethrown as error 70141.
 * The overload taking site numbers first resolves them to unmarked sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// 站点状态管理 (运行时标记站点状态,无法逆向操作)
    /// </summary>
    public class SiteStatusManager : ISiteStatusManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private IFlowRunnerContext _Context;

        public SiteStatusManager(IFlowRunnerContext context)
        {
            this._Context = context;
        }


        /// <summary>
        /// Copies each site and copies both mark flags explicitly after Clone, so the snapshot
        /// keeps the states from before Start.
        /// </summary>
        private List<SiteInfo> CloneSiteStatus()
        {
            var channelSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(false).ToList();
            var copySiteInfos = new List<SiteInfo>();
            foreach (var channelSiteInfo in channelSiteInfos)
            {
                var copySiteInfo = channelSiteInfo.Clone();
                copySiteInfo.IsMarked = channelSiteInfo.IsMarked;
                copySiteInfo.IsDynamicMark = channelSiteInfo.IsDynamicMark;
                copySiteInfos.Add(copySiteInfo);
            }

            return copySiteInfos;
        }

        /// <summary>
        /// Joins the sites from GetAllSiteInfos(false) and GetAllSiteInfos(true) into one list, so
        /// restoring can match sites from both calls.
        /// </summary>
        private List<SiteInfo> GetAllSiteInfos()
        {
            var siteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(false);
            var offlineSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(true);
            siteInfos.AddRange(offlineSiteInfos);
            return siteInfos;
        }

        /// <summary>
        /// Matches snapshot entries to current sites by No. Snapshot sites with no match are
        /// skipped, and sites absent from the snapshot are left unchanged.
        /// </summary>
        private void RecoverSiteStatus(IEnumerable<SiteInfo> beforEnableSiteInfoStatus)
        {
            var siteInfos = GetAllSiteInfos();
            foreach (var beforSiteInfo in beforEnableSiteInfoStatus)
            {
                var afterSiteInfo = siteInfos.FirstOrDefault(t => t.No == beforSiteInfo.No);
                if (afterSiteInfo != null)
                {
                    afterSiteInfo.IsMarked = beforSiteInfo.IsMarked;
                    afterSiteInfo.IsDynamicMark = beforSiteInfo.IsDynamicMark;
                }
            }
        }

        private void EnableSiteStatus(IEnumerable<SiteInfo> enableSiteInfos)
        {
            var buffer = new StringBuilder();

            // A deferred query; it is re-evaluated each time Contains runs inside the loop.
            var enableSiteNoList = enableSiteInfos.Select(t => t.No);
            // 当前的状态 与 测试机的状态是 同一个对象
            var siteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(false).ToList();
            buffer.AppendLine($"SlotNo={_Context.SlotNo} SiteStatusManager site status:");
            foreach (var siteInfo in siteInfos)
            {
                // A site that is already marked stays marked even if it was requested, so Start
                // can never re-enable a marked site.
                if (enableSiteNoList.Contains(siteInfo.No) && siteInfo.IsMarked == false)
                {
                    if (logger.IsDebugEnabled)
                    {
                        buffer.AppendLine($"enable Site={siteInfo.No}");
                    }

                    // Enabled sites get their dynamic mark cleared to null; IsMarked is already
                    // false here.
                    siteInfo.IsDynamicMark = null;
                }
                else  // mark
                {
                    if (logger.IsDebugEnabled)
                    {
                        buffer.AppendLine($"mark Site={siteInfo.No}");
                    }
                    // Sets both flags so the site counts as marked for the duration of the
                    // callback.
                    siteInfo.IsMarked = true;
                    siteInfo.IsDynamicMark = true;
                }
            }

            logger.Debug(buffer.ToString());
        }


        public ISiteStatusManager Start(IEnumerable<SiteInfo> enableSiteInfos, Action<IFlowRunnerContext> testCaseCallBack)
        {
            logger.Debug("Enter SiteStatusManager start Slot={0}", this._Context.SlotNo);
            try
            {
                // A null list is treated as empty, which marks every site for the callback.
                if (enableSiteInfos == null)
                {
                    enableSiteInfos = new List<SiteInfo>();
                }

                // The snapshot must be taken before EnableSiteStatus changes any flags, or there
                // would be nothing correct to restore.
                var before = this.CloneSiteStatus();
                this.EnableSiteStatus(enableSiteInfos);
                try
                {
                    if (testCaseCallBack != null)
                    {
                        testCaseCallBack(this._Context);
                    }
                }
                finally
                {
                    // In finally: if the callback throws, site states are still restored and the
                    // error is wrapped in exception 70141.
                    this.RecoverSiteStatus(before);
                }
                return this;
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Only the message of the original exception goes into the new one.
                throw new IxvotorException(Level.error, Module.Primitives, GlobalizationKeys._70141, null, e.Message);
            }
            finally
            {
                logger.Debug("Exit SiteStatusManager start Slot={0}", this._Context.SlotNo);
            }
        }

        public ISiteStatusManager Start(IEnumerable<int> enableSiteNos, Action<IFlowRunnerContext> testCaseCallBack)
        {
            var latestSiteInfos = new List<SiteInfo>();
            // With sites 1 to 4 where site 2 is marked, asking for {1, 2} keeps only site 1. Sites
            // 2, 3 and 4 stay marked during the callback. A null or empty request leaves the list
            // empty, so all sites are marked.
            if (enableSiteNos != null && enableSiteNos.Count() != 0)
            {
                latestSiteInfos = _Context.ChannelMapProvider.GetAllSiteInfos(false)
                                                    .Where(t => enableSiteNos.Contains(t.No) && t.IsMarked == false)
                                                    .ToList();
            }
            this.Start(latestSiteInfos, testCaseCallBack);
            // Returns the same manager so calls can be chained.
            return this;
        }
    }
}
