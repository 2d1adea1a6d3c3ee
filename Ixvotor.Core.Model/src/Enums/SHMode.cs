/*
 * Nineteen parameter keys with implicit values 0 to 18. The four shared names come first, then
 * seven X keys (4 to 10), then seven Y keys (11 to 17), and CellDelay is 18.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Enums
{
    /// <summary>
    /// 文档中没显示
    /// 文档显示位置：(defau
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public enum SHMode
    {
        PatternName,
        DCLevelName,
        ACTimingName,
        TestSuiteName,
        XSpecName,
        XType,
        XSpecForm,
        XSpecTo,
        XSpecStep,
        X_DUT_PinNames,
        X_DPSNames,
        YSpecName,
        YType,
        YSpecForm,
        YSpecTo,
        YSpecStep,
        Y_DUT_PinNames,
        Y_DPSNames,
        CellDelay
    }
}
