/*
 * A gang channel that groups several supply channels and combines their measurements. SetGangValue
 * adds up one kind of value from the members and stores the total in the gang's matching property.
 * Clone deep-copies the members through their own Clone, and SetParent passes the site to every
 * member as well as to the gang itself.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using Ixvotor.Core.Common;
    using System.Collections.Generic;
    using System.Linq;
    using Ixvotor.Core.Common.Attributes;

    /// <summary>
    /// SupplyGang in DPSChannel, including DPSChannel Info, and others supplychannel infos.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class SupplyGangChannelInfo : SupplyChannelInfo
    {
        public List<SupplyChannelInfo> SupplyGangChannelInfos { get; set; }

        public SupplyGangChannelInfo()
        {
            SupplyGangChannelInfos = new List<SupplyChannelInfo>();
        }

        public override ChannelInfo Clone()
        {
            var supplyGangChannelInfo = new SupplyGangChannelInfo();
            supplyGangChannelInfo.UpdateFrom(this);
            supplyGangChannelInfo.DPSStatusInfo = DPSStatusInfo.Clone();
            // OfType keeps only clones that are supply channels.
            supplyGangChannelInfo.SupplyGangChannelInfos = 
                SupplyGangChannelInfos.Select(x=> x.Clone()).OfType<SupplyChannelInfo>().ToList();
            return supplyGangChannelInfo;
        }

        /// <summary>
        /// With no measureType, the members' Result values are summed into Result; otherwise the
        /// chosen Average, Max or Min values are summed into the matching property. Max and Min are
        /// sums too, not extremes: members with MaxResult 1.5 and 2.5 give the gang MaxResult 4.0.
        /// A measureType outside those three adds nothing and stores nothing.
        /// </summary>
        public void SetGangValue(MeasureType? measureType=null)
        {
            double sum = 0;
            // A null member list leaves every result as it was.
            if (SupplyGangChannelInfos == null) return;
            foreach (var dpsinfo in SupplyGangChannelInfos)
            {
                if (measureType.HasValue)
                {
                    switch (measureType.Value)
                    {
                        case MeasureType.Average:
                            sum += dpsinfo.AverageResult;
                            break;
                        case MeasureType.Max:
                            sum += dpsinfo.MaxResult;
                            break;
                        case MeasureType.Min:
                            sum += dpsinfo.MinResult;
                            break;
                    }
                    continue;
                }
                sum += dpsinfo.Result;
            }

            if (measureType.HasValue)
            {
                switch (measureType.Value)
                {
                    case MeasureType.Average:
                        AverageResult = sum;
                        break;
                    case MeasureType.Max:
                        MaxResult = sum;
                        break;
                    case MeasureType.Min:
                        MinResult = sum;
                        break;
                }
                return;
            }

            Result = sum;
        }

        public override void SetParent(SiteInfo site)
        {
            base.SetParent(site);
            // With a null member list, only the gang's own parent is set.
            if (SupplyGangChannelInfos == null)
            {
                return;
            }

            foreach (var channelInfo in SupplyGangChannelInfos)
            {
                channelInfo.SetParent(site);
            }
        }

        public override string ToString()
        {
            // PC_InterfaceDesign 2.3.51.6
            return SupplyGangChannelInfos == null
                ? base.ToString()
                : $"SupplyGangChannelInfo: Signal: {Name}, Type: {Type.Format()}, No: {string.Join(",", SupplyGangChannelInfos.Select(t=>t.No.ToString()))}.";
        }
    }
}
