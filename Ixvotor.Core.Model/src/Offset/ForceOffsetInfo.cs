/*
 * Collects offset calibration data for the PPMU and DPS ranges of one unit identified by SnId and
 * IP, and renders it as CSV text through LogMsg. Each OffsetValueData turns a readback into a DAC
 * value using gain and offset, then into a rounded code that it can split into two bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using NLog;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Model.Offset
{
    
    public class ForceOffsetInfo
    {

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


        public List<PPMURangeData> PPMURangeDatas = new List<PPMURangeData>();

        public List<DPSRangeData> DPSRangeDatas = new List<DPSRangeData>();

        public string SnId { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// Rebuilt on every read. When NLog's Debug level is off, it returns a fixed message asking
        /// for Debug mode instead of the data.
        /// </summary>
        public string LogMsg { get { return GetLogMsg(); } }

        private string GetLogMsg() {

            if (!logger.IsDebugEnabled)
            {

                return "请打开Nlog ‘Debug’模式！！！";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("SnId,");
            sb.AppendLine(this.SnId);

            sb.Append("IP,");
            sb.AppendLine(this.IP);

            sb.AppendLine();
            // The header has nine columns, matching the nine values written for each row below.
            sb.Append("Channel,");
            sb.Append("Gain,");
            sb.Append("Offset,");
            sb.Append("Range,");
            sb.Append("EdgeMode,");
            sb.Append("ReadBackValue,");
            sb.Append("DacValue,");
            sb.Append("ResultValue,");
            sb.AppendLine("OffsetValueBytes");
            foreach (var range in PPMURangeDatas)
            {
                foreach (var offsetValueData in range.OffsetValueDatas)
                {
                    sb.Append(offsetValueData.Channel);
                    sb.Append(",");


                    sb.Append(offsetValueData.Gain);
                    sb.Append(",");

                    sb.Append(offsetValueData.Offset);
                    sb.Append(",");

                    sb.Append(range.Range);
                    sb.Append(",");

                    sb.Append(range.Mode);
                    sb.Append(",");

                    sb.Append(offsetValueData.ReadBackValue);
                    sb.Append(",");

                    sb.Append(offsetValueData.DacValue);
                    sb.Append(",");

                    sb.Append(offsetValueData.ResultValue);
                    sb.Append(",");

                    // The last column is the range's OffsetValueBytes, not this row's OffsetBytes,
                    // so every row of a range repeats it. It is written as hyphen-separated hex,
                    // such as "1A-2B", and a null array makes BitConverter throw.
                    sb.AppendLine(BitConverter.ToString(range.OffsetValueBytes));
                }
            }

            sb.AppendLine();
            foreach (var range in DPSRangeDatas)
            {
                foreach (var offsetValueData in range.OffsetValueDatas)
                {
                    // DPS rows prefix the channel with "PS", for example "PS3", to tell them apart
                    // from PPMU rows.
                    sb.Append("PS");
                    sb.Append(offsetValueData.Channel);
                    sb.Append(",");

                    sb.Append(offsetValueData.Gain);
                    sb.Append(",");

                    sb.Append(offsetValueData.Offset);
                    sb.Append(",");

                    sb.Append(range.Range);
                    sb.Append(",");

                    sb.Append(range.Mode);
                    sb.Append(",");

                    sb.Append(offsetValueData.ReadBackValue);
                    sb.Append(",");

                    sb.Append(offsetValueData.DacValue);
                    sb.Append(",");

                    sb.Append(offsetValueData.ResultValue);
                    sb.Append(",");

                    sb.AppendLine(BitConverter.ToString(range.OffsetValueBytes));
                }
            }

            return sb.ToString();
        }
    }
    public class OffsetValueData
    {
        private const int OFFSETDACCODE_VREF_MB_THREE_POINT_FIVE = 737275;
        private const double VREF_MB_FOUR_POINT_FIVE = 22.5;
        private const int DEFAULT_CONST_65536 = 65536;
        private const int DEFAULT_CONST_256 = 256;

        public int Channel { get; set; }

        public double Gain { get; set; }

        public double Offset { get; set; }

        public double ReadBackValue { get; set; }

        public double DacValue
        {
            get
            {
                // For example, ReadBackValue 1.0, Gain 2 and Offset 0.5 give 2.5.
                return ReadBackValue * Gain + Offset;
            }
        }

        public double ResultValue
        {
            get
            {
                // Computes (DacValue × 65536 + 737275) / 22.5, rounded half to even. For example,
                // DacValue 0 gives 32767.78, which rounds to 32768, and DacValue 1 gives 802811 /
                // 22.5 = 35680.49, which rounds to 35680.
                return Math.Round((DacValue * DEFAULT_CONST_65536 + OFFSETDACCODE_VREF_MB_THREE_POINT_FIVE) / (VREF_MB_FOUR_POINT_FIVE));
            }
        }

        public byte[] OffsetBytes
        {
            get
            {
                var resultValue = this.ResultValue;

                // High byte first: the division is truncated by the cast, and the low byte is the
                // remainder. For example, 32768 gives {0x80, 0x00}. Only results in 0..65535 split
                // into a meaningful pair.
                return new byte[] { (byte)(resultValue / DEFAULT_CONST_256), (byte)(resultValue % DEFAULT_CONST_256) };
            }
        }

    }
}
