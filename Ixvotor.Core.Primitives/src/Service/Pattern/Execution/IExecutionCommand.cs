using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.Execution
{
    /// <summary>
    /// Execution命令接口
    /// </summary>
    public interface IExecutionCommand
    {

        /// <summary>
        /// 不指定Acccuration,直接跑pattern读管脚状态 
        /// </summary>
        /// <param name="patternName">Pattern名称</param>
        /// <param name="signalNames">信号数组</param>
        /// <param name="grabErrorCount">pattern结束前最多捕获的失败量</param>
        /// <param name="checkPattern">是否下载pattern</param>
        /// <param name="clearFailCycle">执行pattern前是否清除错误记忆</param>       
        /// <returns></returns>
        Result Burst(string patternName, string[] signalNames, int grabErrorCount = 1, bool checkPattern = true, bool clearFailCycle = false );
        /// <summary>
        /// StartPattern命令
        /// </summary>
        /// <param name="patternName">pattern名称</param>
        /// <returns></returns>
        List<List<byte>> StartPattern(string patternName);

        /// <summary>
        /// Execution time for a pattern under the AC timing looked up by name.
        /// </summary>
        double GetExecutionTime(string actimingName, string patternName);

        /// <summary>
        /// Same as the name overload, with the timing info passed directly so no lookup by name is
        /// needed.
        /// </summary>
        double GetExecutionTime(ACTimingInfo aCTimingInfo, string patternName);

        /// <summary>
        /// 检测pattern状态
        /// </summary>
        void CheckPatternStatus();

        /// <summary>
        /// 检测pattern状态
        /// </summary>
        /// <param name="patternName"></param>
        void CheckPatternStatus(string patternName);

        /// <summary>
        /// 清除当前site的错误记忆
        /// </summary>
        void ClearErrorMemory();

        /// <summary>
        /// 清除所有site的错误记忆
        /// </summary>
        void ClearAllErrorMemory();
    }
}
