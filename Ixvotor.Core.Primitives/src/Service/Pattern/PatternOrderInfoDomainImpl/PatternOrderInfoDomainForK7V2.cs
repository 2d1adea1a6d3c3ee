/*
 * Fills the instruction lists of a PatternOrderInfo for the K7V2 variant, in the same way as the
 * K7U1 variant. The valid set is the object's PreSettingDir, PreSettingDriverValue and
 * PreSettingCPLD arrays, in that order and without PreSetting; the start set is a single five-byte
 * packet carrying the pattern index. GetConfig drops patternInfo and forwards the rest to the base
 * class overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.PatternOrderInfoDomainImpl
{
    public class PatternOrderInfoDomainForK7V2 : PatternOrderInfoDomainBase, IPatternOrderInfoDomain
    {
        IPatternHardware _commandFactory;

        public PatternOrderInfoDomainForK7V2(IPatternHardware commandFactory) : base(commandFactory)
        {
            this._commandFactory = commandFactory;
        }

        public void GetPatternValidInstructionSet(PatternOrderInfo patternOrderInfo)
        {
            // Null arrays are added as they are, so the list always has three entries.
            var instructionLinkList = new LinkedList<byte[]>();
            instructionLinkList.AddLast(patternOrderInfo.PreSettingDir);
            instructionLinkList.AddLast(patternOrderInfo.PreSettingDriverValue);
            instructionLinkList.AddLast(patternOrderInfo.PreSettingCPLD);
            patternOrderInfo.ListPatternValidInstruction = instructionLinkList;
        }

        /// <summary>
        /// 获得Pattern Start指令集合
        /// </summary>
        /// <param name="patternOrderInfo"></param>
        public void GetPatternStartInstructionSet(PatternOrderInfo patternOrderInfo, int PatternIndex)
        {
            // Any earlier start list on the object is replaced, not appended to.
            var instructionLinkList = new LinkedList<byte[]>();
            instructionLinkList.AddLast(GetPatternStart(patternOrderInfo, PatternIndex));
            patternOrderInfo.ListPatternStartInstruction = instructionLinkList;
        }

        private byte[] GetPatternStart(PatternOrderInfo patternOrderInfo, int PatternIndex)
        {
            // Three fixed bytes followed by PatternIndex split high byte then low byte, e.g. 513
            // gives 0x02, 0x01; an index outside 0 to 65535 makes Convert.ToByte throw
            // OverflowException.
            return new List<byte>()
            {
                 0x0e,
                 0xe6,
                 0x04,
                 Convert.ToByte(PatternIndex / 256),
                 Convert.ToByte(PatternIndex % 256)
            }.ToArray();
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
