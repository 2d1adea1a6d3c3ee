/*
 * Holds a pattern prepared for execution. It keeps the pattern name, K7 types, ordered signal
 * names, order text per key and several per-key tables of order, head, compare, driver and cycle
 * data. Clone produces a copy whose byte-array dictionaries are independent, while the message,
 * head and cycle dictionaries, the signal names and the op code list stay shared.
 * HandlePatternHeadCmd decodes a head command, given as a hex string, into a PatternHead by
 * bit-slicing its first 8 bytes.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// ATE可执行Pattern
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class TrimOrder : IPatternNameProperty
    {
        #region 成员变量
        private string patternName;

        private int patternIndex;

        private int startAddr;

        private int patternDeep;

        private List<string> signalNames;

        private List<int> listLineNumber;

        private byte[] ramMemPageBytes;

        private Dictionary<int, string> dicPatternMsg;
        /// <summary>
        /// These tables start empty, while the message dictionary and signal names start null until
        /// assigned.
        /// </summary>
        private Dictionary<int, byte[]> dicPatOrders = new();
        private Dictionary<int, byte[]> dicOrderHead = new();
        private Dictionary<int, PatternHead> dicPatHead = new();
        private Dictionary<int, byte[]> dicPatCompX = new();
        private Dictionary<int, byte[]> dicPatComp = new();
        private Dictionary<int, byte[]> dicPatDriver = new();
        private Dictionary<int, int> dicPatCycle = new();

        public List<(int lineNumber, OpCode opCode)> OpCodeTuple { get; set; } = new();
        #endregion

        #region 成员访问器
        public string PatternName { get => patternName; set => patternName = value; }
        public string PatternFilePath { get; set; }
        public string PatternNameOrigin { get; set; }
        /// <summary>
        /// 加载时使用的K7Type类型
        /// </summary>
        public K7Type StartK7Type { get; set; }
        /// <summary>
        /// 运行时使用的K7Type类型
        /// </summary>
        public K7Type K7Type { get; set; }
        /// <summary>
        /// Signal Name按照加载到ATE顺序进行排序后的结果
        /// </summary>
        public List<string> SignalNames { get => signalNames; set => signalNames = value; }

        /// <summary>
        /// Key对应Vector + Cycle(Repeat Cycle)+ 1
        /// Value值即为Order内容，在写入NorFlash的时候需要进行处理后再写入
        /// </summary>
        public Dictionary<int, string> DicPatternMsg { get => dicPatternMsg; set => dicPatternMsg = value; }
        public Dictionary<int, byte[]> DicPatOrders { get => dicPatOrders; set => dicPatOrders = value; }
        public Dictionary<int, byte[]> DicOrderHead { get => dicOrderHead; set => dicOrderHead = value; }
        public Dictionary<int, PatternHead> DicPatHead { get => dicPatHead; set => dicPatHead = value; }
        public Dictionary<int, byte[]> DicPatCompX { get => dicPatCompX; set => dicPatCompX = value; }
        public Dictionary<int, byte[]> DicPatComp { get => dicPatComp; set => dicPatComp = value; }
        public Dictionary<int, byte[]> DicPatDriver { get => dicPatDriver; set => dicPatDriver = value; }
        public Dictionary<int, int> DicPatCycle { get => dicPatCycle; set => dicPatCycle = value; }
        #endregion

        #region 成员方法
        public TrimOrder Clone()
        {
            // Only the members listed here reach the copy; PatternFilePath and the private index,
            // address, depth, line-list and page fields keep their defaults.
            TrimOrder trimOrder = new()
            {
                PatternName = PatternName,
                PatternNameOrigin = PatternNameOrigin,
                StartK7Type = StartK7Type,
                K7Type = K7Type,
                SignalNames = SignalNames,
                DicPatternMsg = DicPatternMsg,
                DicPatOrders = CopyDictionary(DicPatOrders),
                DicOrderHead = CopyDictionary(DicOrderHead),
                DicPatHead = DicPatHead,
                DicPatCompX = CopyDictionary(DicPatCompX),
                DicPatComp = CopyDictionary(DicPatComp),
                DicPatDriver = CopyDictionary(DicPatDriver),
                DicPatCycle = DicPatCycle,
                OpCodeTuple = OpCodeTuple
            };
            return trimOrder;
        }
        /// <summary>
        /// 解析Pattern头命令
        /// </summary>
        /// <param name="patternHeadMsg"></param>
        /// <returns></returns>
        public PatternHead HandlePatternHeadCmd(string patternHeadMsg)
        {
            // The decoded bytes must number at least 8, or indexing past the array throws.
            byte[] headCmd = HexHelper.HexStrToBytes(patternHeadMsg);
            // Byte 0 splits into two nibbles: the high nibble is skew and the low nibble is par;
            // the high nibble of byte 1 is the repeat value.
            UInt16 skew = Convert.ToUInt16(headCmd[0] >> 4);
            UInt16 par = Convert.ToUInt16(headCmd[0] & 0xF);
            UInt16 unioRpt = Convert.ToUInt16(headCmd[1] >> 4);
            // The data field is 16 bits: the low nibble of byte 1, all of byte 2 and the high
            // nibble of byte 3; e.g. bytes 12 34 56 78 9A BC DE F0 give skew 1, par 2, repeat 3
            // and data 0x4567.
            UInt16 unioData = Convert.ToUInt16((headCmd[1] & 0xF) << 12 | headCmd[2] << 4 | headCmd[3] >> 4);
            // The mask is 8 bits from the low nibble of byte 3 and the high nibble of byte 4,
            // giving 0x89 in the same example.
            UInt16 unioMask = Convert.ToUInt16((headCmd[3] & 0xF) << 4 | headCmd[4] >> 4);
            // The scan vector is 28 bits, the low nibble of byte 4 followed by bytes 5 to 7, so
            // the example gives 0xABCDEF0; it fits in an int without going negative.
            int scanVctor = (headCmd[4] & 0xF) << 24 | (headCmd[5] << 16) | (headCmd[6] << 8) | headCmd[7];
            PatternHead patternHead = new(skew, par, unioRpt, unioData, unioMask, scanVctor);
            return patternHead;
        }

        /// <summary>   
        /// 拷贝字典的副本
        /// </summary>  
        /// <param name="dicSource">源字典</param>   
        /// <returns>与源相同的字典</returns>  
        private Dictionary<int, byte[]> CopyDictionary(Dictionary<int, byte[]> dicSource)
        {
            var dicCopy = new Dictionary<int, byte[]>();
            // Each array is cloned, so the copy's bytes can change without touching the source's
            // arrays.
            foreach (var item in dicSource)
            {
                dicCopy.Add(item.Key, (byte[])item.Value.Clone());
            }
            return dicCopy;
        }
        #endregion
    }
}
