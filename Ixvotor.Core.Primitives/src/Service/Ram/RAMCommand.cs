/*
 * Writes, verifies and reads back dynamic-pattern entries in pattern RAM on each K7 for the
 * current slot. It also builds per-line memory orders for trim entries. GetWriteBytes packs one
 * 32-byte descriptor per dynamic pattern at the top of RAM. CheckIsLoading recomputes the same
 * addresses, reads each descriptor back and reports patterns whose index, start address or depth
 * differ. ReadRAMMemory dumps a pattern's lines per K7. GetRAMOrders fills a TrimOrder's
 * dictionaries, with one encoded command per pattern line and RAM address.
 */
using NLog;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Ram
{
    public sealed class RAMCommand : IRAMCommand
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the slot, catalogs, pattern storage, communicator and the hardware used by the
        /// write, verify and read methods.
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext;

        /// <summary>
        /// Used only when encoding line orders in GetRAMPatternLineOrder; the other methods encode
        /// through FlowRunnerContext.Pattern.Hardware.
        /// </summary>
        public IPatternHardware Hardware { get; }

        public RAMCommand(IFlowRunnerContext context, IPatternHardware hardware)
        {
            Hardware = hardware;
            FlowRunnerContext = context;
        }

        /// <summary>
        /// Returns one trim entry per K7 index for each dynamic, unmarked pattern that the flow
        /// uses, or MAX_K7_COUNT entries per pattern. A missing entry throws through GetTrimOrder.
        /// </summary>
        private List<TrimOrder> GetNotMarkRamInfos()
        {
            var updateRamInfos = new List<TrimOrder>();
            // Slot numbers are 1-based, while the per-slot trim table is 0-based.
            var trimInfos = FlowRunnerContext.FlowContext.PatternContext.TrimInfos[FlowRunnerContext.SlotNo - 1];
            var dynamicPatternInfos = FlowRunnerContext.FlowCatalog.GetEnumerable<PatternInfo>().Where(pattern => pattern.IsDynamic && !pattern.IsMarked);
            var flowUsedPatternSet = FlowRunnerContext.FlowContext.FlowCatalog.GetFlowUsedPatternSet();
            foreach (var pattern in dynamicPatternInfos)
            {
                if (flowUsedPatternSet.Contains(pattern.Name) == false)
                    continue;
                for (int k7Index = 0; k7Index < FlowRunnerContext.FlowCatalog.Configuration.MAX_K7_COUNT; k7Index++)
                {
                    // Entry names follow pattern name, K7 type name and slot, for example
                    // "<PatternName>_K7<K7Type>_2" on slot 2.
                    var trimInfoName = string.Format("{0}_K7{1}_{2}", pattern.PatternName, (K7Type)k7Index, FlowRunnerContext.SlotNo);
                    var info = GetTrimOrder(trimInfos.Select(x => { return x.Value; }).ToList(), trimInfoName, FlowRunnerContext.SlotNo);
                    updateRamInfos.Add(info);
                }
            }
            return updateRamInfos;
        }
        /// <summary>
        /// Returns the first entry whose PatternName equals ramName; when the result has a null
        /// PatternName, error _10057 is logged and thrown with the name and slot.
        /// </summary>
        private TrimOrder GetTrimOrder(List<TrimOrder> trimInfos, string ramName, int slotNo)
        {
            TrimOrder findTrimOrder = new TrimOrder();
            foreach (var trimInfo in trimInfos) 
            {
                if (trimInfo.PatternName.Equals(ramName)) 
                {
                    findTrimOrder = trimInfo;
                    break;
                }
            }
            if (findTrimOrder.PatternName == null) 
            {
                var exception = new IxvotorException(Level.Fatal, Module.OCX, "_10057", null, new object[] { ramName, slotNo });
                logger.Error(exception);
                throw exception;
            }
            return findTrimOrder;
        }

        /// <summary>
        /// Builds one write command per dynamic pattern per K7, in PatternIndex order.
        /// CheckIsLoading relies on this ordering and packing to find the same rows again.
        /// </summary>
        public List<byte[]> GetWriteBytes()
        {
            var loadedPatternRecords = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord()
                                                                    .Where(x => x.IsDynamic)
                                                                    .OrderBy(x => x.PatternIndex)
                                                                    .ToList();

            List<byte[]> sendBytes = new List<byte[]>();
            var k7Count = FlowRunnerContext.FlowCatalog.Configuration.MAX_K7_COUNT;
            // PrimitivesV5 hardware writes only K7 index 0.
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.PrimitivesV5)
                k7Count = 1;
            for (int k7Index = 0; k7Index < k7Count; k7Index++)
            {
                // Records occupy the last rows of RAM; with 3 records they go to MAX_RAM_LINES-3,
                // -2 and -1. The address restarts for every K7, so each K7 gets the same layout.
                int ramMemAddr = Constants.MAX_RAM_LINES - loadedPatternRecords.Count;
                loadedPatternRecords.ForEach(info =>
                {
                    var patternInfo = info;
                    // The 32-byte row carries three big-endian 16-bit fields in bytes 0 to 5 and
                    // zeros elsewhere; for example, PatternIndex 300 is stored as 0x01, 0x2C.
                    byte[] bytes = new byte[32];
                    bytes[0] = (byte)(patternInfo.PatternIndex / 256);
                    bytes[1] = (byte)(patternInfo.PatternIndex % 256);
                    bytes[2] = (byte)(patternInfo.StartAddr / 256);
                    bytes[3] = (byte)(patternInfo.StartAddr % 256);
                    bytes[4] = (byte)(patternInfo.PatternDeep / 256);
                    bytes[5] = (byte)(patternInfo.PatternDeep % 256);

                    var command = new MemoryCommand
                    {
                        IsWrite = true,
                        K7Types = (K7Type)k7Index,
                        MemoryTypes = MemoryType.PATRAM,
                        MemAddr = ramMemAddr,
                        MemDataBytes = bytes
                    };

                    var memBytes = FlowRunnerContext.Pattern.Hardware.GetMemBytes(command, 0, 88);
                    sendBytes.Add(memBytes);
                    ramMemAddr++;
                });
            }
            return sendBytes;
        }

        /// <summary>
        /// Returns (true, "") when every checked row matches its record. Otherwise it returns false
        /// with the distinct names of mismatched patterns, joined by commas.
        /// </summary>
        public (bool, string) CheckIsLoading()
        {
            var notMarkRamInfos = GetNotMarkRamInfos();
            var errorRamPatternNames = new List<string>();
            var k7Count = FlowRunnerContext.FlowCatalog.Configuration.MAX_K7_COUNT;
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.PrimitivesV5)
                k7Count = 1;
            for (int k7Index = 0; k7Index < k7Count; k7Index++)
            {
                // Only entries for the K7 index currently being read back are taken; under
                // PrimitivesV5 the entries for other K7 indices are skipped.
                var k7RamInfos = notMarkRamInfos.FindAll(x =>
                {
                    return (int)x.K7Type == k7Index;
                }).ToList();

                k7RamInfos.ForEach(info =>
                {
                    var patternRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(info.PatternNameOrigin);
                    var allPatternInfos = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().Where(x => x.IsDynamic)
                                                                                       .OrderBy(x => x.PatternIndex).ToList();
                    var currentIndex = allPatternInfos.IndexOf(patternRecord);
                    // The address is found again from the row's position among the dynamic records
                    // sorted by PatternIndex, the same packing GetWriteBytes uses.
                    var ramAddr = Constants.MAX_RAM_LINES - (allPatternInfos.Count - currentIndex);

                    var command = new MemoryCommand
                    {
                        IsWrite = false,
                        K7Types = (K7Type)k7Index,
                        MemoryTypes = MemoryType.PATRAM,
                        MemAddr = ramAddr
                    };
                    var memBytes = FlowRunnerContext.Pattern.Hardware.GetMemBytes(command, 0, 256);
                    var receiveData = FlowRunnerContext.Communicator.Send(memBytes);
                    // With a mock communicator the row is neither length-checked nor compared, so
                    // the check always succeeds.
                    if (FlowRunnerContext.Communicator.IsMock) return;
                    // Any reply other than one 32-byte row is fatal (_20015) and aborts the whole
                    // check rather than marking the pattern as mismatched.
                    if (receiveData.Length != 32)
                    {
                        var receiveLengthException = new IxvotorException(Level.Fatal, Module.OCX, "_20015", null, new object[] { info.PatternNameOrigin, receiveData.Length });
                        logger.Error(receiveLengthException);
                        throw receiveLengthException;
                    }
                    // Rebuilds the big-endian 16-bit fields written by GetWriteBytes, e.g. 0x01,
                    // 0x2C gives 300.
                    global::System.Func<byte, byte, int> converToInt = (high, low) => { return (((high & 0xff) << 8) | low); };
                    int receivePatternIndex = converToInt(receiveData[0], receiveData[1]);
                    int receiveStartAddr = converToInt(receiveData[2], receiveData[3]);
                    int receivePatternDeep = converToInt(receiveData[4], receiveData[5]);

                    if ((patternRecord.PatternIndex != receivePatternIndex) ||
                        (patternRecord.StartAddr != receiveStartAddr) || 
                        (patternRecord.PatternDeep != receivePatternDeep))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Record PatternIndex:{patternRecord.PatternIndex},StartAddr{patternRecord.StartAddr},PatternDeep{patternRecord.PatternDeep}");
                            logger.Debug($"Recive PatternIndex:{receivePatternIndex},StartAddr{receiveStartAddr},PatternDeep{receivePatternDeep}");
                        }
                        errorRamPatternNames.Add(info.PatternNameOrigin);
                    }
                });
            }
            if (errorRamPatternNames.Count > 0)
            {
                return (false, string.Join(",", (errorRamPatternNames.Distinct())));
            }
            else
                return (true, "");
        }
        /// <summary>
        /// Returns one entry per K7 index keyed by trim-entry name. The entry is null when storage
        /// has no TTR trim info for that name, otherwise it holds 32 bytes per pattern line read
        /// from StartAddr onward.
        /// </summary>
        public Dictionary<string, byte[]> ReadRAMMemory(string patternName)
        {
            Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
            // The K7 count comes from FlowConfiguration and is not reduced for PrimitivesV5,
            // unlike the write and check methods.
            for (int k7Index = 0; k7Index < FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT; k7Index++)
            {
                var sbRamBytes = new List<byte>();
                var ramInfoName = string.Format("{0}_K7{1}_{2}", patternName, (K7Type)k7Index, FlowRunnerContext.SlotNo);
                PatternRecordLoad recordLoad = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(patternName);
                TrimOrder trimInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetTTRTrimInfo(ramInfoName, FlowRunnerContext.SlotNo);
                if (trimInfo == null)
                {
                    result.Add(ramInfoName, null);
                    continue;
                }

                for (int deepIndex = 0; deepIndex < recordLoad.PatternDeep; deepIndex++)
                {
                    var command = new MemoryCommand
                    {
                        IsWrite = false,
                        K7Types = (K7Type)k7Index,
                        MemoryTypes = MemoryType.PATRAM,
                        MemAddr = recordLoad.StartAddr + deepIndex
                    };
                    var memBytes = FlowRunnerContext.Pattern.Hardware.GetMemBytes(command, 0, 256);
                    var receiveData = FlowRunnerContext.Communicator.Send(memBytes);
                    // Under a mock communicator nothing is appended, so each K7 with trim info
                    // maps to an empty array.
                    if (FlowRunnerContext.Communicator.IsMock)
                        continue;
                    if (receiveData.Length != 32)
                    {
                        var receiveLengthException = new IxvotorException(Level.Fatal, Module.OCX, "_20015", null, new object[] { trimInfo.PatternNameOrigin, receiveData.Length });
                        logger.Error(receiveLengthException);
                        throw receiveLengthException;
                    }
                    sbRamBytes.AddRange(receiveData);
                }
                result.Add(ramInfoName, sbRamBytes.ToArray());
            }
            // Null entries also count toward result.Count, so the dump is saved whenever any K7
            // index was visited and trim-update checking is on.
            if (result.Count > 0 && FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
            {
                FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.SaveRAMMemoryToBin(result);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the per-line dictionaries of trimInfo. The n-th entry of DicPatternMsg gets RAM
        /// address StartAddr + n in enumeration order, and the five encodings are stored under its
        /// line number. DicPatHead is not cleared, so head entries from an earlier call are kept. A
        /// null DicPatternMsg leaves the cleared dictionaries empty.
        /// </summary>
        public void GetRAMOrders(TrimOrder trimInfo, K7Type k7Type, int StartAddr)
        {
            int ramIndex = StartAddr;
            trimInfo.DicPatOrders.Clear();
            trimInfo.DicOrderHead.Clear();
            trimInfo.DicPatCompX.Clear();
            trimInfo.DicPatComp.Clear();
            trimInfo.DicPatDriver.Clear();
            trimInfo.DicPatCycle.Clear();
            if (trimInfo.DicPatternMsg != null)
            {
                foreach (KeyValuePair<int, string> patternMsg in trimInfo.DicPatternMsg)
                {
                    trimInfo.DicPatCycle.Add(patternMsg.Key, ramIndex);
                    trimInfo.DicPatOrders.Add(patternMsg.Key, GetRAMPatternLineOrder(trimInfo, k7Type, patternMsg.Key, ramIndex, patternMsg.Value, RamLineType.DATA));
                    trimInfo.DicOrderHead.Add(patternMsg.Key, GetRAMPatternLineOrder(trimInfo, k7Type, patternMsg.Key, ramIndex, patternMsg.Value, RamLineType.TCR_HEAD));
                    trimInfo.DicPatCompX.Add(patternMsg.Key, GetRAMPatternLineOrder(trimInfo, k7Type, patternMsg.Key, ramIndex, patternMsg.Value, RamLineType.COMPARE_X_CMD));
                    trimInfo.DicPatComp.Add(patternMsg.Key, GetRAMPatternLineOrder(trimInfo, k7Type, patternMsg.Key, ramIndex, patternMsg.Value, RamLineType.COMPARE_CMD));
                    trimInfo.DicPatDriver.Add(patternMsg.Key, GetRAMPatternLineOrder(trimInfo, k7Type, patternMsg.Key, ramIndex, patternMsg.Value, RamLineType.DRIVER_CMD));

                    ramIndex++;
                }
            }
        }

        /// <summary>
        /// Splits an underscore-separated line into fields. Fields 0 to 4 form the head, and fields
        /// 5, 6 and 7 are the compare-X, compare and driver hex strings. Example:
        /// "AA_BB_CC_DD_EE_01_02_03" gives head "AABBCCDDEE" and compare-X bytes 0x01. DATA joins
        /// all fields into "AABBCCDDEE010203". The COMPARE and DRIVER cases need at least eight
        /// fields.
        /// </summary>
        private byte[] GetRAMPatternLineOrder(TrimOrder trimInfo, K7Type k7Type, int lineNumber, int ramIndex, string patLineMsg, RamLineType lineType)
        {
            var memoryCmd = new MemoryCommand();
            memoryCmd.K7Types = k7Type;
            memoryCmd.MemoryTypes = MemoryType.PATRAM;
            memoryCmd.MemAddr = ramIndex;
            string strPatLine;
            var patLines = patLineMsg.Split('_');
            switch (lineType)
            {
                case RamLineType.TCR_HEAD:
                    var strHead = string.Join("", patLines.Take(5));
                    var patHead = trimInfo.HandlePatternHeadCmd(strHead);
                    // Only the first head for a line number is recorded, so a later call cannot
                    // replace it; the encoded command carries no data bytes.
                    if (!trimInfo.DicPatHead.ContainsKey(lineNumber))
                    {
                        trimInfo.DicPatHead.Add(lineNumber, patHead);
                    }
                    memoryCmd.MemDataBytes = null;
                    return Hardware.GetMemBytes(memoryCmd, 256, 88);

                case RamLineType.COMPARE_X_CMD:
                    strPatLine = patLines[5];
                    return HexHelper.HexStrToBytes(strPatLine);

                case RamLineType.COMPARE_CMD:
                    strPatLine = patLines[6];
                    return HexHelper.HexStrToBytes(strPatLine);

                case RamLineType.DRIVER_CMD:
                    strPatLine = patLines[7];
                    return HexHelper.HexStrToBytes(strPatLine);

                case RamLineType.DATA:
                    strPatLine = patLineMsg.Replace("_", "");
                    memoryCmd.MemDataBytes = HexHelper.HexStrToBytes(strPatLine);
                    return Hardware.GetMemBytes(memoryCmd, 0, 88);

                default:
                    // Any other line type is fatal (_10037), reported together with the line's K7
                    // type, number, address and text.
                    throw new IxvotorException(Level.Fatal, Module.OCX, "_10037", null, new object[] { k7Type, lineNumber, ramIndex, patLineMsg, lineType });
            }
        }
    }
}
