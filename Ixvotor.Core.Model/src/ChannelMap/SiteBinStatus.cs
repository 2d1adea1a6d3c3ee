/*
 * Per-site bin state kept in a byte: 0 means not set, 1 means pass and 0xFF (255) means fail.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.ChannelMap
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum SiteBinStatus : byte
    {
        NotSet = 0x0,
        Pass = 0X1,
        Fail = 0xFF
    }
}
