/*
 * Nine bin map color names numbered 0 to 8 in declaration order; any stored value depends on these
 * numbers, so the order must not change.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.BinMap
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum BinMapColor
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        Pink = 3,
        Purple = 4,
        Black = 5,
        Yellow = 6,
        Gray = 7,
        Snow = 8
    }
}
