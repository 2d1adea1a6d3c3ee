/*
 * Holds one site's binning outcome: soft and hard bin numbers and names, status, test number and
 * coordinate. Set fills these from a soft bin map and its hard bin, and Reset does the same with
 * NotSet status and UNSET_TEST_NO. IsMatch compares the stored values against a map. Clone and
 * UpdateFrom copy the values while keeping the same SiteInfo.
 */
#nullable enable
using System;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.BinMap;

namespace Ixvotor.Core.Model.ChannelMap
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class SiteTestInfo
    {
        public const uint UNSET_TEST_NO = UInt32.MaxValue;

        public SiteInfo SiteInfo { get; }

        public Int32 Site => SiteInfo.No;

        public UInt16 SoftBin { get; set; }

        public string SoftBinName { get; set; }

        public UInt16 HardBin { get; set; }

        public string HardBinName { get; set; }

        public (Int16 X, Int16 Y) Coordinate { get; set; }

        public UInt32 TestNo { get; set; }

        public SiteBinStatus Status { get; set; }

        public SiteTestInfo(SiteInfo siteInfo)
        {
            SiteInfo = siteInfo;
        }

        public void Reset(SoftBinMapInfo binMap)
        {
            Set(binMap, SiteBinStatus.NotSet, UNSET_TEST_NO);
        }

        public void Set(SoftBinMapInfo binMap, SiteBinStatus status, uint testNo)
        {
            // Coordinate is not touched here and keeps its earlier value.
            SoftBin = binMap.Number;
            SoftBinName = binMap.Name;
            HardBin = binMap.HardBin.Number;
            HardBinName = binMap.HardBin.Name;
            Status = status;
            TestNo = testNo;
        }

        public void UpdateFrom(SiteTestInfo source)
        {
            Status = source.Status;
            SoftBin = source.SoftBin;
            SoftBinName = source.SoftBinName;
            HardBin = source.HardBin;
            HardBinName = source.HardBinName;
            Coordinate = source.Coordinate;
            TestNo = source.TestNo;
        }

        public bool IsMatch(SoftBinMapInfo binMap)
        {
            // A reset site never matches, even when its stored bins equal the map's.
            if (Status == SiteBinStatus.NotSet)
            {
                return false;
            }
            if (SoftBin == binMap.Number && SoftBinName == binMap.Name && HardBin == binMap.HardBin.Number &&
                HardBinName == binMap.HardBin.Name)
            {
                // The status must also agree with the hard bin's type: a PASS hard bin expects
                // Pass, and any other type expects Fail.
                return Status == (binMap.HardBin.BinType == BinType.PASS ? SiteBinStatus.Pass : SiteBinStatus.Fail);
            }
            return false;
        }

        public SiteTestInfo Clone()
        {
            // The clone shares this SiteInfo, and only the result values are copied.
            SiteTestInfo newSiteTestInfo = new SiteTestInfo(this.SiteInfo);
            newSiteTestInfo.UpdateFrom(this);
            return newSiteTestInfo;
        }
    }
}
