/*
 * Wraps the raw byte frames of an ADC read together with the read type, and takes the channel
 * number from byte 2 of the first frame.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    public class ADCReadResultInfo
    {
        private const byte CHNANEL_NO_INDEX = 2;
        public List<byte[]> RawData
        {
            get;
        }

        public ReadDataType ReadDataType
        {
            get;
        }

        /// <summary>
        /// Gets the channel no.
        /// </summary>
        /// <value>The channel no.</value>
        public int ChannelNo
        {
            get
            {
                // With no frames the channel number is 0. Otherwise the first frame needs at least
                // three bytes.
                if (RawData.Count > 0)
                {
                    return RawData.FirstOrDefault()[CHNANEL_NO_INDEX];
                }
                return 0;
            }
        }

        public ADCReadResultInfo(List<byte[]> rawData, ReadDataType readDataType)
        {
            this.ReadDataType = readDataType;
            // The given list is stored as is, not copied.
            this.RawData = rawData;
            
        }
    }
}
