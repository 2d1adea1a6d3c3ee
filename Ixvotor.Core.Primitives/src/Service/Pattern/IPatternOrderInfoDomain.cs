/*
 * Three void members prepare pattern order data: start and valid instruction sets on a
 * PatternOrderInfo, and GetConfig, whose named tuple carries PreSetting, PatDriver and
 * PreSettingDir byte arrays.
 */
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// PatternOrderInfo准备Domain接口
    /// </summary>
    public interface IPatternOrderInfoDomain
    {
        void GetPatternStartInstructionSet(PatternOrderInfo patternOrderInfo, int patternIndex);
        void GetPatternValidInstructionSet(PatternOrderInfo patternOrderInfo);
        void GetConfig(PatternInfo patternInfo, string patName, PatternOrderInfoCompile patternOrderInfo, (byte[] PreSetting, byte[] PatDriver, byte[][] PreSettingDir) firstStr, K7Type k7Type, PatternContext patternContext, int cpld);
    }
}
