/*
 * Reset selectors for digital cards one to four, numbered 0 to 3, so each value is the card number
 * minus one.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum DigitalCardReset
    {
        DigitalCard1_Reset = 0x00,
        DigitalCard2_Reset = 0x01,
        DigitalCard3_Reset = 0x02,
        DigitalCard4_Reset = 0x03
    }
}
