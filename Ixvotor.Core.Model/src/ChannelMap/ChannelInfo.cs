/*
 * Defines the abstract channel record that ties a signal to a channel number, a site and a slot,
 * and stores the measured results for it. Create is the factory: it picks the concrete subclass
 * from the signal type, builds a gang of supply channels when the channel data lists more than one
 * gang member, and then fills the shared fields from that data. SetParent keeps the SiteInfo and
 * SlotInfo links in step with their numbers, and the copy path reuses the source's links instead
 * of copying the site or slot. The comparers give equality by number, by case-insensitive name, or
 * by slot, number and type, plus a sort by type and then number.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixvotor.Core.Common;
    using Model.Enums;
    using NLog;
    using static Ixvotor.Core.Common.ICopiableComparer;

    [Storable]
    public abstract class ChannelInfo : SignalInfo, ICopiable<ChannelInfo>
    {
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public abstract ChannelInfo Clone();

        public abstract void Initialize();

        /// <summary>
        ///     Gets or sets number of signal channel.
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// Set to -1 by SetParent when the site is null; Create fills it from
        /// ChannelDataInfo.SiteNumber.
        /// </summary>
        public int SiteNo { get; set; }

        public int SlotNo { get; set; }

        public PinNPType PinNPType { get; set; }

        /// <summary>
        /// Changed only through SetParent, so the link and SiteNo are updated together.
        /// </summary>
        public SiteInfo SiteInfo { get; private set; }

        public SlotInfo SlotInfo { get; private set; }

        public double Result { get; set; }

        public double AverageResult { get; set; }

        public double MaxResult { get; set; }

        public double MinResult { get; set; }

        public string Unit { get; set; }

        public bool IsMeasured { get; set; }

        public bool IsShared { get; set; }

        public ChannelInfo()
        {
            // Each new channel gets its own Guid; the copy methods overwrite it with the source's
            // Guid.
            Guid = Guid.NewGuid();
        }

        public virtual void SetParent(SiteInfo site)
        {
            SiteInfo = site;
            // A null site clears the link and gives SiteNo -1; for example, a site with No 3 gives
            // SiteNo 3.
            SiteNo = site?.No ?? -1;
        }

        public void SetParent(SlotInfo slot)
        {
            SlotInfo = slot;
            SlotNo = slot?.No ?? -1;
        }

        protected void UpdatePayloadFieldsFrom(ChannelInfo source)
        {
            base.UpdatePayloadFieldsFrom(source);
            // The same SiteInfo and SlotInfo references are shared with the source, not copied.
            SetParent(source.SiteInfo);
            SetParent(source.SlotInfo);
            No = source.No;
            // These run after SetParent on purpose: SetParent writes -1 when the source has no
            // parent, and these lines put back the source's own numbers. For example, a source
            // with SiteNo 2 and no SiteInfo keeps 2 instead of -1.
            SiteNo = source.SiteNo;
            SlotNo = source.SlotNo;
            Result = source.Result;
            Unit = source.Unit;
            IsMeasured = source.IsMeasured;
            IsShared = source.IsShared;
        }

        public void CopyFrom(ChannelInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(ChannelInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        /// With no measureType the value goes to Result. Average, Max and Min go to their own
        /// properties and leave Result as it is. Any other MeasureType stores nothing, but the
        /// channel is still marked measured.
        /// </summary>
        public void SetResult(double result, MeasureType? measureType = null)
        {
            IsMeasured = true;
            if (measureType != null)
            {
                switch (measureType.Value)
                {
                    case MeasureType.Average:
                        AverageResult = result;
                        break;
                    case MeasureType.Max:
                        MaxResult = result;
                        break;
                    case MeasureType.Min:
                        MinResult = result;
                        break;
                }
                return;
            }
            Result = result;
        }

        /// <summary>
        /// Sets every result property to the same value and clears Unit, so an unmeasured channel
        /// reads 0 by default.
        /// </summary>
        public void ResetResult(double result = 0)
        {
            IsMeasured = false;
            Result = result;
            MaxResult = result;
            MinResult = result;
            AverageResult = result;
            Unit = string.Empty;
            // A gang channel also resets each of its member supply channels, passing on the same
            // value.
            if(this is SupplyGangChannelInfo channelInfo)
            {
                channelInfo.SupplyGangChannelInfos.ForEach(t => t.ResetResult(result));
            }
        }

        public override string ToString()
        {
            return $"Channel: No: {No}, Signal: {Name}, Type: {Type}";
        }

        public static ChannelInfo Create(AllSignalType type, ChannelDataInfo channelDataInfo = null)
        {
            ChannelInfo channelInfo = null;
            switch (type)
            {
                case AllSignalType.IO:
                    channelInfo = new IOChannelInfo();
                    break;
                case AllSignalType.Power:
                    // A single supply channel is used when there is no data, no gang list, or at
                    // most one gang entry. For example, a list with exactly one entry still gives
                    // a plain SupplyChannelInfo.
                    if(channelDataInfo == null || channelDataInfo.GangChannelDataInfos == null ||  channelDataInfo.GangChannelDataInfos.Count <= 1)
                    {
                        channelInfo = new SupplyChannelInfo();
                    }
                    else
                    {
                        var infos = new List<ChannelInfo>();
                        foreach (var item in channelDataInfo.GangChannelDataInfos)
                        {
                            // Each member is built from its own data and signal type, so the
                            // member channels get their own numbers and names.
                            infos.Add(Create(item.SignalType, item));
                        }
                        var gangChannelInfo = new SupplyGangChannelInfo();
                        // Only members that come out as SupplyChannelInfo are kept. A gang entry
                        // whose type yields an IO or analog channel is dropped from the gang.
                        gangChannelInfo.SupplyGangChannelInfos = infos.OfType<SupplyChannelInfo>().ToList();
                        foreach (var item in gangChannelInfo.SupplyGangChannelInfos)
                        {
                            // Each member gets a link back to the gang that owns it.
                            item.SetGangParent(gangChannelInfo);
                        }

                        channelInfo = gangChannelInfo;
                    }
                    break;
                case AllSignalType.UT:
                    channelInfo = new UTChannelInfo();
                    break;
                case AllSignalType.SRC_HP:
                    channelInfo = new AnalogChannelInfo();
                    break;
                case AllSignalType.SRC_HS:
                    channelInfo = new AnalogChannelInfo();
                    break;
                case AllSignalType.CAP_HP:
                    channelInfo = new AnalogChannelInfo();
                    break;
                case AllSignalType.CAP_HS:
                    channelInfo = new AnalogChannelInfo();
                    break;
                default:
                    channelInfo = new IOChannelInfo();
                    break;
            }
            if (channelInfo != null)
            {
                if (channelDataInfo != null)
                {
                    // The gang channel itself also takes the top-level data's number, name, site
                    // and slot, on top of its members' own values.
                    channelInfo.No = channelDataInfo.ChannelNumber;
                    channelInfo.Name = channelDataInfo.SignalName;
                    channelInfo.Type = channelDataInfo.SignalType;
                    channelInfo.SiteNo = channelDataInfo.SiteNumber;
                    channelInfo.SlotNo = channelDataInfo.SlotNumber;
                    channelInfo.PackagePin = channelDataInfo.PackagePin;
                    channelInfo.PinNPType = channelDataInfo.PinNPType;
                    channelInfo.ShareMode = channelDataInfo.ShareMode;
                }

            }
            return channelInfo;
        }
    }

    /// <summary>
    /// Shared singleton comparers, used as ChannelInfoComparer.ByNo, ByName or Sharable.
    /// </summary>
    abstract class ChannelInfoComparer : IEqualityComparer<ChannelInfo>
    {
        public static ChannelInfoComparer ByNo { get; } = new ChannelInfoByNoComparer();

        public static ChannelInfoComparer ByName { get; } = new ChannelInfoByNameComparer();

        public static ChannelInfoComparer Sharable { get; } = new ChannelInfoShareComparer();

        public abstract bool Equals(ChannelInfo x, ChannelInfo y);

        public abstract int GetHashCode(ChannelInfo obj);
    }

    sealed class ChannelInfoByNoComparer : ChannelInfoComparer
    {
        public override bool Equals(ChannelInfo x, ChannelInfo y)
        {
            // Two channels with the same No are equal whatever their site, slot or type.
            return x.No == y.No;
        }

        public override int GetHashCode(ChannelInfo obj)
        {
            return obj.No;
        }
    }

    sealed class ChannelInfoByNameComparer : ChannelInfoComparer
    {
        public override bool Equals(ChannelInfo x, ChannelInfo y)
        {
            // Names are compared case-insensitively, so "PinA" and "pina" count as the same
            // channel.
            return StringComparer.OrdinalIgnoreCase.Equals(x.Name, y.Name);
        }

        public override int GetHashCode(ChannelInfo obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
        }
    }

    sealed class ChannelInfoShareComparer : ChannelInfoComparer
    {
        public override bool Equals(ChannelInfo x, ChannelInfo y)
        {
            // Channels count as the same shared resource when slot, number and type all match.
            return (x.SlotNo == y.SlotNo)
                && (x.No == y.No)
                && (x.Type == y.Type);
        }

        public override int GetHashCode(ChannelInfo obj)
        {
            // The hash is built from the same three fields that Equals uses, joined as text such
            // as "2-5-" plus the type, so equal channels hash alike.
            return string.Format("{0}-{1}-{2}", obj.SlotNo, obj.No, obj.Type).GetHashCode();
        }
    }

    sealed class ChannelInfoSortComparison : IComparer<ChannelInfo>
    {
        public static ChannelInfoSortComparison Default { get; } = new ChannelInfoSortComparison();

        private ChannelInfoSortComparison()
        {
        }

        public int Compare(ChannelInfo x, ChannelInfo y)
        {
            if (x.Type != y.Type)
            {
                // The order follows the AllSignalType enum values first.
                return x.Type.CompareTo(y.Type);
            }
            // Within one type, lower numbers come first; for example, numbers 3 and 7 give -4, so
            // channel 3 sorts before 7.
            int intResult = x.No - y.No;
            if (intResult != 0)
            {
                return intResult;
            }
            // Returns 0 for two items with the same type and number, so they keep no stable order
            // between them.
            return 0;
        }
    }
}
