/*
 * Edits the trim vectors of compiled patterns, kept per slot and per K7 unit, and turns those
 * edits into command packets for the pattern hardware. A pin and site resolve through the channel
 * map to a channel number. That number selects a K7 unit with its TrimOrder, plus a byte and bit
 * inside each line's driver, compare and compare-X arrays, whose three bits together encode the
 * line's state. The UpdatePatternCache and TrimChangeSingleColumn paths rewrite those bits in
 * memory, while the Update and UpdateCompare paths queue register commands in
 * TrimUpdateCacheManager. The Send and Refresh methods then pack rebuilt line bytes or queued
 * commands with CmdPacker, and CheckTrimUpdate compares RAM read back from the hardware with the
 * stored copy.
 */
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Model;
using Ixvotor.Core.Globalization;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model;
using Ixvotor.Core.Primitives.Management;
using System.Text.RegularExpressions;

namespace Ixvotor.Core.Primitives.Service.Pattern.Trim
{
    /// <summary>
    /// 提供Trim功能的实现。
    /// </summary>
    public sealed class TrimCommand : ITrimCommand
    {
        /// <summary>
        /// Shared NLog logger; most failure paths log the exception at Error before throwing it,
        /// and the missing-channel paths log at Debug and return instead.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Characters accepted as per-line trim states by the char-array GetUpdateInfo overload; it
        /// is the same set that the single-character UpdatePatternCache and UpdateCompareBase check
        /// with the regex ^[01HLX]$.
        /// </summary>
        private static HashSet<char> s_trimSupportVectorSet = new HashSet<char>() { '0', '1', 'H', 'L', 'X' };



        /// <summary>
        /// Returns one entry per pattern key read back from RAM: true only when the RAM bytes equal
        /// the bytes rebuilt from the stored TrimOrder for that key. A key whose RAM image or
        /// stored trim info is null maps to false.
        /// </summary>
        public Dictionary<string, bool> CheckTrimUpdate(string patternName)
        {
            Dictionary<string, bool> resultDic = new Dictionary<string, bool>();
            Dictionary<string, byte[]> jsonPatDic = new Dictionary<string, byte[]>();
            // The keys of this RAM dictionary drive both loops, so a pattern appears in the result
            // only if ReadRAMMemory returned it.
            Dictionary<string, byte[]> readRamPatDic = FlowRunnerContext.Pattern.CommandFactory.RAMCommand.ReadRAMMemory(patternName);
            foreach (var item in readRamPatDic)
            {
                var key = item.Key;
                var trimInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetTTRTrimInfo(key, FlowRunnerContext.SlotNo);
                if (trimInfo == null)
                {
                    // A null entry marks a key with no stored trim info, so the comparison loop
                    // below reports it as false instead of failing on a missing key.
                    jsonPatDic.Add(key, null);
                    continue;
                }
                List<byte> patBytes = new List<byte>();
                // Lines are rebuilt by position: the i-th entry of DicPatHead, DicPatCompX,
                // DicPatComp and DicPatDriver is taken in each dictionary's enumeration order, for
                // as many entries as DicPatOrders holds. Each line contributes head bytes, then
                // compare-X, compare and driver bytes, which is the order GetPatternLineBytes uses
                // after its order-head prefix.
                for (int i = 0; i < trimInfo.DicPatOrders.Count; i++)
                {
                    var headInfo = trimInfo.DicPatHead.ElementAt(i);
                    var patCompXInfo = trimInfo.DicPatCompX.ElementAt(i).Value;
                    var patCompInfo = trimInfo.DicPatComp.ElementAt(i).Value;
                    var patDriverInfo = trimInfo.DicPatDriver.ElementAt(i).Value;

                    patBytes.AddRange(new PatternHeadCmd().GetBytes(headInfo.Value));
                    patBytes.AddRange(patCompXInfo);
                    patBytes.AddRange(patCompInfo);
                    patBytes.AddRange(patDriverInfo);
                }
                jsonPatDic.Add(key, patBytes.ToArray());
            }

            // Keys are copied to an array first, and every key of readRamPatDic also exists in
            // jsonPatDic because the first loop added each one, so the indexing below cannot miss.
            foreach (var name in readRamPatDic.Keys.ToArray())
            {
                if (readRamPatDic[name] == null || jsonPatDic[name] == null)
                {
                    resultDic.Add(name, false);
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"PatName:{name},CompareResult:[False], ReadRamPat:{readRamPatDic[name] == null}, ReadJson:{jsonPatDic[name] == null}");
                    }

                    continue;
                }

                var ramPatDic = readRamPatDic[name];
                var jsonDic = jsonPatDic[name];
                // SequenceEqual compares length and every byte in order, so a single trimmed bit
                // or a length difference gives false.
                bool result = ramPatDic.SequenceEqual(jsonDic);
                resultDic.Add(name, result);

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"PatName:{name},CompareResult:{result}");
                }

                if (logger.IsTraceEnabled)
                {
                    logger.Trace("ReadRamPat:" + HexHelper.ByteToHexStr(ramPatDic, true));
                    logger.Trace("ReadJson  :" + HexHelper.ByteToHexStr(jsonDic, true));
                }
            }
            return resultDic;
        }

        /// <summary>
        /// 获取当前模块使用的 <see cref="IPatternHardware"/> 实例。
        /// </summary>
        public IPatternHardware Hardware { get; }

        /// <summary>
        /// 获取当前模块使用的 <see cref="IPatternOrderInfoDomain"/>实例。
        /// </summary>
        public IPatternOrderInfoDomain OrderInfoDomain { get; }

        /// <summary>
        /// 获取当前<see cref="FlowRunnerContext"/> 实例。
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; }
        /// <summary>
        /// Base address of the direction table used by CheckDirection: the n-th distinct compare
        /// pattern (counting from 0) is written at 512 + n.
        /// </summary>
        private readonly int directionStartAddr = 512;

        /// <summary>
        /// Stores the collaborators; the flow-runner context supplies slot number, channel map,
        /// pattern storage, trim caches and configuration to every method.
        /// </summary>
        public TrimCommand(IFlowRunnerContext flowRunnerContext, IPatternHardware hardware,
            IPatternOrderInfoDomain orderInfoDomain)
        {
            Hardware = hardware;
            OrderInfoDomain = orderInfoDomain;
            FlowRunnerContext = flowRunnerContext;
        }



        /// <summary>
        /// Applies every pending bit change to the in-memory TrimOrder, checking first that each
        /// target line exists in DicPatDriver; a missing line throws _10055, and changes already
        /// applied to earlier lines stay in place.
        /// </summary>
        private void UpdateRamLinesInfo(string patternName, int channel, int updateByteIndex
            , List<UpdataPatternInfo> listUpdatePatternInfo, TrimOrder trimInfo, UpdateType updateType)
        {
            for (var i = 0; i < listUpdatePatternInfo.Count; i++)
            {
                if (!trimInfo.DicPatDriver.ContainsKey(listUpdatePatternInfo[i].NumberLine))
                {
                    throw new IxvotorException(Level.Error, Module.Kernel, "_10055", null,
                         patternName, listUpdatePatternInfo[i].NumberLine);
                }
                HandleUpdateType(listUpdatePatternInfo[i], trimInfo, updateByteIndex, channel, updateType);
            }
        }

        /// <summary>
        /// Writes the driver bit from the update info and forces the compare and compare-X bits to
        /// a fixed pattern chosen by updateType; any other UpdateType throws _10056.
        /// </summary>
        private void HandleUpdateType(UpdataPatternInfo updataPatternInfo, TrimOrder trimInfo
            , int updateByteIndex, int channel, UpdateType updateType)
        {
            int numberLine = updataPatternInfo.NumberLine;
            switch (updateType)
            {
                // None clears compare and compare-X, so the line becomes a drive state ('0' or '1'
                // in FindChannelBit terms).
                case UpdateType.None:
                    UpdateRefreshByteArray(trimInfo.DicPatDriver[numberLine], updateByteIndex, channel, updataPatternInfo.Bit);
                    UpdateRefreshByteArray(trimInfo.DicPatComp[numberLine], updateByteIndex, channel, false);
                    UpdateRefreshByteArray(trimInfo.DicPatCompX[numberLine], updateByteIndex, channel, false);
                    break;
                // L sets compare and clears compare-X, giving the 010 or 011 states that
                // FindChannelBit reads as 'L' or 'H'.
                case UpdateType.L:
                    UpdateRefreshByteArray(trimInfo.DicPatDriver[numberLine], updateByteIndex, channel, updataPatternInfo.Bit);
                    UpdateRefreshByteArray(trimInfo.DicPatComp[numberLine], updateByteIndex, channel, true);
                    UpdateRefreshByteArray(trimInfo.DicPatCompX[numberLine], updateByteIndex, channel, false);
                    break;
                // X sets both compare bits; with a driver bit of 1 this is the 111 state that
                // FindChannelBit reads as 'X'.
                case UpdateType.X:
                    UpdateRefreshByteArray(trimInfo.DicPatDriver[numberLine], updateByteIndex, channel, updataPatternInfo.Bit);
                    UpdateRefreshByteArray(trimInfo.DicPatComp[numberLine], updateByteIndex, channel, true);
                    UpdateRefreshByteArray(trimInfo.DicPatCompX[numberLine], updateByteIndex, channel, true);
                    break;
                default:
                    throw new IxvotorException(Level.Error, Module.Kernel, "_10056", null,
                         trimInfo.PatternName, updateType);
            }
        }

        /// <summary>
        /// Rewrites one byte in place inside the caller's array, so the change is visible through
        /// every dictionary that holds that array.
        /// </summary>
        private void UpdateRefreshByteArray(byte[] patByteArray, int updateByteIndex, int channel, bool bitBoolean)
        {
            patByteArray[updateByteIndex] = SetBitValue(patByteArray[updateByteIndex], channel, bitBoolean);
        }

        /// <summary>
        /// Returns bit bitPosition (0 = least significant) of data[byteIndex] as 0 or 1; FindType
        /// calls it with bitPosition = channel - 1, the same bit that SetBitValue sets for that
        /// channel.
        /// </summary>
        private int GetBitValue(byte[] data, int byteIndex, int bitPosition)
        {
            if ((data[byteIndex] & (1 << bitPosition)) == 0)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sets or clears the bit for a node channel in the range 1 to 8. The mask is channel
        /// itself for channel 1, and 2 &lt;&lt; (channel - 2) from channel 2 on, which works out to
        /// 1 &lt;&lt; (channel - 1): channel 5 gives 2 &lt;&lt; 3 = 16, bit 4; channel 8 gives 2
        /// &lt;&lt; 6 = 128, bit 7.
        /// </summary>
        private byte SetBitValue(byte data, int channel, bool bit)
        {
            //第0位和第1位的bit数值必须使用0x01和0x02，跟普通bit位不同。
            int bitData = channel < 2 ? channel : 2 << (channel - 2);
            if (!bit)
            {
                return (byte)(data & (~bitData));
            }
            else
            {
                return (byte)(data | bitData);
            }
        }

        /// <summary>
        /// Turns a numeric trim value into one bit per line. The value is written in binary and
        /// then cut to its rightmost numberLines.Length digits, or left-padded with zeros to that
        /// length, so the most significant kept digit goes to numberLines[0]. Example: trimValue 5
        /// with four lines gives "101", padded to "0101", so lines get 0, 1, 0, 1; trimValue 13
        /// with two lines keeps "01".
        /// </summary>
        private List<UpdataPatternInfo> GetUpdateInfo(int channel, int[] numberLines, long trimValue)
        {
            string strTrimValue = Convert.ToString(trimValue, 2);

            int numberLinesCount = numberLines.Length;
            strTrimValue = strTrimValue.Length > numberLinesCount ?
                strTrimValue.Substring(strTrimValue.Length - numberLinesCount, numberLinesCount) : strTrimValue.PadLeft(numberLinesCount, '0');
            char[] chars = strTrimValue.ToCharArray();
            List<UpdataPatternInfo> listUpdateInfo = new List<UpdataPatternInfo>();
            for (int i = 0; i < numberLines.Length; i++)
            {
                UpdataPatternInfo updataPatternInfo = new UpdataPatternInfo
                {
                    Channel = channel,
                    NumberLine = numberLines[i],
                    Bit = chars[i] == '0' ? false : true
                };
                listUpdateInfo.Add(updataPatternInfo);
            }
            // Bits are paired with lines before sorting, so reordering with the element type's
            // default comparison keeps each line with its own bit.
            listUpdateInfo.Sort();
            return listUpdateInfo;
        }

        /// <summary>
        /// Pairs each line with the trim character at the same index and rejects any character
        /// outside s_trimSupportVectorSet with _50014. The caller must make chars at least as long
        /// as numberLines.
        /// </summary>
        private List<UpdataPatternInfo> GetUpdateInfo(string patternName, int channel, int[] numberLines, char[] chars)
        {
            List<UpdataPatternInfo> listUpdateInfo = new List<UpdataPatternInfo>();
            for (int i = 0; i < numberLines.Length; i++)
            {
                char c = chars[i];
                if (!s_trimSupportVectorSet.Contains(c))
                {
                    IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50014"
                        , null, patternName, c);
                    logger.Error(ex);
                    throw ex;
                }
                UpdataPatternInfo updataPatternInfo = new UpdataPatternInfo
                {
                    Channel = channel,
                    NumberLine = numberLines[i],
                    Type = chars[i]
                };
                listUpdateInfo.Add(updataPatternInfo);
            }

            listUpdateInfo.Sort();
            return listUpdateInfo;
        }

        /// <summary>
        /// Finds the TrimOrder for one pattern and K7 unit of the current slot and throws _10057
        /// when none is held.
        /// </summary>
        private TrimOrder GetRamInfo(string patternName, K7Type k7Type)
        {

            // Cache key format: pattern name, "_K7", the K7Type name, "_" and the slot number,
            // e.g. "P1_K7U2_3" for pattern P1, unit U2, slot 3.
            var memoryKey = $"{patternName}_K7{k7Type}_{FlowRunnerContext.SlotNo}";

            // TrimInfos is indexed from zero while slot numbers start at one, hence SlotNo - 1.
            var ramInfos = FlowRunnerContext.FlowContext.PatternContext.TrimInfos[FlowRunnerContext.SlotNo - 1];
            TrimOrder trimInfo = null;
            if (ramInfos.ContainsKey(memoryKey))
            {
                trimInfo = ramInfos[memoryKey];
                //如果需要检查Trim后的变化，则从内存重新获取最新的json值而非内存中的值
                if (FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
                {
                    // The storage copy only replaces an entry that already exists under this key
                    // in the slot cache; a key missing from the cache still throws below, even in
                    // check mode.
                    trimInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetTTRTrimInfo(memoryKey, FlowRunnerContext.SlotNo);
                }
            }
            if (trimInfo == null)
            {
                throw new IxvotorException(Level.Error, Module.Kernel, "_10057", null,
                    patternName, FlowRunnerContext.SlotNo);
            }

            return trimInfo;
        }

        /// <summary>
        /// Fills dicSendBytes with the full byte image of each requested line, keyed by line
        /// number; every line must exist in DicPatternMsg or _10055 is thrown. A repeated line
        /// number overwrites its earlier entry, so each line is sent once.
        /// </summary>
        private void GetUpdateLinesBytes(string patternName, Dictionary<int, byte[]> dicSendBytes, TrimOrder trimInfo, int[] numberLine)
        {
            for (int i = 0; i < numberLine.Length; i++)
            {
                if (!trimInfo.DicPatternMsg.ContainsKey(numberLine[i]))
                {
                    throw new IxvotorException(Level.Error, Module.Kernel, "_10055", null,
                            patternName, numberLine[i]);
                }
                byte[] patternLineBytes = GetPatternLineBytes(trimInfo, numberLine[i]);
                if (!dicSendBytes.ContainsKey(numberLine[i]))
                {
                    dicSendBytes.Add(numberLine[i], patternLineBytes);
                }
                else
                {
                    dicSendBytes[numberLine[i]] = patternLineBytes;
                }
            }
        }

        /// <summary>
        /// Assigns each distinct compare byte pattern one direction-table index. A pattern seen
        /// before returns its stored index; a new one takes the next index (the current dictionary
        /// count), is stored, and has its direction command queued at address 512 + index. Example:
        /// the first new pattern gets index 0 at address 512, the second gets 1 at 513.
        /// </summary>
        private int CheckDirection(LinkedList<byte[]> linkedListSendBytes
            , IDictionary<string, int> dicDirection, K7Type k7Type, byte[] compByteArray)
        {
            // The hex text with spaces removed serves as the dictionary key, so byte arrays with
            // equal content share one entry even when they are different array objects.
            string compMsg = HexHelper.ByteToHexStr(compByteArray, true).Replace(" ", "");
            byte[] compArrayTemp = new byte[compByteArray.Length];
            // The hardware call receives its own copy of the compare bytes rather than the
            // caller's array.
            Array.Copy(compByteArray, compArrayTemp, compByteArray.Length);
            int dicDirectionCount;
            if (!dicDirection.ContainsKey(compMsg))
            {
                dicDirectionCount = dicDirection.Count;
                dicDirection.Add(compMsg, dicDirectionCount);
                int addr = directionStartAddr + dicDirectionCount;
                byte[] cmdDirectiom = Hardware.GetDirections(addr, compArrayTemp, k7Type);
                linkedListSendBytes.AddLast(cmdDirectiom);
            }
            else
            {
                dicDirectionCount = dicDirection[compMsg];
            }
            return dicDirectionCount;

        }

        /// <summary>
        /// Sets cpld_index in the head of one line and returns that line's key. numberLineIndex
        /// counts from 1 over the keys of DicPatternMsg in enumeration order: index 1 selects the
        /// first key.
        /// </summary>
        private int HandleCPLDLine(TrimOrder trimInfo, int numberLineIndex, long cpldIndex)
        {
            int patIndex = trimInfo.DicPatternMsg.Select(x => x.Key).ToList()[numberLineIndex - 1];
            PatternHead patHeadInfo = trimInfo.DicPatHead[patIndex];
            // The cast keeps only the low 16 bits of cpldIndex; the head is then stored back into
            // DicPatHead under the same key.
            patHeadInfo.cpld_index = (ushort)cpldIndex;
            trimInfo.DicPatHead[patIndex] = patHeadInfo;
            return patIndex;
        }

        /// <summary>
        /// Builds the bytes sent for one line: order head, encoded pattern head, compare-X,
        /// compare, then driver bytes. UpdateBuffer caches this image and GetUpdateLinesBytes sends
        /// it, so both depend on this order.
        /// </summary>
        private byte[] GetPatternLineBytes(TrimOrder trimInfo, int numberLineIndex)
        {
            List<byte> patternBytes = trimInfo.DicOrderHead[numberLineIndex].ToList();
            patternBytes.AddRange(new PatternHeadCmd().GetBytes(trimInfo.DicPatHead[numberLineIndex]));
            patternBytes.AddRange(trimInfo.DicPatCompX[numberLineIndex]);
            patternBytes.AddRange(trimInfo.DicPatComp[numberLineIndex]);
            patternBytes.AddRange(trimInfo.DicPatDriver[numberLineIndex]);
            return patternBytes.ToArray();
        }

        /// <summary>
        /// Prepends the direction-sum command, so it comes before the direction entries
        /// CheckDirection appends. Its address argument is the number of entries in the slot's
        /// direction table for this K7 unit.
        /// </summary>
        private void GetDirectionSum(K7Type k7Type, int slotNo, LinkedList<byte[]> linkedListSendBytes)
        {
            int addr = FlowRunnerContext.FlowContext.PatternContext.DicK7DirectionTable[slotNo - 1][(int)k7Type].Count;
            byte[] cmdDirectionSum = Hardware.GetDirectionSum(addr, k7Type);
            linkedListSendBytes.AddFirst(cmdDirectionSum);
        }

        /// <summary>
        /// Appends the start-page command for the given K7 unit, then the start command, which is
        /// always built for unit U1.
        /// </summary>
        private void GetStartDirectionPage(LinkedList<byte[]> linkedListBytes,
            K7Type startK7Type)
        {
            int startCmdNumber = 0;
            int lastCmdNumber = 1; // #Trim上传向量结束标志 0x00 ，1有 ， 0无
            byte[] pageMsg = Hardware.GetStartPatternPage(startK7Type, startCmdNumber, lastCmdNumber);
            byte[] byteStart = Hardware.GetStart(K7Type.U1);
            linkedListBytes.AddLast(pageMsg);
            linkedListBytes.AddLast(byteStart);
        }

        #region Trim

        /// <summary>
        /// Sets one line of one pin to a single trim state. The source line maps to its highest
        /// cycle, the channel maps to a K7 unit plus byte and bit, and the current three-bit state
        /// is read. The call returns with no change when the state already matches; otherwise
        /// UpdateBuffer edits the bits and caches the line, and the TrimOrder is saved to storage.
        /// </summary>
        public void UpdatePatternCache(string patternName, string pinName, int site, int numberLine
            , char trimValue)
        {
            // Only '0', '1', 'H', 'L' and 'X' pass; anything else, including 'M', throws _50014
            // before any lookup.
            if (!Regex.IsMatch(trimValue.ToString(), "^[01HLX]$"))
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50014"
                    , null, patternName, trimValue);
                logger.Error(ex);
                throw ex;
            }

            // An unmapped pin or site is logged at Debug and ignored rather than thrown, so
            // callers get no error for it.
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                 .LoadPatternCycleIndexEx(patternName);
            // One source line can span several cycles; Max picks the last, and Max throws if
            // GetCycleFormLine returns an empty sequence.
            var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .GetCycleFormLine(patternName, numberLine, cycleRecord).Max();


            // isTTR false makes GetUpdateInfo return the channel within its K7 unit (1 to 64),
            // which the mapping below needs.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, false);
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;

            int updateByteIndex;
            // Node channels 1 to 64 map onto an 8-byte array stored high channel first: channels 1
            // to 8 land in byte 7, channels 57 to 64 in byte 0. A multiple of 8 stays in bit 8 of
            // its own group: channel 16 gives byte 8 - 2 = 6 and channel 8. Otherwise channel 70
            // mapped to node 6 gives byte 7 - 0 = 7 and channel 6.
            if (channel % 8 == 0)
            {
                updateByteIndex = 8 - (channel / 8);
                channel = 8;
            }
            else
            {
                updateByteIndex = 7 - (channel / 8);
                channel = channel % 8;
            }
            int bitPosition = channel - 1;

            // The cycle must exist in DicPatDriver; FindType reads DicPatCompX and DicPatComp with
            // the same key, so those must hold it too.
            if (!trimInfo.DicPatDriver.ContainsKey(cycle))
            {
                throw new IxvotorException(Level.Error, Module.Kernel, "_10055", null,
                    patternName, numberLine);
            }

            var oldValueInfo = FindType(trimInfo, cycle, updateByteIndex, bitPosition);
            var type = oldValueInfo.Item1;
            var typeValue = oldValueInfo.Item2;


            // FindChannelBit throws _50012 for a state outside its table, so an unknown existing
            // state stops the update here.
            var oldTrimValue = FindChannelBit(patternName, cycle, typeValue);
            //如果相同 不做操作
            if (oldTrimValue == trimValue)
            {
                return;
            }

            // UpdateBuffer throws _50015 when the requested state cannot be reached from the
            // current one, leaving storage unchanged.
            UpdateBuffer(patternName, cycle, updateByteIndex, channel,
                            type, typeValue, trimValue, trimInfo);

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"API Trim: pattern={patternName} pinname={pinName} site={site} line={numberLine} 原数据'{typeValue}'修改为'{trimValue}'");
            }

            // Saving runs only after the buffer edit succeeds, so a rejected change is not
            // persisted.
            FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .UpdateTTRTrimInfos(trimInfo, FlowRunnerContext.SlotNo);



        }

        /// <summary>
        /// Sets one trim state per line for one pin. Lines become cycles, unless isOpcode says they
        /// are already cycles; the cycles are de-duplicated and sorted, and then each cycle gets
        /// the character at the same index in trimValue. Lines whose state already matches are
        /// skipped, and the TrimOrder is saved once at the end.
        /// </summary>
        public void UpdatePatternCache(string patternName, string pinName, int site, int[] numberLines
            , char[] trimValue, bool isOpcode = false)
        {
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            // The length check guards against null itself, so a null numberLines reaches the
            // dedicated _50002 check below; the pattern record is still loaded first.
            var patternInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            if (numberLines != null && numberLines.Length > patternInfo.Vector)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50026"
                    , null, patternName, numberLines.Length, patternInfo.Vector);
                logger.Error(ex);
                throw ex;
            }

            if (numberLines == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50002"
                    , null, patternName);
                logger.Error(ex);
                throw ex;
            }

            if (trimValue == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50013"
                    , null, patternName);
                logger.Error(ex);
                throw ex;
            }

            // The set de-duplicates: two source lines that share their last cycle count once,
            // which the length check against trimValue then has to reflect.
            var cycleList = new HashSet<int>();
            // 如果操作类型是OpCode 那么就是用opcode对应的line号当做cycle来修改
            // 修改这些cycle对应的数据
            if (!isOpcode)
            {
                //这里同opcode用的行号最大值修改,但是此行号改变会改变行中的寻址方式,总的OpCode行数增大
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .LoadPatternCycleIndexEx(patternName);
                // Each source line contributes its highest cycle, as in the single-line overload.
                foreach (int numberLine in numberLines)
                {
                    var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                        .GetCycleFormLine(patternName, numberLine, cycleRecord).Max();
                    cycleList.Add(cycle);
                }
            }
            else
            {
                // In opcode mode the numbers are already cycle indices from OpCodeTuple and go in
                // unchanged.
                foreach (var numberLine in numberLines)
                {
                    cycleList.Add(numberLine);
                }
            }


            // Sorting ascending fixes the pairing: trimValue[0] goes to the lowest cycle. Example:
            // cycles {12, 10} with "1H" give cycle 10 = '1' and cycle 12 = 'H'.
            var cycles = cycleList.OrderBy(x => x).ToArray();
            // The count compared is the de-duplicated cycle count, although the exception reports
            // numberLines.Length.
            if (cycles.Length != trimValue.Length)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50009"
                    , null, patternName, numberLines.Length, trimValue.Length);
                logger.Error(ex);
                throw ex;
            }


            // GetUpdateInfo(char[]) then pairs the sorted cycles with trimValue and rejects
            // unsupported characters before any bit is touched.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, false);
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;

            //根据行信息获取待更新位置
            var listUpdatePatternInfo = GetUpdateInfo(patternName, channel, cycles, trimValue);

            // Same channel-to-byte mapping as the single-line overload; bitPosition is the
            // zero-based bit that GetBitValue reads.
            int updateByteIndex;
            if (channel % 8 == 0)
            {
                updateByteIndex = 8 - (channel / 8);
                channel = 8;
            }
            else
            {
                updateByteIndex = 7 - (channel / 8);
                channel = channel % 8;
            }
            int bitPosition = channel - 1;

            // A failure part way through this loop leaves the earlier lines edited in memory and
            // cached, but not saved to storage.
            for (int i = 0; i < listUpdatePatternInfo.Count; i++)
            {
                int numberLine = listUpdatePatternInfo[i].NumberLine;
                char trim = listUpdatePatternInfo[i].Type;
                if (!trimInfo.DicPatDriver.ContainsKey(numberLine))
                {
                    throw new IxvotorException(Level.Error, Module.Kernel, "_10055", null,
                        patternName, string.Join(",", numberLines));
                }

                // FindType gives the two compare bits as type (e.g. "01") and all three bits as
                // typeValue (e.g. "011"), which FindChannelBit turns into a state character.
                var oldValueInfo = FindType(trimInfo, numberLine, updateByteIndex, bitPosition);
                var type = oldValueInfo.Item1;
                var typeValue = oldValueInfo.Item2;


                // Skipping equal states means lines already at the requested value are not cached
                // and are not resent.
                var oldTrimValue = FindChannelBit(patternName, numberLine, typeValue);
                if (oldTrimValue == trim)
                {
                    continue;
                }
                //如果相同 不做操作
                UpdateBuffer(patternName, numberLine, updateByteIndex, channel,
                                type, typeValue, trim, trimInfo);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"API Trim: pattern={patternName} pinname={pinName} site={site} line={numberLine} 原数据'{typeValue}'修改为'{trim}'");
                }
            }

            // Storage is updated once after all lines, with the same TrimOrder object that the
            // loop edited.
            FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .UpdateTTRTrimInfos(trimInfo, FlowRunnerContext.SlotNo);
        }

        /// <summary>
        /// 指定Code,查询包含本code的行号,并修改对应信息
        /// </summary>
        public void UpdatePatternCache(string patternName, string pinName, int site, OpCode opCode,
           char[] trimValue)
        {
            // A missing pin mapping is logged and ignored, as in the other overloads.
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            // isTTR true returns the raw channel; only the TrimOrder is used here, to find the
            // opcode's cycles, and the delegated overload resolves the channel again.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, true);
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;

            // Every cycle recorded with this opcode is collected, in OpCodeTuple order; the
            // delegated overload sorts them and needs trimValue to have one character per distinct
            // cycle.
            var cycles = new List<int>();
            foreach (var pair in trimInfo.OpCodeTuple)
            {
                var cycle = pair.Item1;
                var code = pair.Item2;
                if (code.Equals(opCode))
                {
                    cycles.Add(cycle);
                }
            }

            if (cycles.Count == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50010"
                    , null, patternName, opCode);
                logger.Error(ex);
                throw ex;
            }

            // isOpcode true makes the delegated overload use these cycle numbers directly instead
            // of treating them as source lines.
            UpdatePatternCache(patternName, pinName, site, cycles.ToArray(), trimValue, true);
        }

        /// <summary>
        /// 更新DDR中trim缓存
        /// </summary>
        public void RefreshPatternMemory()
        {
            // The cached line images per pattern are flattened into one command list, split into
            // batches, and each batch is packed and started with CmdPacker. The line cache is
            // cleared once every batch has run.
            var trimCach = FlowRunnerContext.TrimUpdateCacheManager.GetDic();
            if (trimCach.Count == 0)
            {
                logger.Debug("RefreshPatternMemory: Slot:{0} No change found, skip the update.", FlowRunnerContext.SlotNo);
                return;
            }
            // Commands are gathered K7 unit by K7 unit in ascending unit index within each pattern
            // entry, and each line's bytes form one command.
            List<List<byte>> cmdLists = new List<List<byte>>();
            foreach (var item in trimCach)
            {
                // Units missing from a pattern's DicLineBytes are skipped, so only units with
                // cached edits produce commands.
                for (int i = 0; i < FlowRunnerContext.FlowCatalog.Configuration.MAX_K7_COUNT; i++)
                {
                    K7Type type = (K7Type)i;
                    if (!item.Value.DicLineBytes.ContainsKey(type))
                    {
                        continue;
                    }

                    var cmds = item.Value.DicLineBytes[type].Values
                        .ToList()
                        .Select(byteArray => byteArray.ToList())
                        .ToList();

                    cmdLists.AddRange(cmds);
                }

            }

            // Batching rule: commands are added while the running byte total stays below 37000. A
            // batch is flushed when the next command would reach that limit, or after the last
            // command has been added. Example: sizes 20000, 15000 and 10000 give batch one = 20000
            // + 15000 = 35000, since adding 10000 would make 45000; batch two = 10000.
            int cmdLength = 0;
            List<List<byte>> tmpCmds = new List<List<byte>>();
            for (int i = 0; i < cmdLists.Count; i++)
            {
                List<byte> cmds = cmdLists[i];
                bool isAdded = false;
                if (cmdLength + cmds.Count < 37000)
                {
                    tmpCmds.Add(cmds);
                    cmdLength += cmds.Count;
                    isAdded = true;

                    // A command that fits but is not the last only grows the batch; the last
                    // command falls through so the final batch is flushed.
                    if (i != cmdLists.Count - 1)
                    {
                        continue;
                    }
                }

                // The arguments 255 and 238 and the 1000 passed to GetPackagedCmds are the same
                // kind of fixed values used by the other CmdPacker calls in this class;
                // StartTrimFlow runs once per batch.
                CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 255, 238, tmpCmds);

                var packCmds = cmdPacker.GetPackagedCmds(1000);
                cmdPacker.StartTrimFlow();

                // Resetting the batch and its byte count starts the next batch empty.
                tmpCmds.Clear();
                cmdLength = 0;
                //由于当前的cmds未添加，需要将索引减一
                if (!isAdded)
                {
                    // A command that did not fit was not added, so stepping i back retries it as
                    // the first command of the new batch.
                    i--;
                }

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Refresh: Slot:{FlowRunnerContext.SlotNo} byteCounts:{packCmds.Sum(t => t.Count)}");
                }
                if (logger.IsTraceEnabled)
                {
                    foreach (var cmd in packCmds)
                    {
                        logger.Trace($"Refresh: Slot:{FlowRunnerContext.SlotNo} hexString:{HexHelper.ByteToHexStr(cmd.ToArray(), true)}");
                    }
                }
            }

            // The line cache is cleared only after every batch has been packed; an exception part
            // way through leaves it in place.
            FlowRunnerContext.TrimUpdateCacheManager.InitializeDicTrimBytes();
        }

        /// <summary>
        /// Changes one line's bits for a new state character, based on its compare bits (type).
        /// Allowed moves: drive type "00" takes '0' or '1' (driver bit). Compare type "01" takes
        /// 'H' or 'L' (driver bit 1 or 0), or 'X' (driver and compare-X set). Type "11" takes 'H'
        /// or 'L' (driver bit, compare-X cleared). Other moves throw _50015; types outside these
        /// three throw _50012. On success the rebuilt line is cached for RefreshPatternMemory.
        /// </summary>
        private void UpdateBuffer(string patternName, int line,
                                int updateByteIndex, int channel,
                                    string type, string typeValue, char value, TrimOrder trimInfo)
        {
            bool updateState = true;
            switch (type)
            {
                //00 XX 0 0 ——  00 00 0 0
                case "00":
                    // Only the driver bit changes, so a drive line stays a drive line: '1' turns
                    // "000" into "001".
                    if (value == '0' || value == '1')
                    {
                        UpdateRefreshByteArray(trimInfo.DicPatDriver[line], updateByteIndex, channel, value == '1');
                    }
                    else if (value == 'H' || value == 'L')
                    {
                        updateState = false;
                    }
                    else if (value == 'X')
                    {
                        updateState = false;
                    }
                    else
                    {
                        updateState = false;

                    }
                    break;
                //01 XX 0 1 ——  00 XX 0 1
                case "01":
                    // A compare line cannot become a drive value through this path, so '0' and '1'
                    // are rejected.
                    if (value == '0' || value == '1')
                    {
                        updateState = false;
                    }
                    else if (value == 'H' || value == 'L')
                    {
                        // 'H' sets the driver bit and 'L' clears it, giving "011" or "010" in
                        // FindChannelBit terms.
                        UpdateRefreshByteArray(trimInfo.DicPatDriver[line], updateByteIndex, channel, value == 'H');
                    }
                    else if (value == 'X')
                    {
                        UpdateRefreshByteArray(trimInfo.DicPatDriver[line], updateByteIndex, channel, true);
                        UpdateRefreshByteArray(trimInfo.DicPatCompX[line], updateByteIndex, channel, true);
                    }
                    else
                    {
                        updateState = false;
                    }
                    break;
                //11 XX 1 1 ——  10 XX 1 1
                case "11":
                    // From the X state, 'H' or 'L' clears compare-X and writes the driver bit,
                    // turning "111" into "011" or "010"; requesting 'X' again is rejected here.
                    if (value == '0' || value == '1')
                    {
                        updateState = false;
                    }
                    else if (value == 'H' || value == 'L')
                    {
                        UpdateRefreshByteArray(trimInfo.DicPatDriver[line], updateByteIndex, channel, value == 'H');
                        UpdateRefreshByteArray(trimInfo.DicPatCompX[line], updateByteIndex, channel, false);
                    }
                    else
                    {
                        updateState = false;
                    }
                    break;
                // Type "10" (compare-X without compare, read as 'M') has no case and ends here.
                default:
                    IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50012"
                        , null, patternName, line, type);
                    logger.Error(ex);
                    throw ex;
            }

            // The error reports the line's current state character and the requested one.
            if (!updateState)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50015"
                    , null, patternName, line, FindChannelBit(patternName, line, typeValue), value);
                logger.Error(ex);
                throw ex;
            }
            // The whole line image is rebuilt after the edit and cached by pattern, K7 unit and
            // line; a later edit of the same line replaces it if the cache keys by line.
            byte[] patternLineBytes = GetPatternLineBytes(trimInfo, line);
            FlowRunnerContext.TrimUpdateCacheManager.Add(patternName, trimInfo.K7Type, line, patternLineBytes);
        }

        /// <summary>
        /// Reads the compare-X, compare and driver bits of one channel in one line and returns them
        /// as text. Example: bits 0, 1, 1 give type "01" and typeValue "011".
        /// </summary>
        private (string, string) FindType(TrimOrder trimInfo, int line, int updateByteIndex, int bitPosition)
        {
            int compxv = GetBitValue(trimInfo.DicPatCompX[line], updateByteIndex, bitPosition);
            int compv = GetBitValue(trimInfo.DicPatComp[line], updateByteIndex, bitPosition);
            int driv = GetBitValue(trimInfo.DicPatDriver[line], updateByteIndex, bitPosition);
            string type = $"{compxv}{compv}";
            string typeValue = $"{type}{driv}";
            return (type, typeValue);
        }

        /// <summary>
        /// Maps a three-bit state "compare-X compare driver" to its trim character: 000 = '0', 001
        /// = '1', 010 = 'L', 011 = 'H', 111 = 'X', 100 = 'M'. The other two combinations throw
        /// _50012.
        /// </summary>
        private char FindChannelBit(string pattern, int line, string type)
        {
            switch (type)
            {
                //  =L
                case "000":
                    return '0';
                //  =H
                case "001":
                    return '1';
                //  =D
                case "010":
                    return 'L';
                //  =U
                case "011":
                    return 'H';
                //  =X
                case "111":
                    return 'X';
                //  =M
                case "100":
                    return 'M';
                default:
                    IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50012"
                        , null, pattern, line, type);
                    logger.Error(ex);
                    throw ex;
            }

        }

        /// <summary>
        /// Writes a numeric trim value as drive bits across up to 64 lines of one pin. The binary
        /// digits map onto the lines' cycles (see GetUpdateInfo with a long), and each cycle is
        /// forced to a drive state. Only the in-memory TrimOrder changes; nothing is queued in
        /// TrimUpdateCacheManager here, and storage is updated only in check mode.
        /// </summary>
        public void TrimChangeSingleColumn(string patternName, string pinName, int site, int[] numberLine
          , long trimValue)
        {
            if (numberLine == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50002"
                    , null, patternName);
                logger.Error(ex);
                throw ex;
            }

            // More than 64 lines is rejected, matching the at most 64 binary digits a long can
            // supply.
            if (numberLine.Length == 0 || numberLine.Length > 64)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50003"
                    , null, patternName, numberLine.Length);
                logger.Error(ex);
                throw ex;
            }

            // Negative values throw inside ValidateTrimValue.
            if (!ValidateTrimValue(patternName, trimValue))
            {
                return;
            }

            var updateType = UpdateType.None;
            // An unmapped pin is logged at Debug and skipped, but only after the line-count and
            // value checks have run.
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            var patternInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            if (numberLine.Length > patternInfo.Vector)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50026"
                    , null, patternName, numberLine.Length, patternInfo.Vector);
                logger.Error(ex);
                throw ex;
            }

            //兼容仿真中reporter的pattern行数>vecorr数
            var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .LoadPatternCycleIndexEx(patternName);

            // Lines that share their last cycle collapse to one entry, so fewer bits than lines
            // may be used.
            var cycleList = new HashSet<int>();
            foreach (var number in numberLine)
            {
                var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetCycleFormLine(patternName, number, cycleRecord).Max();

                cycleList.Add(cycle);
            }

            // The bits are matched to cycles in the set's enumeration order; GetUpdateInfo sorts
            // only after that pairing.
            var cycles = cycleList.ToArray();
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, false);
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;

            //根据行信息获取待更新位置
            var listUpdatePatternInfo = GetUpdateInfo(channel, cycles, trimValue);

            // Same channel-to-byte mapping as UpdatePatternCache.
            int updateByteIndex;
            if (channel % 8 == 0)
            {
                updateByteIndex = 8 - (channel / 8);
                channel = 8;
            }
            else
            {
                updateByteIndex = 7 - (channel / 8);
                channel = channel % 8;
            }

            // UpdateType.None clears compare and compare-X on every listed cycle, so compare or X
            // states there become drive states.
            UpdateRamLinesInfo(patternName, channel, updateByteIndex, listUpdatePatternInfo, trimInfo, updateType);
            // In check mode GetRamInfo returned the storage copy, so writing it back keeps storage
            // in step with the edit.
            if (FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
            {
                FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .UpdateTTRTrimInfos(trimInfo, FlowRunnerContext.SlotNo);
            }
        }

        /// <summary>
        /// 修改Pattern，指定Code
        /// </summary>
        public void TrimChangeSingleColumnWithOpCode(string patternName, string signalName, int site, OpCode opCode,
           long trimValue)
        {
            // Wraps the single opcode in a list and delegates, so validation and bit mapping are
            // identical for one or many opcodes.
            TrimChangeSingleColumnWithOpCode(patternName, signalName, site, new List<OpCode> { opCode }, trimValue);
        }

        /// <summary>
        /// 修改Pattern，指定Code
        /// </summary>
        public void TrimChangeSingleColumnWithOpCode(string patternName, string pinName, int site, IList<OpCode> opCode,
           long trimValue)
        {
            // The allowed opcodes are every OpCode member whose name contains "SEND"; any other
            // opcode throws InvalidOperationException before any other check.
            var opCodeVaild = new List<OpCode>();

            foreach (OpCode code in Enum.GetValues(typeof(OpCode)))
            {
                if (code.ToString().Contains("SEND"))
                {
                    opCodeVaild.Add(code);
                }
            }

            // An empty opcode list passes this check and then yields no cycles.
            if (opCode.Any(x => !opCodeVaild.Contains(x)))
            {
                throw new InvalidOperationException("TrimChangeSingleColumnWithOpCode opcode argument not support except Send");
            }

            if (!ValidateTrimValue(patternName, trimValue))
            {
                return;
            }

            var updateType = UpdateType.None;
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, false);
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;
            // Cycles are concatenated per opcode in list order without de-duplication or sorting,
            // and bit i of the trim value, counted from the left of the padded binary, goes to
            // cycles[i].
            var cycles = new List<int>();
            foreach (var code in opCode)
            {
                cycles.AddRange(GetUpdateLinesByOpcode(trimInfo, code));
            }

            // The cycle count is checked against the pattern's vector count only after the cycles
            // are collected.
            var patternInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            if (cycles.Count > patternInfo.Vector)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50026"
                    , null, patternName, cycles.Count, patternInfo.Vector);
                logger.Error(ex);
                throw ex;
            }

            //根据行信息获取待更新位置
            var listUpdatePatternInfo = GetUpdateInfo(channel, cycles.ToArray(), trimValue);

            // Same channel-to-byte mapping as the other trim paths.
            int updateByteIndex;
            if (channel % 8 == 0)
            {
                updateByteIndex = 8 - (channel / 8);
                channel = 8;
            }
            else
            {
                updateByteIndex = 7 - (channel / 8);
                channel = channel % 8;
            }

            // As in TrimChangeSingleColumn, each listed cycle is forced to a drive state, and
            // storage is updated only in check mode.
            UpdateRamLinesInfo(patternName, channel, updateByteIndex, listUpdatePatternInfo, trimInfo, updateType);
            if (FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
            {
                FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .UpdateTTRTrimInfos(trimInfo, FlowRunnerContext.SlotNo);
            }
        }

        /// <summary>
        /// Wraps one opcode in a list and delegates to the list overload.
        /// </summary>
        public List<List<byte>> SendTrimInfoWithOpcode(string patternName, OpCode opCode)
        {
            return SendTrimInfoWithOpcode(patternName, new List<OpCode> { opCode });
        }


        /// <summary>
        /// Sends the current line images of every cycle carrying the given opcodes, for all K7
        /// units at once, and returns the packed commands after StartTrimFlow has run.
        /// </summary>
        public List<List<byte>> SendTrimInfoWithOpcode(string patternName, IList<OpCode> opCode)
        {
            // The cycle list comes from unit U1 alone and is then requested from every unit, so
            // each unit must hold those cycles in DicPatternMsg or GetUpdateLinesBytes throws
            // _10055.
            int k7Count = FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT;
            List<byte[]> cmdLists = new List<byte[]>();
            Dictionary<int, byte[]>[] dicUnion = new Dictionary<int, byte[]>[k7Count];
            //k7齐发，这边的行均在开始部分，哪条k7行数较少，就以这条k7行数为基准，找到基准行后，其余k7如果没有行要求的话，返回null；其余k返回正常值对应的行数据
            List<int> cycleList = new List<int>();
            // Every cycle of each opcode is taken, in OpCodeTuple order; repeats collapse later
            // because GetUpdateLinesBytes keys by line.
            foreach (var code in opCode)
            {
                cycleList.AddRange(GetUpdateLinesByOpcode(GetRamInfo(patternName, K7Type.U1), code));
            }

            for (int k7Index = 0; k7Index < k7Count; k7Index++)
            {
                var trimInfo = GetRamInfo(patternName, (K7Type)k7Index);
                //上传数据内容
                dicUnion[k7Index] = new Dictionary<int, byte[]>();
                GetUpdateLinesBytes(patternName, dicUnion[k7Index], trimInfo, cycleList.ToArray());
            }

            // GetUnionK7Cmd turns the per-unit line maps, indexed by unit number, into one command
            // list for all units.
            var closeListUnion = Hardware.GetUnionK7Cmd(dicUnion);
            cmdLists.AddRange(closeListUnion);
            var tmpCmds = cmdLists.Select(x => x.ToList())
                .ToList();

            // The same fixed CmdPacker arguments as the other paths, with GetPackagedCmds called
            // without a size argument here.
            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 255, 238, tmpCmds);


            var packCmds = cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();

            // The debug line lists, sorted and de-duplicated, every cycle GetCycleFormLine returns
            // for each collected number, together with the packed byte total.
            if (logger.IsDebugEnabled)
            {
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .LoadPatternCycleIndexEx(patternName);

                var tmpList = new HashSet<int>();
                foreach (var number in cycleList)
                {
                    //可能多个行在一个Line上
                    var cycles = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                        .GetCycleFormLine(patternName, number, cycleRecord);
                    foreach (var cycle in cycles)
                    {
                        tmpList.Add(cycle);
                    }
                }
                var cycles2 = tmpList.OrderBy(x => x).ToArray();
                var byteCounts = packCmds.Sum(t => t.Count);
                var linesStr = string.Join(",", cycles2);
                logger.Debug(
                    $"SendTrimInfo: Slot:{FlowRunnerContext.Communicator.SlotNo} patternName:{patternName} lines:{linesStr} byteCounts:{byteCounts}");
            }
            return packCmds;
        }


        /// <summary>
        /// 刷新Pattern
        /// </summary>
        public List<List<byte>> SendTrimInfo(string patternName, int[] numberLine)
        {
            // Source lines map to their highest cycle each; lines sharing a last cycle collapse to
            // one entry.
            var recordTime = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.LoadPatternCycleIndexEx(patternName);
            var cycleList = new HashSet<int>();
            foreach (var number in numberLine)
            {
                var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetCycleFormLine(patternName, number, recordTime).Max();

                cycleList.Add(cycle);
            }


            var cycles = cycleList.ToArray();
            if (cycles == null)
            {
                throw new ArgumentNullException("pattern: " + patternName + " SendTrimInfo cycles is null");
            }
            if (cycles.Length == 0)
            {
                throw new ArgumentNullException("pattern: " + patternName + " SendTrimInfo cycles Count=0");
            }

            // From here the flow matches SendTrimInfoWithOpcode: line images per K7 unit,
            // combined, packed and started.
            int k7Count = FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT;
            List<byte[]> cmdLists = new List<byte[]>();
            Dictionary<int, byte[]>[] dicUnion = new Dictionary<int, byte[]>[k7Count];

            //k7齐发，这边的行均在开始部分，哪条k7行数较少，就以这条k7行数为基准，找到基准行后，其余k7如果没有行要求的话，返回null；其余k返回正常值对应的行数据
            for (int k7Index = 0; k7Index < k7Count; k7Index++)
            {
                var trimInfo = GetRamInfo(patternName, (K7Type)k7Index);
                //上传数据内容
                dicUnion[k7Index] = new Dictionary<int, byte[]>();
                GetUpdateLinesBytes(patternName, dicUnion[k7Index], trimInfo, cycles);

            }

            // Each unit's map holds the same cycle keys, since every unit was asked for the same
            // cycles.
            var closeListUnion = Hardware.GetUnionK7Cmd(dicUnion);
            cmdLists.AddRange(closeListUnion);
            var tmpCmds = cmdLists.Select(x => x.ToList())
                .ToList();

            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 255, 238, tmpCmds);


            var packCmds = cmdPacker.GetPackagedCmds();
            cmdPacker.StartTrimFlow();

            if (logger.IsDebugEnabled)
            {
                var byteCounts = packCmds.Sum(t => t.Count);
                var linesStr = string.Join(",", cycles);
                logger.Debug(
                    $"SendTrimInfo: Slot:{FlowRunnerContext.Communicator.SlotNo} patternName:{patternName} lines:{linesStr} byteCounts:{byteCounts}");
            }
            return packCmds;

        }

        /// <summary>
        /// Throws _50004 for a negative trim value and returns true otherwise.
        /// </summary>
        private bool ValidateTrimValue(string patternName, long trimValue)
        {
            if (trimValue < 0 || trimValue > long.MaxValue)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50004"
                    , null, patternName, trimValue, Int64.MaxValue);
                logger.Error(ex);
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Returns the cycles recorded with this opcode, in OpCodeTuple order and including
        /// repeats.
        /// </summary>
        private List<int> GetUpdateLinesByOpcode(TrimOrder trimInfo, OpCode opCode)
        {
            return trimInfo.OpCodeTuple.Where(x => x.Item2 == opCode).Select(x => x.Item1).ToList();
        }

        #endregion

        #region UpdateV2

        /// <summary>
        /// Queues a trim register write covering every cycle of one opcode for one pin. The cycles
        /// must form one ascending run with a step of 1; the first cycle and the run length then
        /// feed UpdateBase. Example: cycles 10, 11, 12 give start 10 and deep 3; cycles 10, 12
        /// throw _50007.
        /// </summary>
        public List<List<byte>> Update(string patternName, string pinName, int site, OpCode opCode,
         char[] trimValue)
        {
            // A missing pin mapping returns null, not an empty list.
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return null;
            }

            var cycles = new List<int>();
            // isTTR true keeps the raw channel number from the channel map; TrimRegister receives
            // it unchanged.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, true);

            foreach (var pair in updateInfo.Item1.OpCodeTuple)
            {
                var cycle = pair.Item1;
                var code = pair.Item2;
                if (code.Equals(opCode))
                {
                    cycles.Add(cycle);
                }
            }

            if (cycles.Count == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50010"
                    , null, patternName, opCode);
                logger.Error(ex);
                throw ex;
            }


            //要求行为连续的，先支持比较简单的，需要确保行列表内为连续的行
            var checkContinue = new Func<List<int>, bool>(numbers =>
            {
                for (int i = 0; i < numbers.Count - 1; i++)
                {
                    if (numbers[i] + 1 != numbers[i + 1])
                    {
                        return false;
                    }
                }
                return true;
            });

            // The check is order sensitive: cycles listed as 11, 10 also fail, since the test
            // requires each cycle to equal the previous one plus 1.
            if (!checkContinue(cycles))
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50007"
                 , null, patternName, opCode);
                logger.Error(ex);
                throw ex;
            }


            //拿出第一个来操作，发送时会连续的
            var startLine = cycles.First();
            //等于cycles的数量
            var deep = cycles.Count;

            // The opcode's TrimOrder and raw channel are handed on, so UpdateBase does not resolve
            // them again.
            return UpdateBase(patternName, pinName, site, startLine, deep, trimValue, updateInfo);
        }

        /// <summary>
        /// Same as the opcode overload, except that startLine is a source line converted to its
        /// highest cycle and deep comes from the caller, with no check that the following cycles
        /// exist.
        /// </summary>
        public List<List<byte>> Update(string patternName, string pinName, int site, int startLine, int deep, char[] trimValue)
        {
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return null;
            }

            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, true);

            var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .LoadPatternCycleIndexEx(patternName);

            var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .GetCycleFormLine(patternName, startLine, cycleRecord).Max();

            var startCycle = cycle;

            return UpdateBase(patternName, pinName, site, startCycle, deep, trimValue, updateInfo);
        }

        /// <summary>
        /// Validates a run of deep binary trim bits starting at startCycle, builds TrimRegister
        /// packets for the page that holds that cycle, queues each packet in TrimUpdateCacheManager
        /// and returns them. Only '0' and '1' are accepted; in check mode the same bits are also
        /// applied to the stored TrimOrder through ReplayCheckTrim.
        /// </summary>
        private List<List<byte>> UpdateBase(string patternName, string pinName, int site, int startCycle, int deep, char[] trimValue, (TrimOrder, int) updateInfo)
        {
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;
            var patternInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            // deep is capped by the pattern's vector count before the other checks.
            if (deep > patternInfo.Vector)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50026"
                    , null, patternName, deep, patternInfo.Vector);
                logger.Error(ex);
                throw ex;
            }

            //检查通道的指令数量超过上限
            if (!trimInfo.DicPatDriver.ContainsKey(startCycle))
            {
                // The error reports the source line for the cycle rather than the cycle number.
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .LoadPatternCycleIndexEx(patternName);

                var line = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetErrorLineFormCycle(patternName, startCycle, cycleRecord);
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50006"
                    , null, patternName, line);
                logger.Error(ex);
                throw ex;
            }

            // Length must be 1 to Constants.MAX_RAM_LINES and, below, equal deep; a null array is
            // reported with length 0.
            if (trimValue == null || trimValue.Length == 0 || trimValue.Length > Constants.MAX_RAM_LINES)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50029"
                 , null, patternName, trimValue == null ? 0 : trimValue.Length, Constants.MAX_RAM_LINES);
                logger.Error(ex);
                throw ex;
            }
            if (trimValue.Length != deep)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50009"
                    , null, patternName, deep, trimValue.Length);
                logger.Error(ex);
                throw ex;
            }
            // Compare characters are rejected here with _50011; UpdateCompareBase is the path that
            // takes H, L and X.
            if (!Array.TrueForAll(trimValue, bit => bit == '0' || bit == '1'))
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50011"
                    , null, patternName);
                logger.Error(ex);
                throw ex;
            }

            //最左边
            var reversedTrimValue = (char[])trimValue.Clone();
            // The register takes the bits in reverse order: trimValue "1100" is passed as "0011",
            // so the bit for the last cycle comes first. The caller's array is untouched because a
            // clone is reversed.
            Array.Reverse(reversedTrimValue);
            // DicPatCycle must contain startCycle; unlike DicPatDriver it is not checked first, so
            // a missing entry throws KeyNotFoundException.
            int pageAddress = trimInfo.DicPatCycle[startCycle];
            // The channel is narrowed to ushort, keeping its low 16 bits.
            var packageBytes = new TrimRegister((ushort)channel, pageAddress, deep, reversedTrimValue)
                .GetBytes();

            // Each packet is queued separately; Refresh packs everything queued so far.
            packageBytes.ForEach(x =>
            {
                FlowRunnerContext.TrimUpdateCacheManager.Add(x);
            });

            //Check
            if (FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
            {
                // ReplayCheckTrim gets the original, unreversed trimValue and the source line of
                // startCycle, so it walks the same bits in line order.
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .LoadPatternCycleIndexEx(patternName);

                var errorLine = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetErrorLineFormCycle(patternName, startCycle, cycleRecord);

                // Check mode replays the same bits through TrimChangeSingleColumn on deep
                // consecutive source lines, so the stored copy matches what was sent.
                ReplayCheckTrim(patternName, pinName, site, errorLine, deep, trimValue);
            }

            //打印日志
            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    $"Update: Slot:{FlowRunnerContext.SlotNo} patternName:{patternName} startCycle:{startCycle} byteCounts:{packageBytes.Sum(t => t.Count)}");
            }
            if (logger.IsTraceEnabled)
            {
                foreach (var cmd in packageBytes)
                {
                    logger.Trace($"Update: Slot:{FlowRunnerContext.SlotNo} patternName:{patternName} hexString:{HexHelper.ByteToHexStr(cmd.ToArray(), true)}");
                }
            }

            return packageBytes;
        }

        /// <summary>
        /// Packs every command queued by UpdateBase with CmdPacker, clears that queue, and returns
        /// the packed list; with nothing queued it returns the empty list it got from the cache
        /// manager.
        /// </summary>
        public List<List<byte>> Refresh()
        {
            var cmds = FlowRunnerContext.TrimUpdateCacheManager.Get();
            if (cmds.Count == 0)
            {
                logger.Debug("Refresh: Slot:{0} No change found, skip the update.", FlowRunnerContext.SlotNo);
                return cmds;
            }

            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 255, 238, cmds);

            var packCmds = cmdPacker.GetPackagedCmds();
            // The queue is cleared right after packing, so a second Refresh without new updates
            // returns an empty list.
            FlowRunnerContext.TrimUpdateCacheManager.InitializeTrimBytes();

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Refresh: Slot:{FlowRunnerContext.SlotNo} byteCounts:{packCmds.Sum(t => t.Count)}");
            }
            if (logger.IsTraceEnabled)
            {
                foreach (var cmd in packCmds)
                {
                    logger.Trace($"Refresh: Slot:{FlowRunnerContext.SlotNo}  hexString:{HexHelper.ByteToHexStr(cmd.ToArray(), true)}");
                }
            }

            return packCmds;
        }

        #endregion

        #region GetInfo

        /// <summary>
        /// Resolves a channel-map number to its K7 unit and that unit's TrimOrder for the pattern.
        /// The second value is the channel within the unit (1 to 64) when isTTR is false, and the
        /// unchanged input channel when it is true.
        /// </summary>
        private (TrimOrder, int) GetUpdateInfo(string patternName, int channel, bool isTTR)
        {
            (K7Type, int) channelInfo = GetChannelCallBack(channel);
            var k7Type = channelInfo.Item1;
            var trimInfo = GetRamInfo(patternName, k7Type);
            var nodeChannel = isTTR ? channel : channelInfo.Item2;

            return (trimInfo, nodeChannel);
        }

        /// <summary>
        /// Tests the ranges of U1, U2 and U3 in order; any channel outside all three is treated as
        /// U4 without a range check.
        /// </summary>
        private (K7Type, int) GetChannelCallBack(int channel)
        {
            var k7Type = new K7Type();
            if (K7ChannelRange.U1.IsInRange(channel))
            {
                k7Type = K7Type.U1;
                channel = GetChannel(channel, K7ChannelRange.U1.Max);
            }
            else if (K7ChannelRange.U2.IsInRange(channel))
            {
                k7Type = K7Type.U2;
                channel = GetChannel(channel, K7ChannelRange.U2.Max);
            }
            else if (K7ChannelRange.U3.IsInRange(channel))
            {
                k7Type = K7Type.U3;
                channel = GetChannel(channel, K7ChannelRange.U3.Max);
            }
            else
            {
                k7Type = K7Type.U4;
                channel = GetChannel(channel, K7ChannelRange.U4.Max);
            }
            return (k7Type, channel);
        }

        /// <summary>
        /// Maps a channel to 1 to 64 within its unit: the unit's top channel becomes 64, and any
        /// other channel becomes channel % 64. Example: channel 70 gives 6, and channel 128 gives
        /// 64 when it is its range's Max.
        /// </summary>
        private int GetChannel(int channel, int maxChannel)
        {
            return channel == maxChannel ? 64 : (channel % 64);
        }
        #endregion



        #region UpdateCompareV2
        /// <summary>
        /// Queues a compare-state write for every cycle of one opcode on one pin; the cycles must
        /// be one ascending run with a step of 1, as in the opcode Update overload. Validation and
        /// queuing happen in UpdateCompareBase, and RefreshCompare later packs the queue.
        /// </summary>
        public void UpdateCompare(string patternName, string pinName, int site, OpCode opCode,
            char[] trimValue)
        {
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            var cycles = new List<int>();
            // The raw channel is kept (isTTR true) because TrimCompareRegister takes it directly.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, true);

            foreach (var pair in updateInfo.Item1.OpCodeTuple)
            {
                var cycle = pair.Item1;
                var code = pair.Item2;
                if (code.Equals(opCode))
                {
                    cycles.Add(cycle);
                }
            }

            if (cycles.Count == 0)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50010"
                    , null, patternName, opCode);
                logger.Error(ex);
                throw ex;
            }

            //要求行为连续的，先支持比较简单的，需要确保行列表内为连续的行
            var checkContinue = new Func<List<int>, bool>(numbers =>
            {
                for (int i = 0; i < numbers.Count - 1; i++)
                {
                    if (numbers[i] + 1 != numbers[i + 1])
                    {
                        return false;
                    }
                }
                return true;
            });

            // Any gap or descending step fails, e.g. 5, 6, 8 throws _50007.
            if (!checkContinue(cycles))
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50007"
                    , null, patternName, opCode);
                logger.Error(ex);
                throw ex;
            }


            //拿出第一个来操作，发送时会连续的
            var startLine = cycles.First();
            //等于cycles的数量
            var deep = cycles.Count;

            UpdateCompareBase(patternName, pinName, site, startLine, deep, trimValue, updateInfo);

        }

        /// <summary>
        /// Converts the source start line to its highest cycle and queues deep compare states from
        /// there; deep is taken as given.
        /// </summary>
        public void UpdateCompare(string patternName, string pinName, int site, int startLine, int deep, char[] trimValue)
        {
            ChannelInfo channelInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(site, pinName, false);
            if (channelInfo == null)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50005"
                    , null, patternName, pinName, site);
                logger.Debug(ex);
                return;
            }

            // Resolves the TrimOrder and raw channel before the cycle lookup, so an unmapped unit
            // fails before storage is read.
            var updateInfo = GetUpdateInfo(patternName, channelInfo.No, true);

            var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .LoadPatternCycleIndexEx(patternName);

            var cycle = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                .GetCycleFormLine(patternName, startLine, cycleRecord).Max();

            var startCycle = cycle;

            UpdateCompareBase(patternName, pinName, site, startCycle, deep, trimValue, updateInfo);

        }

        /// <summary>
        /// Replays deep bits from errorLine on through TrimChangeSingleColumn, which takes at most
        /// 64 lines and parses them as a non-negative long: chunks of at most 63 lines. A compare
        /// state gives its drive bit.
        /// </summary>
        private void ReplayCheckTrim(string patternName, string pinName, int site, int errorLine, int deep, char[] trimValue)
        {
            // Chunks start at 0, 63, 126 and so on. Example: deep 130 gives chunks of 63, 63 and 4
            // lines starting at errorLine, errorLine + 63 and errorLine + 126.
            for (int start = 0; start < deep; start += 63)
            {
                int count = Math.Min(63, deep - start);
                var numberLines = new List<int>();
                for (int i = errorLine + start; i < errorLine + start + count; i++)
                {
                    numberLines.Add(i);
                }

                // Compare characters become drive bits before parsing: "HLX" turns into "101",
                // which is 5. TrimChangeSingleColumn pads back to the chunk length, so
                // trimValue[start] lands on line errorLine + start.
                var trim = Convert.ToInt64(new string(trimValue, start, count).Replace('H', '1').Replace('L', '0').Replace('X', '1'), 2);

                // The call goes through the command factory's TrimCommand, not this instance, and
                // it forces each replayed line to a drive state in the stored TrimOrder.
                FlowRunnerContext.Pattern.CommandFactory.TrimCommand
                    .TrimChangeSingleColumn(patternName, pinName, site, numberLines.ToArray(), trim);
            }
        }

        /// <summary>
        /// Mirrors UpdateBase for compare states: the same deep, start-cycle and length checks,
        /// then characters from 01HLX, packets from TrimCompareRegister in the original order,
        /// queued in the separate compare queue that RefreshCompare drains.
        /// </summary>
        private void UpdateCompareBase(string patternName, string pinName, int site, int startCycle, int deep, char[] trimValue, (TrimOrder, int) updateInfo)
        {
            var trimInfo = updateInfo.Item1;
            int channel = updateInfo.Item2;
            var patternInfo = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            if (deep > patternInfo.Vector)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50026"
                    , null, patternName, deep, patternInfo.Vector);
                logger.Error(ex);
                throw ex;
            }

            //检查通道的指令数量超过上限
            if (!trimInfo.DicPatDriver.ContainsKey(startCycle))
            {
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .LoadPatternCycleIndexEx(patternName);

                var line = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetErrorLineFormCycle(patternName, startCycle, cycleRecord);
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50006"
                    , null, patternName, line);
                logger.Error(ex);
                throw ex;
            }

            if (trimValue == null || trimValue.Length == 0 || trimValue.Length > Constants.MAX_RAM_LINES)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50029"
                 , null, patternName, trimValue == null ? 0 : trimValue.Length, Constants.MAX_RAM_LINES);
                logger.Error(ex);
                throw ex;
            }
            if (trimValue.Length != deep)
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50009"
                    , null, patternName, deep, trimValue.Length);
                logger.Error(ex);
                throw ex;
            }
            // Each character is tested separately, and _50014 reports the whole value as one
            // string.
            if (!Array.TrueForAll(trimValue, bit => Regex.IsMatch(bit.ToString(), "^[01HLX]$")))
            {
                IxvotorException ex = new IxvotorException(Level.Error, Module.Pattern, "_50014"
                    , null, patternName, new string(trimValue));
                logger.Error(ex);
                throw ex;
            }

            // trimValue is passed unreversed here, unlike the TrimRegister path.
            int pageAddress = trimInfo.DicPatCycle[startCycle];
            var packageBytes = new TrimCompareRegister((ushort)channel, pageAddress, deep, trimValue)
                .GetBytes();

            // Compare packets go to their own queue, kept apart from the TrimRegister packets that
            // Refresh drains.
            FlowRunnerContext.TrimUpdateCacheManager.AddRangeCompareBytes(packageBytes);

            //Check
            if (FlowRunnerContext.FlowContext.PatternContext.IsCheckTrimUpdate)
            {
                var cycleRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .LoadPatternCycleIndexEx(patternName);

                var errorLine = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService
                    .GetErrorLineFormCycle(patternName, startCycle, cycleRecord);

                // Check mode replays the drive bit of each state: H and X drive 1, L drives 0.
                ReplayCheckTrim(patternName, pinName, site, errorLine, deep, trimValue);
            }

            //打印日志
            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    $"Update: Slot:{FlowRunnerContext.SlotNo} patternName:{patternName} startCycle:{startCycle} byteCounts:{packageBytes.Count}");
            }
            if (logger.IsTraceEnabled)
            {
                packageBytes.ForEach(x =>
                {
                    logger.Trace($"Update: Slot:{FlowRunnerContext.SlotNo} patternName:{patternName} hexString:{HexHelper.ByteToHexStr(x.ToArray(), true)}");
                });
            }
        }

        /// <summary>
        /// Drains the compare queue in batches whose byte total stays below 37000, adds a fixed
        /// three-byte command to the final batch, packs each batch through ProcessPackCmds and then
        /// clears the queue.
        /// </summary>
        public void RefreshCompare()
        {
            var trimCompareCmds = FlowRunnerContext.TrimUpdateCacheManager.GetCompareBytes();
            if (trimCompareCmds.Count == 0)
            {
                logger.Debug("FlushVectorData: Slot:{0} No change found, skip the update.", FlowRunnerContext.SlotNo);
                return;
            }


            // Example: sizes 30000, 10000 and 5000 flush [30000] when 10000 would reach 40000,
            // then retry 10000, add 5000 and flush [10000, 5000, trailer].
            int cmdLength = 0;
            List<List<byte>> tmpCmds = new List<List<byte>>();
            for (int i = 0; i < trimCompareCmds.Count; i++)
            {
                List<byte> cmds = trimCompareCmds[i];
                // A command that fits is added; one that does not fit flushes the current batch
                // and is retried through i-- without being added.
                if (cmdLength + cmds.Count < 37000)
                {
                    tmpCmds.Add(cmds);
                    cmdLength += cmds.Count;

                    // The trailer is added only after the last queued command has been placed, so
                    // it ends the final batch.
                    if (i == trimCompareCmds.Count - 1)
                    {
                        // The three fixed bytes are sent as their own command after the last
                        // compare packet.
                        tmpCmds.Add(new List<byte>() { 14, 60, 2 });
                        ProcessPackCmdsAndReset(tmpCmds, ref cmdLength);
                    }
                }
                else
                {
                    // The current batch is flushed first, and the counter step back makes the loop
                    // retry the same command against the empty batch.
                    ProcessPackCmdsAndReset(tmpCmds, ref cmdLength);
                    i--;
                }
            }

            // The compare queue is cleared only after the loop finishes.
            FlowRunnerContext.TrimUpdateCacheManager.InitializeTrimCompareBytes();
        }

        /// <summary>
        /// Packs one batch and then empties it and resets the caller's byte count through ref; an
        /// empty batch returns with both left unchanged.
        /// </summary>
        private void ProcessPackCmdsAndReset(List<List<byte>> packCmds, ref int cmdLength)
        {
            if (packCmds.Count == 0)
            {
                return;
            }

            ProcessPackCmds(packCmds);
            packCmds.Clear();
            cmdLength = 0;

        }
        /// <summary>
        /// Packs the batch with CmdPacker using the same 255 and 238 arguments as the other paths,
        /// then logs the packed byte total at Debug and each packet's hex at Trace.
        /// </summary>
        private void ProcessPackCmds(List<List<byte>> packCmds)
        {
            if (packCmds.Count == 0)
            {
                return;
            }
            CmdPacker cmdPacker = new CmdPacker(FlowRunnerContext, 255, 238, packCmds);
            var cmds = cmdPacker.GetPackagedCmds();

            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    $"Refresh: Slot:{FlowRunnerContext.SlotNo} byteCounts:{cmds.Sum(t => t.Count)}");
            }
            if (logger.IsTraceEnabled)
            {
                foreach (var cmd in cmds)
                {
                    logger.Trace($"Refresh: Slot:{FlowRunnerContext.SlotNo} hexString:{HexHelper.ByteToHexStr(cmd.ToArray(), true)}");
                }
            }
        }



        #endregion
    }
}
