/*
 * Contract for assigning bins. Records can be looked up by test suite, by suite plus signal, or by
 * test number. The Binning overloads apply a BinningInfo, a test number or a soft bin map to one
 * site, an int array of sites or a SiteInfo collection, and default pass and fail bins are
 * exposed.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives
{
    /// <summary>
    /// Ixvotor Bin Operate
    /// </summary>
    public interface IBinHandler
    {
        SoftBinMapInfo DefaultPassBin { get; }
        SoftBinMapInfo DefaultFailBin { get; }

        BinningInfo GetBinningByTestSuite(string testSuite);
        BinningInfo GetBinningByTestSuiteAndSignal(string testSuite, string signal);
        BinningInfo GetBinningByTestNo(uint testNo);

        void Binning(BinningInfo binning);

        void Binning(int[] siteArray, BinningInfo binningInfo);

        void Binning(int[] siteArray, uint testNo);

        void Binning(SiteInfo siteInfo, BinningInfo binningInfo);

        void Binning(SiteInfo siteInfo, uint testNo);

        void Binning(IEnumerable<SiteInfo> siteInfos, BinningInfo binningInfo);

        void Binning(IEnumerable<SiteInfo> siteInfos, uint testNo);

        void Binning(SiteInfo siteInfo, SoftBinMapInfo softBinMap);

        void Binning(int[] siteArray, SoftBinMapInfo softBinMap);
    }
}
