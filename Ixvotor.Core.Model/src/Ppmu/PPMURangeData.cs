/*
 * Builds the offset byte payload for one PPMU current range. The payload is a fixed two-byte
 * header, then one byte for the range, then the offset bytes of every entry in OffsetValueDatas,
 * in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvotor.Core.Model.Ppmu
{
    public class PPMURangeData
    {
        public PpmuIRange Range { get; set; }
        public PPMUOffsetMode Mode { get; set; }
        public byte[] OffsetValueBytes { get; set; }
        
        /// <summary>
        /// OffsetValueBytes is only refreshed here, so call this after OffsetValueDatas is filled;
        /// with an empty list the result is just the three leading bytes.
        /// </summary>
        public void GetOffsetValueBytes()
        {
            var list = new List<byte>();

            byte[] head = { 0x0E, 0xE0 };
            byte rangeByte = GetRangeByte();
            list.AddRange(head);
            list.Add(rangeByte);

            foreach (var offsetValueData in OffsetValueDatas)
            {
                list.AddRange(offsetValueData.OffsetBytes);
            }

            OffsetValueBytes = list.ToArray();
        }

        private byte GetRangeByte()
        {
            switch (this.Range)
            {
                case PpmuIRange._5uA:
                    return 0x00;
                case PpmuIRange._20uA:
                    return 0x01;
                case PpmuIRange._200uA:
                    return 0x02;
                case PpmuIRange._2mA:
                    return 0x03;
                case PpmuIRange._60mA:
                    return 0x04;
                // Ranges not listed fall back to 0x00, the same byte as _5uA.
                default:
                    return 0x00;
            }
        }

        public List<Offset.OffsetValueData> OffsetValueDatas = new List<Offset.OffsetValueData>();
    }
}
