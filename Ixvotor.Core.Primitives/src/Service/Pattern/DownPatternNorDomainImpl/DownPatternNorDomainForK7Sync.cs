/*
 * Loads a compiled pattern into the NOR flash behind each K7 chip of one slot and then verifies
 * it. SendPatternPage opens one binary file per chip and builds one packet per page: for every
 * chip it reads a sector-sized block, wraps it with a big-endian address and a CRC16, and appends
 * it behind two fixed leading bytes. After sending each packet it polls a busy status until the
 * status bytes read zero. While loading it also splits every block byte by byte into per-chip ONOR
 * slices, and afterwards CheckPatternLoad computes a CRC16 per slice, compares them with CRC
 * registers read back, and stores a PatternCrcContext per chip for the slot. SetAndCheckID8 and
 * ReadId8 separately configure clock and phase and check each chip's SPI read-ID replies, with
 * retries.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using System.IO;
using System.Text;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Primitives.Exceptions;

namespace Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl
{
    /// <summary>
    /// 模式下载通过K7 NOR Flash
    /// K7NOR模式下载接口
    /// 使用 K7Nor读写NOR Flash
    /// </summary>
    public class DownPatternNorDomainForK7Sync
        : PatternDomainBase, IDownPatternNorDomain
    {
        private const int LinesCount = 256;
        private const int LineByte = 128;

        public DownPatternNorDomainForK7Sync(IFlowRunnerContext context) : base(context)
        {
        }

        /// <summary>
        /// 获取文件流与读取类
        /// </summary>
        /// <param name="fileStreams"></param>
        /// <param name="binaryReader"></param>
        private void GetBinaryReader(FileStream[] fileStreams, BinaryReader[] binaryReader, string patternName,
            int slotNo, string patTempPath = null)
        {
            // When no temp path is passed, the pattern storage service derives one from the
            // pattern name.
            if (string.IsNullOrEmpty(patTempPath))
                patTempPath = PatternContext.PatternStorageService.GetPatternTempPath(patternName);

            // Opens one file per chip, named "{path}/{pattern}_K7{type}_{slot}.bin". The caller
            // owns the streams: if one open throws, the ones already opened stay in the arrays for
            // the caller's finally block to close.
            for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
            {
                // Chip index i is cast to K7Type so the file name carries that chip's enum name;
                // the slot part comes from the SlotNo property.
                string pathAndFileName = string.Format("{0}/{1}_K7{2}_{3}.bin",
                    patTempPath, patternName, (K7Type) i, SlotNo);
                // FileMode.Open throws if a chip's file is missing; in SendPatternPage that
                // surfaces as its _10014 error.
                fileStreams[i] = new FileStream(pathAndFileName, FileMode.Open, FileAccess.Read);
                binaryReader[i] = new BinaryReader(fileStreams[i]);
            }
        }

        /************ set 2 level Read ID ************/

        // sys_clk set,
        //
        // slv_sync_phase_dly_cfg logic, pattern phase dly,
        //
        // read osr id.

        #region Set And Check Node8 ID

        /// <summary>
        /// Set And Check Node 8 ID
        /// </summary>
        public void SetAndCheckID8()
        {
            // The setup is sent first. CheckId8 then gives each chip up to three failed attempts,
            // and because debugFlag is false it only reports failures as a message and never
            // throws.
            SetReadId8();
            CheckId8(3, false);
        }

        private void SetReadId8()
        {
            List<byte[]> listOrders = new List<byte[]>();
            var startK7Type = FlowCatalog.Configuration.StartK7Type;
            //sys_clk
            listOrders.Add(
                FlowRunnerContext.Pattern.ACTiming.Hardware.GetSystemClkConfigCmd(0,
                    startK7Type));
            // slv_sync_phase_dly_cfg logic, pattern phase dly
            listOrders.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSlvSyncPhaseCfgCmd(4,
                startK7Type));
            listOrders.AddRange(PatternHardware.GetReadOsrId(startK7Type));
            // The orders go out as one batch in the order they were built: clock setup, then phase
            // delay, then the read-ID orders.
            Communicator.Send(listOrders);
        }

        /// <summary>
        /// Checks every chip from index 0 to MAX_K7_COUNT - 1 and collects all failure text in one
        /// StringBuilder. With debugFlag true, the first failed chip raises _10013 carrying the
        /// whole text. Otherwise the text, empty when all chips pass, is only posted through
        /// OnMessageChanged.
        /// </summary>
        private void CheckId8(int errorNumber = 1, bool debugFlag = false)
        {
            StringBuilder strLoadErr = new StringBuilder();
            List<bool> listBool = new List<bool>();

            for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
            {
                // Each chip gets its own ONOR access order list, which ReadID8 sends and checks
                // reply by reply.
                List<byte[]> listOnorAccess = PatternHardware.OnorAccess((K7Type) i);

                bool bReadId = ReadID8(listOnorAccess, (K7Type) i, strLoadErr, errorNumber, debugFlag);

                listBool.Add(bReadId);
            }

            if (debugFlag)
            {
                for (int i = 0; i < listBool.Count; i++)
                {
                    if (!listBool[i])
                    {
                        throw new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR, Module.Primitive,
                            "_10013", null, SlotNo, strLoadErr
                        );
                    }
                }
            }
            else
            {
                OnMessageChanged(strLoadErr.ToString());
            }
        }

        #endregion

        #region not use send K7map

        /// <summary>
        /// 发送 K7MapToFpga的命令
        /// </summary>
        public void SendK7Map(CancellationToken token = new CancellationToken())
        {
            //for super vaunit no longer need map 
        }

        /// <summary>
        /// 发送 K7MapToFpga的命令
        /// </summary>
        public void SendK7Count(CancellationToken token = new CancellationToken())
        {
        }

        /// <summary>
        /// Sends the OSR ID read for one chip only, yet CheckId8 then checks every chip. It uses a
        /// single attempt each with debugFlag set, so any failure throws _10013 and no setup is
        /// re-sent.
        /// </summary>
        public void ReadId8(K7Type k7Type)
        {
            List<byte[]> listOnorAccess = PatternHardware.ReadOsrId(k7Type);
            Communicator.Send(listOnorAccess);
            CheckId8(1, true);
        }

        #endregion

        /// <summary>
        /// 读ID8 设置和检查
        /// </summary>
        /// <param name="listOnorAccess"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="errorNumber"></param>
        /// <param name="debugFlag"></param>
        /// <returns></returns>
        private bool ReadID8(List<byte[]> listOnorAccess, K7Type k7Type, StringBuilder stringBuilder, int errorNumber,
            bool debugFlag)
        {
            // A configured delay comes before the first check of every chip.
            FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
            return SendAndCheckReadId8(listOnorAccess, k7Type, stringBuilder, errorNumber, debugFlag);
        }

        /// <summary>
        /// 发送并检查读ID8
        /// </summary>
        /// <param name="listOnorAccess"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <param name="errorNumber"></param>
        /// <param name="debugFlag"></param>
        /// <returns></returns>
        private bool SendAndCheckReadId8(List<byte[]> listOnorAccess,
            K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            // Counts failed attempts; the check repeats until it passes or cnt reaches
            // errorNumber. E.g. errorNumber 3: three failed checks append three failure lines and
            // then false is returned.
            int cnt = 0;

            while (!SendListOrdersAndCheckOnorAccess(listOnorAccess, k7Type, stringBuilder))
            {
                // Outside debug mode each failure re-sends the whole clock, phase and read-ID
                // setup and waits again. In debug mode the same access orders are simply sent
                // again.
                if (!debugFlag)
                {
                    SetReadId8();
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
                }

                string errMsg = string.Format("Slot {0} K7{1} snor spi read ID fail", SlotNo, k7Type);
                stringBuilder.AppendLine(errMsg);
                logger.Error(errMsg);

                if (++cnt == errorNumber)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 发送Check执行命令和检查onor访问次数
        /// </summary>
        /// <param name="listByteArray"></param>
        /// <param name="k7Type"></param>
        /// <param name="stringBuilder"></param>
        /// <returns></returns>
        private bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, K7Type k7Type,
            StringBuilder stringBuilder)
        {
            // Every order is sent even after a failed check; ret only records whether any reply
            // failed.
            bool ret = true;
            for (int i = 0; i < listByteArray.Count; i++)
            {
                byte[] byteReceive = Communicator.Send(listByteArray[i]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                }

                // With a mock communicator, replies are not inspected, so the method returns true.
                if (!Communicator.IsMock)
                {
                    // 16进制转十进制
                    string byteStrReceive = HexHelper.ByteToHexStr(new List<byte>
                    {
                        byteReceive[0],
                        byteReceive[1],
                        byteReceive[2],
                        byteReceive[3],
                    }.ToArray(), true);

                    // At trace level the received value also goes into the caller's failure text
                    // and the message event, not only into the log.
                    if (logger.IsTraceEnabled)
                    {
                        string str = string.Format("K7Type:{0} The {1} snor spi recv crc16 : {2}",
                            k7Type, i, byteStrReceive);
                        stringBuilder.AppendLine(str);
                        OnMessageChanged(str);
                        logger.Trace(byteStrReceive);
                    }

                    // Only the first four reply bytes, as a hex string, are compared by
                    // CheckSpiRecv with the configured expected reply; a reply shorter than four
                    // bytes throws on indexing above.
                    if (!PatternHardware.CheckSpiRecv(byteStrReceive,
                        FlowCatalog.Configuration.SNOR_SPI_RECVSTR_BYTES))
                        ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// 检查模式是否下载成功
        /// </summary>
        /// <param name="patternMessageBase"></param>
        public void CheckPatternLoad(PatternRecordLoad patternMessageBase)
        {
        }


        /// <summary>
        /// 检查模式是否下载成功
        /// </summary>
        /// <param name="patternMessageBase"></param>
        private void CheckPatternLoad(PatternRecordLoad patternMessageBase, List<byte>[,] listOnorCrc)
        {
            // With IS_CHECK_PATTERN_LOADING off, nothing is read back or stored, matching
            // SendPatternPage, which then also skips filling the slices.
            if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
            {
                var k7Count = FlowCatalog.Configuration.MAX_K7_COUNT;
                int k7Index = 0;

                #region 检查模式是否下载成功的变量

                K7Type kType = FlowCatalog.Configuration.StartK7Type;
                int startBlock = patternMessageBase.StartAddr;
                int lines = patternMessageBase.FilledLines;

                // Splits the line count into whole sectors plus twice the leftover lines. E.g. if
                // PAT_SECTOR_SIZE_LINES were 256 and FilledLines 600, blockCount is 2 and
                // pageCount is (600 % 256) * 2 = 176.
                int blockCount = lines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
                int pageCount = lines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;

                // The read-out orders cover the loaded area from StartAddr on the start chip, and
                // they are sent before any CRC register is read.
                var listCheck = PatternHardware.ReadFF(kType, startBlock, blockCount,
                    Constants.PATTERN_SECTOR_SIZE, pageCount);

                SendOrders(listCheck);

                #endregion

                // For each chip, the code computes the expected slice CRCs, compares them with the
                // read-back registers, then records a CRC context; the returned offset shifts the
                // next chip's StartBlock.
                for (int j = 0; j < k7Count; j++)
                {
                    List<byte[]> listPatternCrc = new List<byte[]>();

                    GetOnorCrc16(listOnorCrc, j, listPatternCrc);

                    // The comparison result is not used here; mismatches appear only as warnings
                    // logged by SendListOrdersAndCheckReadCrcReg.
                    CheckPatternCrcReg(patternMessageBase, (K7Type) j, listPatternCrc);

                    // k7Index is passed as the offset argument and j as the chip index; the result
                    // is the offset plus PAR_SECTOR_HAVE_PAGE_COUNT, used for the next chip.
                    k7Index = AddCRCContext(patternMessageBase, k7Index, j, listPatternCrc);
                }
            }
        }

        /// <summary>
        /// 发送模式页数据
        /// </summary>
        /// <param name="patternMessageBase"></param>
        /// <param name="pageAddr"></param>
        /// <param name="allPageIndex"></param>
        /// <param name="allPageCount"></param>
        /// <param name="allPatternCount"></param>
        /// <param name="patTempPath"></param>
        public List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr, int allPageIndex,
            int allPageCount, int allPatternCount, string patTempPath = null,
            CancellationToken token = new CancellationToken())
        {
            // Loads BlockDeep pages starting at pageAddr, one packet per page holding that page's
            // block for every chip, and returns every packet sent. It returns null on cancellation
            // or when BlockDeep is not positive. allPageIndex and allPageCount serve only the
            // progress report across a larger load.
            int k7Count = FlowCatalog.Configuration.MAX_K7_COUNT;
            K7Type kType = FlowCatalog.Configuration.StartK7Type;

            FileStream[] fileStreams = new FileStream[k7Count];
            BinaryReader[] binaryReader = new BinaryReader[k7Count];

            try
            {
                GetBinaryReader(fileStreams, binaryReader, patternMessageBase.PatternName, SlotNo, patTempPath);

                #region 发送除CheckPatternLoad的命令

                List<byte[]> listOrdersAll = new List<byte[]>();
                int blockIndex = 0;
                LinkedList<byte> linkedListPage = new LinkedList<byte>();
                byte[] readBuf;

                // Holds one byte list per chip and ONOR slice. Each list gathers every byte read
                // for that chip over the whole load, so the CRCs in CheckPatternLoad cover all
                // pages, not just the last.
                List<byte>[,] listOnorCrcCheckPattern = new List<byte>[k7Count, FlowCatalog.Configuration.ONOR_NUMBER];
                if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                {
                    NewListBytes(listOnorCrcCheckPattern);
                }

                //Pattern loading
                while (true)
                {
                    // Cancellation is checked before reading each page and again after sending it.
                    // Both paths post _10069 and return null without running the load check.
                    if (token.IsCancellationRequested)
                    {
                        OnMessageChanged(MessageFormatter.Format(Ixvotor.Core.Globalization.Level.INFO,
                            Module.Primitive, "_10069", SlotNo));
                        return null;
                    }

                    // A fresh packet per page starts with two fixed bytes, and each chip's wrapped
                    // block is appended after them in chip order.
                    linkedListPage = new LinkedList<byte>();
                    linkedListPage.AddLast(14);
                    linkedListPage.AddLast(116);

                    for (int j = 0; j < FlowCatalog.Configuration.MAX_K7_COUNT; j++)
                    {
                        // Each call advances that chip's file by one sector-sized block. At end of
                        // file ReadBytes returns fewer bytes or none, and that shorter block is
                        // still wrapped and sent.
                        readBuf = binaryReader[j].ReadBytes(FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES);
                        // The address is pageAddr times the page size in bytes, the same for every
                        // chip in this packet.
                        GetPage(pageAddr * FlowCatalog.Configuration.PAT_PAGE_SIZE_BYTES, readBuf).ToList().ForEach(
                            x => { linkedListPage.AddLast(x); });
                        //GetEachPieceOnorBytes
                        if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                        {
                            GetEachPieceOnorBytes(listOnorCrcCheckPattern, j, readBuf);
                        }
                    }

                    // GetOrders returns a one-element list, so each page is one send;
                    // listOrdersAll keeps every packet for the return value.
                    List<byte[]> orders = GetOrders(linkedListPage.ToArray());
                    listOrdersAll.AddRange(orders);

                    Communicator.Send(orders, token);
                    // After the configured per-page delay, CheckBusyState polls until idle before
                    // the next page is built.
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_AFTER_LOADING_ONE_PAGE_MS);

                    if (token.IsCancellationRequested)
                    {
                        OnMessageChanged(MessageFormatter.Format(Ixvotor.Core.Globalization.Level.INFO,
                            Module.Primitive,
                            "_10069", SlotNo));
                        return null;
                    }

                    // The busy poll uses K7_0's status command for every page; blockIndex is
                    // passed only for its warning log.
                    CheckBusyState(patternMessageBase, K7Type.K7_0, blockIndex);
                    pageAddr++;
                    blockIndex++;
                    allPageIndex++;
                    // From 99% on, OnProgress gets (99, 100), which meets neither of its report
                    // conditions, so those pages only add to loadCnt.
                    if (((double) allPageIndex / allPageCount) >= 0.99)
                    {
                        OnProgress(99, 100);
                    }
                    else
                    {
                        OnProgress(allPageIndex, allPageCount);
                    }

                    // blockIndex starts at 0 and rises by one per page, so the loop stops after
                    // exactly BlockDeep pages. The greater-than branch is reached only when
                    // BlockDeep is zero or negative, after one page has already been sent.
                    if (blockIndex == patternMessageBase.BlockDeep)
                    {
                        break;
                    }
                    else if (blockIndex > patternMessageBase.BlockDeep)
                    {
                        //用来防止该 STIL 文件 pattern 编译结果 BLOCK_COUNTS 有误
                        OnErrorOccured(new Exception("该 STIL 文件 pattern 编译信息有误，请重新编译"));

                        return null;
                    }
                }

                // Runs only after a full load and uses the slice bytes gathered above.
                CheckPatternLoad(patternMessageBase, listOnorCrcCheckPattern);
                return listOrdersAll;

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, a short busy reply or an error from the
                // load check, is logged with the page address reached. It is then rethrown as
                // _10014 with the original as inner exception.
                logger.Error(ex, string.Format("Slot {0} PatternName:{1} pageAddr:{2} loading error",
                    SlotNo, patternMessageBase.PatternName, pageAddr));

                throw new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR, Module.Primitive,
                    "_10014", ex,
                    SlotNo, patternMessageBase.PatternName, pageAddr);
            }
            finally
            {
                // Streams and readers are closed for every chip that was opened, whether the load
                // finished, returned null or threw.
                for (int i = 0; i < k7Count; i++)
                {
                    if (fileStreams[i] != null)
                    {
                        fileStreams[i].Close();
                        fileStreams[i].Dispose();
                    }

                    if (binaryReader[i] != null)
                    {
                        binaryReader[i].Close();
                        binaryReader[i].Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the CRC record for one chip. StartBlock is StartAddr plus the running offset, CRC
        /// holds the read-out and CRC-register orders for a later check, and Expected holds the
        /// slice CRCs computed from the loaded data. E.g. with StartAddr 100 and
        /// PAR_SECTOR_HAVE_PAGE_COUNT 8, chip 0 gets StartBlock 100 and chip 1 gets 108.
        /// </summary>
        private int AddCRCContext(PatternRecordLoad patternInfo, int blockIndex, int k7Index,
            List<byte[]> listPatternCrc)
        {
            int curStatingI = patternInfo.StartAddr + blockIndex;

            PatternCrcContext patternCrcContext = new PatternCrcContext();
            patternCrcContext.StartBlock = curStatingI;
            patternCrcContext.Deep = patternInfo.PatternDeep;
            patternCrcContext.PatternName = patternInfo.PatternName + (K7Type) k7Index + string.Format("_Sector_{0}_",
                curStatingI);
            patternCrcContext.SlotNo = SlotNo;
            patternCrcContext.Type = Convert.ToInt32(k7Index);
            blockIndex = blockIndex + FlowCatalog.Configuration.PAR_SECTOR_HAVE_PAGE_COUNT;

            patternCrcContext.CRC = GetCheckPatternCrcCommand((K7Type) k7Index, patternCrcContext.StartBlock,
                patternCrcContext.Deep, listPatternCrc);
            patternCrcContext.Expected = listPatternCrc;
            // Records are appended to a per-slot list indexed from zero, so SlotNo is taken as
            // 1-based here.
            PatternContext.ListPatternCrcContext[SlotNo - 1].Add(patternCrcContext);
            return blockIndex;
        }

        /// <summary>
        /// Must run before GetEachPieceOnorBytes, which adds to these lists without a null check.
        /// </summary>
        private void NewListBytes(List<byte>[,] listOnorCrc)
        {
            for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
            {
                for (int j = 0; j < FlowCatalog.Configuration.ONOR_NUMBER; j++)
                {
                    listOnorCrc[i, j] = new List<byte>();
                }
            }
        }

        /// <summary>
        /// 检查k7的busy状态
        /// </summary>
        /// <param name="patternMessageBase"></param>
        private void CheckBusyState(PatternRecordLoad patternMessageBase, K7Type k7Type, int pageCount)
        {
            // The status command is obtained for the given chip, then its first two bytes are
            // overwritten with fixed values before polling.
            byte[] cmd = PatternHardware.GetOnorMasterStatus(k7Type);
            cmd[0] = (byte) 14;
            cmd[1] = 178;

            int rstCount = 0;

            // Polls with no upper bound. It leaves only when the status bytes at positions 3, 7,
            // 11 and 15 are all zero, after one send on a mock communicator, or by throwing on a
            // reply shorter than 16 bytes.
            while (true)
            {
                byte[] recvData = Communicator.Send(cmd);

                if (Communicator.IsMock)
                {
                    break;
                }

                int dataLength = recvData?.Length ?? 0;

                if (dataLength < 16)
                {
                    if (recvData != null) logger.Error("K7Error recvData error,data:" + HexHelper.ByteArrayToString(recvData));

                    throw new
                        RecvDataLengthMismatchException(Module.Primitive, Communicator.SlotNo, "CheckBusyState", 16,
                            dataLength);
                }

                if (recvData[3] == 0 && recvData[7] == 0 && recvData[11] == 0 && recvData[15] == 0)
                {
                    break;
                }

                // Each busy round waits the configured delay and logs a warning with the round
                // count and the four status bytes.
                FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_LOADING_CHECKBUSY_MS);
                rstCount++;
                logger.Warn(String.Format("K7Error - cnt={0} pat={1}, K7={2}, pageCnt={3},recvData:{4}",
                    rstCount, patternMessageBase, k7Type, pageCount,
                    HexHelper.ByteArrayToString(new[] {recvData[3], recvData[7], recvData[11], recvData[15]})));
            }
        }

        /// <summary>
        ///  获取模式CRC16
        /// </summary>
        /// <param name="listOnorCrc"></param>
        /// <param name="k7Index"></param>
        /// <param name="listPatternCrc"></param>
        private void GetOnorCrc16(List<byte>[,] listOnorCrc, int k7Index, List<byte[]> listPatternCrc)
        {
            // Computes one CRC16 per ONOR slice of this chip, stores its bytes reversed (most
            // significant first on little-endian hosts), and keeps slice order 0 to ONOR_NUMBER -
            // 1, which SendListOrdersAndCheckReadCrcReg relies on.
            for (int j = 0; j < FlowCatalog.Configuration.ONOR_NUMBER; j++)
            {
                byte[] SFcrc = BitConverter.GetBytes(CRC.CRC16_CCITT(listOnorCrc[k7Index, j].ToArray(), 0));
                Array.Reverse(SFcrc);
                listPatternCrc.Add(SFcrc); //获取crc的list
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(String.Format("K7{0} : Onor_{1} {2}", k7Index,
                        listOnorCrc.Length - j, HexHelper.ByteToHexStr(SFcrc, true)));
                }
            }
        }

        /// <summary>
        /// 读取寄存器对比Crc
        /// </summary>
        /// <param name="patternInfo"></param>
        /// <returns></returns>
        private bool CheckPatternCrcReg(PatternRecordLoad patternInfo, K7Type k7Type, List<byte[]> onorCrcBytes)
        {
            // The CRC register read orders are prepared first, the busy state is polled until
            // idle, and only then are they sent; the result is true whenever no exception occurs.
            List<byte[]> listReadCrc =
                PatternHardware
                    .ReadCrcReg(k7Type); //获取读取模式Crc的命令 //ff012802 cfg_r_span{cfg_reg 00003420 0x00003014 07e1}
            CheckBusyState(patternInfo, k7Type, 0); //读取 ff012001 cbus_busy_state

            if (!SendListOrdersAndCheckReadCrcReg(listReadCrc, onorCrcBytes)) //列表发送 读取模式Crc的命令
                return false;

            return true;
        }

        /// <summary>
        /// 发送读取模式Crc的命令
        /// </summary>
        /// <param name="listByteArray"></param>
        /// <param name="onorCrcBytes"></param>
        /// <returns></returns>
        private bool SendListOrdersAndCheckReadCrcReg(List<byte[]> listByteArray, List<byte[]> onorCrcBytes)
        {
            // Each reply carries two CRCs: bytes 0-1 are compared with entry index1 and bytes 2-3
            // with entry index0. onorCrcBytes needs at least twice as many entries as there are
            // orders.
            for (int i = 0; i < listByteArray.Count; i++)
            {
                byte[] byteRecv = Communicator.Send(listByteArray[i]);

                if (!Communicator.IsMock)
                {
                    int recvLength = byteRecv != null ? byteRecv.Length : 0;
                    if (recvLength < 3)
                    {
                        throw new
                            RecvDataLengthMismatchException(Module.Primitive, Communicator.SlotNo, "CheckPatternCrcReg",
                                3, recvLength);
                    }

                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                    }

                    // Orders map to slices from the top down. With two orders, order 0 gives
                    // index0 3 and index1 2, and order 1 gives index0 1 and index1 0.
                    int index0 = listByteArray.Count * 2 - 1 - i * 2;
                    int index1 = index0 - 1;

                    if (logger.IsTraceEnabled)
                    {
                        List<byte> listRecvStr = new List<byte>();
                        List<byte> listByte2 = new List<byte>();

                        listRecvStr.Add(byteRecv[0]);
                        listRecvStr.Add(byteRecv[1]);
                        listRecvStr.Add(byteRecv[2]);
                        listRecvStr.Add(byteRecv[3]);

                        string recvStr = HexHelper.ByteToHexStr(listRecvStr.ToArray(), true);

                        listByte2.Add(onorCrcBytes[index1][0]);
                        listByte2.Add(onorCrcBytes[index1][1]);
                        listByte2.Add(onorCrcBytes[index0][0]);
                        listByte2.Add(onorCrcBytes[index0][1]);

                        string list_byte_crc_str = HexHelper.ByteToHexStr(listByte2.ToArray(), true);
                        string strLog = "RecvCrc:" + recvStr + "   GetCrc:" + list_byte_crc_str;

                        logger.Trace(strLog);
                    }

                    // A mismatch is only logged as a warning, with a one-based position counted
                    // from the end; it neither stops the loop nor changes the return value.
                    if (byteRecv[0] != onorCrcBytes[index1][0]
                        || byteRecv[1] != onorCrcBytes[index1][1])
                    {
                        if (logger.IsWarnEnabled)
                        {
                            var errCrc = HexHelper.ByteToHexStr(onorCrcBytes[index1], true);
                            string strLog = string.Format(
                                "******************  The {0} snor pattern crc error {1} ******************",
                                listByteArray.Count * 2 - index1, errCrc);
                            logger.Warn(strLog);
                        }
                    }

                    if (byteRecv[2] != onorCrcBytes[index0][0]
                        || byteRecv[3] != onorCrcBytes[index0][1])
                    {
                        if (logger.IsWarnEnabled)
                        {
                            var errCrc = HexHelper.ByteToHexStr(onorCrcBytes[index0], true);
                            string strLog = string.Format(
                                "******************  The {0} snor pattern crc error {1} ******************",
                                listByteArray.Count * 2 - index0, errCrc);
                            logger.Warn(strLog);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 获得检查模式Crc的命令
        /// </summary>
        /// <param name="k7Type"></param>
        /// <param name="startSector"></param>
        /// <param name="patternLines"></param>
        /// <returns></returns>
        private List<byte[]> GetCheckPatternCrcCommand(K7Type k7Type, int startSector, int patternLines,
            List<byte[]> onorCrcBytes)
        {
            // Builds, without sending, the orders that read out the loaded area followed by the
            // CRC register reads. patternLines is split into sectors and a doubled remainder as in
            // CheckPatternLoad.
            List<byte[]> listOrders = new List<byte[]>();
            int blockCount = patternLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
            int pageCount = patternLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;

            var listPatternCrc = PatternHardware.ReadFF(k7Type, startSector, blockCount,
                Constants.PATTERN_SECTOR_SIZE, pageCount);
            var listReadCrc = PatternHardware.ReadCrcReg(k7Type);
            listOrders.AddRange(listPatternCrc);
            listOrders.AddRange(listReadCrc);
            return listOrders;
        }

        /// <summary>
        /// 获得每一小片ONORCRC的字节
        /// </summary>
        /// <param name="listOnorCrc"></param>
        /// <param name="k7Index"></param>
        /// <param name="pageByteArray"></param>
        public void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray)
        {
            // Byte i of the block goes to slice i % ONOR_NUMBER. E.g. with ONOR_NUMBER 4, bytes 0,
            // 4 and 8 go to slice 0 and bytes 1, 5 and 9 to slice 1, across every page of the
            // load.
            for (int i = 0; i < pageByteArray.Length; i++)
            {
                //for sl9100
                int onorIndex = i % FlowCatalog.Configuration.ONOR_NUMBER;
                listOnorCrc[k7Index, onorIndex].Add(pageByteArray[i]);
            }
        }

        #region 发送命令

        /// <summary>
        /// 发送除LoadPattern的其他命令
        /// </summary>
        /// <param name="listByteArray"></param>
        private void SendOrders(List<byte[]> listByteArray, CancellationToken token = new CancellationToken())
        {
            // Throws OperationCanceledException before the next order once the token is cancelled;
            // orders already sent stay sent. CheckPatternLoad passes the default token, which is
            // never cancelled.
            for (int i = 0; i < listByteArray.Count; i++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                Communicator.Send(listByteArray[i]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                }
            }
        }

        /// <summary>
        /// 获得页数据
        /// </summary>
        /// <param name="sendData"></param>
        /// <returns></returns>
        private byte[] GetPage(int bytes, byte[] sendData)
        {
            // Produces the 4-byte address, then the data, then the data's CRC16 with its bytes
            // reversed; the CRC covers the data only, not the address.
            List<byte> linkedListOrders = new List<byte>();
            byte[] SFcrc = BitConverter.GetBytes(CRC.CRC16_CCITT(sendData, 0));
            Array.Reverse(SFcrc);

            byte[] onorAddr = GetOnorAddr(bytes);
            linkedListOrders.AddRange(onorAddr);
            linkedListOrders.AddRange(sendData);
            linkedListOrders.AddRange(SFcrc);

            if (logger.IsTraceEnabled)
            {
                string strTest = String.Format("PageAddr:--{0}--", bytes) + HexHelper.ByteToHexStr(onorAddr, true);
                logger.Trace(strTest);
            }

            return linkedListOrders.ToArray();
        }

        /// <summary>
        /// 得到发送命令的列表
        /// </summary>
        /// <param name="pageBytesArray"></param>
        public List<byte[]> GetOrders(byte[] pageBytesArray)
        {
            // Every page goes out as one single order; the trace text shows the packet's last two
            // bytes, which come from the end of the last chip's CRC.
            List<byte[]> orders = new List<byte[]>();
            orders.Add(pageBytesArray);

            if (logger.IsTraceEnabled)
            {
                string strcrc = HexHelper.ByteToHexStr(
                    new List<byte>
                    {
                        pageBytesArray[pageBytesArray.Length - 2], pageBytesArray[pageBytesArray.Length - 1]
                    }.ToArray(), true);

                OnMessageChanged(strcrc);
                logger.Trace(strcrc);
            }

            return orders;
        }


        /// <summary>
        /// 获得页地址
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private byte[] GetOnorAddr(int bytes)
        {
            // BitConverter gives the host's byte order, and the reversal puts the most significant
            // byte first on little-endian hosts, e.g. 256 becomes 00 00 01 00.
            byte[] onorAddr = BitConverter.GetBytes(bytes);
            Array.Reverse(onorAddr);
            return onorAddr;
        }

        /// <summary>
        /// 制作进度条
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="allPageCount"></param>
        private void OnProgress(int pageIndex, int allPageCount)
        {
            // loadCnt counts calls since the last report, so OnProcessChanged receives that batch
            // size rather than a position. E.g. counting from page 1, reports come at pages 500
            // and 1000, each with 500.
            loadCnt++;

            if (pageIndex == allPageCount || pageIndex % 500 == 0)
            {
                OnProcessChanged(loadCnt, allPageCount);
                loadCnt = 0;
            }
        }

        /// <summary>
        /// Kept on the instance and reset only when a report is made, so a partial count can carry
        /// over from one load to the next.
        /// </summary>
        private int loadCnt;

        #endregion
    }
}
