using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum BackValueType
    {
        /// <summary>
        /// Zero means values come back for all channels.
        /// </summary>
        BackAllValue = 0x00, // 返回所有通道值
        BackChannelValue = 0x01 // 返回单通道值
    }
}
