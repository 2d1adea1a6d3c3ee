/*
 * Channel info for analog channels that adds no data of its own: Clone fills a fresh instance
 * through the base UpdateFrom, Initialize does nothing, and ToString reports number, name and
 * type.
 */
using System;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.ChannelMap
{
    [DocBrowsableAttribute(DocBrowsableState.Hidden)]
    public class AnalogChannelInfo : ChannelInfo
    {
        public override ChannelInfo Clone()
        {
            AnalogChannelInfo aci = new AnalogChannelInfo();
            aci.UpdateFrom(this);
            return aci;
        }

        public override void Initialize()
        {

        }

        public override string ToString()
        {
            return string.Format("AnalogChannelInfo: No: {0}, Signal: {1}, Type: {2}", this.No, this.Name, this.Type);
        }
    }
}
