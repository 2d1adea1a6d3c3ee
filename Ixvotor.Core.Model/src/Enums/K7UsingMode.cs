/*
 * Two channel modes with the explicit values 2 and 4. Neither is 0, so default(K7UsingMode)
 * matches no member.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum K7UsingMode
    {
        _128ChannelMode = 0x02,
        _256ChannelMode = 0x04
    }
}
