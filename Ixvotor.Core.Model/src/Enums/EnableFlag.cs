/*
 * Enable is 0 and Disable is 1, so a default-initialized value reads as Enable.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum EnableFlag
    {
        Enable = 0x0,
        Disable = 0x1
    }
}
