/*
 * Flow function kinds with explicit values 0 to 12; ACTIMING is a second name for ACTiming (4).
 */
namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// 必须和同名的Flow模型命名一致，否则无法适配
    /// </summary>
    public enum MyFunctionType
    {
        /// <summary>
        /// This member has the same name as the DefaultType enum of built-in functions and holds
        /// the value 0.
        /// </summary>
        DefaultType = 0,
        PPMU = 1,
        DPS = 2,
        DCCallBack = 3,
        ACTiming = 4,
        DCLevel = 5,
        Pattern = 6,
        Relay = 7,
        ResultSetting = 8,
        Check = 9,
        DebugACTiming = 10,
        DebugShmooDCLevel = 11,
        TM_FUNC = 12,
        ACTIMING = ACTiming
    }
}
