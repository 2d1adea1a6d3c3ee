/*
 * Message levels numbered 0 to 2 as Info, Warning and Error, so comparing the values orders them
 * in that sequence.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum NotifyMessageLevel
    {
        Info = 0x00,
        Warning = 0x01,
        Error = 0x02
    }
}
