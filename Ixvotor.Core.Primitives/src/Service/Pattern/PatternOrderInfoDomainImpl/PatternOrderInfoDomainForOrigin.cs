/*
 * Fills the instruction lists of a PatternOrderInfo for the Origin variant using only arrays
 * already on the object, building no bytes of its own. The valid set is PreSetting, PreSettingDir,
 * PreSettingDriverValue and PreSettingCPLD; the start set is PatDriver, StartPatternPage, Start,
 * StartPattern and Start again. GetConfig forwards to the base overload without patternInfo.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.PatternOrderInfoDomainImpl
{
    public class PatternOrderInfoDomainForOrigin : PatternOrderInfoDomainBase, IPatternOrderInfoDomain
    {
        IPatternHardware _commandFactory;

        public PatternOrderInfoDomainForOrigin(IPatternHardware commandFactory) : base(commandFactory)
        {
            this._commandFactory = commandFactory;
        }

        public void GetPatternValidInstructionSet(PatternOrderInfo patternOrderInfo)
        {
            var instructionLinkList = new LinkedList<byte[]>();
            // Unlike the K7U1 and K7V2 variants, PreSetting is included here, ahead of the
            // direction array.
            instructionLinkList.AddLast(patternOrderInfo.PreSetting);
            instructionLinkList.AddLast(patternOrderInfo.PreSettingDir);
            instructionLinkList.AddLast(patternOrderInfo.PreSettingDriverValue);
            instructionLinkList.AddLast(patternOrderInfo.PreSettingCPLD);
            patternOrderInfo.ListPatternValidInstruction = instructionLinkList;
        }

        public void GetPatternStartInstructionSet(PatternOrderInfo patternOrderInfo, int PatternIndex)
        {
            var instructionLinkList = new LinkedList<byte[]>();
            instructionLinkList.AddLast(patternOrderInfo.PatDriver);
            instructionLinkList.AddLast(patternOrderInfo.StartPatternPage);
            // Start appears twice, before and after StartPattern, so the same array is added to
            // the list two times.
            instructionLinkList.AddLast(patternOrderInfo.Start);
            instructionLinkList.AddLast(patternOrderInfo.StartPattern);
            instructionLinkList.AddLast(patternOrderInfo.Start);
            patternOrderInfo.ListPatternStartInstruction = instructionLinkList;
        }

        /// <summary>
        /// 获得对象的命令包
        /// </summary>
        /// <param name="patternInfo"></param>
        public void GetConfig(PatternInfo patternInfo, string patName, PatternOrderInfoCompile patternOrderInfo, (byte[] PreSetting, byte[] PatDriver, byte[][] PreSettingDir) firstStr, K7Type k7Type, PatternContext patternContext, int cpld)
        {             // 内部调用基类的方法
            GetConfig(patName, patternOrderInfo, firstStr, k7Type, patternContext, cpld);
        }
    }
}
