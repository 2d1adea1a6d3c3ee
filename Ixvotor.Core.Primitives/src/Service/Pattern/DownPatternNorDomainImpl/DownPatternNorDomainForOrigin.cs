/*
 * Loads compiled pattern data from per-K7 temporary files into the hardware one page at a time and
 * checks it afterwards. For each page, one chunk is read from every K7 file, framed with an
 * address and a CRC16, wrapped in mode and start commands, and sent through the communicator; each
 * K7 is then polled until its busy byte clears. Before loading, chip identity is checked with
 * read-ID commands that can be retried. CheckPatternLoad later re-reads the same files and spreads
 * the bytes round-robin over ONOR_NUMBER lanes to compute expected CRC16 values. It compares these
 * with the hardware CRC registers and stores the commands and expected CRCs per K7 in the pattern
 * context for later tests.
 */
using System.Text;
using Ixvotor.Core.Model.Pattern;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Exceptions;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model;

namespace Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl
{
    public class DownPatternNorDomainForOrigin : PatternDomainBase, IDownPatternNorDomain
    {

        private const int LinesCount = 256;
        private const int LineByte = 128;

        /// <summary>
        /// Counts OnProgess calls since the last progress event and is reset after each
        /// OnProcessChanged call, so each event carries the number of pages loaded since the
        /// previous report.
        /// </summary>
        private int _loadCount = 0;

        public DownPatternNorDomainForOrigin(IFlowRunnerContext context)
            : base(context) { }


        /// <summary>
        /// 构造数据流的BinaryReader
        /// </summary>
        /// <param name="fileStreams"></param>
        /// <param name="binaryReader"></param>
        /// <param name="patternName"></param>
        /// <param name="slotNo"></param>
        /// <param name="patTempPath">Pattern临时文件路径</param>
        private void GetBinaryReader(FileStream[] fileStreams, BinaryReader[] binaryReader, string patternName, int slotNo, string patTempPath = null)
        {
            // When the caller passes null or empty, the pattern storage's temp folder is used;
            // SendPatternPage forwards its optional path, while CheckPatternLoad always uses the
            // default.
            if (string.IsNullOrEmpty(patTempPath))
            {
                patTempPath = PatternContext.PatternStorageService.GetPatternTempPath(patternName);
            }

            // Opens one file per K7 index from 0 to MAX_K7_COUNT - 1, so both arrays need at least
            // that many slots. Names follow "{temp}/{pattern}_K7{K7Type name}_{SlotNo}.bin", using
            // the instance's SlotNo. If a later open throws, entries already stored stay in the
            // arrays so the caller's finally block can dispose them.
            for (int k7Type = 0; k7Type < FlowCatalog.Configuration.MAX_K7_COUNT; k7Type++)
            {
                var path = String.Format(@"{0}/{1}_K7{2}_{3}.bin", patTempPath, patternName, (K7Type)k7Type, SlotNo);
                fileStreams[k7Type] = new FileStream(path, FileMode.Open, FileAccess.Read);
                binaryReader[k7Type] = new BinaryReader(fileStreams[k7Type]);
            }
        }


        /// <summary>
        /// 设置并检查
        /// </summary>
        public void SetAndCheckID8()
        {
            // SetReadId8 must run first because it sends the read-ID setup that CheckId8 then
            // reads back. Each K7 gets up to three failed attempts, and failures are reported as a
            // message rather than thrown.
            SetReadId8();
            // 检查id
            CheckId8(3);
        }

        /// <summary>
        /// 配置读id8
        /// </summary>
        private void SetReadId8()
        {
            // Only the configured start K7 type receives the setup commands, and their replies are
            // not inspected.
            K7Type k7Type = FlowCatalog.Configuration.StartK7Type;

            List<byte[]> byteShortOrders = PatternHardware.GetReadOsrId(k7Type);
            Communicator.Send(byteShortOrders);
        }

        /// <summary>
        /// 检查id
        /// </summary>
        /// <param name="errorNumber">错误次数</param>
        /// <param name="debugFlag"></param>
        private void CheckId8(int errorNumber = 1, bool debugFlag = false)
        {
            // The builder gathers failure lines and trace output from all K7 types, so a single
            // message or exception carries all of them.
            StringBuilder stringBuilder = new StringBuilder();
            List<bool> result = new List<bool>();

            // Every K7 is checked even after an earlier one fails, and each gets its own delay and
            // retry budget.
            for (int k7Int = 0; k7Int < FlowCatalog.Configuration.MAX_K7_COUNT; k7Int++)
            {
                List<byte[]> listOnorAccess = PatternHardware.OnorAccess((K7Type)k7Int);
                var res = ReadID8(listOnorAccess, (K7Type)k7Int, stringBuilder, errorNumber, debugFlag);
                result.Add(res);
            }
 
            // With debugFlag set, any failed K7 raises IxvotorException "_10013" with the
            // collected text. Otherwise the text is only published through OnMessageChanged, even
            // when checks failed or nothing was collected.
            if (debugFlag == true)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    if (result[i] == false)
                        throw new IxvotorException(Level.Error, Module.Common, "_10013", null, this.SlotNo, stringBuilder);
                }
            }
            else
            {
                OnMessageChanged(stringBuilder.ToString());
            }
        }

        public void SendK7Map(CancellationToken token = default(CancellationToken))
        {

        }

        /// <summary>
        /// 发送K7Count
        /// </summary>
        /// <param name="token">取消任务通信对象，用于中断Pattern Loading</param>
        public void SendK7Count(CancellationToken token = default(CancellationToken))
        {

        }


        /// <summary>
        /// 读ID8
        /// </summary>
        /// <param name="k7Type"></param>
        public void ReadId8(K7Type k7Type)
        {
            // Sends read-ID for this K7 and then checks every K7 once with debugFlag true, so a
            // single failed read throws and no retry setup is sent.
            List<byte[]> listByteArray = PatternHardware.ReadOsrId(k7Type);
            Communicator.Send(listByteArray);

            CheckId8(1, true);
        }

        /// <summary>
        /// 读ID8
        /// </summary>
        /// <param name="listOnorAccess"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="errorNumber"></param>
        /// <param name="debugFlag"></param>
        /// <returns></returns>
        private bool ReadID8(List<byte[]> listOnorAccess, K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            // Waits DELAY_BEFORE_READ_ID_MS before the first attempt so that earlier setup
            // commands have time to take effect.
            FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
            return SendAndCheckReadId8(listOnorAccess, k7Type, stringBuilder, errorNumber, debugFlag);
        }

        /// <summary>
        /// 发送并检查ID8
        /// </summary>
        /// <param name="listOnorAccess"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="errorNumber"></param>
        /// <param name="debugFlag"></param>
        /// <returns></returns>
        private bool SendAndCheckReadId8(List<byte[]> listOnorAccess, K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            // Each failed pass logs a line and increments failCount; the method returns false when
            // failCount reaches errorNumber and true as soon as a pass succeeds. For example, with
            // errorNumber 3, fail, fail, succeed returns true with two lines logged, and three
            // failures return false. Because the test is for equality, an errorNumber below 1
            // means only success ends the loop.
            int failCount = 0;
            while (SendListOrdersAndCheckOnorAccess(listOnorAccess, k7Type, stringBuilder) == false)
            {
                // Outside debug mode, each retry re-sends the read-ID setup and waits again; in
                // debug mode, the same access commands are simply re-sent.
                if (debugFlag == false)
                {
                    //配置读ID8
                    SetReadId8();
                    //延时
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
                }

                string msg = string.Format("Slot {0} K7{1} snor spi read ID fail", SlotNo, k7Type);

                stringBuilder.AppendLine(msg);
                logger.Error(msg);

                failCount++;
                if (failCount == errorNumber)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 发送命令和检查读数返回值
        /// </summary>
        /// <param name="listByteArray"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <returns></returns>
        private bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, K7Type k7Type, StringBuilder stringBuilder)
        {
            // Every command in the list is sent even after a reply fails; the flag only records
            // whether any reply failed.
            bool flag = true;
            for (int k = 0; k < listByteArray.Count; k++)
            {
                var recvBytes = Communicator.Send(listByteArray[k]);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(listByteArray[k].ByteToHexStr(true));
                }
                // In mock mode replies are not inspected, so the method returns true.
                if (Communicator.IsMock != true)
                {
                    // Only the first four reply bytes are turned into hex and matched by
                    // CheckSpiRecv against SNOR_SPI_RECVSTR_BYTES, so the reply must hold at least
                    // four bytes.
                    string spiRecv = new List<byte> {recvBytes[0],  recvBytes[1],  recvBytes[2], recvBytes[3]}.ToArray().ByteToHexStr(true);
                    if (logger.IsTraceEnabled)
                    {
                        // When tracing is enabled, each reply is also added to the collected text
                        // and raised as a message.
                        string msg = String.Format("K7Type:{0} The {1} snor spi recv crc16 : {2}", k7Type, k, spiRecv);
                        stringBuilder.AppendLine(msg);
                        OnMessageChanged(msg);
                        logger.Trace(spiRecv);
                    }
                    if (PatternHardware.CheckSpiRecv(spiRecv, FlowCatalog.Configuration.SNOR_SPI_RECVSTR_BYTES) == false)
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 检查Pattern是否已经Load
        /// </summary>
        /// <remarks>
        /// 为人工测试流使用，发送读取校验的指令，接受FPGA返回的校验值，并存储到Pattern Context中以备Testing时
        /// 做比对。
        /// </remarks>
        /// <param name="patternMessageBase">Pattern信息</param>
        public void CheckPatternLoad(PatternRecordLoad patternMessageBase)
        {
            // When IS_CHECK_PATTERN_LOADING is off, the method does nothing.
            if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING == true)
            {
                //check pattern is loading
                int k7Num = FlowCatalog.Configuration.MAX_K7_COUNT;
                int blockCount = 0;
                // Per-chip byte lists are filled below from the pattern's temp files, so the CRCs
                // recorded from this method are those of the pattern data.
                List<byte>[,] listOnorCrc = new List<byte>[k7Num, FlowCatalog.Configuration.ONOR_NUMBER];
                K7Type k7Index = FlowCatalog.Configuration.StartK7Type;
                // NewListBytes fills every K7/lane cell so that GetEachPieceOnorBytes can append
                // without null checks.
                NewListBytes(listOnorCrc);
                FileStream[] fileStreams = new FileStream[k7Num];
                BinaryReader[] binaryReader = new BinaryReader[k7Num];
                try
                {
                    GetBinaryReader(fileStreams, binaryReader, patternMessageBase.PatternName, SlotNo);
                    // For each of BlockDeep blocks, reads one PAT_SECTOR_SIZE_BYTES chunk from
                    // every K7 file in index order, the same order SendPatternPage uses, so each
                    // lane receives the bytes that were loaded. The inner loop variable runs over
                    // K7 indexes.
                    for (int block = 0; block < patternMessageBase.BlockDeep; block++)
                    {
                        for (int onorIdx = 0; onorIdx < k7Num; onorIdx++)
                        {
                            GetEachPieceOnorBytes(listOnorCrc, onorIdx, binaryReader[onorIdx].ReadBytes(FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES));
                        }
                    }
                }
                finally
                {
                    // All readers and streams are closed before any hardware command is sent; the
                    // ?. operator skips entries that were never opened when GetBinaryReader threw
                    // part-way through.
                    for (int onorIdx = 0; onorIdx < k7Num; onorIdx++)
                    {
                        binaryReader[onorIdx]?.Dispose();
                        fileStreams[onorIdx]?.Dispose();
                    }
                }

                int startSector = patternMessageBase.StartAddr;
                int filledLines = patternMessageBase.FilledLines;
                // Filled lines are split into full sectors and a remainder, and the remainder is
                // doubled. For example, with PAT_SECTOR_SIZE_LINES 1024 and 2500 filled lines,
                // sectorCount is 2 and lineCountInLastSector is (2500 − 2048) × 2 = 904.
                int sectorCount = filledLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
                int lineCountInLastSector = (filledLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES) * 2;
               
                // 文件中存储的4K的FF
                var listByteArrayFF = PatternHardware.ReadFF(FlowCatalog.Configuration.StartK7Type,
                    startSector, sectorCount, Constants.PATTERN_SECTOR_SIZE, lineCountInLastSector, K7Type.K7_U0);
                // The ReadFF sequence for the start K7 type is sent once, before any CRC register
                // is read.
                SendOrders(listByteArrayFF);

                // For each K7, computes the expected lane CRCs, compares them with the hardware
                // CRC register, and stores a CRC context. blockCount is passed through
                // AddCRCContext, so the K7 at index n gets StartBlock = StartAddr + n ×
                // PAR_SECTOR_HAVE_PAGE_COUNT.
                for (int k7Type = 0; k7Type < k7Num; k7Type++)
                {
                    var listPatternCrc = new List<byte[]>();
                    GetOnorCrc16(listOnorCrc, k7Type, listPatternCrc);
                    CheckPatternCrcReg(patternMessageBase, (K7Type)k7Type, listPatternCrc);
                    blockCount = AddCRCContext(patternMessageBase, blockCount, k7Type, listPatternCrc);
                }
            }
        }

        /// <summary>
        /// 发送Pattern的一页数据
        /// </summary>
        /// <remarks>
        /// 对于人工测试流，发送Pattern数据命令也比较复杂，需要发送模式命令、写数据、发启动测试命令和USB同步开关命令
        /// </remarks>
        /// <param name="patternMessageBase"></param>
        /// <param name="pageAddr"></param>
        /// <param name="allPageIndex"></param>
        /// <param name="allPageCount"></param>
        /// <param name="allPatternCount"></param>
        /// <param name="patTempPath"></param>
        /// <param name="token">取消任务通信对象，用于中断Pattern Loading</param>
        /// <returns></returns>
        public List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr, int allPageIndex, int allPageCount, int allPatternCount, string patTempPath = null, CancellationToken token = default(CancellationToken))
        {
            // Each call reopens the K7 files and reads from offset zero, so pageAddr only sets the
            // device address written into each frame, not the position in the files.
            int maxK7Count = FlowCatalog.Configuration.MAX_K7_COUNT;
            K7Type k7Type = FlowCatalog.Configuration.StartK7Type;
            FileStream[] fileStreams = new FileStream[maxK7Count];
            BinaryReader[] binaryReader = new BinaryReader[maxK7Count];
            try
            {
                GetBinaryReader(fileStreams, binaryReader, patternMessageBase.PatternName, SlotNo, patTempPath);

                List<byte[]> sendPageCommandList = new List<byte[]>();

                // Lane byte lists are allocated and filled only when load checking is enabled;
                // otherwise the array keeps null cells and is never read.
                List<byte>[,] listOnorCrc = new List<byte>[maxK7Count, FlowCatalog.Configuration.ONOR_NUMBER];
                if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING == true)
                {
                    NewListBytes(listOnorCrc);
                }


                // GetSendK7Cmd is sent once, before the first page.
                GetSendK7Cmd();
                int blockCount = 0;
                // Each iteration loads one page: one chunk from every K7 file, each framed by
                // GetPage with the same device address and concatenated in K7 index order.
                while (true)
                {
                    LinkedList<byte> listPageBytes = new LinkedList<byte>();
                    for (int onorIdx = 0; onorIdx < maxK7Count; onorIdx++)
                    {
                        // Cancellation is checked before each K7 read and each busy poll. When
                        // cancelled, the method publishes "_10069" and returns null, discarding
                        // the collected commands; the finally block still closes the files.
                        if (token.IsCancellationRequested)
                        {
                            OnMessageChanged(MessageFormatter.Format(Level.Debug, Module.Common, "_10069", SlotNo));
                            return null;
                        }
                        byte[] sendArray = binaryReader[onorIdx].ReadBytes(FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES);
                        // The device address is pageAddr × PAT_PAGE_SIZE_BYTES; for example, page
                        // 3 with 4096-byte pages gives byte address 12288.
                        var byteArray = GetPage(pageAddr * FlowCatalog.Configuration.PAT_PAGE_SIZE_BYTES, sendArray);
                        for (int i = 0; i < byteArray.Length; i++)
                        {
                            listPageBytes.AddLast(byteArray[i]);
                        }
                        if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING == true)
                        {
                            this.GetEachPieceOnorBytes(listOnorCrc, onorIdx, sendArray);
                        }
                    }
                    // GetOrders wraps the concatenated buffer with mode and start commands; the
                    // result is kept for the return value and sent as one batch.
                    List<byte[]> sendOrders = GetOrders(listPageBytes.ToArray());
                    sendPageCommandList.AddRange(sendOrders);
                    Communicator.Send(sendOrders, token);

                    // After the fixed delay, each K7 is polled until it is idle before the next
                    // page is read, so a chip never receives a page while busy.
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_AFTER_LOADING_ONE_PAGE_MS);

                    for (int onorIdx = 0; onorIdx < maxK7Count; onorIdx++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            OnMessageChanged(MessageFormatter.Format(Level.Debug, Module.Common, "_10069", SlotNo));
                            return null;
                        }
                        CheckBusyState(patternMessageBase, (K7Type)onorIdx, blockCount);
                    }

                    // pageAddr (device address), blockCount (pages of this pattern) and
                    // allPageIndex (progress across all patterns) each advance by one per page.
                    pageAddr++;
                    blockCount++;
                    allPageIndex++;

                    // Once 99% of all pages is reached, OnProgess is passed 99 of 100 instead of
                    // the real counts.
                    if ((double)allPageIndex / (double)allPageCount >= 0.99)
                    {
                        OnProgess(99, 100);
                    }
                    else
                    {
                        OnProgess(allPageIndex, allPageCount);
                    }

                    // Loading stops after exactly BlockDeep pages. Since blockCount is already 1
                    // after the first page, the greater-than branch is reached only when BlockDeep
                    // is zero or negative; it raises an error event and returns null without
                    // throwing.
                    if (blockCount == patternMessageBase.BlockDeep)
                    {
                        break;
                    }
                    else if (blockCount > patternMessageBase.BlockDeep)
                    {
                        OnErrorOccured(new Exception("该 STIL 文件 pattern 编译信息有误，请重新编译"));
                        return null;
                    }
                }

                // Returns every command that was sent, in the order it was sent.
                return sendPageCommandList;
            }
            catch (Exception exception)
            {
                logger.Error(exception, String.Format("Slot {0} PatternName:{1} pageAddr:{2} loading error", SlotNo, patternMessageBase.PatternName, pageAddr));
                // Any failure, including an error raised while opening the files, is logged and
                // rethrown wrapped in a IxvotorException; the finally block still closes every
                // stream that was opened.
                throw new IxvotorException(Level.Error, Module.Common, "_10014", exception, SlotNo, patternMessageBase.PatternName, pageAddr);
            }
            finally
            {
                // Each opened stream and reader is closed; null entries left by a failed open are
                // skipped.
                for (int onorIdx = 0; onorIdx < maxK7Count; onorIdx++)
                {
                    if (fileStreams[onorIdx] != null)
                    {
                        fileStreams[onorIdx].Close();
                        fileStreams[onorIdx].Dispose();
                    }

                    if (binaryReader[onorIdx] != null)
                    {
                        binaryReader[onorIdx].Close();
                        binaryReader[onorIdx].Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 增加CRC的Context
        /// </summary>
        /// <param name="patternInfo"></param>
        /// <param name="blockIndex"></param>
        /// <param name="k7Index"></param>
        /// <param name="listPatternCrc"></param>
        private int AddCRCContext(PatternRecordLoad patternInfo, int blockIndex, int k7Index, List<byte[]> listPatternCrc)
        {
            // StartBlock is the pattern's StartAddr plus the offset accumulated from earlier K7
            // types.
            int startBlock = patternInfo.StartAddr + blockIndex;
            var crcContext1 = new PatternCrcContext();
            crcContext1.StartBlock = startBlock;
            crcContext1.Deep = patternInfo.PatternDeep;
            // The name joins the pattern name, the K7Type name of the index, and
            // "_Sector_{startBlock}_".
            crcContext1.PatternName = patternInfo.PatternName + ((K7Type)k7Index).ToString() + String.Format("_Sector_{0}_", startBlock);
            crcContext1.SlotNo = SlotNo;
            crcContext1.Type = Convert.ToInt32(k7Index);
            // The returned offset grows by PAR_SECTOR_HAVE_PAGE_COUNT per K7, regardless of how
            // large the pattern is.
            blockIndex += FlowCatalog.Configuration.PAR_SECTOR_HAVE_PAGE_COUNT;
            // CRC holds a command sequence to replay later (ReadFF over PatternDeep lines, then a
            // CRC register read), while Expected holds the lane CRCs computed from the files.
            crcContext1.CRC = GetCheckPatternCrcCommand((K7Type)k7Index, crcContext1.StartBlock, crcContext1.Deep, listPatternCrc);
            crcContext1.Expected = listPatternCrc;
            // Contexts are stored in the per-slot list at SlotNo − 1, so slot numbers are 1-based.
            // Entries are appended, so each call adds new contexts next to any existing ones.
            PatternContext.ListPatternCrcContext[SlotNo - 1].Add(crcContext1);
            return blockIndex;
        }

        /// <summary>
        /// 设置List<Byte>的元素
        /// </summary>
        /// <param name="listOnorCrc"></param>
        private void NewListBytes(List<byte>[,] listOnorCrc)
        {
            // Gives every K7/lane cell its own empty list.
            for (int k7Type = 0; k7Type < FlowCatalog.Configuration.MAX_K7_COUNT; k7Type++)
            {
                for (int onorIdx = 0; onorIdx < FlowCatalog.Configuration.ONOR_NUMBER; onorIdx++)
                {
                    listOnorCrc[k7Type, onorIdx] = new List<byte>();
                }
            }
        }

        /// <summary>
        /// 获取关闭K7模式
        /// </summary>
        private void GetSendK7Cmd()
        {
            // The command is built for MAX_K7_COUNT chips, and its reply is not inspected.
            byte[] sendK7CMD = PatternHardware.GetSendK7Cmd(FlowCatalog.Configuration.MAX_K7_COUNT);
            Communicator.Send(sendK7CMD);
            if (logger.IsTraceEnabled)
            {
                logger.Trace(sendK7CMD.ByteToHexStr(true));
            }
        }

        /// <summary>
        /// 判断Busy状态
        /// </summary>
        /// <param name="patternMessageBase"></param>
        /// <param name="k7Type"></param>
        /// <param name="pageCount"></param>
        private void CheckBusyState(PatternRecordLoad patternMessageBase, K7Type k7Type, int pageCount)
        {
            // The status command is built once and re-sent on every poll.
            byte[] masterStatus = PatternHardware.GetOnorMasterStatus((K7Type)k7Type);

            int errorCount = 0;
            // Polls until reply byte 3 is zero, with no retry limit. Each busy reply is followed
            // by a DELAY_LOADING_CHECKBUSY_MS wait and a warning with the retry count; in mock
            // mode the first reply ends the loop.
            while (true)
            {
                var recvData = Communicator.Send(masterStatus);
                if (Communicator.IsMock == true)
                {
                    break;
                }
                if (recvData != null && recvData.Length < 3)
                {
                    logger.Error("K7Error recvData error,data:" + recvData.ByteArrayToString());
                }
                // 读取Busy状态
                if (recvData[3] == 0)
                {
                    break;
                }

                FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_LOADING_CHECKBUSY_MS);
                errorCount++;

                logger.Warn($"K7Error - cnt={errorCount} pat={patternMessageBase}, K7={k7Type}, pageCnt={pageCount},recvData:{new byte[] { recvData[3] }.ByteArrayToString()}");
            }
        }

        /// <summary>
        /// 获CRC16校验
        /// </summary>
        /// <param name="listOnorCrc"></param>
        /// <param name="k7Index"></param>
        /// <param name="listPatternCrc"></param>
        private void GetOnorCrc16(List<byte>[,] listOnorCrc, int k7Index, List<byte[]> listPatternCrc)
        {
            // Computes one CRC16-CCITT per lane over all bytes collected for it and reverses the
            // bytes, which puts the high byte first on little-endian hosts. Results are appended
            // in lane order starting at lane 0, which the index math in
            // SendListOrdersAndCheckReadCrcReg relies on.
            for (int index = 0; index < FlowCatalog.Configuration.ONOR_NUMBER; index++)
            {
                var bytes = BitConverter.GetBytes(CRC.CRC16_CCITT(listOnorCrc[k7Index, index].ToArray()));
                Array.Reverse(bytes);
                listPatternCrc.Add(bytes);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(string.Format("K7{0} : Onor_{1} {2}", k7Index, listOnorCrc.Length - index, bytes.ByteToHexStr(true)));
                }
            }
        }

        /// <summary>
        /// 发送校验命令
        /// </summary>
        /// <param name="patternInfo"></param>
        /// <param name="k7Type"></param>
        /// <param name="onorCrcBytes"></param>
        /// <returns></returns>
        private bool CheckPatternCrcReg(PatternRecordLoad patternInfo, K7Type k7Type, List<byte[]> onorCrcBytes)
        {
            List<byte[]> listByteArray = PatternHardware.ReadCrcReg((K7Type)k7Type);
   
            // Waits until the K7 is idle before reading its CRC register; pageCount 0 only labels
            // the log lines.
            CheckBusyState(patternInfo, k7Type, 0);

            // 发送校验命令了
            if (SendListOrdersAndCheckReadCrcReg(listByteArray, onorCrcBytes) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 发送校验命令
        /// </summary>
        /// <param name="listByteArray"></param>
        /// <param name="onorCrcBytes"></param>
        /// <returns></returns>
        private bool SendListOrdersAndCheckReadCrcReg(List<byte[]> listByteArray, List<byte[]> onorCrcBytes)
        {
            // Each CRC-register reply carries two lane CRCs: bytes 0–1 and bytes 2–3.
            for (int i = 0; i < listByteArray.Count; i++)
            {
                var recvBytes = Communicator.Send(listByteArray[i]);
                if (Communicator.IsMock == true)
                {
                    continue;
                }
                int dataLength = recvBytes?.Length ?? 0;
                if (dataLength < 3)
                {
                    throw new RecvDataLengthMismatchException(Module.Common, Communicator.SlotNo, "CheckPatternCrcReg", 3, dataLength);
                }

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(listByteArray[i].ByteToHexStr(true));
                }

                // Replies map to lane pairs from the end: with two commands, i = 0 checks lanes 2
                // and 3 and i = 1 checks lanes 0 and 1. onorCrcBytes must therefore hold at least
                // Count × 2 entries.
                var evenIndex = listByteArray.Count * 2 - 1 - i * 2;
                var oddIndex = evenIndex - 1;
                if (logger.IsTraceEnabled)
                {
                    List<byte> recvArragy = new List<byte>();
                    List<byte> oddArragy = new List<byte>();
                    recvArragy.Add(recvBytes[0]);
                    recvArragy.Add(recvBytes[1]);
                    recvArragy.Add(recvBytes[2]);
                    recvArragy.Add(recvBytes[3]);
                    string recvCrc = recvArragy.ToArray().ByteToHexStr(true);

                    oddArragy.Add(onorCrcBytes[oddIndex][0]);
                    oddArragy.Add(onorCrcBytes[oddIndex][1]);
                    oddArragy.Add(onorCrcBytes[evenIndex][0]);
                    oddArragy.Add(onorCrcBytes[evenIndex][1]);
                    string getCrc = oddArragy.ToArray().ByteToHexStr(true);

                    var sendStr = "RecvCrc:" + recvCrc + "   GetCrc:" + getCrc;
                    logger.Trace(sendStr);
                }

                // Bytes 0–1 are compared with the odd lane and bytes 2–3 with the even lane. A
                // mismatch logs a warning whose number is Count × 2 − index, so with two commands
                // lane 3 prints as 1.
                if (recvBytes[0] != onorCrcBytes[oddIndex][0] || recvBytes[1] != onorCrcBytes[oddIndex][1])
                {
                    if (logger.IsWarnEnabled)
                    {
                        string oddOnorCrc = onorCrcBytes[oddIndex].ByteToHexStr(true);
                        var str = String.Format("******************  The {0} snor pattern crc error {1} ******************", listByteArray.Count * 2 - oddIndex, oddOnorCrc);
                        logger.Warn(str);
                    }
                }
                if (recvBytes[2] != onorCrcBytes[evenIndex][0] || recvBytes[3] != onorCrcBytes[evenIndex][1])
                {
                    if (logger.IsWarnEnabled)
                    {
                        string evenOnorCrc = onorCrcBytes[evenIndex].ByteToHexStr(true);
                        var str = String.Format("******************  The {0} snor pattern crc error {1} ******************", listByteArray.Count * 2 - evenIndex, evenOnorCrc);
                        logger.Warn(str);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 发送校验命令
        /// </summary>
        /// <param name="k7Type"></param>
        /// <param name="startSector"></param>
        /// <param name="patternLines"></param>
        /// <param name="onorCrcBytes"></param>
        /// <returns></returns>
        private List<byte[]> GetCheckPatternCrcCommand(K7Type k7Type, int startSector, int patternLines, List<byte[]> onorCrcBytes)
        {
            List<byte[]> listByteArray = new List<byte[]>();
            // Uses the same sector split as CheckPatternLoad, but over patternLines (the pattern's
            // PatternDeep) and for the given K7 type.
            int sectorCount = patternLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
            int lineCountInLastSector = (patternLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES) * 2;
            var listCmd1 = PatternHardware.ReadFF(k7Type, startSector, sectorCount, Constants.PATTERN_SECTOR_SIZE, lineCountInLastSector, K7Type.K7_U0);
            var listCmd2 = PatternHardware.ReadCrcReg(k7Type);

            listByteArray.AddRange(listCmd1);
            listByteArray.AddRange(listCmd2);

            return listByteArray;
        }

        /// <summary>
        /// 获取每片的Onor校验
        /// </summary>
        /// <param name="listOnorCrc"></param>
        /// <param name="k7Index"></param>
        /// <param name="pageByteArray"></param>
        public void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray)
        {
            // Distributes bytes round-robin: the byte at position i goes to lane i mod
            // ONOR_NUMBER. With ONOR_NUMBER 4, bytes 0, 4, 8 go to lane 0 and bytes 1, 5, 9 to
            // lane 1; appending lets later chunks continue each lane's stream.
            for (int index = 0; index < pageByteArray.Length; index++)
            {
                int onorIdx = index % FlowCatalog.Configuration.ONOR_NUMBER;
                listOnorCrc[k7Index, onorIdx].Add(pageByteArray[index]);
            }
        }

        /// <summary>
        /// 发送页命令
        /// </summary>
        /// <param name="listByteArray"></param>
        /// <param name="token"></param>
        private void SendOrders(List<byte[]> listByteArray, CancellationToken token = default(CancellationToken))
        {
            // Sends commands one at a time; a cancellation checked before each one publishes
            // "_10069" and leaves the rest unsent. CheckPatternLoad passes no token, so its sends
            // are never cancelled.
            for (int k = 0; k < listByteArray.Count; k++)
            {
                //取消任务
                if (token.IsCancellationRequested)
                {
                    OnMessageChanged(MessageFormatter.Format(Level.Debug, Module.Common, "_10069", SlotNo));
                    return;
                }
                Communicator.Send(listByteArray[k]);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(listByteArray[k].ByteToHexStr(true));
                }
            }
        }


        /// <summary>
        /// 获取页
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="sendData"></param>
        /// <returns></returns>
        private byte[] GetPage(int bytes, byte[] sendData)
        {
            List<byte> list = new List<byte>();

            // The frame is laid out as four address bytes, then the data chunk, then the reversed
            // CRC16 bytes; the CRC covers the data only.
            var bytes2 = BitConverter.GetBytes(CRC.CRC16_CCITT(sendData));
            Array.Reverse(bytes2);
            var allAddrEigthBit = GetOnorAddr(bytes);
            list.AddRange(allAddrEigthBit);
            list.AddRange(sendData);
            list.AddRange(bytes2);
            if (logger.IsTraceEnabled)
            {
                logger.Trace(string.Format("PageAddr:--{0}--", bytes) + allAddrEigthBit.ByteToHexStr(true));
            }

            return list.ToArray();
        }

        /// <summary>
        /// 获取发送的命令
        /// </summary>
        /// <param name="pageBytesArray"></param>
        /// <returns></returns>
        public List<byte[]> GetOrders(byte[] pageBytesArray)
        {
            List<byte[]> listByteArray = new List<byte[]>();
            // Commands go out in this order: File_Mode, the page data, Command_Mode, Start_Pat,
            // then Str_Dmapt_U9.
            byte[] array4 = PatternHardware.Str_Dmapt_U9;
            listByteArray.Add(PatternHardware.File_Mode);
            listByteArray.Add(pageBytesArray);
            listByteArray.Add(PatternHardware.Command_Mode);
            listByteArray.Add(PatternHardware.Start_Pat);
            listByteArray.Add(array4);
            if (logger.IsTraceEnabled)
            {
                // Traces the buffer's last two bytes, which are the CRC appended by GetPage to the
                // last K7's chunk.
                string str = new List<byte> { pageBytesArray[pageBytesArray.Length - 2], pageBytesArray[pageBytesArray.Length - 1] }.ToArray().ByteToHexStr(true);
                OnMessageChanged(str);
                logger.Trace(str);
            }

            return listByteArray;
        }

        /// <summary>
        /// 设置Onor地址
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private byte[] GetOnorAddr(int bytes)
        {
            // Reversing the int's bytes gives big-endian order on little-endian hosts; for
            // example, 12288 (0x3000) becomes 00 00 30 00.
            var bytes1 = BitConverter.GetBytes(bytes);
            Array.Reverse(bytes1);
            return bytes1;
        }

        /// <summary>
        /// On进度变化
        /// </summary>
        /// <param name="curCount"></param>
        /// <param name="maxCount"></param>
        private void OnProgess(int curCount, int maxCount)
        {
            // An event fires when curCount equals maxCount or is a multiple of 100. For example,
            // with 1000 pages, OnProgess is called for pages 1–100, and at page 100 the event
            // reports (100, 1000) with a count of 100 and then resets.
            _loadCount++;
            if (curCount == maxCount || curCount % 100 == 0)
            {
                OnProcessChanged(_loadCount, maxCount);
                _loadCount = 0;
            }
        }
   

    }
}
