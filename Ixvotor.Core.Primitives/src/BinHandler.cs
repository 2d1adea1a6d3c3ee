using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Bins the sites of one slot into their SiteTestInfo. A failing site (CurrentSiteState false)
    /// gets the fail soft bin of the binning, with its hard bin as the catalog's bin map gives it;
    /// any other site gets the default pass bin. The first fail bin of a site stays.
    /// </summary>
    public class BinHandler : IBinHandler
    {
        private readonly FlowCatalog _Catalog;

        private readonly IChannelMapProvider _ChannelMapProvider;

        public BinHandler(FlowCatalog catalog, IChannelMapProvider channelMapProvider)
        {
            _Catalog = catalog;
            _ChannelMapProvider = channelMapProvider;
        }

        public SoftBinMapInfo DefaultPassBin => _Catalog.GetDefaultPassSoftBin();

        public SoftBinMapInfo DefaultFailBin => _Catalog.GetDefaultFailSoftBin();

        /// <summary>
        /// Null when the catalog has no binning for the suite, as for the other lookups.
        /// </summary>
        public BinningInfo GetBinningByTestSuite(string testSuite)
        {
            return _Catalog.BinningQuery.Query(testSuite);
        }

        public BinningInfo GetBinningByTestSuiteAndSignal(string testSuite, string signal)
        {
            return _Catalog.BinningQuery.Query(testSuite, signal);
        }

        public BinningInfo GetBinningByTestNo(uint testNo)
        {
            return _Catalog.BinningQuery.Query(testNo);
        }

        /// <summary>
        /// Bins every unmarked site of the slot.
        /// </summary>
        public void Binning(BinningInfo binning)
        {
            Binning(_ChannelMapProvider.GetAllSiteInfos(), binning);
        }

        public void Binning(int[] siteArray, BinningInfo binningInfo)
        {
            Binning(GetSiteInfos(siteArray), binningInfo);
        }

        public void Binning(int[] siteArray, uint testNo)
        {
            Binning(GetSiteInfos(siteArray), GetBinningByTestNo(testNo));
        }

        public void Binning(SiteInfo siteInfo, BinningInfo binningInfo)
        {
            uint testNo = binningInfo?.TestNo ?? siteInfo.SiteTestInfo.TestNo;
            if (siteInfo.CurrentSiteState == false)
            {
                SetBin(siteInfo, ToCatalogBin(binningInfo?.FailSoftBin) ?? DefaultFailBin, SiteBinStatus.Fail, testNo);
            }
            else
            {
                SetBin(siteInfo, DefaultPassBin, SiteBinStatus.Pass, testNo);
            }
        }

        public void Binning(SiteInfo siteInfo, uint testNo)
        {
            Binning(siteInfo, GetBinningByTestNo(testNo));
        }

        public void Binning(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo)
        {
            foreach (var siteInfo in siteInfos)
            {
                Binning(siteInfo, binningInfo);
            }
        }

        public void Binning(IEnumerable<SiteInfo> siteInfos, uint testNo)
        {
            Binning(siteInfos, GetBinningByTestNo(testNo));
        }

        /// <summary>
        /// Puts the site into the given bin, pass or fail as its hard bin says.
        /// </summary>
        public void Binning(SiteInfo siteInfo, SoftBinMapInfo softBinMap)
        {
            var bin = ToCatalogBin(softBinMap) ?? softBinMap;
            var status = bin.HardBin.BinType == BinType.PASS ? SiteBinStatus.Pass : SiteBinStatus.Fail;
            SetBin(siteInfo, bin, status, siteInfo.SiteTestInfo.TestNo);
        }

        public void Binning(int[] siteArray, SoftBinMapInfo softBinMap)
        {
            foreach (var siteInfo in GetSiteInfos(siteArray))
            {
                Binning(siteInfo, softBinMap);
            }
        }

        /// <summary>
        /// A site already in a fail bin keeps it.
        /// </summary>
        private static void SetBin(SiteInfo siteInfo, SoftBinMapInfo bin, SiteBinStatus status, uint testNo)
        {
            if (siteInfo.SiteTestInfo.Status == SiteBinStatus.Fail)
            {
                return;
            }
            siteInfo.SiteTestInfo.Set(bin, status, testNo);
        }

        /// <summary>
        /// The catalog's soft bin of that name (with its hard bin), the bin itself when the
        /// catalog has none, or null when no bin is named.
        /// </summary>
        private SoftBinMapInfo ToCatalogBin(SoftBinMapInfo bin)
        {
            if (bin == null || string.IsNullOrEmpty(bin.Name))
            {
                return null;
            }
            return _Catalog.GetSoftBinMapInfoByName(bin.Name) ?? bin;
        }

        private List<SiteInfo> GetSiteInfos(int[] siteArray)
        {
            return (siteArray ?? new int[0]).Select(t => _ChannelMapProvider.GetSiteInfo(t)).Where(t => t != null).ToList();
        }
    }
}
