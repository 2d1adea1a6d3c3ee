/*
 * Four DPS offset modes, FI, FV, MI and MV, numbered 0 to 3 in declaration order.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum DPSOffsetMode
    {
        FI = 0,
        FV = 1,
        MI = 2,
        MV = 3
    }
}
