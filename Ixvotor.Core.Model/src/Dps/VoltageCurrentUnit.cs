/*
 * Voltage units v, mv and uv are 1 to 3, and current units a, ma and ua are 4 to 6. No member is
 * 0, so a default value has no name.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum VoltageCurrentUnit
    {
        v = 0x01,
        mv = 0x02,
        uv = 0x03,
        a = 0x04,
        ma = 0x05,
        ua = 0x06
    }
}
