/*
 * Models read errors, each tying an error cycle and line to a channel, and formats them into a
 * report. Ordering uses the cycle alone, while equality and hashing use the cycle plus the channel
 * number. That number comes from ChannelInfo when present and from ChannelNo otherwise.
 * ReadErrorMsgs is a list that FormatREL renders as a per-site, per-pin table of failing lines. It
 * appends to a caller's StringBuilder so the table can follow other report sections.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.Pattern
{
    #region ToJson

    /// <summary>
    /// 读取错误信息
    /// </summary>
    public class ReadErrorMsg : IComparable<ReadErrorMsg>, IEquatable<ReadErrorMsg>
    {
        public ReadErrorMsg() { }

        /// <summary>
        /// 构造错误信息
        /// </summary>
        /// <param name="cycle">读取出来是第几个Cycle错误</param>
        /// <param name="channelInfo">通道信息</param>
        public ReadErrorMsg(uint cycle, ChannelInfo channelInfo)
        {
            ErrorCycle = cycle;
            ChannelInfo = channelInfo;
            // ChannelNo keeps the number in a plain field that is serialized, unlike ChannelInfo;
            // channelInfo must not be null here.
            ChannelNo = ChannelInfo.No;
        }
        /// <summary>
        /// 错误行号
        /// </summary>
        public int Errorline { get; set; }
        /// <summary>
        /// 错误时间
        /// </summary>
        public uint ErrorCycle { get; set; }

        /// <summary>
        /// 错误的通道信息
        /// </summary>
        public int ChannelNo { get; set; }

        /// <summary>
        /// 错误的通道信息
        /// </summary>
        [JsonIgnore]
        public ChannelInfo ChannelInfo { get; set; }

        /// <summary>
        /// Sorting orders by ErrorCycle only, and a null argument sorts before this instance; two
        /// messages on different channels with equal cycles compare as 0 while Equals reports them
        /// as different.
        /// </summary>
        public int CompareTo(ReadErrorMsg readErrorMsg)
        {
            if (readErrorMsg == null)
            {
                return 1;
            }
            return ErrorCycle.CompareTo(readErrorMsg.ErrorCycle);
        }

        /// <summary>
        /// 重写Equals方法
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ReadErrorMsg other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality uses ChannelInfo.No, falling back to ChannelNo when ChannelInfo is null, as
            // after JSON deserialization where it is ignored.
            return ErrorCycle == other.ErrorCycle && (ChannelInfo?.No ?? ChannelNo) == (other.ChannelInfo?.No ?? other.ChannelNo);
        }

        public override int GetHashCode()
        {
            // Matches Equals: cycle plus ChannelInfo.No, or ChannelNo when ChannelInfo is null.
            return (ErrorCycle, ChannelInfo?.No ?? ChannelNo).GetHashCode();
        }

        public string GetErrorMsg()
        {
            StringBuilder sb = new();
            sb.Append("Site:");
            sb.Append(ChannelInfo.SiteNo);
            sb.Append("\tChannel:");
            sb.Append(ChannelInfo.SlotNo);
            sb.Append("_");
            sb.Append(ChannelInfo.Name);
            // Pads to at least two digits, so 5 becomes "05" while 123 stays "123".
            string s = Convert.ToString(Errorline).PadLeft(2, '0');
            sb.Append("\tErrorLine:");
            sb.Append(s);
            sb.AppendLine("\tFail");
            return sb.ToString();
        }
    }

    /// <summary>
    /// 带格式化的错误
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class ReadErrorMsgs : List<ReadErrorMsg>
    {
        public ReadErrorMsgs()
        {
        }

        public ReadErrorMsgs(List<ReadErrorMsg> readErrorMsgs) : base(readErrorMsgs)
        {
        }
        /// <summary>
        /// Writes into the supplied builder; every element must have ChannelInfo set, since sites,
        /// channels and pin names are all read from it.
        /// </summary>
        public void FormatREL(StringBuilder sb = null)
        {
            if (sb == null)
            {
                sb = new();
            }

            // A deferred query that is evaluated again at each use below; sites appear in
            // first-seen order, not sorted.
            var distinctSites = this.Select(t => t.ChannelInfo.SiteNo).Distinct();

            // The header and footer are written only when there is at least one error, so an empty
            // list appends nothing.
            if (distinctSites.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"----  ---  ---------------------  --------------------------------------------------");
                sb.Append($"Site").Append(' ', 2).Append($"P/F").Append(' ', 2)
                    .Append($"{"Pin_Name",-21}").Append(' ', 2)
                    .Append($"{"ErrorLine",-50}").AppendLine();
                sb.AppendLine($"----  ---  ---------------------  --------------------------------------------------");
            }
            foreach (int site in distinctSites)
            {
                var chis = this.Where(t => t.ChannelInfo.SiteNo == site).Select(t => t.ChannelInfo).ToList();
                // Within a site, each distinct channel number gives one row, in first-seen order;
                // the pin name comes from that channel's first ChannelInfo.
                foreach (int channel in chis.Select(t => t.No).Distinct())
                {
                    ChannelInfo chi = chis.First(t => t.No == channel);
                    var err = this.Where(t => t.ChannelInfo.SiteNo == site && t.ChannelInfo.No == channel);
                    string pinNo = chi.Name;
                    string lines = string.Join(",", err.Select(t => t.Errorline));
                    sb.Append($"{site,4}").Append(' ', 2).Append($"*F*").Append(' ', 2)
                        .Append($"{pinNo,-21}").Append(' ', 2)
                        .Append($"{lines,-50}").AppendLine();
                }
            }
            if (distinctSites.Any())
            {
                sb.AppendLine("------------------------------------------------------------------------------------");
            }
        }
    }
    #endregion
}
