/*
 * Turns a slot's per-K7 direction tables, each mapping a hex string to an index, into byte command
 * sequences produced by IPatternHardware. Each entry becomes a direction command at address 0x200
 * plus its index, built from the bytes of its hex key. GetAllK7DireactionInstructionLinkedList
 * emits every K7's commands in K7 order, with each list preceded by the hardware's direction-sum
 * command when one is returned. The Split256 variant instead cuts all K7 lists into groups of 256
 * entries and ends each group with test-item memory, TF configuration and start commands.
 */
using MathNet.Numerics;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Hardware.Model.Memory;
using Ixvotor.Core.Hardware.Model.RegConfig;
using Ixvotor.Core.Model.Pattern;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class PatternDirectionDomain
    {
        /// <summary>
        /// Base address for direction entries: the entry with index n goes to 0x200 + n.
        /// GetDirSumFor2048 points its sector address at the same 512.
        /// </summary>
        private readonly int directionStartAddr = 0x200;


        #region field
        /// <summary>
        /// Indexed as [slot - 1][K7 index]; holds the array PatternContext returned at
        /// construction.
        /// </summary>
        ConcurrentDictionary<string, int>[][] _dicK7DirectionTable;
        private PatternContext _patternContext;
        private IPatternHardware _patternHardware;
        static byte[] Start1 = new byte[]
                { 0x0E, 0xE6, 0x18, 0x92, 0x0F, 0x00, 0x00, 0x00, 0x01 };

        static byte[] Start2 = new byte[]
        { 0x0E, 0xE6, 0x18, 0x80, 0x01, 0x00, 0x00, 0x00, 0x01 };
        #endregion

        public PatternDirectionDomain(PatternContext patternContext, IPatternHardware patternHardware)
        {
            _patternContext = patternContext;
            _dicK7DirectionTable = patternContext.DicK7DirectionTable;
            _patternHardware =patternHardware;
        }

        /// <summary>
        /// Each constant is 16 hex characters, which HexStrToByteArray turns into 8 bytes.
        /// </summary>
        const string str00 = "0000000000000000", strFF = "FFFFFFFFFFFFFFFF";

        /// <summary>
        /// Default table: the all-F key gets index 0 and the all-zero key gets index 1, so they
        /// become the first two direction entries, at 0x200 and 0x201.
        /// </summary>
        public static ConcurrentDictionary<string, int> CreateDefaultK7DirectionTable()
        {
            ConcurrentDictionary<string, int> defDirection = new ConcurrentDictionary<string, int>();
            defDirection.TryAdd(strFF, 0);
            defDirection.TryAdd(str00, 1);
            return defDirection;
        }

        /// <summary>
        /// Same two default entries as CreateDefaultK7DirectionTable, in a non-concurrent
        /// dictionary.
        /// </summary>
        public static Dictionary<string, int> CreateK7DirectionTable()
        {
            return new Dictionary<string, int>() { { strFF, 0 }, { str00, 1 } };
        }

        public byte[] GetPatternDirectionSum(int directionCount,K7Type k7Type)
        {
            return _patternHardware.GetDirectionSum(directionCount, k7Type);
        }

        /// <summary>
        /// Entries are emitted in ascending index order, not dictionary order. With skip256 the
        /// address wraps every 256 indices, so index 300 goes to 0x200 + 44 = 0x22C and each
        /// 256-entry group reuses the same address range.
        /// </summary>
        public LinkedList<byte[]> GetPatternDirection(IDictionary<string, int> dicDir, K7Type k7Type, bool skip256 = false)
        {
            LinkedList<byte[]> pattern = new LinkedList<byte[]>();
            foreach (var kv in dicDir.OrderBy(x => x.Value))
            {
                int dirAddr = 0;
                if (skip256)
                {
                    dirAddr = directionStartAddr + kv.Value  % 256;
                }
                else
                    dirAddr = directionStartAddr + kv.Value;

                byte[] dirBytes = _patternHardware.GetDirections(dirAddr, HexStrToByteArray(kv.Key),k7Type);
                pattern.AddLast(dirBytes);
            }
            return pattern;
        }

        /// <summary>
        /// Reads two hex digits per byte, so "0A1B" gives 0x0A, 0x1B. An odd trailing character is
        /// dropped by the integer division, and a non-hex digit makes Convert.ToByte throw
        /// FormatException.
        /// </summary>
        public byte[] HexStrToByteArray(string arr)
        {
            byte[] bytes = new byte[arr.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                byte val = Convert.ToByte(arr.Substring(i * 2, 2), 16);
                bytes[i] = val;
            }
            return bytes;
        }

        /// <summary>
        /// 获取所有K7方向图例
        /// </summary>
        public LinkedList<byte[]> GetAllK7DireactionInstructionLinkedList(int slotNo, int k7Count)
        {
            return GetLinkListFormK7Direaction(slotNo, k7Count);
        }

        /// <summary>
        /// 获取所有K7方向图例 256个一组
        /// </summary>
        public List<LinkedList<byte[]>> GetAllK7DireactionInstructionLinkedListSplit256(int tcpNumber, int k7Count)
        {
            List<LinkedList<byte[]>> result = new List<LinkedList<byte[]>>();
            List<LinkedList<byte[]>> allK7 = new List<LinkedList<byte[]>>();
            for (int i = 0; i < k7Count; i++)
            {
                // Direction commands are built with skip256, so addresses repeat in every
                // 256-entry group.
                var Direction = GetPatternDirection(_dicK7DirectionTable[tcpNumber - 1][i], (K7Type)i, true);
                allK7.Add(Direction);
            }

            var countList = new List<int>();
            for (int i = 0; i < k7Count; i++)
            {
                countList.Add(_dicK7DirectionTable[tcpNumber - 1][i].Count);
            }
            // The group count follows the largest table: maxVal / 256 rounded up, so counts 300
            // and 100 give 2 groups.
            int maxVal = countList.Max();
            int num = 0;
            if (maxVal % 256 == 0)
            {
                num = maxVal / 256;
            }
            else
            {
                num = (maxVal / 256) + 1;
            }

            // k7Over[j] becomes true once K7 j's last entry has been added, so later groups add
            // nothing for it.
            bool[] k7Over = new bool[k7Count];
            var tempcountList = new List<int>();
            for (int i = 0; i < num; i++)
            {
                int startIndex = (i) * 256;
                int endIndex = (i + 1) * 256;
                LinkedList<byte[]> eachLink = new LinkedList<byte[]>();
                tempcountList = new List<int>();
                for (int j = 0; j < k7Count; j++)
                {
                    tempcountList.Add(0);
                }
                for (int j = 0; j < k7Count; j++)
                {
                    tempcountList[j] = 0;
                    for (int k = startIndex; k < endIndex; k++)
                    {
                        if (k7Over[j] == false)
                        {
                            // countList[j] / 256 > i means K7 j still has a full 256 entries in
                            // group i; otherwise group i is its last, partial group. Tracing
                            // counts 300 and 100: group 0 takes entries 0-255 of K7 0 and entries
                            // 0-99 of K7 1. Group 1 takes entries 256-299 of K7 0, stopping when k
                            // % 256 + 1 reaches 44.
                            if(countList[j] / 256 > i)
                            {
                                eachLink.AddLast(allK7[j].ToList()[k]);
                                tempcountList[j]++;
                                if (k + 1 == countList[j])
                                {
                                    k7Over[j] = true;
                                }
                            }
                            else
                            {
                                // In the board's last partial group, the entry at count % 256 - 1
                                // marks the board finished, so later groups skip it. A board whose
                                // count is an exact multiple of 256 never matches here; it is
                                // marked finished at its last entry in the full-group branch.
                                if(k % 256 + 1 == countList[j] % 256)
                                {
                                    eachLink.AddLast(allK7[j].ToList()[k]);
                                    tempcountList[j]++;
                                    k7Over[j] = true;
                                }
                                else
                                {
                                    eachLink.AddLast(allK7[j].ToList()[k]);
                                    tempcountList[j]++;
                                }
                            }

                        }
                        
                    }

                }

                // Each count is compared with the truncated average, so the test holds only when
                // every K7 added the same number of entries to this group. Then one test-item
                // command for K7Type 8 covers them all; otherwise each K7 gets its own. Group
                // counts [256, 100] take the else branch and emit two commands, with 256 and 100.
                if(tempcountList.All(x => x == (int)tempcountList.Average()))
                {
                    // startIndex (0, 256, 512 and so on) is passed as cpidIndex, the group's
                    // starting entry number in the overall sequence.
                    var oodSum = GetDirSumFor2048((int)tempcountList.Average(), (ushort)startIndex, (K7Type)8);
                    eachLink.AddLast(oodSum);
                    // Whichever branch ran, each group ends with the same TF configuration (start
                    // item 0, depth 1) and the start command for K7Type 0.
                    eachLink.AddLast(GetStartTiCfg((K7Type)8, 0, 1));
                    eachLink.AddLast(_patternHardware.GetStart((K7Type)0));
                }
                else
                {
                    for (int j = 0; j < k7Count; j++)
                    {
                        var d = GetDirSumFor2048(tempcountList[j], (ushort)startIndex, (K7Type)j);
                        eachLink.AddLast(d);
                    }
                    eachLink.AddLast(GetStartTiCfg((K7Type)8, 0, 1));
                    eachLink.AddLast(_patternHardware.GetStart((K7Type)0));
                }
                result.Add(eachLink);
            }
            return result;
        }

        /// <summary>
        /// 获取启动配置
        /// </summary>
        public byte[] GetStartTiCfg(K7Type k7Type, int startItem, int itemDeep)
        {
            RegCommand regCommand=new RegCommand();
            TfxConfig tiCfg = new TfxConfig();
            regCommand.IsWrite = true;
            regCommand.K7Types =k7Type;
            regCommand.RegListTypes = RegListType.TF_CFG;
            
            tiCfg.HeadOfCurrentTfInTestItemMem = startItem; //复制启动TF所在测试项memory位置
            tiCfg.ExecutionDepthOfTestItemMemForCurrentTf = itemDeep; //复制测试项memory深度
            regCommand.RegDataBytes = tiCfg.GetBytes();
            return _patternHardware.GetCfgBytes(regCommand, 32);
        }

        /// <summary>
        /// Encodes one test-item memory cell at memory address 0. It has operation type 8, sector
        /// address 512 (0x200, where directions start), dirSum as its count and cpidIndex in the
        /// residue field.
        /// </summary>
        private byte[] GetDirSumFor2048(int dirSum, ushort cpidIndex,K7Type k7Type)
        {
            MemoryCommand memCommand = new MemoryCommand();
            TestItemMemoryCellStructure testItem = new TestItemMemoryCellStructure();
            memCommand.K7Types = k7Type;
            memCommand.MemoryTypes = MemoryType.TEST_ITEM_STRUCTURE;
            memCommand.MemAddr = 0;

            testItem.ResidueSectorLinesInPatternOrConfigurationByte = cpidIndex;
            testItem.OperationType = 8;
            testItem.PatternSectorAddrOrblockEraseAddrOrBramAddr = 512;
            testItem.PatternSectorsOrBlockEraseNumbersOrBramBytes = dirSum;
            memCommand.MemDataBytes = testItem.GetBytes();
            return _patternHardware.GetMemBytes(memCommand, 0, 0x58);
        }

        private LinkedList<byte[]> GetLinkListFormK7Direaction(int slotNo, int k7Count)
        {
            LinkedList<byte[]> result = new LinkedList<byte[]>();
            for (int i = 0; i < k7Count; i++)
            {
                // K7 i uses table i, so the result is K7 0's commands, then K7 1's, and so on.
                foreach (var item in GetK7DirectionInstruction(_dicK7DirectionTable[slotNo - 1][i], (K7Type)i))//方向序列与K7是一一对应
                {
                    result.AddLast(item);
                }
            }
            return result;
        }
        private LinkedList<byte[]> GetK7DirectionInstruction(IDictionary<string, int> dicDirection, K7Type k7Type)
        {
            // A null sum from the hardware means no header; otherwise the sum command goes ahead
            // of the direction entries, whose addresses here do not wrap at 256.
            byte[] directionSum = GetPatternDirectionSum(dicDirection.Count, k7Type);
            var directionBytes = GetPatternDirection(dicDirection, k7Type);
            if (directionSum != null)
                directionBytes.AddFirst(directionSum);
            return directionBytes;
        }
    }
}
