/*
 * Describes one slot: its identity, TCP connection, channels and firmware version strings. Its
 * copy methods give the copy its own TcpInfo and its own channels. GetDpsMaxChannel works out the
 * supply-channel count from the hex CPLDVersion, separately from the settable MaxDPSChannel.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    using System;
    using System.Collections.Generic;
    using Ixvotor.Core.Common.Attributes;

    [Storable]
    [DocBrowsable(DocBrowsableState.Never)]
    public sealed class SlotInfo : ICopiable<SlotInfo>
    {
        /// <summary>
        /// GetDpsMaxChannel masks the parsed version with DEFAULT_FLAG and compares the result with
        /// DPS_64_CHANNEL. The mask clears bits 4 to 7, so the second-lowest hex digit doesn't
        /// matter.
        /// </summary>
        private const int DEFAULT_FLAG = 65295; // 0xFF0F
        private const int DPS_64_CHANNEL = 34819; // 0x8803
        private const int CPLD_8803_MAX_SUPPLY_CHANNEL = 64;
        private const int MAX_SUPPLY_CHANNEL = 32;

        public Guid Guid { get; set; }

        public int No { get; set; }

        public string Name { get; set; }
        
        /// <summary>
        /// Defaults to 64 and is copied by UpdateFrom; GetDpsMaxChannel doesn't read it.
        /// </summary>
        public int MaxDPSChannel { get; set; } = CPLD_8803_MAX_SUPPLY_CHANNEL;

        public TcpInfo TcpInfo { get; set; }

        public List<ChannelInfo> Channels { get; set; }

        public const string DEFAULT_DNA = "0000000000000000";

        public string DNA { get; set; }
        
        public string FirmwareVersion { get; set; }
        
        public string MolexVersion{ get; set; }

        public string CPLDVersion { get; set; }

        /// <summary>
        /// MolexVersion and CPLDVersion start as null, which GetDpsMaxChannel treats the same as
        /// empty; ResetFirmwareInfo sets them to empty strings.
        /// </summary>
        public SlotInfo()
        {
            Guid = Guid.NewGuid();
            DNA = DEFAULT_DNA;
            FirmwareVersion = "";
            TcpInfo = new TcpInfo();
            Channels = new List<ChannelInfo>();
        }

        public void ResetFirmwareInfo()
        {
            DNA = DEFAULT_DNA;
            FirmwareVersion = "";
            MolexVersion = "";
            CPLDVersion = "";
        }
        
        public SlotInfo Clone()
        {
            return DataHelper.Copy(this);
        }
        
        private void UpdatePayloadFieldsFrom(SlotInfo source)
        {
            Guid = source.Guid;
            No = source.No;
            Name = source.Name;
            TcpInfo = DataHelper.Copy(source.TcpInfo);
            // Each channel is rebuilt through ChannelInfo.Create for its Type and then re-parented
            // to this slot, so no copied channel still points at the source slot.
            Channels = DataHelper.CopyList(source.Channels, t => ChannelInfo.Create(t.Type));
            Channels.ForEach(c => c.SetParent(this));
            DNA = source.DNA;
            FirmwareVersion = source.FirmwareVersion;
            MaxDPSChannel = source.MaxDPSChannel;
            MolexVersion = source.MolexVersion;
            CPLDVersion = source.CPLDVersion;
        }
        
        public void CopyFrom(SlotInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }
        
        public void UpdateFrom(SlotInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public override string ToString()
        {
            return $"Slot: {Name}, No: {No}";
        }

        
        #region DPS 32/64Channel
        
        public int GetDpsMaxChannel()
        {
           if (string.IsNullOrEmpty(CPLDVersion))
           {
               return MAX_SUPPLY_CHANNEL;
           }
           // Parsed as hex, so a non-hex string makes Convert.ToInt32 throw. Example: "8813" masks
           // to 0x8803 and gives 64, while "8804" gives 32.
           var cpldVersion = Convert.ToInt32(CPLDVersion, 16);
           if (CPLDVersion != null && (cpldVersion & DEFAULT_FLAG) == DPS_64_CHANNEL)
           {
               return CPLD_8803_MAX_SUPPLY_CHANNEL;
           }
           return MAX_SUPPLY_CHANNEL;
        }
        #endregion
    }
}
