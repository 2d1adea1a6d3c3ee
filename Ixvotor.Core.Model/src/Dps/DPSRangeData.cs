/*
 * Builds a byte sequence from a current range and a list of offset values. GetOffsetValueBytes
 * writes a fixed two-byte prefix, then one byte chosen from Range, then each entry's OffsetBytes
 * in list order, and stores the result in OffsetValueBytes. Callers must fill Range and
 * OffsetValueDatas before calling it, and read OffsetValueBytes only after it.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Offset;

namespace Ixvotor.Core.Model.Dps
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class DPSRangeData
    {
        public DpsIRange Range { get; set; }

        public DPSOffsetMode Mode { get; set; }
        public List<OffsetValueData> OffsetValueDatas = new List<OffsetValueData>();
        public byte[] OffsetValueBytes { get; set; }

        public DPSRangeData()
        {
        }

        /// <summary>
        /// Returns nothing; the result replaces any earlier OffsetValueBytes array. With an empty
        /// OffsetValueDatas list the array is three bytes long: the prefix plus the range byte.
        /// </summary>
        public void GetOffsetValueBytes()
        {
            List<byte> list = new List<byte>();
            byte[] prefix = new byte[] { 0xE, 0xE1, };
            byte rangeByte = GetRangeByte();
            list.AddRange(prefix);
            list.Add(rangeByte);
            foreach (var offsetValueData in OffsetValueDatas)
            {
                list.AddRange(offsetValueData.OffsetBytes);
            }
            OffsetValueBytes = list.ToArray();
        }

        private byte GetRangeByte()
        {
            switch (Range)
            {
                case DpsIRange._5uA:
                    return (byte)0x0;
                case DpsIRange._20uA:
                    return (byte)0x1;
                case DpsIRange._200uA:
                    return (byte)0x2;
                case DpsIRange._2mA:
                    return (byte)0x3;
                case DpsIRange._60mA:
                    return (byte)0x4;
                // Any range not listed, such as _1A, gets the same byte as _5uA.
                default:
                    return (byte)0x0;
            }
        }
    }
}
