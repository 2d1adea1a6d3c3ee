/*
 * Reads the slot's result memories from the test hardware and turns the raw bytes into per-channel
 * and per-site results: captured bit strings and numbers, digital capture tables, frequency
 * measurements, and pass/fail verdicts with optional error lines. Each hardware read sends
 * commands built by the shared ReadMemoryRegister through FlowRunnerContext.Communicator. Capture
 * and error reads parse 12-byte records holding a 32-bit cycle and a 64-bit bit mask, and each
 * mask bit maps to one channel of the 64-channel block picked by GetReadMemoryFlagIndex.
 * Channel-to-site lookups go through the context's ChannelMapProvider, and capture metadata comes
 * from the per-slot DicCaptureInfo of the pattern context. Error-memory results are adjusted for
 * stop-on-fail, then handed to the judger and, when enabled, posted to the STDF datalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Command.ReadMemory;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Driver.System;
using Ixvotor.Core.Primitives.Utils;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Ixvotor.Core.Primitives.Service.Pattern.Read
{
    /// <summary>
    /// Keeps no results between calls: the only instance state is the context and the register
    /// builder. Methods that take a recvBytes or test byte array skip the hardware read and parse
    /// the given bytes instead.
    /// </summary>
    public class ReadCommand : IReadCommand
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Size in bytes of one memory record. After the record's byte order is reversed, bytes 8
        /// to 11 hold the 32-bit cycle and bytes 0 to 7 the 64-bit bit mask, so byte counts read
        /// from hardware must be an exact multiple of this.
        /// </summary>
        private const int RecvSingleMessageLength = 12;

        /// <summary>
        /// Number of leading bytes dropped from each frequency-read response before the payload
        /// goes to ReadBackDataCalculator; the capture and error-log reads drop the same two bytes
        /// with a literal.
        /// </summary>
        private const int readFreqenceRemoveIndex = 2;

        /// <summary>
        /// Inclusive upper bound for the frequency offset, enforced by CheckFrequencyOffsetRange.
        /// </summary>
        private const int FREQUENCY_OFFSET_HIGH_LIMIT = 268435455;

        /// <summary>
        /// Inclusive lower bound for the frequency offset.
        /// </summary>
        private const int FREQUENCY_OFFSET_LOW_LIMIT = 0;

        /// <summary>
        /// Fram框架环境变量
        /// </summary>
        private IFlowRunnerContext FlowRunnerContext { get; set; }

        /// <summary>
        /// Command builder for every memory read in this class; created once in the constructor
        /// from the configured pattern version and exposed through GetReadMemoryRegister.
        /// </summary>
        private ReadMemoryRegisterBase ReadMemoryRegister { get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context"></param>
        public ReadCommand(IFlowRunnerContext context)
        {
            // The context is the only source of slot number, configuration, channel map,
            // communicator, judger and datalog for every method here.
            FlowRunnerContext = context;

            // The pattern version is read only at construction for the register builder, so a
            // later change of version does not change which commands it builds, while
            // SendMemoryBytes and ReadFrequencyValue look at the version again on each call.
            ReadMemoryRegister = new ReadMemoryRegister(context.FlowConfiguration.PatternVersion);
        }

        /// <summary>
        /// 捕捉比特
        /// </summary>
        /// <param name="patternName">patter名</param>
        /// <param name="signalName">信号名</param>
        /// <param name="capType">读数据类型:N 普通捕捉;F 余度中的首次采集事件;S 余度中的第二次采集事件</param>
        /// <param name="recvBytes">测试用的接收字节流，为空时从下位机读取</param>
        public List<CaptureResult> CatchBitValue(string patternName, string signalName, string capType, byte[] recvBytes = null)
        {
            // Resolves the signal to its channel numbers and to the range of 64-channel blocks
            // they span; with no mapping, channels come back null and the range is 0 to 0.
            int startInd = StartIndex(patternName, out var endIndex, out var listChannel, new[] { signalName });

            // An unmapped signal is only logged at Debug level and the caller gets null, not an
            // exception.
            if (listChannel == null || listChannel.Count == 0)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Pattern, "_10040", null,
                    FlowRunnerContext.ChannelMapProvider.SlotInfo.No, patternName, signalName);
                logger.Debug(te);
                return null;
            }

            List<CaptureResult> listResult = new List<CaptureResult>();
            // Visits every block from the first channel's block to the last channel's. Block index
            // i is passed both as ReadMemoryFlag i and as K7Type i - 1, so i = 2 reads the second
            // memory and keeps channels 65 to 128. When recvBytes is given, the same bytes are
            // parsed for every block.
            for (int i = startInd; i <= endIndex; i++)
            {
                // Each block read yields a fresh map of channel to cycle to '0' or '1' for the
                // requested capture type; a missing capture entry, zero depth or wrong byte count
                // throws from here.
                Dictionary<int, Dictionary<long, char>> dicChannelValue = GetDicChannelValue(patternName, (K7Type)(i - 1), (ReadMemoryFlag)i, listChannel, capType, recvBytes);

                // Expands each channel's bit map into one CaptureResult per unmarked site that
                // uses the channel.
                List<CaptureResult> listCaptureResult = GetChannelValueDo(dicChannelValue);

                listResult.AddRange(listCaptureResult);
            }

            // Orders the merged results of all blocks by site number; List.Sort is not stable, so
            // results of the same site may change their relative order.
            listResult.Sort((capture1, capture2) =>
            {
                return capture1.Site - capture2.Site;
            });

            return listResult;
        }

        /// <summary>
        /// Catch的数值
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="capType"></param>
        /// <param name="recvBytes"></param>
        /// <returns></returns>
        public int[] CatchNumberMethod(string patternName, string signalName, string capType, byte[] recvBytes = null)
        {
            // Same channel and block lookup as CatchBitValue.
            int startInd = StartIndex(patternName, out var endIndex, out var listChannel, new[] { signalName });

            // An unmapped signal is logged at Debug and the default of int[], null, is returned.
            if (listChannel == null || listChannel.Count == 0)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Pattern, "_50005", null,
                        patternName, signalName, -1);
                logger.Debug(te);
                return default;
            }

            Dictionary<int, int> dicChannelCatchNumber = new Dictionary<int, int>();

            for (int i = startInd; i <= endIndex; i++)
            {
                // Gets, per site, the captured bits of this block packed into one integer.
                Dictionary<int, int> value = HandleRecvBytes(patternName, (K7Type)(i - 1), (ReadMemoryFlag)i, listChannel, capType, recvBytes);

                foreach (var item in value)
                {
                    // A site already filled by an earlier block keeps its first value; later
                    // blocks cannot overwrite it.
                    if (!dicChannelCatchNumber.ContainsKey(item.Key))
                        dicChannelCatchNumber.Add(item.Key, item.Value);
                }
            }

            // Orders by site number so the returned array's positions follow ascending site
            // numbers; the site numbers themselves are dropped, so a site with no captured channel
            // simply has no entry.
            dicChannelCatchNumber = dicChannelCatchNumber.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            return dicChannelCatchNumber.Values.ToArray();
        }

        /// <summary>
        /// 通过signalName获取CatchValue
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalName"></param>
        /// <param name="capType"></param>
        /// <returns></returns>
        public List<SiteInfo> CatchSiteValueByPinName(string patternName, string signalName, string capType)
        {
            // Same channel and block lookup as CatchBitValue, for a single signal.
            int startInd = StartIndex(patternName, out var endIndex, out var listChannel, new[] { signalName });

            if (listChannel == null || listChannel.Count == 0)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Pattern, "_50005", null, patternName, signalName, -1);
                logger.Debug(te);
                return default;
            }

            Dictionary<int, int> dicChannelCatchNumber = new Dictionary<int, int>();

            for (int i = startInd; i <= endIndex; i++)
            {
                // Always reads the hardware: unlike CatchNumberMethod there is no test byte
                // stream.
                Dictionary<int, int> value = HandleRecvBytes(patternName, (K7Type)(i - 1), (ReadMemoryFlag)i, listChannel, capType, null);

                foreach (var item in value)
                {
                    if (!dicChannelCatchNumber.ContainsKey(item.Key))
                        dicChannelCatchNumber.Add(item.Key, item.Value);
                }
            }

            // Sorting by site number fixes the order in which results are written below.
            dicChannelCatchNumber = dicChannelCatchNumber.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            // The provider's full site list is fetched before results are written and is what the
            // caller receives.
            List<SiteInfo> siteInfos = FlowRunnerContext.ChannelMapProvider.GetAllSiteInfos(false);
            List<ChannelInfo> channelInfos = siteInfos.SelectMany(t => t.Channels).ToList();

            foreach (var item in dicChannelCatchNumber)
            {
                // Finds the channel that carries this signal on the site; a site with a value but
                // no such channel is treated as a mapping error, logged and thrown.
                var channel = FlowRunnerContext.ChannelMapProvider.GetChannelInfo(item.Key, signalName, false);

                if (channel is null)
                {
                    IxvotorException te = new IxvotorException(
                        Level.Error, Module.Pattern, "_50005", null, patternName, signalName, item.Key);

                    logger.Error(te);
                    throw te;
                }

                // Stores the packed capture integer as the channel's double result, e.g. bits
                // "101" become 5.0.
                channel.SetResult(Convert.ToDouble(item.Value));
            }

            return siteInfos;
        }

        /// <summary>
        /// Returns the block index of the first mapped channel and, through endIndex, that of the
        /// last; callers loop from one to the other, so the loop reads nothing when the first
        /// channel lies in a later block than the last. With no mapping it returns 0 with endIndex
        /// 0 and null channelNos, which triggers the callers' early return.
        /// </summary>
        private int StartIndex(string patternName, out int endIndex, out List<int> channelNos, params string[] pinNames)
        {
            var channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames); //全映射信号获取

            if (channelInfos == null || channelInfos.Count == 0)
            {
                endIndex = 0;
                channelNos = null;
                return 0;
            }

            int startChannel = channelInfos[0].No;
            int endChannel = channelInfos[channelInfos.Count - 1].No;

            //K7计算序号
            int startInd = GetReadMemoryFlagIndex(startChannel);
            endIndex = GetReadMemoryFlagIndex(endChannel);

            channelNos = channelInfos.Select(t => t.No).ToList();

            return startInd;
        }

        /// <summary>
        /// Combines the bit read of one block with packing those bits into one integer per site.
        /// </summary>
        private Dictionary<int, int> HandleRecvBytes(string patternName, K7Type k7Type, ReadMemoryFlag readMemoryFlag, List<int> listChannel, string capType, byte[] recvBytes)
        {
            //获取捕获信息
            Dictionary<int, Dictionary<long, char>> dicChannelValue = GetDicChannelValue(patternName, k7Type, readMemoryFlag, listChannel, capType, recvBytes); //IO/DUT映射计算CatchNumber并返回结果

            return GetChannelValue(dicChannelValue);
        }

        /// <summary>
        /// 通过patternName,K7Type,memoryFlag获取通道上+-对应比特值
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, Dictionary<long, char>> GetDicChannelValue(string patternName, K7Type k7Type, ReadMemoryFlag readMemoryFlag, List<int> listChannel, string capType, byte[] recvBytes)
        {
            // Slot numbers are 1-based, while DicCaptureInfo is indexed from 0, so slot 1 uses
            // entry 0.
            int slotId = FlowRunnerContext.SlotNo;

            Dictionary<string, CaptureInfo> dicCapInfoTemp = FlowRunnerContext.FlowContext.PatternContext.DicCaptureInfo[slotId - 1];

            // Capture info is keyed by pattern, block type and slot; pattern P with K7Type U2 on
            // slot 3 gives the key "P_K7U2_3".
            string patternK7Slot = $"{patternName}_K7{k7Type}_{slotId}";

            // Channels outside this block's 64-channel window are dropped, so each block's map
            // holds only its own channels.
            List<int> k7Channels = GetK7Channel(patternName, listChannel, k7Type);

            if (!dicCapInfoTemp.ContainsKey(patternK7Slot))
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10045", null, patternName, slotId);
            }

            CaptureInfo capTemInfo = dicCapInfoTemp[patternK7Slot];

            // GrabDeep is the number of 12-byte records to read for this block and also fixes the
            // expected byte count.
            int endAddr = capTemInfo.GrabDeep;

            if (capTemInfo.GrabDeep == 0)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10043", null, slotId, patternName);
            }

            if (!capTemInfo.DicCapInfo.ContainsKey(capType))
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10044", null, slotId, patternName, capType);
            }

            // Seeds every channel with '0' for each cycle listed for capType, so only these cycles
            // can later turn to '1' and cycles never hit stay '0'.
            Dictionary<int, Dictionary<long, char>> dicChannelValue = GetCycleBit(capTemInfo, k7Channels, capType);

            // With test bytes the hardware is not touched and the given array is parsed as is.
            var listBytes = recvBytes == null ? SendMemoryBytes(endAddr, readMemoryFlag) : recvBytes.ToList();

            // A depth of 10 requires exactly 120 bytes; any other count throws, reporting depth
            // and received length.
            if (listBytes.Count != endAddr * RecvSingleMessageLength)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10042", null, slotId, patternName, endAddr, listBytes.Count);
            }

            List<List<byte>> listMemoryBytes = BisectionList(listBytes, RecvSingleMessageLength);

            for (int memoryId = 0; memoryId < listMemoryBytes.Count; memoryId++)
            {
                // Reversing moves the data field to bytes 0 to 7 and the cycle to bytes 8 to 11 in
                // reverse byte order, which BitConverter on a little-endian machine reads as the
                // big-endian values the hardware sent.
                listMemoryBytes[memoryId].Reverse();

                uint cycle = BitConverter.ToUInt32(listMemoryBytes[memoryId].ToArray(), 8);

                long data = BitConverter.ToInt64(listMemoryBytes[memoryId].ToArray(), 0);

                // An all-zero record marks the end of valid data; any records after it are not
                // parsed.
                if (cycle == 0 && data == 0)
                {
                    break;
                }

                // Sets '1' at this cycle for each channel whose bit is set in the record.
                GetErrorCycle(cycle, data, dicChannelValue, readMemoryFlag);
            }

            return dicChannelValue;
        }

        /// <summary>
        /// 发送料到下位机
        /// </summary>
        /// <param name="endAddr">Memory地址</param>
        /// <returns></returns>
        private List<byte> SendMemoryBytes(int endAddr, ReadMemoryFlag readMemoryFlag)
        {
            // Memory addresses start at 1 unless the version 2 layout applies.
            ushort startAddr = 1;

            List<byte> listBytes = new List<byte>();

            if (FlowRunnerContext.FlowConfiguration.PatternVersion == PatternVersion.V2)
            {
                // Version 2 memory starts at address 66, so the end address shifts by 65: a depth
                // of 10 reads 66 to 75 instead of 1 to 10.
                startAddr = 66;
                endAddr = endAddr + startAddr - 1;
            }

            // The register builder may split the range into several commands; their responses are
            // concatenated in command order.
            List<byte[]> listSendBytes = ReadMemoryRegister.GetReadMemoryLogCmds(readMemoryFlag, ReadMemoryType.DCUndCapture, startAddr, (ushort)endAddr);

            for (int i = 0; i < listSendBytes.Count; i++)
            {
                byte[] recvBytesTemp = FlowRunnerContext.Communicator.Send(listSendBytes[i]);

                // The first two bytes of each response are not record data and are dropped, so
                // only payload bytes count toward the caller's length check.
                listBytes.AddRange(recvBytesTemp.Skip(2));
            }

            return listBytes;
        }

        /// <summary>
        /// 通过CatchInfo后续复制
        /// </summary>
        /// <param name="dicChannelValue"></param>
        /// <returns></returns>
        private Dictionary<int, int> GetChannelValue(Dictionary<int, Dictionary<long, char>> dicChannelValue)
        {
            // Result keys are site numbers, not channel numbers.
            Dictionary<int, int> dicChannelCatchNumber = new Dictionary<int, int>();

            foreach (var channelValue in dicChannelValue)
            {
                int channelNo = channelValue.Key;

                // A channel may serve several sites; each unmarked site receives the channel's
                // value.
                foreach (SiteInfo channelInfo in FlowRunnerContext.ChannelMapProvider.GetSiteInfos(channelNo, AllSignalType.ALL))
                {
                    if (channelInfo == null || channelInfo.IsMarked) continue;

                    // Joins the channel's cycle characters in dictionary enumeration order, the
                    // order GetCycleBit inserted them, and parses them as binary: cycles
                    // '1','0','1' give "101" = 5. A value needing more than 32 bits makes
                    // Convert.ToInt32 throw an OverflowException, and a 32-digit string starting
                    // with '1' becomes negative.
                    int catchNumber = Convert.ToInt32(new string(channelValue.Value.Values.ToArray()), 2);

                    // When several channels of one site appear, the first channel processed
                    // decides the site's value.
                    if (!dicChannelCatchNumber.ContainsKey(channelInfo.No))
                    {
                        dicChannelCatchNumber.Add(channelInfo.No, catchNumber);
                    }
                }
            }
            return dicChannelCatchNumber;
        }

        /// <summary>
        /// 通过CatchInfo往TstChannel.catch属性复制
        /// </summary>
        /// <param name="dicChannelValue"></param>
        private List<CaptureResult> GetChannelValueDo(Dictionary<int, Dictionary<long, char>> dicChannelValue)
        {
            List<CaptureResult> siteCatcheResults = new List<CaptureResult>();

            foreach (var channelValue in dicChannelValue)
            {
                int channelNo = channelValue.Key;

                // A channel mapped to several sites yields one CaptureResult per unmarked site,
                // each built from the same cycle-to-bit map.
                foreach (SiteInfo channelInfo in FlowRunnerContext.ChannelMapProvider.GetSiteInfos(channelNo, AllSignalType.ALL))
                {
                    if (channelInfo == null || channelInfo.IsMarked)
                        continue;
                    siteCatcheResults.Add(new CaptureResult(channelInfo.No, channelValue.Value));
                }
            }
            return siteCatcheResults;
        }

        /// <summary>
        /// 初始化扫描出的数据
        /// </summary>
        /// <param name="capTemInfo"></param>
        /// <param name="listChannel"></param>
        /// <param name="capType"></param>
        /// <returns></returns>
        private Dictionary<int, Dictionary<long, char>> GetCycleBit(CaptureInfo capTemInfo, List<int> listChannel, string capType)
        {
            // Builds channel to cycle to '0' for every listed channel; duplicate channel numbers
            // or duplicate cycles are merged rather than rejected.
            Dictionary<int, Dictionary<long, char>> dicChannelValue = new Dictionary<int, Dictionary<long, char>>();

            for (int i = 0; i < listChannel.Count; i++)
            {
                if (!dicChannelValue.ContainsKey(listChannel[i]))
                {
                    dicChannelValue.Add(listChannel[i], new Dictionary<long, char>());
                }

                // Indexes DicCapInfo directly, so the caller must already have checked that
                // capType exists.
                foreach (long cycle in capTemInfo.DicCapInfo[capType])
                {
                    if (!dicChannelValue[listChannel[i]].ContainsKey(cycle))
                    {
                        dicChannelValue[listChannel[i]].Add(cycle, '0');
                    }
                }
            }

            return dicChannelValue;
        }

        /// <summary>
        /// Keeps the channels of one block: with K7Type value v the window is 64v + 1 to 64v + 64,
        /// e.g. value 1 keeps 65 to 128. Any type other than U1 to U4 throws, naming the pattern
        /// and type.
        /// </summary>
        private List<int> GetK7Channel(string patternName, List<int> listChannel, K7Type k7Type)
        {
            int lowBound, upBound;

            switch (k7Type)
            {
                case K7Type.U1:
                case K7Type.U2:
                case K7Type.U3:
                case K7Type.U4:
                    lowBound = 64 * ((int)k7Type);
                    upBound = lowBound + 64;
                    // The lower bound is exclusive and the upper inclusive, matching 1-based
                    // channel numbers.
                    return listChannel.Where(x => x > lowBound && x <= upBound).ToList();
                default:
                    throw new IxvotorException(Level.Error, Module.Driver, "_10030", null, patternName, k7Type);
            }
        }

        /// <summary>
        /// Marks captured bits of one record. The data is written as 64 binary digits, most
        /// significant first, and digit i maps to channel flag * 64 - i, so with flag 2 the top bit
        /// is channel 128 and the lowest bit channel 65. A negative data value already yields 64
        /// digits, so its top bit maps the same way.
        /// </summary>
        private void GetErrorCycle(uint cycle, long data, Dictionary<int, Dictionary<long, char>> dicChannelValue, ReadMemoryFlag readMemoryFlag)
        {
            var chars = Convert.ToString(data, 2).PadLeft(64, '0').ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '1')
                {
                    int containsChannel = (int)readMemoryFlag * 64 - i;
                    // Only channels and cycles seeded by GetCycleBit are updated; bits for other
                    // channels, or at cycles not in the capture list, are ignored.
                    if (dicChannelValue.ContainsKey(containsChannel) && dicChannelValue[containsChannel].ContainsKey(cycle))
                    {
                        dicChannelValue[containsChannel][cycle] = '1';
                    }
                }
            }
        }

        /// <summary>
        /// Gives callers the same register builder this instance uses for its reads.
        /// </summary>
        public ReadMemoryRegisterBase GetReadMemoryRegister()
        {
            return ReadMemoryRegister;
        }

        /// <summary>
        /// Returns one block's error-cycle count from the error-memory summary. k7Index is
        /// zero-based here, so 0 reads the first 12-byte record, while ReadErrorMemoryDo numbers
        /// blocks from 1.
        /// </summary>
        public uint GetErrorCycleCount(int k7Index)
        {
            int recvSingleMessageLength = RecvSingleMessageLength;

            // The summary response is used as received; no header bytes are skipped, unlike the
            // capture reads.
            var listBytes = GetReadErrorBytes()
                .Skip(k7Index * recvSingleMessageLength)
                .Take(recvSingleMessageLength)
                .ToList();

            // After reversal the cycle count sits at bytes 8 to 11, as in the capture records.
            listBytes.Reverse();

            return BitConverter.ToUInt32(listBytes.ToArray(), 8);
        }

        /// <summary>
        /// Returns the error-memory summary with one 12-byte record per block in block order;
        /// without test bytes it sends the register's first command and returns the full response.
        /// </summary>
        private List<byte> GetReadErrorBytes(List<byte> testBytes = null)
        {
            if (testBytes == null)
            {
                var readErrorMemoryRegisterCmd = ReadMemoryRegister.GetFirstCmd();

                return FlowRunnerContext.Communicator.Send(readErrorMemoryRegisterCmd).ToList();
            }

            // With test bytes the list is doubled twice, so one 12-byte record becomes four
            // identical records, one for each of blocks 1 to 4; the list passed in is itself
            // extended.
            testBytes.AddRange(testBytes.ToList());
            testBytes.AddRange(testBytes.ToList());

            return testBytes;
        }

        /// <summary>
        /// ErrorData读取
        /// </summary>
        private Result ReadErrorMemoryDo(string patternName,
            List<ChannelInfo> tempChannels,
            int grabErrorCount = 1, bool isUpdateSiteResult = true,
            byte[] testFirstMemBytes = default(byte[]),
            byte[] testErrorMemBytes = default(byte[]),
            bool readLinesFlag = true,
            BinningInfo binningInfo = null)
        {
            uint errorCycleCount = 0;

            // Builds the pass/fail result for the given channels from the error-memory summary.
            // The block range runs from the first channel's block to the last channel's, so the
            // loop reads nothing when the first channel lies in a later block than the last; an
            // empty channel list throws on indexing.
            int maxChannel = tempChannels[0].No;
            int minChannel = tempChannels[tempChannels.Count - 1].No;

            int maxU = GetReadMemoryFlagIndex(maxChannel);
            int minU = GetReadMemoryFlagIndex(minChannel);

            // Every site with a listed channel; sites not found failing below are reported as
            // passing.
            int[] allExpectFailSite = tempChannels.OrderBy(t => t.SiteNo).Select(t => t.SiteNo).Distinct().ToArray();//期待失败的Site集合

            HashSet<int> hashFailSites = new HashSet<int>();//错误的site哈希集合

            HashSet<int> hashFailChannels = new HashSet<int>();//错误的通道哈希集合

            List<ReadErrorMsg> listReadErrorMemory = new List<ReadErrorMsg>();

            // Records the error-cycle count of every visited block, zero included.
            Dictionary<ReadMemoryFlag, uint> dicK7FailCount = new Dictionary<ReadMemoryFlag, uint>();

            // One summary read covers all blocks; test bytes, when given, replace it.
            var pinRecvBytes = GetReadErrorBytes(testFirstMemBytes?.ToList());

            for (int i = maxU; i <= minU; i++)
            {
                // Block i, counted from 1, owns bytes (i - 1) * 12 to (i - 1) * 12 + 11 of the
                // summary, e.g. block 3 uses bytes 24 to 35.
                var listBytes = pinRecvBytes.Skip((i - 1) * RecvSingleMessageLength).Take(RecvSingleMessageLength).ToList();

                // Keeps the data bytes 4 to 11 in their received order for the per-bit site
                // lookup, taken before the list is reversed.
                byte[] listCRC = GetDataBytes(listBytes);

                listBytes.Reverse();//字节序转置

                uint errorCycle = BitConverter.ToUInt32(listBytes.ToArray(), 8);

                errorCycleCount += errorCycle;

                ulong data = BitConverter.ToUInt64(listBytes.ToArray(), 0);//得到字节流

                // Stored even when the block has no error, so every visited block appears in the
                // result's per-block counts.
                dicK7FailCount[(ReadMemoryFlag)i] = errorCycle;

                if (errorCycle == 0 && data == 0)      //如果等于0标识没有错误  不用捕捉了
                {
                    continue;
                }

                // A nonzero cycle count with an empty bit mask gives no channel detail, so every
                // site and every listed channel on this block is counted as failing and a warning
                // is logged.
                if (errorCycle != 0 && data == 0)
                {
                    int[] channelAllSite = this.GetK7AllSites(tempChannels, (ReadMemoryFlag)i);

                    AddHashFailSite(hashFailSites, channelAllSite);

                    tempChannels.Where(t => GetReadMemoryFlagIndex(t.No) == i).ToList().ForEach(t => hashFailChannels.Add(t.No));

                    logger.Warn($"ReadErrorMemory DriverData Invalid : pattern:{patternName} K7:U{i} errorCycleCount:{errorCycle} errorData:0");

                    continue;
                }

                // Otherwise each set bit names a failing channel: its unmarked sites are returned
                // and the channel number goes into hashFailChannels.
                int[] failSite = GetFailSites(listCRC, (ReadMemoryFlag)i, hashFailChannels);

                //Verilog计算的Fail失败的Site
                AddHashFailSite(hashFailSites, failSite);

                // Error lines are read only when more than one error is requested; with the
                // default of 1 the result carries no error messages and nothing is posted to STDF.
                if (grabErrorCount != 1)
                {
                    // Reads log addresses 1 to grabErrorCount of this block.
                    var tempReadErrMemory = ReadErrorLog(patternName, tempChannels, (ReadMemoryFlag)i, grabErrorCount, testErrorMemBytes, 1, readLinesFlag);

                    listReadErrorMemory.AddRange(tempReadErrMemory);
                }
            }

            bool passFlag = true;

            //PassSite
            var passSites = allExpectFailSite.Except(hashFailSites).ToArray();

            // The pattern passes only when no site failed in any visited block.
            if (hashFailSites.Count != 0)
            {
                passFlag = false;
            }

            //FailSite
            List<int> failSites = hashFailSites.ToList();
            // Failing sites are reported in ascending order.
            failSites.Sort();

            // The pattern must be loaded in the storage service; otherwise this throws after the
            // hardware has already been read.
            PatternRecordLoad patternRecord = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(patternName)
                ?? throw new IxvotorException(Level.Error, Module.Driver, "_10131", null, patternName);

            // Channel results and failing pins per site follow the fail bitmap of each block.
            var channelsResults = tempChannels.Select(t => t.No).Distinct().ToDictionary(no => no, no => !hashFailChannels.Contains(no));
            // Groups the names of failing channels by site, each name once, so a site with no
            // failing channel has no entry.
            var failPins = tempChannels.Where(t => hashFailChannels.Contains(t.No)).GroupBy(t => t.SiteNo).ToDictionary(g => g.Key, g => g.Select(t => t.Name).Distinct().ToList());

            // Bundles the verdict, site lists, error messages, per-block counts and per-channel
            // results into one result for the judger and the caller.
            Result readPatternResult = new Result(patternRecord, binningInfo, passFlag, passSites, failSites.ToArray(), listReadErrorMemory, dicK7FailCount, channelsResults, failPins);

            // The stop-on-fail adjustment runs before the judger update so the judger receives the
            // adjusted site lists.
            StopOnFailEnableResult(readPatternResult);

            //Call Judge utility to set the future flow
            UpdateSiteResult(readPatternResult, isUpdateSiteResult);

            // Post to STDF if has Read error line enable
            PostToSTDF(patternName, listReadErrorMemory, binningInfo);

            return readPatternResult;
        }

        /// <summary>
        /// When isUpdateSiteResult is false, neither the judger nor the relay stop-on-fail step
        /// runs and the result is only returned.
        /// </summary>
        private void UpdateSiteResult(Result result, bool isUpdateSiteResult)
        {
            if (isUpdateSiteResult)
            {
                // The judger gets failing and passing sites first; the relay command factory's
                // stop-on-fail step runs after that update.
                FlowRunnerContext.Judger.UpdateSiteState(result.FailSites, result.PassSites);

                //处理截停测试
                FlowRunnerContext.Relay.CommandFactory.ExeStopOnFailByRelay();
            }
        }

        /// <summary>
        /// 检查该pattern的结果是否会影响StopOnFail
        /// </summary>
        /// <param name="readPatternResult"></param>
        private void StopOnFailEnableResult(Result readPatternResult)
        {
            // Sites the judger already holds as failing.
            int[] failSite = FlowRunnerContext.Judger.GetFailSite();
            bool needUpdate = failSite != null;

            // Acts only when stop-on-fail is enabled and the judger returned a site list.
            if (FlowRunnerContext.FlowConfiguration.StopOnFail & needUpdate)
            {
                // With no passing sites there is nothing to move.
                if (readPatternResult.PassSites.Length != 0)
                {
                    List<int> failSites = readPatternResult.FailSites?.ToList();
                    List<int> passSites = readPatternResult.PassSites?.ToList();

                    // Moves each site that already failed from pass to fail, so a site failed
                    // earlier stays failed: judger fail {2}, pass {1,2}, fail {3} become pass {1},
                    // fail {3,2}; the appended sites are not re-sorted.
                    foreach (var site in failSite)
                    {
                        if (passSites.Contains(site))
                        {
                            passSites.Remove(site);
                            failSites.Add(site);
                        }
                    }

                    readPatternResult.FailSites = failSites?.ToArray();
                    readPatternResult.PassSites = passSites?.ToArray();
                }
            }
        }

        /// <summary>
        /// When read-error-line datalogging is on, posts one functional test record per failing
        /// channel and site; the message list is empty unless error lines were read.
        /// </summary>
        private void PostToSTDF(string patternName, List<ReadErrorMsg> listReadErrorMemory, BinningInfo originBinningInfo)
        {
            if (!FlowRunnerContext.FlowContext.AppSettings.DatalogReadErrorLine) return;

            // Handles each site that has at least one error message.
            foreach (int site in listReadErrorMemory.Select(t => t.ChannelInfo.SiteNo).Distinct())
            {
                List<ChannelInfo> listSiteErrorMsgChnInfos = listReadErrorMemory.Where(t => t.ChannelInfo.SiteNo == site).Select(t => t.ChannelInfo).ToList();

                // Distinct channels that failed on this site.
                List<int> channels = listSiteErrorMsgChnInfos.Select(t => t.No).Distinct().ToList();

                if (channels.Count > 0)
                {
                    // Test and suite names take the form "REL-" + test item name + "-" + pattern;
                    // a missing test item leaves an empty middle part, e.g. "REL--P". Test number
                    // and order start at 66535, and the fail soft and hard bins at 0xFFFF.
                    BinningInfo binningInfo = new BinningInfo
                    {
                        Type = BinningType.Functional,
                        TestName = "REL-" + FlowRunnerContext.TestItemInfo?.Name + "-" + patternName,
                        TestSuite = "REL-" + FlowRunnerContext.TestItemInfo?.Name + "-" + patternName,
                        TestNo = 66535,
                        Order = 66535,
                        TestTxtJoinSeparator = FlowRunnerContext.FlowContext.AppSettings.DatalogTestNameSeparator ?? "-",
                        SignalGroup = new DummySignalGroupInfo(listSiteErrorMsgChnInfos.Select(t => (SignalInfo)t).ToList()),
                        FailSoftBin = new SoftBinMapInfo() { Name = "ReadErrorLine", Number = 0xFFFF, HardBin = new HardBinInfo { Number = 0xFFFF } },
                    };
                    binningInfo.BuildTestNoMap();

                    // Name of the first error message's channel on this site; when only one
                    // channel failed and the pattern name does not already end with it, it is
                    // appended to the test name, so "REL-T-P" becomes "REL-T-P_A" for channel name
                    // A.
                    var orignalSighalName = listSiteErrorMsgChnInfos.First().Name;
                    //如果SiteofChannel有且只有一个的情况下patternName中末尾不含有chanelName则只一个已知的合理的理由，将chnanellName组合入testName
                    if (channels.Count == 1 && !patternName.EndsWith(orignalSighalName))
                        binningInfo.TestName = binningInfo.TestName + "_" + orignalSighalName;

                    // With original binning, the test number becomes 66535 plus its number and the
                    // order its order plus its signal count, e.g. test 1000 with order 5 and 3
                    // signals gives 67535 and 8.
                    if (originBinningInfo != null)
                    {
                        binningInfo.TestNo += originBinningInfo.TestNo;
                        binningInfo.Order = ((uint)(originBinningInfo.Order + originBinningInfo.Signals.Count));
                    }

                    // 复用原始测项的Softbin
                    if (originBinningInfo?.FailSoftBin != null)
                        binningInfo.FailSoftBin.UpdateFrom(originBinningInfo.FailSoftBin);

                    // Each failing channel of the site gets its own record.
                    foreach (var channel in channels)
                    {
                        // Any message of the channel supplies its channel info, since all share
                        // the same number.
                        var channelInfo = listSiteErrorMsgChnInfos.First(t => t.No == channel);

                        // 拼出错误行的hash码作为本次PostRaw需要的"IM_MEASURES" ，因为本次post 以下部分为不变量 patternName、errorline
                        var errorlines = listReadErrorMemory.Where(t => t.ChannelInfo.SiteNo == site && t.ChannelInfo.No == channel).Select(t => t.Errorline);
                        // Hashes this channel's error lines joined by commas, so the same lines in
                        // the same order give the same value in the datalog.
                        string errorlineHash = CalcMD5Hash(string.Join(",", errorlines));

                        ((IDatalogSTDF)FlowRunnerContext.Datalog).PostFTR(channelInfo, binningInfo, patternName, true, errorlineHash);
                    }
                }
            }
        }

        /// <summary>
        /// 用MD5值，满足hash函数的冲突率低、抗碰撞等特性
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string CalcMD5Hash(string text)
        {
            // Returns the 16-byte MD5 of the UTF-8 text as 32 lowercase hex characters.
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(text));

                StringBuilder sb = new StringBuilder();

                // 将字节数组转换为十六进制字符串
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" writes each byte as exactly two digits, e.g. 0x0A becomes "0a".
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Adds every site to the set; repeated sites collapse into one entry.
        /// </summary>
        private void AddHashFailSite(HashSet<int> hashFailSites, int[] failSites)
        {
            for (int j = 0; j < failSites.Length; j++)
            {
                int failSite = failSites[j];
                hashFailSites.Add(failSite);
            }
        }

        /// <summary>
        /// Maps a channel number to its memory block 1 to 4 by testing the K7ChannelRange ranges in
        /// order U1 to U4; the first matching range wins, and a channel in none of them throws,
        /// reporting the configured PPMU channel maximum.
        /// </summary>
        private int GetReadMemoryFlagIndex(int channel)
        {
            int ret;
            int maxChannel = FlowRunnerContext.FlowConfiguration.PpmuChannelRange.Max;

            if (K7ChannelRange.U1.IsInRange(channel))
            {
                ret = 1;
            }
            else if (K7ChannelRange.U2.IsInRange(channel))
            {
                ret = 2;
            }
            else if (K7ChannelRange.U3.IsInRange(channel))
            {
                ret = 3;
            }
            else if (K7ChannelRange.U4.IsInRange(channel))
            {
                ret = 4;
            }
            else
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10041", null, channel, maxChannel);
            }

            return ret;
        }

        /// <summary>
        /// Splits the bytes into consecutive chunks of the given length; a remainder becomes a
        /// shorter last chunk, e.g. 26 bytes in 12s give 12, 12 and 2. The capture and log readers
        /// check for an exact multiple first.
        /// </summary>
        private List<List<byte>> BisectionList(List<byte> listByte, int length)
        {
            List<List<byte>> ret = new List<List<byte>>();

            List<byte> temp = new List<byte>();

            for (int i = 0; i < listByte.Count; i++)
            {
                temp.Add(listByte[i]);

                if ((i + 1) % length == 0 || i == listByte.Count - 1)
                {
                    ret.Add(temp);

                    temp = new List<byte>();
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends the clear-capture command. A CRC error is logged as a warning and swallowed; any
        /// other exception from the communicator propagates.
        /// </summary>
        public void ClearCaptureMemory()
        {
            try
            {
                byte[] command = ReadMemoryRegister.GetClearCapCmd();

                FlowRunnerContext.Communicator.Send(command);
            }
            catch (CrcErrorException e)
            {
                IxvotorException te = new IxvotorException(Level.Warn, Module.Driver, "_50027", e);
                logger.Warn(te);
            }
        }

        public DigCapResult DigCap(string patternName, byte[] recvBytes = null)
        {
            //1.获得相应pattern的引脚信息，获得每个引脚对应的通道列表
            var patternRecordRead = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecordCompile(patternName);
            // The compiled pattern's pin names decide which channels are captured; a pattern with
            // none throws.
            string[] signalNames = patternRecordRead.PinNames.ToArray();

            if (signalNames.Length == 0)
            {
                throw new IxvotorException(Level.Error, Module.Pattern, "_50020", null, FlowRunnerContext.SlotNo, patternName);
            }

            List<ChannelInfo> channelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signalNames); //全映射信号获取

            // No mapped channel: logged at Debug and null returned instead of a result.
            if (channelInfos == null || channelInfos.Count == 0)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Pattern, "_10040", null,
                    FlowRunnerContext.ChannelMapProvider.SlotInfo.No, patternName, string.Join(",", signalNames));
                logger.Debug(te);
                return default;
            }

            //2.获取捕捉范围内的K7信息
            int startInd = GetStartIndex(channelInfos, out var endIndex);

            // Stays null until the first block initializes it; every later block writes into the
            // same table.
            Dictionary<int, Dictionary<string, Dictionary<long, char>>> dicCapValue = null;

            // Reads each block between the first and last channel's blocks; with test bytes the
            // same array is parsed for every block.
            for (int i = startInd; i <= endIndex; i++)
            {
                int slotId = FlowRunnerContext.SlotNo;
                K7Type k7Type = (K7Type)(i - 1);
                // Same key form as the bit capture, e.g. "P_K7U2_3" for block type U2 on slot 3.
                string patternK7Slot = $"{patternName}_K7{k7Type}_{slotId}";

                Dictionary<string, CaptureInfo> dicCapInfoTemp = FlowRunnerContext.FlowContext.PatternContext.DicCaptureInfo[slotId - 1];

                if (!dicCapInfoTemp.ContainsKey(patternK7Slot))
                {
                    throw new IxvotorException(Level.Error, Module.Driver, "_10045", null, patternName, slotId);
                }

                CaptureInfo capTemInfo = dicCapInfoTemp[patternK7Slot];

                // The table is built from the first block's capture info only, with every channel
                // and every capture type; later blocks only set bits in it, so cycles missing from
                // the first block's lists are never recorded.
                if (i == startInd)
                    dicCapValue = InitializeCaptureData(capTemInfo, channelInfos);

                //3.获取相应开始结束K7芯片导出的数据，除了余度信息全部存放到dicCapValue对象中
                GetChannelValue(capTemInfo, i, dicCapValue, recvBytes);
            }

            // Capture memory is cleared only after all blocks were read; an exception before this
            // point leaves it uncleared.
            ClearCaptureMemory();

            //4.返回捕捉结果
            return new DigCapResult(FlowRunnerContext, patternName, dicCapValue);
        }

        /// <summary>
        /// Captures a sub-range of a pattern stored under a derived child name. Empty labels
        /// default to "__FIRST__" and "__LAST__", the start must be one of the record's start
        /// labels and the end one of its normal labels, and pattern P with labels A and B is read
        /// as "P_Child_A_B".
        /// </summary>
        public DigCapResult DigCap(string patternName, string startLabel, string endLabel, byte[] recvBytes = null)
        {
            PatternRecordLoad record = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(patternName);
            if (String.IsNullOrWhiteSpace(startLabel))
                startLabel = "__FIRST__";
            if (string.IsNullOrWhiteSpace(endLabel))
                endLabel = "__LAST__";
            if (!record.StartLabels.Contains(startLabel))
                throw new Exception($"未找到子pattern 开始label:{startLabel}");
            if (!record.NormalLabels.Contains(endLabel))
                throw new Exception($"未找到子pattern 结束label:{endLabel}");
            string savedPatternName = $"{record.PatternName}_Child_{startLabel}_{endLabel}";
            return DigCap(savedPatternName, recvBytes);
        }

        /// <summary>
        /// Reads one block's capture memory into the shared table; memoryIndex is both the block
        /// number for the read command and the multiplier that maps bits to channels.
        /// </summary>
        private void GetChannelValue(CaptureInfo captureInfo, int memoryIndex, Dictionary<int, Dictionary<string, Dictionary<long, char>>> dicCapValue, byte[] recvBytes = null)
        {
            int endAddr = captureInfo.GrabDeep;

            if (captureInfo.GrabDeep == 0)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10043", null, 
                                            FlowRunnerContext.SlotNo, captureInfo.PatternName);
            }

            // Test bytes replace the hardware read; otherwise the version-dependent address range
            // of SendMemoryBytes applies.
            var listBytes = recvBytes == null ? SendMemoryBytes(endAddr, (ReadMemoryFlag)memoryIndex) : recvBytes.ToList();

            // Each record is 12 bytes, so the byte count must equal depth times 12 or the read
            // throws.
            if (listBytes.Count != endAddr * RecvSingleMessageLength)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10042", null,
                                            FlowRunnerContext.SlotNo, captureInfo.PatternName, endAddr, listBytes.Count);
            }

            List<List<byte>> listMemoryBytes = BisectionList(listBytes, RecvSingleMessageLength);

            for (int memoryIndexTmp = 0; memoryIndexTmp < listMemoryBytes.Count; memoryIndexTmp++)
            {
                // Reversal moves the cycle to bytes 8 to 11 and the data to bytes 0 to 7 for
                // BitConverter.
                listMemoryBytes[memoryIndexTmp].Reverse();

                uint cycle = BitConverter.ToUInt32(listMemoryBytes[memoryIndexTmp].ToArray(), 8);
                long data = BitConverter.ToInt64(listMemoryBytes[memoryIndexTmp].ToArray(), 0);

                // The first all-zero record ends the block's data.
                if (cycle == 0 && data == 0)
                {
                    break;
                }

                SetCapValue(cycle, data, memoryIndex, dicCapValue);
            }
        }

        /// <summary>
        /// Sets '1' at this cycle in every capture-type map of the channel that lists the cycle, so
        /// one set bit can mark several capture types.
        /// </summary>
        private void SetCapValue(uint cycle, long data, int memoryIndex, Dictionary<int, Dictionary<string, Dictionary<long, char>>> dicCapValue)
        {
            var chars = Convert.ToString(data, 2).PadLeft(64, '0').ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '1')
                {
                    // Same bit-to-channel rule as the bit capture: with memoryIndex 1, the top bit
                    // is channel 64 and the lowest bit channel 1.
                    int containsChannel = memoryIndex * 64 - i;
                    if (dicCapValue.ContainsKey(containsChannel))
                    {
                        foreach (var item in dicCapValue[containsChannel])
                        {
                            if (item.Value.ContainsKey(cycle))
                                dicCapValue[containsChannel][item.Key][cycle] = '1';
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds channel to capture type to cycle to '0' for every channel, with capture-type keys
        /// upper-cased; two channels with the same number, or two types equal after upper-casing,
        /// make Add throw.
        /// </summary>
        private Dictionary<int, Dictionary<string, Dictionary<long, char>>> InitializeCaptureData(CaptureInfo captureInfo, List<ChannelInfo> channelInfos)
        {
            var dicCapValue = new Dictionary<int, Dictionary<string, Dictionary<long, char>>>();
            foreach (var channelInfo in channelInfos)
            {
                Dictionary<string, Dictionary<long, char>> captureCycles = new Dictionary<string, Dictionary<long, char>>();

                foreach (var item in captureInfo.DicCapInfo)
                {
                    Dictionary<long, char> captureCycle = item.Value.ToDictionary(capValue => capValue, capValue => '0');//初始化Cup Fup 为0

                    captureCycles.Add(item.Key.ToUpper(), captureCycle);//加入 捕捉容器
                }

                dicCapValue.Add(channelInfo.No, captureCycles);//转换为{Key,[CaptureCup:CaptureValue]}
            }
            return dicCapValue;
        }

        /// <summary>
        /// 获取通道所在K7
        /// </summary>
        /// <param name="channelInfos"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        private int GetStartIndex(List<ChannelInfo> channelInfos, out int endIndex)
        {
            // Block of the first and of the last channel, as in StartIndex; the list must not be
            // empty.
            int startChannel = channelInfos[0].No;
            int endChannel = channelInfos[channelInfos.Count - 1].No;

            //K7计算序号
            int startInd = GetReadMemoryFlagIndex(startChannel);

            endIndex = GetReadMemoryFlagIndex(endChannel);

            return startInd;
        }

        /// <summary>
        /// Measures frequency for global channel numbers: they are first turned into this slot's
        /// local numbers, and channels belonging to other slots are dropped.
        /// </summary>
        public List<ChannelInfo> MeasureFrequencyByChannel(int[] channelArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            // With a per-slot maximum of 256 on slot 2, channel 300 becomes 44 and channel 100 is
            // dropped.
            channelArray = GetPpmuSlotChannelK7Use(channelArray, FlowRunnerContext.SlotNo);

            var listChnInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(channelArray);

            var listChannelInfo = ReadFrequencyValue(listChnInfo, frequencyOffset, t, frequencyRange);

            return listChannelInfo;
        }

        /// <summary>
        /// Signal names are resolved by the channel map directly, with no slot conversion.
        /// </summary>
        public List<ChannelInfo> MeasureFrequencyBySignal(string[] pinNameArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            var listChnInfo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNameArray);

            var listChannelInfo = ReadFrequencyValue(listChnInfo, frequencyOffset, t, frequencyRange);

            return listChannelInfo;
        }

        /// <summary>
        /// Measures and judges: resets the judger's measured pins, rejects channels beyond this
        /// slot, then judges the results under testNo or, when no channel was measured, requests
        /// the system's slot-resource step.
        /// </summary>
        public void MeasureFrequencyByChannel(int[] channels, uint frequencyOffset, double t, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            FlowRunnerContext.Judger.InitMeasurePin();

            CheckIOChannels(channels);

            var channelInfos = MeasureFrequencyByChannel(channels, frequencyOffset, t, frequencyRange);

            StartSlotResourceMultiples(channelInfos, true, () =>
            {
                ((IJudger)FlowRunnerContext.Judger).JudgeMeasure(channelInfos, testNo);
            });
        }

        /// <summary>
        /// Signal-name form of the judged measurement; no channel range check is made.
        /// </summary>
        public void MeasureFrequencyBySignal(string[] pinNameArray, uint frequencyOffset, double t, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            FlowRunnerContext.Judger.InitMeasurePin();

            var channelInfos = MeasureFrequencyBySignal(pinNameArray, frequencyOffset, t, frequencyRange);

            StartSlotResourceMultiples(channelInfos, true, () =>
            {
                ((IJudger)FlowRunnerContext.Judger).JudgeMeasure(channelInfos, testNo);
            });
        }

        /// <summary>
        /// Judging is optional here; the return value is the provider's full site list, not only
        /// the measured channels.
        /// </summary>
        public List<SiteInfo> MeasureFrequency(string[] pinNames, uint frequencyOffset, double t, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            FlowRunnerContext.Judger.InitMeasurePin();

            var channelInfos = MeasureFrequencyBySignal(pinNames, frequencyOffset, t, frequencyRange);

            // When judge is false the callback runs but does nothing, and with no channels no
            // slot-resource step is requested.
            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                if (judge)
                    ((IJudger)FlowRunnerContext.Judger).JudgeMeasure(channelInfos, testNo);
            });

            return FlowRunnerContext.ChannelMapProvider.GetAllSiteInfos(false);
        }

        /// <summary>
        /// Channel-number form of MeasureFrequency; the range check runs before the numbers are
        /// turned into slot-local ones.
        /// </summary>
        public List<SiteInfo> MeasureFrequency(int[] channelArray, uint frequencyOffset, double t, bool judge, uint testNo, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            FlowRunnerContext.Judger.InitMeasurePin();

            CheckIOChannels(channelArray);

            var channelInfos = MeasureFrequencyByChannel(channelArray, frequencyOffset, t, frequencyRange);

            StartSlotResourceMultiples(channelInfos, judge, () =>
            {
                if (judge)
                    ((IJudger)FlowRunnerContext.Judger).JudgeMeasure(channelInfos, testNo);
            });

            return FlowRunnerContext.ChannelMapProvider.GetAllSiteInfos(false);
        }

        /// <summary>
        /// Rejects offsets above FREQUENCY_OFFSET_HIGH_LIMIT with an ArgumentException naming the
        /// allowed range.
        /// </summary>
        private void CheckFrequencyOffsetRange(uint frequencyOffset)
        {
            if (frequencyOffset < FREQUENCY_OFFSET_LOW_LIMIT || frequencyOffset > FREQUENCY_OFFSET_HIGH_LIMIT)
            {
                throw new ArgumentException($"Parameter Frequency Offset is out of range [{FREQUENCY_OFFSET_LOW_LIMIT},{FREQUENCY_OFFSET_HIGH_LIMIT}]");
            }
        }

        private List<ChannelInfo> ReadFrequencyValue(IEnumerable<ChannelInfo> channelArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Range0)
        {
            // 待测数量为0的情况下直接返回，否则构建读指令读取
            if (channelArray.Count() == 0) return channelArray.ToList();

            // Validation happens only when there is something to measure, so an empty request
            // never throws for a bad offset.
            CheckFrequencyOffsetRange(frequencyOffset);

            // The default address window 8128 to 8191 and the version 2 window 1 to 64 both span
            // 64 addresses; the memory code sent with them differs by version.
            ushort startAddress = 0b1111111000000;
            ushort endAddress = 0b1111111111111;
            byte frequencyMemoryCode = 2;

            if (FlowRunnerContext.FlowConfiguration.PatternVersion == PatternVersion.V2)
            {
                startAddress = 0b0000000001;
                endAddress = 0b1000000;
                frequencyMemoryCode = 3;
            }

            List<byte> listbytes = new List<byte>();

            // Reads every block from 1 to MAX_K7_COUNT regardless of which channels were
            // requested, appending each response minus its first two bytes in block order.
            for (int i = 1; i <= FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT; i++)
            {
                byte[] command = ReadMemoryRegister.GetLogCmd((byte)i, frequencyMemoryCode, startAddress, endAddress);

                byte[] recvBytes = FlowRunnerContext.Communicator.Send(command);

                listbytes.AddRange(recvBytes.Skip(readFreqenceRemoveIndex));
            }

            // The calculator receives all blocks' bytes together with the requested channels,
            // offset, t and range.
            return ReadBackDataCalculator.CalcReadBackFreqValue(listbytes, channelArray, frequencyOffset, t, frequencyRange);
        }

        private void CheckIOChannels(int[] channels)
        {
            var ioRange = FlowRunnerContext.FlowConfiguration.PpmuChannelRange;

            // A null or empty list passes without a check.
            if (channels == null || channels.Length == 0) return;

            // Channels are global: slot n holds the channels up to n times the per-slot maximum.
            var overRange = channels.Max() > ioRange.Max * FlowRunnerContext.SlotNo;
            // With a per-slot maximum of 256, slot 2 accepts channels up to 512 and rejects 513;
            // only the largest channel is compared.
            if (overRange)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Driver, "_10152", null, string.Join(",", channels), ioRange);
                logger.Error(te);
                throw te;
            }
        }

        /// <summary>
        /// Keeps the channels in this slot's window, above (slotNo - 1) * max and up to slotNo *
        /// max, and subtracts the window start; null input returns null and the kept channels keep
        /// their order.
        /// </summary>
        private int[] GetPpmuSlotChannelK7Use(int[] channelArray, int slotNo)
        {
            var ioChMax = FlowRunnerContext.FlowConfiguration.PpmuChannelRange.Max;
            if (channelArray == null) return null;
            var k7UseChannelList = new List<int>();

            for (int i = 0; i < channelArray.Length; i++)
            {
                if ((slotNo - 1) * ioChMax < channelArray[i] && channelArray[i] <= slotNo * ioChMax)
                {
                    k7UseChannelList.Add(channelArray[i] - (ioChMax * (slotNo - 1)));
                }
            }

            return k7UseChannelList.ToArray();
        }

        /// <summary>
        /// Runs the callback only when there are channels; with none it requests the slot-resource
        /// step if judging, and otherwise does nothing.
        /// </summary>
        private void StartSlotResourceMultiples(IEnumerable<ChannelInfo> channelInfos, bool isJudge, Action callBack)
        {
            if (channelInfos == null || channelInfos.Count() == 0)
            {
                if (isJudge) StartSlotResourceMultiples();
                return;
            }

            callBack?.Invoke();
        }

        private void StartSlotResourceMultiples()
        {
            // Acts only when the context's system service is a SystemService; otherwise nothing is
            // requested.
            if (FlowRunnerContext.System is SystemService system)
            {
                // 通知系统执行SlotNo-1复位
                system.SlotResourceMultiples();
            }
        }

        #region IReadMemoryable
        #region 通过signalNames读取错误

        /// <summary>
        /// Memory通道读取失败点的通道
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="signalNames"></param>
        /// <param name="grabErrorCount"></param>
        /// <param name="isUpdateSiteResult"></param>
        /// <param name="readLinesFlag"></param>
        /// <param name="binningInfo">当非Judge的测试项时，需要由传入方强行指定Binning信息以便与其它测试项的Binning信息区分，避免冲突</param>
        /// 主要用于 try ReadErrorMemory  且 StopOnFail 的测试
        /// <returns></returns>
        public Result ReadErrorMemory(string patternName, string[] signalNames, int grabErrorCount = 1, bool isUpdateSiteResult = true, bool readLinesFlag = true, BinningInfo binningInfo = null)
        {
            // Null and empty name lists are rejected before any hardware access.
            if (signalNames == null)
            {
                throw new ArgumentNullException("pattern: " + patternName + " ReadErrorMemory signalNames is null");
            }
            if (signalNames.Length == 0)
            {
                throw new ArgumentNullException("pattern: " + patternName + " ReadErrorMemory signalNames Count=0");
            }

            // Test byte arrays are passed as null, so the hardware is always read.
            return ReadErrorMemoryDo(patternName, signalNames, grabErrorCount, isUpdateSiteResult, null, null, readLinesFlag, binningInfo);
        }

        /// <summary>
        /// Site-based form: collects every mapped channel of the given sites instead of resolving
        /// signal names; null or empty site lists are rejected.
        /// </summary>
        public Result ReadErrorMemory(string patternName, int[] siteArray, int grabErrorCount = 1, bool isUpdateSiteResult = true, bool readLinesFlag = true, BinningInfo binningInfo = null)
        {
            if (siteArray == null)
            {
                throw new ArgumentNullException("pattern: " + patternName + " ReadErrorMemory siteArray is null");
            }
            if (siteArray.Length == 0)
            {
                throw new ArgumentNullException("pattern: " + patternName + " ReadErrorMemory siteArray Count=0");
            }

            return ReadErrorMemoryDo(patternName, siteArray, grabErrorCount, isUpdateSiteResult, null, null, readLinesFlag, binningInfo);
        }
        #endregion

        private Result ReadErrorMemoryDo(string patternName, int[] siteArray, int grabErrorCount = 1, bool isUpdateSiteResult = true, byte[] testFirstMemBytes = null, byte[] testErrorMemBytes = null, bool readLinesFlag = true, BinningInfo binningInfo = null)
        {
            // The pattern must exist in the flow catalog; the check runs before any hardware
            // access.
            var patternRecord = FlowRunnerContext.FlowCatalog.GetByName<PatternInfo>(patternName);

            if (patternRecord == null)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10045", null, patternName, FlowRunnerContext.SlotNo);
            }

            // Valid grab counts are checked before channels are gathered.
            CheckGrabCount(grabErrorCount, patternName);

            // Channels keep the provider's order; the core method takes its block range from the
            // first and last of them.
            var tempChannels = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(AllSignalType.ALL).Where(t => siteArray.Contains(t.SiteNo)).ToList();

            // No channel on the requested sites: logged at Debug and null returned.
            if (tempChannels.Count == 0)
            {
                logger.Debug($"ReadErrorMemory pattern:{patternName} no channel mapped for sites:{string.Join(",", siteArray)}");
                return default;
            }

            TraceLog(patternName, null, tempChannels);

            return ReadErrorMemoryDo(patternName, tempChannels, grabErrorCount, isUpdateSiteResult, testFirstMemBytes, testErrorMemBytes, readLinesFlag, binningInfo);
        }

        private Result ReadErrorMemoryDo(string patternName, string[] signalNames, int grabErrorCount = 1, bool isUpdateSiteResult = true, byte[] testFirstMemBytes = null, byte[] testErrorMemBytes = null, bool readLinesFlag = true, BinningInfo binningInfo = null)
        {
            // The grab count is checked before channel lookup, so an invalid count throws even for
            // unmapped signals.
            CheckGrabCount(grabErrorCount, patternName);

            var listChannel = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signalNames);

            // Unmapped signals give null, logged only at Debug.
            if (listChannel == null || listChannel.Count == 0)
            {
                IxvotorException te = new IxvotorException(Level.Error, Module.Pattern, "_10040", null,
                    FlowRunnerContext.ChannelMapProvider.SlotInfo.No, patternName, string.Join(",", signalNames));
                logger.Debug(te);
                return default;
            }

            TraceLog(patternName, signalNames, listChannel);

            return ReadErrorMemoryDo(patternName, listChannel, grabErrorCount, isUpdateSiteResult, testFirstMemBytes, testErrorMemBytes, readLinesFlag, binningInfo);

        }

        /// <summary>
        /// Memory通道读取失败点的Log
        /// </summary>
        /// <param name="patName"></param>
        /// <param name="listChannel"></param>
        /// <param name="readMemoryFlag">U4</param>
        /// <param name="grabErrorCount"></param>
        /// <param name="recvBytes"></param>
        /// <param name="defStartAddr"></param>
        /// <returns></returns>
        public List<ReadErrorMsg> ReadErrorLog(string patName, List<ChannelInfo> listChannel,
            ReadMemoryFlag readMemoryFlag, int grabErrorCount, byte[] recvBytes, int defStartAddr = 1, bool readLinesFlag = true, int cross = 0)
        {
            // Rejects counts outside 1 to the configured maximum before any read.
            CheckGrabCount(grabErrorCount, patName);

            PatternInfoRepository patternStorageService = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService;

            List<ReadErrorMsg> listReadErrorMsg = new List<ReadErrorMsg>();

            var patternInfos = FlowRunnerContext.FlowCatalog.GetEnumerable<PatternInfo>();
            // Resolving the path throws for a pattern missing from the catalog, unless the name
            // marks a child pattern.
            var path = GetPatternPath(patName, patternInfos);

            int startAddr = defStartAddr;
            int endAddr = grabErrorCount;

            // Reads log addresses defStartAddr to grabErrorCount of this block; with start 1 and a
            // count of 5 that is 5 records, so exactly 60 bytes are required.
            var listBytes = SendMemoryBytes(startAddr, endAddr, readMemoryFlag, recvBytes);
            int length = endAddr - startAddr + 1;

            if (listBytes.Count != length * RecvSingleMessageLength)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10050", null, FlowRunnerContext.SlotNo, patName, readMemoryFlag, grabErrorCount, listBytes.Count);
            }

            List<List<byte>> listResult = BisectionList(listBytes, RecvSingleMessageLength);

            for (int i = 0; i < listResult.Count; i++)
            {
                listResult[i].Reverse();

                byte[] groupBytes = listResult[i].ToArray();

                uint cycle = BitConverter.ToUInt32(groupBytes, 8);
                long data = BitConverter.ToInt64(groupBytes, 0);

                // The first all-zero record ends the log.
                if (cycle == 0 && data == 0)
                {
                    break;
                }

                // Adds one message per set bit whose channel is in listChannel, with the cycle
                // corrected for AC timing where it applies.
                GetErrorCycle(cycle, data, listReadErrorMsg, listChannel, readMemoryFlag, cross);
            }


            // Error lines are looked up only on request and only when there are messages; each
            // parallel task writes only its own message.
            if (readLinesFlag && listReadErrorMsg.Any())
            {
                var patternCycleIndex = patternStorageService.LoadPatternCycleIndexEx(patName);
                Parallel.ForEach(listReadErrorMsg, x =>
                {
                    x.Errorline = patternStorageService.GetErrorLineFormCycle(patName, (int)x.ErrorCycle, patternCycleIndex);
                });
            }

            // Sorted by site and then by error line, so messages from all bits end up grouped per
            // site.
            listReadErrorMsg = listReadErrorMsg.OrderBy(r => r.ChannelInfo.SiteNo).ThenBy(r => r.Errorline).ToList();

            return listReadErrorMsg;
        }

        private void CheckGrabCount(int grabErrorCount, string patternName)
        {
            int maxGrabCount = Constants.MAX_READ_ERROR_COUNT;

            // Valid counts are 1 to Constants.MAX_READ_ERROR_COUNT inclusive.
            if (grabErrorCount > maxGrabCount || grabErrorCount < 1)
            {
                throw new IxvotorException(Level.Error, Module.Driver, "_10049", null, patternName, grabErrorCount, maxGrabCount);
            }
        }

        /// <summary>
        /// 数据字节流
        /// </summary>
        /// <param name="recvBytes"></param>
        /// <returns></returns>
        private byte[] GetDataBytes(List<byte> recvBytes)
        {
            // Copies bytes 4 to 11 of an unreversed 12-byte record, the data field in received
            // order; the input must hold at least 12 bytes or Array.Copy throws.
            int length = 8;
            byte[] listBytes = new byte[length];
            Array.Copy(recvBytes.ToArray(), 4, listBytes, 0, length);
            return listBytes;
        }

        /// <summary>
        /// 发送料到下位机
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="endAddr"></param>
        /// <returns></returns>
        private List<byte> SendMemoryBytes(int startAddr, int endAddr, ReadMemoryFlag readMemoryFlag, byte[] testBytes)
        {
            // Test bytes bypass the hardware. Unlike the capture read, this uses the DCCapture
            // memory type and applies no version 2 address shift.
            if (testBytes == null)
            {
                List<byte> listBytes = new List<byte>();
                List<byte[]> listSendBytes = ReadMemoryRegister.GetReadMemoryLogCmds(readMemoryFlag, ReadMemoryType.DCCapture, (ushort)startAddr, (ushort)endAddr);

                for (int i = 0; i < listSendBytes.Count; i++)
                {
                    byte[] recvBytesTemp = FlowRunnerContext.Communicator.Send(listSendBytes[i]);

                    // Drops the two leading non-record bytes of each response.
                    listBytes.AddRange(recvBytesTemp.Skip(2));
                }

                return listBytes;
            }
            else
            {
                return testBytes.ToList();
            }
        }

        /// <summary>
        /// 获得每个K7芯片上对应的site
        /// </summary>
        private int[] GetK7AllSites(List<ChannelInfo> channelInfos, ReadMemoryFlag readMemoryFlag)
        {
            // Collects the distinct sites of every listed channel that lies in the given block.
            List<int> listSites = new List<int>();

            channelInfos.ForEach(
                channel =>
                {
                    //满足要求的channel 同时切 需要校验所在K7置位，同K7上的channel集合
                    if (GetReadMemoryFlagIndex(channel.No) == (int)readMemoryFlag)
                        FlowRunnerContext.ChannelMapProvider.GetSiteInfos(channel.No, AllSignalType.ALL).ForEach(
                            siteInfo =>
                            {
                                listSites.Add(siteInfo.No);
                            }
                        );
                }
            );

            return listSites.Distinct().ToArray();
        }

        /// <summary>
        /// 获得通道上失败的SiteNo
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="readMemoryFlag"></param>
        /// <returns></returns>
        private int[] GetFailSites(byte[] byteArray, ReadMemoryFlag readMemoryFlag, HashSet<int> failChannels = null)
        {
            int slotId = FlowRunnerContext.SlotNo;

            IFlowConfiguration catalog = FlowRunnerContext.FlowConfiguration;

            List<int> failSites = new List<int>();

            // Bits of the 8 data bytes, most significant first, so index 0 is the top bit of the
            // first byte.
            char[] chs = GetBinaryStr(byteArray);

            for (int i = 0; i < chs.Length; i++)
            {
                if (chs[i] == '1')
                {
                    int err;

                    // Maps bit i to a channel. With MAX_K7_COUNT 4, slot 2 and block 1, bit 0
                    // gives (8 + 1) * 64 = 576 and bit 63 gives 513; reducing modulo 256 below
                    // yields channels 64 and 1, so the slot term cancels out.
                    int containsChannel = ((slotId * catalog.MAX_K7_COUNT + (int)readMemoryFlag) * 64 - i);

                    int calc = catalog.MAX_K7_COUNT * 64;

                    // A zero remainder maps to calc itself, keeping channel numbers in 1 to calc
                    // rather than 0 to calc - 1.
                    if (containsChannel % calc == 0)
                        err = calc;
                    else
                        err = containsChannel % calc;

                    // The channel is recorded as failing even if no unmarked site uses it.
                    failChannels?.Add(err);

                    var siteInfos = FlowRunnerContext.ChannelMapProvider.GetSiteInfos(err, AllSignalType.ALL);

                    foreach (SiteInfo siteInfo in siteInfos)
                    {
                        // Marked sites are never reported as failing; one site can be added
                        // several times, and the caller's set removes the repeats.
                        if (siteInfo != null && !siteInfo.IsMarked)
                        {
                            failSites.Add(siteInfo.No);

                            if (logger.IsTraceEnabled)
                            {
                                logger.Trace($"Slot {slotId} errorChannel:{err} errorSite:{siteInfo.No} containsChannel:{err}");
                            }
                        }
                    }
                }
            }

            return failSites.ToArray();
        }

        /// <summary>
        /// Each byte becomes exactly 8 digits, e.g. 0x05 gives "00000101", so 8 bytes give 64
        /// characters.
        /// </summary>
        private char[] GetBinaryStr(byte[] byteArray)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < byteArray.Length; i++)
            {
                sb.Append(Convert.ToString(byteArray[i], 2).PadLeft(8, '0'));
            }

            return sb.ToString().ToCharArray();
        }

        /// <summary>
        /// Builds the trace text only when trace logging is on; signal names are appended with no
        /// separator between them.
        /// </summary>
        private void TraceLog(string patName, string[] signalNames, List<ChannelInfo> tempChannel)
        {
            if (logger.IsTraceEnabled)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("ReadErrorMemory");
                sb.AppendLine($"Slot {FlowRunnerContext.SlotNo} Pattern:{patName}");
                sb.Append("SignalNames:");

                if (signalNames != null)
                {
                    for (int i = 0; i < signalNames.Length; i++)
                    {
                        sb.Append(signalNames[i]);
                    }
                }

                sb.AppendLine();

                for (int i = 0; i < tempChannel.Count; i++)
                {
                    sb.AppendLine($"Channel:{tempChannel[i].No}");
                }

                List<int> listSite = tempChannel.Select(t => t.SiteNo).Distinct().OrderBy(t => t).ToList();

                if (listSite != null)
                {
                    for (int i = 0; i < listSite.Count; i++)
                    {
                        sb.AppendLine($"Site:{listSite[i]}");
                    }
                }

                logger.Trace(sb.ToString());
            }
        }

        /// <summary>
        /// Resolves each signal separately so an unmapped one throws naming it; the collected
        /// channels are re-sorted by number after each signal.
        /// </summary>
        private List<ChannelInfo> GetChannelBySignalArray(string patName, string[] signalNames)
        {
            List<ChannelInfo> tempChannel = new List<ChannelInfo>();

            for (int i = 0; i < signalNames.Length; i++)
            {
                string[] oneSignalName = new string[] { signalNames[i] };
                var listChannelInfos = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(oneSignalName);

                if (listChannelInfos.Count == 0)
                {
                    throw new IxvotorException(Level.Error, Module.Driver, "_10040", null,
                        FlowRunnerContext.ChannelMapProvider.SlotInfo.No, patName, signalNames[i]);
                }

                tempChannel.AddRange(listChannelInfos);
                //根据通道号从小到大排序
                tempChannel = tempChannel.OrderBy(t => t.No).ToList();
            }
            return tempChannel;
        }

        private string GetPatternPath(string patName, IEnumerable<PatternInfo> patternInfos)
        {
            // 如果是子pattern（切割成的pattern）不会在xml文件中找到，它不是顶层pattern，而是顶层Pattern突起来的Pattern，无法读到高速日志
            if (patName.Contains("_Child_"))
                return string.Empty;

            // The first catalog entry with the exact name supplies the path; when none matches,
            // the error is logged and thrown.
            var pattern = patternInfos.FirstOrDefault(item => item.PatternName == patName);

            if (pattern != null)
            {
                return pattern.Path;
            }

            IxvotorException te = new IxvotorException(Level.Error, Module.Driver, "_10051", null, patName);
            logger.Error(te);
            throw te;
        }

        private void GetErrorCycle(uint cycle, long errorData, List<ReadErrorMsg> listReadErrorMsg, List<ChannelInfo> listChannel, ReadMemoryFlag readMemoryFlag, int cross = 0)
        {
            // The channel count per slot comes from the catalog's configuration, so FlowCatalog
            // has to implement IFlowConfigurationProvider here.
            var flowConfigurationProvider = FlowRunnerContext.FlowCatalog as IFlowConfigurationProvider;
            FlowConfiguration configuration = flowConfigurationProvider.Configuration;

            int slotId = FlowRunnerContext.SlotNo;
            int calc = configuration.MAX_K7_COUNT * 64;

            var chars = Convert.ToString(errorData, 2).PadLeft(64, '0').ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '1')
                {
                    // Bit i maps to flag * 64 - i, then into 1 to calc as in GetFailSites, e.g.
                    // flag 4, bit 0 gives channel 256.
                    int containsChannel = (int)readMemoryFlag * 64 - i;
                    int err = containsChannel % calc == 0 ? calc : containsChannel % calc;
                    // Bits for channels not in listChannel are only traced, never reported.
                    ChannelInfo tempChannelInfo = listChannel.FirstOrDefault(t => t.No == err);
                    if (tempChannelInfo != null)
                    {
                        // For an IO channel with both AC timing offset and status, the cycle
                        // correction comes from open, period and delay; a failing lookup is logged
                        // and counted as no correction.
                        if (tempChannelInfo is IOChannelInfo item && item.ACTimingOffsetInfo != null && item.ACTimingStatusInfo != null)
                        {
                            if (logger.IsTraceEnabled)
                            {
                                logger.Trace($"AC Just logic: channelNo:{item.No},open:{item.ACTimingStatusInfo.Open},period:{item.ACTimingStatusInfo.Period},delay:{item.ACTimingOffsetInfo.Delay}");
                            }
                            try
                            {
                                cross = FlowRunnerContext.Pattern.CommandFactory.ACTiming.GetCrossByPinName(item.ACTimingStatusInfo.Open, item.ACTimingStatusInfo.Period, item.ACTimingOffsetInfo.Delay, item.No);
                            }
                            catch (Exception e)
                            {
                                logger.Error("GetCrossByPinName Error " + e.Message);
                                cross = 0;
                            }
                        }
                        // Subtracts the correction from the reported cycle, e.g. cycle 100 with
                        // cross 3 gives 97; when cross exceeds the cycle, as with cycle 2 and
                        // cross 5, the cycle is kept unchanged.
                        uint c = cycle - (uint)cross;
                        if (cross > cycle) { c = cycle; }

                        // One message per failing channel and cycle; the error line is filled in
                        // later by ReadErrorLog when requested.
                        listReadErrorMsg.Add(new ReadErrorMsg(c, tempChannelInfo));

                        if (logger.IsTraceEnabled)
                        {
                            logger.Trace($"Slot {slotId} errorChannel:{err} errorSite:{tempChannelInfo.SiteNo} containsChannel:{err}");
                        }
                    }
                    else
                    {
                        if (logger.IsTraceEnabled)
                        {
                            logger.Trace($"Slot {slotId} map中未包含该errorChannel:{err}!");
                        }
                    }
                }

            }
        }
        #endregion

    }

}
