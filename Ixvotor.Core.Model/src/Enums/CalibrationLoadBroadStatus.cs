/*
 * Load board calibration states with explicit values 0x00 to 0x08. Reset is 0, so a
 * default-initialized value reads as Reset, and Custom is 8.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum CalibrationLoadBroadStatus
    {
        Reset = 0x00,
        To4096 = 0x01,
        To1ohm = 0x02,
        To10ohm = 0x03,
        ToVref = 0x04,
        ToDigital = 0x05,
        ToLoopBack = 0x06,
        ToGround = 0x07,
        Custom = 0x08
    }
}
