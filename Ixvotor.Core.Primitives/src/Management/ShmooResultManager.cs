/*
 * Holds result objects for each site number for three kinds of sweep: shmoo, pin margin and
 * VMin/VMax. InitializeVMinVMax must run first for every site. The Set methods index the
 * dictionaries directly and throw KeyNotFoundException for a site that was never added. Only
 * SiteResults is serialized, because the other two dictionaries are marked JsonIgnore.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Management
{
    public class ShmooResultManager
    {
        /// <summary>
        /// shmoo result
        /// </summary>
        public ConcurrentDictionary<int, ShmooSiteResult> SiteResults { set; get; } = new ConcurrentDictionary<int, ShmooSiteResult>();

        /// <summary>
        /// shmoo result
        /// </summary>
        [Newtonsoft.Json.JsonIgnore()]
        public ConcurrentDictionary<int, PinMarginSiteResult> PinMarginSiteResults { set; get; } = new ConcurrentDictionary<int, PinMarginSiteResult>();


        /// <summary>
        /// VMin VMax SiteResults
        /// </summary>
        [Newtonsoft.Json.JsonIgnore()]
        public ConcurrentDictionary<int, VMinVMaxSiteResult> VMinVMaxSiteResults { set; get; } = new ConcurrentDictionary<int, VMinVMaxSiteResult>();



        public ShmooParameters _shmooParameters;

        /// <summary>
        /// shmoo
        /// </summary>
        public ShmooResultManager() { }


        /// <summary>
        /// 初始化vmin vmax
        /// </summary>
        public void InitializeVMinVMax(List<SiteInfo> siteInfos)
        {
            foreach (var siteInfo in siteInfos)
            {
                int siteNo = siteInfo.No;
                // TryAdd leaves an existing entry in place. Running initialization again for a
                // known site therefore keeps that site's earlier results rather than resetting
                // them.
                SiteResults.TryAdd(siteNo, new ShmooSiteResult());
                PinMarginSiteResults.TryAdd(siteNo, new PinMarginSiteResult());
                VMinVMaxSiteResults.TryAdd(siteNo, new VMinVMaxSiteResult());
            }
        }


        public void SetShmooResult(int site, double xValue, double yValue, uint errorCount, ReadErrorMsgs readErrorMsgs)
        {
            // Hands the whole point (x, y, error count and error messages) to that site's
            // ShmooSiteResult, which stores it.
            SiteResults[site].Set(site, xValue, yValue, errorCount, readErrorMsgs);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public List<ShmooToolSliceResult> GetShmooToolSliceResults(int site)
        {
            // Returns null, not an empty list, for a site that was never initialized.
            if (SiteResults.ContainsKey(site))
            {
                return SiteResults[site].SliceResults;
            }
            return null;
        }

        /// <summary>
        /// pin margin
        /// </summary>
        /// <param name="site"></param>
        /// <param name="xValue"></param>
        /// <param name="errorCount"></param>
        public void SetPinMarginResult(int site, double xValue, uint errorCount)
        {
            // Records one x value and its error count for that site's pin margin sweep.
            PinMarginSiteResults[site].Set(xValue, errorCount);
        }

        /// <summary>
        /// Vmin Vmax
        /// </summary>
        /// <param name="site"></param>
        /// <param name="xValue"></param>
        /// <param name="errorCount"></param>
        public void SetVMinVMaxResult(int site, double xValue, uint errorCount)
        {
            // Same pattern as pin margin, but stored in that site's VMin/VMax result.
            VMinVMaxSiteResults[site].Set(xValue, errorCount);
        }
    }
}
