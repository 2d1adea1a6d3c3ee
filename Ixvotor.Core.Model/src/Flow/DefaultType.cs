/*
 * Twenty-six built-in function kinds with implicit values 0 to 25 by position. The blank line
 * after Editing skips no value, so ATE_Pattern_Debug is 8.
 */
namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// 默认函数列表枚举
    /// </summary>
    public enum DefaultType
    {
        Delay,
        Clear_Error_Memory,
        CheckBusy,
        DigitalCard_Reset,
        SystemReset,
        LoadBoard,
        SelfCalibration,
        Editing,
       
        ATE_Pattern_Debug,
        DpsRelay,
        HWCalibration,
        PatternSettingConfig,
        StartPattern,
        FlowDelay,
        DebugTool,
        DPSClamp,
        DPSForce,
        PPMUClamp,
        SystemCheckPatternStatus,
        ClearAllError,
        PPMUOffset,
        DPSOffset,
        Shmoo,
        PinMargin,
        VMinVMax,
        /// <summary>
        /// Members added after FreeRunning leave the existing values unchanged.
        /// </summary>
        FreeRunning
    }
}
