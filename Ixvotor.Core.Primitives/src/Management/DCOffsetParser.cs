/*
 * Converts the lines of a DC offset file into DCOffsetInfo records. The first line is skipped as a
 * header, and each remaining line is read as channel, gain, offset and voltage range. Blank lines
 * and the ",,," placeholder are skipped. Any other line that is not exactly four well-formed
 * fields throws and ends the whole conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// xlinx-pogo电压补偿系数的业务逻辑
    /// </summary>
    public class DCOffsetParser
    {
        #region Private Constants 
        /// <summary>
        /// 电源标记
        /// </summary>
        private const string SUPPLY_FLAG = "PS";
        /// <summary>
        /// 不存在的资源用逗号补齐
        /// </summary>
        private const string NOVALUE = ",,,";
        /// <summary>
        /// 默认的数据行长度
        /// </summary>
        private const int DEFAULT_DATA_LINE_LENGTH = 4;
        #endregion
        #region Private Methods
        /// <summary>
        /// PSx,gain,offset,voltage-range
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DCOffsetInfo Cast(string[] data)
        {
            // Exactly four fields are required, so a trailing comma or a missing field fails the
            // whole file.
            if (data.Length != DEFAULT_DATA_LINE_LENGTH)
                throw new Exception("DcOffset文件格式不正确！");
            DCOffsetInfo entity = new DCOffsetInfo();
            // A channel field containing "PS" is a power pin: "PS3" gives Channel 3 as PowerPin,
            // and "12" gives Channel 12 as GPIO.
            if (data[0].Contains(SUPPLY_FLAG))
            {
                var content = data[0].Replace(SUPPLY_FLAG, "");
                // Convert.ToInt32 throws FormatException if anything other than digits is left
                // once "PS" is removed.
                entity.Channel = Convert.ToInt32(content);
                entity.AllSignalType = AllSignalType.PowerPin;
            }
            else
            {
                entity.Channel = Convert.ToInt32(data[0]);
                entity.AllSignalType = AllSignalType.GPIO;
            }
            // Invariant culture makes "0.98" parse with a dot as the decimal separator whatever
            // the machine locale is.
            entity.Gain = Convert.ToDouble(data[1], CultureInfo.InvariantCulture);
            entity.Offset = Convert.ToDouble(data[2], CultureInfo.InvariantCulture);
            entity.Range = data[3].ToUpper();
            return entity;

        }
        #endregion
        #region Public Methods
        /// <summary>
        /// 解析DcOffset文件 返回数据对象
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public List<DCOffsetInfo> Transform(string[] lines)
        {
            List<DCOffsetInfo> list = new List<DCOffsetInfo>();
            // Starts at index 1 so the header row is never parsed.
            for (int i = 1; i < lines.Length; i++)
            {
                // ",,," is a row of four empty fields. Any other row with empty fields reaches
                // Cast and fails in Convert.
                if (!string.IsNullOrEmpty(lines[i]) && lines[i] != NOVALUE)
                {
                    list.Add(Cast(lines[i].Split(',')));
                }
            }
            return list;
        }
        #endregion
    }
}
