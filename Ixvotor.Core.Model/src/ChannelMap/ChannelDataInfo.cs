/*
 * Plain record of where one signal sits: site, slot and channel number, its type and share mode,
 * package pin, and any ganged channels.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.ChannelMap
{
    [DocBrowsableAttribute(DocBrowsableState.Hidden)]
    public class ChannelDataInfo
    {
        public Guid SignalGuid { get; set; }
        public string SignalName { get; set; }
        public int SiteNumber { get; set; }
        public int SlotNumber { get; set; }
        public int ChannelNumber { get; set; }
        public AllSignalType SignalType { get; set; }
        public ChannelShareMode ShareMode { get; set; }
        public string PackagePin { get; set; }
        public PinNPType PinNPType
        {
            get; set;
        }
        public int GangIndex { get; set; }
        public List<ChannelDataInfo> GangChannelDataInfos { get; set; }
        
        /// <summary>
        /// Each new instance gets its own Guid, and the gang list starts empty rather than null, so
        /// callers can add to GangChannelDataInfos without a null check.
        /// </summary>
        public ChannelDataInfo()
        {
            this.SignalGuid = Guid.NewGuid();
            this.GangChannelDataInfos = new List<ChannelDataInfo>();
        }

        public override string ToString()
        {
            // Leaves out Guid, PackagePin, PinNPType and all gang data.
            return string.Format("Signal: {0}, Type: {1}, ShareMode:{2} Channel: {3}, Site: {4}, Slot: {5}", this.SignalName, this.SignalType, this.ShareMode, this.ChannelNumber, this.SiteNumber, this.SlotNumber);
        }
    }
}
