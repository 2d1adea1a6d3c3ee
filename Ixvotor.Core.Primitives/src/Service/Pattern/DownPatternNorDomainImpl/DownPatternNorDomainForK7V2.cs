/*
 * Loads pattern data into every K7 device of a slot and checks the devices' SPI read ID and CRC
 * replies through the Communicator. SetAndCheckID8 and ReadId8 send ID commands, then CheckId8
 * replays access commands per K7 and either throws or reports a message on failure.
 * SendPatternPage opens one temp binary file per K7, builds one frame per page from each file's
 * next sector, sends it, waits until the busy status clears and reports progress until BlockDeep
 * pages are done. With loading checks on, the sent bytes are also split into per-K7 lists whose
 * CRC16 values are compared with device registers and stored as PatternCrcContext entries.
 */
namespace Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl
{
    using Newtonsoft.Json;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Text;
    using Ixvotor.Core.Common;
    using Ixvotor.Core.Globalization;
    using Ixvotor.Core.Gramar;
    using Ixvotor.Core.Model;
    using Ixvotor.Core.Model.Pattern;
    ///<summary>下载Pattern
    ///</summary>
    public class DownPatternNorDomainForK7V2 : PatternDomainBase, IDownPatternNorDomain
    {
        #region Fields

        private const int LinesCount = 256;

        private const int LineByte = 128;
        /// <summary>
        /// Counts OnProgress calls since the last OnProcessChanged report; it lives on the
        /// instance, so a count left over from one SendPatternPage call carries into the next.
        /// </summary>
        private int _loadCount = 0;
        #endregion Fields

        #region Constructors

        public DownPatternNorDomainForK7V2(IFlowRunnerContext context)
            : base(context)
        {
        }

        #endregion Constructors


        /// <summary>
        /// Opens one FileStream and BinaryReader per K7 index from 0 to MAX_K7_COUNT - 1, named
        /// "{temp}/{pattern}_K7{type}_{slot}.bin", where the type is the K7Type name for that
        /// index. Each stream goes into the caller's array as soon as it opens, so if a later file
        /// is missing, the caller's finally block can still close the ones already opened.
        /// </summary>
        private void GetBinaryReader(FileStream[] fileStreams, BinaryReader[] binaryReader, string patternName, int slotNo, string patTempPath = null)
        {
            // A null or empty path falls back to the pattern storage service's temp folder for
            // this pattern.
            if (string.IsNullOrEmpty(patTempPath))
            {
                patTempPath = PatternContext.PatternStorageService.GetPatternTempPath(patternName);
            }
            for (int k7Index = 0; k7Index < FlowCatalog.Configuration.MAX_K7_COUNT; k7Index++)
            {
                string pat_k7_file_path = String.Format(@"{0}/{1}_K7{2}_{3}.bin", patTempPath, patternName, (K7Type)k7Index, SlotNo);
                fileStreams[k7Index] = new FileStream(pat_k7_file_path, FileMode.Open, FileAccess.Read);
                binaryReader[k7Index] = new BinaryReader(fileStreams[k7Index]);
            }
        }


        #region IDownPatternService 成员
        /// <summary>
        ///  check spi ID 所有操作的顺序位置不能有改动
        /// </summary>
        public void SetAndCheckID8()
        {
            // The setup commands must reach the device before the ID check reads replies; CheckId8
            // gets three attempts per K7 in debug mode, so any K7 that fails all three throws.
            this.SetReadId8();
            if (FlowRunnerContext.FlowConfiguration.CheckReadId)
            {
                this.CheckId8(3, true);
            }
        }

        /// <summary>
        /// Sends the clock divider and slvsync phase settings, then the commands that read the K7
        /// ID, as one batch and only for the configured start K7. The token is a fresh one that is
        /// never cancelled, so the batch cannot be stopped from outside.
        /// </summary>
        private void SetReadId8()
        {
            List<byte[]> listPatternCmd = new List<byte[]>(); 
            K7Type k7Type = FlowCatalog.Configuration.StartK7Type;
            listPatternCmd.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSystemClkConfigCmd(0, k7Type));  //设置系统时钟分频
            listPatternCmd.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSlvSyncPhaseCfgCmd(4, k7Type));   //设置slvsync Phase
            listPatternCmd.AddRange(PatternHardware.GetReadOsrId(k7Type)); //读取K7ID
            Communicator.Send(listPatternCmd, new global::System.Threading.CancellationToken());

        }

        /// <summary>
        /// Runs the ID check for each K7 and gathers every failure line in one StringBuilder.
        /// errorNumber is the number of failed attempts allowed per K7, and debugFlag chooses
        /// between throwing and only reporting.
        /// </summary>
        private void CheckId8(int errorNumber = 1 , bool debugFlag = true)
        {
            StringBuilder builder = new StringBuilder();

            List<bool> listIdKs = new global::System.Collections.Generic.List<bool>();
            int max_k7_count = FlowCatalog.Configuration.MAX_K7_COUNT;
            // Hardware abstraction PGB002 checks only the first K7 index.
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.PGB002)
            {
                max_k7_count = 1;
            }
            for (int k7Index = 0; k7Index < max_k7_count; k7Index++)
            {
                List<byte[]> listOnorAccess = PatternHardware.OnorAccess((K7Type)k7Index);
                bool id8 = ReadID8(listOnorAccess, (K7Type)k7Index, builder, errorNumber, debugFlag);
                listIdKs.Add(id8);
            }

            // Every K7 has already been checked by this point, so in debug mode the first failed
            // K7 throws _10013 with the slot and the full log from all of them. Without debug
            // mode, failures only go out as a message and the method returns normally.
            if (debugFlag)
            {
                for (int i = 0; i < listIdKs.Count; i++)
                {
                    if (!listIdKs[i])
                    {
                        throw new IxvotorException(Globalization.Level.Error, Globalization.Module.PatternLib, "_10013", null, new object[] { SlotNo, builder });
                    }
                }
            }
            else
            {
                OnMessageChanged(builder.ToString());
            }
        }

        public void SendK7Map(global::System.Threading.CancellationToken token = default(global::System.Threading.CancellationToken))
        { }
        public void SendK7Count(global::System.Threading.CancellationToken token = default(global::System.Threading.CancellationToken))
        { }

        /// <summary>
        /// Sends the read-ID commands for a single K7, then checks every K7 with the defaults of
        /// one attempt and debug mode, so any failing K7 throws at once.
        /// </summary>
        public void ReadId8(K7Type k7Type)
        {
            List<byte[]> listPatternCmd = PatternHardware.ReadOsrId(k7Type);
            Communicator.Send(listPatternCmd, new global::System.Threading.CancellationToken());
            this.CheckId8();

        }

        /// <summary>
        /// Waits DELAY_BEFORE_READ_ID_MS once before the first attempt; later attempts wait only
        /// when SendAndCheckReadId8 resends the setup.
        /// </summary>
        private bool ReadID8(List<byte[]> listOnorAccess, K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
            return SendAndCheckReadId8(listOnorAccess, k7Type, stringBuilder, errorNumber,debugFlag);
        }

        /// <summary>
        /// Retries the access check until it passes or errorNumber failures have been counted. For
        /// example, errorNumber 3 gives at most three attempts, and each failure adds a log line.
        /// Outside debug mode, each retry first resends the ID setup commands and waits again; in
        /// debug mode it retries at once. The counter reaches 1 on the first failure, so an
        /// errorNumber of zero or less never matches and retries go on until a check passes.
        /// </summary>
        private bool SendAndCheckReadId8(List<byte[]> listOnorAccess, K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            int index = 0;
            while (!SendListOrdersAndCheckOnorAccess(listOnorAccess, k7Type, stringBuilder))
            {

                if (!debugFlag)
                {
                    this.SetReadId8();
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
                }
                String str = String.Format("Slot {0} K7{1} snor spi read ID fail", SlotNo, k7Type);
                stringBuilder.AppendLine(str);
                logger.Error(str);
                index++;
                if (index == errorNumber)
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Sends each command and passes the first four reply bytes, as a hex string, to
        /// CheckSpiRecv together with SNOR_SPI_RECVSTR_BYTES. A failed reply makes the result
        /// false, but the remaining commands are still sent. With a mock communicator no reply is
        /// checked and the result is always true.
        /// </summary>
        private bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, K7Type k7Type, StringBuilder stringBuilder)
        {
            bool isSend = true;
            for (int index = 0; index < listByteArray.Count; index++)
            {
                byte[] recvBytesArr = Communicator.Send(listByteArray[index]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[index], true));
                }

                if (!Communicator.IsMock)
                {
                    List<byte> recvBytes = new List<byte>() {
                        recvBytesArr[0],
                        recvBytesArr[1],
                        recvBytesArr[2],
                        recvBytesArr[3]
                    };

                    string r = HexHelper.ByteToHexStr(recvBytes.ToArray(), true);

                    // Only when trace logging is enabled are the replies also added to the
                    // caller's log and raised as messages.
                    if (logger.IsTraceEnabled)
                    {
                        string msgInfo = String.Format("K7Type:{0} The {1} snor spi recv crc16 : {2}", k7Type, index, r);
                        stringBuilder.AppendLine(msgInfo);
                        OnMessageChanged(msgInfo);
                        logger.Trace(r);
                    }
                    if (!PatternHardware.CheckSpiRecv(r, FlowCatalog.Configuration.SNOR_SPI_RECVSTR_BYTES))
                    {
                        isSend = false;
                    }
                }
            }
            return isSend;
        }

        /// <summary>
        /// 校验Crc
        /// </summary>
        /// <param name="patternMessageBase"></param>
        public void CheckPatternLoad(PatternRecordLoad patternMessageBase)
        {
        }

        /// <summary>
        /// Verifies the loaded pattern when IS_CHECK_PATTERN_LOADING is set. It first sends the
        /// ReadFF commands for the loaded range through the start K7. Then, for each K7, it turns
        /// the collected bytes into CRC16 values, compares them with the device CRC registers and
        /// records a PatternCrcContext.
        /// </summary>
        private void CheckPatternLoad(PatternRecordLoad patternMessageBase, List<byte>[,] listOnorCrc)
        {
            if (this.FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
            {
                int max_k7_count = this.FlowCatalog.Configuration.MAX_K7_COUNT;

                int crcContextblockIndex = 0;
                K7Type k7Type = FlowCatalog.Configuration.StartK7Type;

                int startSector = patternMessageBase.StartAddr;
                int patternLines = patternMessageBase.FilledLines;
                // Splits the filled lines into whole sectors and a remainder; % and * share
                // precedence, so the remainder is doubled. For example, with 1000 lines and a
                // sector size of 256 lines, sectorDeep is 3 and surplusLines is (1000 % 256) * 2 =
                // 464.
                int sectorDeep = patternLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
                int surplusLines = patternLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;

                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("CheckPatternLoad startSector:{0},patternLines:{1},sectorDeep:{2},surplusLines:{3}", startSector, patternLines, sectorDeep, surplusLines));
                }

                List<byte[]> listByteFFOrder = PatternHardware.ReadFF(k7Type, startSector, sectorDeep, FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES, surplusLines);
                SendOrders(listByteFFOrder);

                for (int i = 0; i < max_k7_count; i++)
                {
                    List<byte[]> listPatternCrc = new List<byte[]>();
                    this.GetOnorCrc16(listOnorCrc, i, listPatternCrc);

                    // Mismatches are logged as warnings inside this check, and the loop goes on
                    // either way.
                    this.CheckPatternCrcReg(patternMessageBase, (K7Type)i, listPatternCrc);
                    // AddCRCContext returns the advanced index, so each K7's context starts
                    // PAR_SECTOR_HAVE_PAGE_COUNT blocks after the previous one.
                    crcContextblockIndex = this.AddCRCContext(patternMessageBase, crcContextblockIndex, i, listPatternCrc);
                }
            }
        }
        #endregion IDownPatternService 成员

        /// <summary>发送Pattern的对应的Page
        ///</summary>
        ///<param name="pageAddr">Page号</param>
        public List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr, int allPageIndex, int allPageCount, int allPatternCount, string patTempPath = null, global::System.Threading.CancellationToken token = default(global::System.Threading.CancellationToken))
        {
            // Loads BlockDeep pages starting at pageAddr and returns every frame it sent. It
            // returns null when the token is cancelled or when more pages than BlockDeep are
            // counted. allPageIndex and allPageCount only drive progress across several patterns.
            // Any other failure is logged and rethrown as _10014 with the slot, pattern name and
            // current page address.
            int max_k7_count = this.FlowCatalog.Configuration.MAX_K7_COUNT;
            K7Type k7Type = FlowCatalog.Configuration.StartK7Type;

            FileStream[] fileStreams = new FileStream[max_k7_count];
            BinaryReader[] binaryReader = new BinaryReader[max_k7_count];

            try
            {
                this.GetBinaryReader(fileStreams, binaryReader, patternMessageBase.PatternName, SlotNo,patTempPath);

                List<byte[]> orderList = new List<byte[]>();

                // Crc校验的List
                List<byte>[,] listOnorCrc = new List<byte>[max_k7_count, FlowCatalog.Configuration.ONOR_NUMBER];

                // The per-K7, per-ONOR lists are only created when load checking is on; otherwise
                // they stay null and nothing writes into them.
                if (this.FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                {
                    NewListBytes(listOnorCrc);
                }

                // Counts the pages loaded in this call; it is compared with BlockDeep to end the
                // loop.
                int countPadBlocksLoaded = 0;

                LinkedList<byte> linkedListPage = new LinkedList<byte>();

                while (true)
                {
                    // Cancellation is checked before each page and again after each send. It
                    // reports _10069 and returns null instead of throwing.
                    if (token.IsCancellationRequested)
                    {
                        this.OnMessageChanged(MessageFormatter.Format(Level.KeyNode, Module.PatternLib, "_10069", SlotNo));
                        return null;
                    }
                    // Each page gets a fresh frame that starts with the two fixed bytes 0x0E and
                    // 0x74, followed by one segment per K7.
                    linkedListPage = new LinkedList<byte>();
                    linkedListPage.AddLast(0x0E);
                    linkedListPage.AddLast(0x74);


                    for (int k7Index = 0; k7Index < FlowCatalog.Configuration.MAX_K7_COUNT; k7Index++)
                    {
                        // Each iteration takes the next PAT_SECTOR_SIZE_BYTES from every K7 file
                        // in turn, since the readers stay open across pages. At end of file
                        // ReadBytes returns a shorter or empty array, which is still framed.
                        byte[] readPageBytes = binaryReader[k7Index].ReadBytes(FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES);

                        // A segment is the 4-byte address, then the data, then its CRC16. The
                        // address is pageAddr times PAT_PAGE_SIZE_BYTES, so with a page size of
                        // 256 bytes, page 3 is addressed as 768. Every K7 segment in one frame
                        // carries the same address.
                        GetPage(pageAddr * FlowCatalog.Configuration.PAT_PAGE_SIZE_BYTES, readPageBytes)
                            .ToList().ForEach(x => linkedListPage.AddLast(x));


                        if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                        {
                            // The same raw bytes, without address or CRC, feed the per-ONOR lists
                            // used by the later CRC check.
                            GetEachPieceOnorBytes(listOnorCrc, k7Index, readPageBytes);
                        }
                    }
                    // The whole page, covering all K7s, goes out as one command.
                    List<byte[]> orders = GetOrders(linkedListPage.ToArray());

                    orderList.AddRange(orders);
                    Communicator.Send(orders, token);

                    // Waits DELAY_AFTER_LOADING_ONE_PAGE_MS after each send, before the busy
                    // check.
                    this.FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_AFTER_LOADING_ONE_PAGE_MS);

                    if (token.IsCancellationRequested)
                    {
                        this.OnMessageChanged(MessageFormatter.Format(Level.KeyNode, Module.PatternLib, "_10069", SlotNo));
                        return null;
                    }

                    // Blocks until the status byte reads zero before the next page. It polls with
                    // the K7Type whose value is zero rather than with each K7.
                    CheckBusyState(patternMessageBase, default(K7Type), countPadBlocksLoaded);

                    pageAddr++;
                    countPadBlocksLoaded++;
                    allPageIndex++;

                    // Progress is capped at 99 of 100 once 99 percent of all pages are done; with
                    // allPageCount 200, for example, this starts at page 198. That call passes 99
                    // and 100, which meets neither report condition in OnProgress, so it only adds
                    // to _loadCount.
                    if (allPageIndex / (double)allPageCount >= 0.99)
                    {
                        OnProgress(99, 100);
                    }
                    else
                    {
                        OnProgress(allPageIndex, allPageCount);
                    }

                    // The loop ends at exactly BlockDeep pages. A BlockDeep of zero or less skips
                    // this break and reaches the error below after the first page.
                    if (countPadBlocksLoaded == patternMessageBase.BlockDeep)
                    {
                        break;
                    }

                    if (countPadBlocksLoaded > patternMessageBase.BlockDeep)
                    {
                        this.OnErrorOccured(new Exception("该 STIL 文件 pattern 编译信息有误，请重新编译"));
                        return null;
                    }
                }

                // Runs only after every page is loaded, using the bytes gathered across all pages.
                this.CheckPatternLoad(patternMessageBase, listOnorCrc);
                return orderList;
            }
            catch (Exception ex)
            {
                logger.Error(ex, String.Format("Slot {0} PatternName:{1} pageAddr:{2} loading error", SlotNo, patternMessageBase.PatternName, pageAddr));
                throw new IxvotorException(Level.Error, Module.PatternLib, "_10014", ex, new object[] { SlotNo, patternMessageBase.PatternName, pageAddr });
            }
            finally
            {
                // Entries left null because a file failed to open are skipped.
                for (int k7Index = 0; k7Index < max_k7_count; k7Index++)
                {
                    if (fileStreams[k7Index] != null)
                    {
                        fileStreams[k7Index].Close();
                        fileStreams[k7Index].Dispose();
                    }
                    if (binaryReader[k7Index] != null)
                    {
                        binaryReader[k7Index].Close();
                        binaryReader[k7Index].Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Records how the CRC of one K7's data can be checked again. StartBlock is StartAddr plus
        /// blockIndex, and the name joins the pattern name, the K7Type name and "_Sector_{start}_".
        /// CRC holds the commands from GetCheckPatternCrcCommand and Expected holds the CRC16
        /// values. For example, StartAddr 10 and blockIndex 0 give StartBlock 10, and the returned
        /// index starts the next K7 PAR_SECTOR_HAVE_PAGE_COUNT later. The context goes into the
        /// list at SlotNo - 1, so slot numbers are one-based.
        /// </summary>
        private int AddCRCContext(PatternRecordLoad patternInfo, int blockIndex, int k7Index, List<byte[]> listPatternCrc)
        {
            int startAddress = patternInfo.StartAddr + blockIndex;
            PatternCrcContext patternCrcContext = new PatternCrcContext();
            patternCrcContext.StartBlock = startAddress;
            patternCrcContext.Deep = patternInfo.PatternDeep;
            patternCrcContext.PatternName = patternInfo.PatternName + ((K7Type)k7Index).ToString() + string.Format("_Sector_{0}_", startAddress);
            patternCrcContext.SlotNo = SlotNo;
            patternCrcContext.Type = Convert.ToInt32(k7Index);
            blockIndex += FlowCatalog.Configuration.PAR_SECTOR_HAVE_PAGE_COUNT;
            patternCrcContext.CRC = GetCheckPatternCrcCommand((K7Type)k7Index, patternCrcContext.StartBlock, patternCrcContext.Deep, listPatternCrc);
            patternCrcContext.Expected = listPatternCrc;
            this.PatternContext.ListPatternCrcContext[SlotNo - 1].Add(patternCrcContext);
            return blockIndex;
        }

        /// <summary>
        /// Fills every cell of the [K7, ONOR] array with an empty list, so GetEachPieceOnorBytes
        /// can append without null checks.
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
        /// Polls the status command until byte 3 of the reply is zero. After each non-zero reply it
        /// waits DELAY_LOADING_CHECKBUSY_MS and logs a warning with the retry count. There is no
        /// retry limit here, so the loop ends only on a zero byte, a mock communicator or an
        /// exception. A null reply, or one shorter than three bytes, throws _10058.
        /// </summary>
        private void CheckBusyState(PatternRecordLoad patternMessageBase, K7Type k7Type, int pageCount)
        {

            byte[] cmd = PatternHardware.GetOnorMasterStatus(k7Type);
            // For pattern versions from PGB001 up, the status command is built by a
            // PatternHardware for K7V2 instead of the current one.
            if (this.PatternHardware.PatternVersion >= PatternVersion.PGB001)
            {
                cmd = new Ixvotor.Core.Hardware.Implementation.PatternHardware(PatternVersion.K7V2).GetOnorMasterStatus(k7Type);
            }

            int retries = 0;
            while (true)
            {
                byte[] recvByte = Communicator.Send(cmd);
                if (Communicator.IsMock)
                {
                    break;
                }

                if (recvByte == null || (recvByte != null && recvByte.Length < 3))
                {
                    if (recvByte != null)
                    {
                        logger.Error("K7Error recvData error,data:" + HexHelper.ByteArrayToString(recvByte));
                    }
                    throw new IxvotorException(Globalization.Level.Error, Module.PatternLib, "_10058", null);
                }

                if (recvByte[3] == 0)     //双板
                {
                    break;
                }

                FlowRunnerContext.System.Delay(this.FlowCatalog.Configuration.DELAY_LOADING_CHECKBUSY_MS);
                retries++;
                logger.Warn("K7Error - cnt={0} pat={1}, K7={2}, pageCnt={3},recvData:{4}", retries, patternMessageBase, k7Type, pageCount, HexHelper.ByteArrayToString(new byte[] { recvByte[3] }));
            }
        }

        /// <summary>
        /// Computes one CRC16-CCITT per ONOR list of the given K7, seeded with 0, and appends it
        /// with its bytes reversed. listPatternCrc ends up in ONOR order with ONOR_NUMBER entries.
        /// </summary>
        private void GetOnorCrc16(List<byte>[,] listOnorCrc, int k7Index, List<byte[]> listPatternCrc)
        {
            for (int j = 0; j < FlowCatalog.Configuration.ONOR_NUMBER; j++)
            {
                byte[] bCrc16 = BitConverter.GetBytes(CRC.CRC16_CCITT(listOnorCrc[k7Index, j].ToArray(), 0));
                Array.Reverse(bCrc16);
                listPatternCrc.Add(bCrc16);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(String.Format("K7{0} : Onor_{1} {2}", k7Index, listOnorCrc.Length - j, HexHelper.ByteToHexStr(bCrc16, true)));
                }
            }
        }

        /// <summary>
        /// Reads the CRC registers of one K7 once its busy status clears. The comparison it calls
        /// always reports true, so this returns true unless an exception is thrown.
        /// </summary>
        private bool CheckPatternCrcReg(PatternRecordLoad patternInfo, K7Type k7Type, List<byte[]> onorCrcBytes)
        {
            List<byte[]> checkByteslist = PatternHardware.ReadCrcReg(k7Type);

            CheckBusyState(patternInfo, k7Type, 0);

            if (!SendListOrdersAndCheckReadCrcReg(checkByteslist, onorCrcBytes))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends each register-read command and compares its four reply bytes with two expected
        /// CRC16 values, walking the expected list from the end. With two commands, command 0 is
        /// checked against entries 2 and 3, and command 1 against entries 0 and 1. The expected
        /// list must therefore hold twice as many entries as there are commands. Mismatches are
        /// only logged as warnings, and in mock mode nothing is checked.
        /// </summary>
        private bool SendListOrdersAndCheckReadCrcReg(List<byte[]> listByteArray, List<byte[]> onorCrcBytes)
        {
            for (int index = 0; index < listByteArray.Count; index++)
            {
                byte[] bytesRecv = Communicator.Send(listByteArray[index]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[index], true));
                }

                if (!Communicator.IsMock)
                {
                    if (bytesRecv == null || (bytesRecv != null && bytesRecv.Length < 3))
                    {
                        throw new IxvotorException(Globalization.Level.Error, Module.PatternLib, "_10059", null);
                    }

                    int index2 = listByteArray.Count * 2 - 1 - index * 2;
                    int index1 = index2 - 1;

                    if(logger.IsDebugEnabled)
                    {
                        List<byte> recvBytes = new List<byte>();
                        List<byte> getCrcBytes = new List<byte>();
                        recvBytes.Add(bytesRecv[0]);
                        recvBytes.Add(bytesRecv[1]);
                        recvBytes.Add(bytesRecv[2]);
                        recvBytes.Add(bytesRecv[3]);
                        string recv = HexHelper.ByteToHexStr(recvBytes.ToArray(), true);

                        getCrcBytes.Add(onorCrcBytes[index1][0]);
                        getCrcBytes.Add(onorCrcBytes[index1][1]);
                        getCrcBytes.Add(onorCrcBytes[index2][0]);
                        getCrcBytes.Add(onorCrcBytes[index2][1]);
                        string get = HexHelper.ByteToHexStr(getCrcBytes.ToArray(), true);

                        string msg = "RecvCrc:" + recv + "   GetCrc:" + get;
                        logger.Debug(msg);
                    }

                    //校验分两个K7,每个K7的AA70后会接两个CRC

                    //前半
                    if (bytesRecv[0] != onorCrcBytes[index1][0] || bytesRecv[1] != onorCrcBytes[index1][1])
                    {
                        if (logger.IsWarnEnabled)
                        {
                            string hexByteStr = HexHelper.ByteToHexStr(onorCrcBytes[index1], true);
                            // The logged number counts the CRC position from the end of the list;
                            // with two commands, entry 2 is logged as 2 and entry 3 as 1.
                            string log = String.Format("******************  The {0} snor pattern crc error {1} ******************", listByteArray.Count * 2 - index1, hexByteStr);
                            logger.Warn(log);
                        }
                    }

                    //后半
                    if (bytesRecv[2] != onorCrcBytes[index2][0] || bytesRecv[3] != onorCrcBytes[index2][1])
                    {
                        if (logger.IsWarnEnabled)
                        {
                            string hexByteStr = HexHelper.ByteToHexStr(onorCrcBytes[index2], true);
                            string log = String.Format("******************  The {0} snor pattern crc error {1} ******************", listByteArray.Count * 2 - index2, hexByteStr);
                            logger.Warn(log);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds, without sending, the ReadFF commands for the range followed by the CRC register
        /// reads, so the check can be replayed later. The sector split matches CheckPatternLoad,
        /// but here the sector size comes from Constants.PATTERN_SECTOR_SIZE.
        /// </summary>
        private List<byte[]> GetCheckPatternCrcCommand(K7Type k7Type, int startSector, int patternLines, List<byte[]> onorCrcBytes)
        {
            List<byte[]> listByteOnCommand = new List<byte[]>();

            int sectorDeep = patternLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
            int surplusLines = patternLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;
            List<byte[]> listByteFFOnCommand = PatternHardware.ReadFF(k7Type, startSector, sectorDeep, Constants.PATTERN_SECTOR_SIZE, surplusLines);
            List<byte[]> listByteCheckCommand = PatternHardware.ReadCrcReg(k7Type);

            listByteOnCommand.AddRange(listByteFFOnCommand);
            listByteOnCommand.AddRange(listByteCheckCommand);

            return listByteOnCommand;
        }

        /// <summary>
        /// Deals a page's bytes round-robin into one K7's ONOR lists; with ONOR_NUMBER 4, bytes 0,
        /// 4 and 8 go to list 0 and bytes 1, 5 and 9 to list 1. The position restarts at zero for
        /// each page. A page length that is not a multiple of ONOR_NUMBER therefore deals the next
        /// page differently than one continuous stream would.
        /// </summary>
        public void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray)
        {
            for (int i = 0; i < pageByteArray.Length; i++)
            {
                int onorIndex = i % FlowCatalog.Configuration.ONOR_NUMBER;
                listOnorCrc[k7Index, onorIndex].Add(pageByteArray[i]);
            }
        }

        /// <summary>
        /// Sends each command on its own and ignores the replies. Before each send it checks the
        /// token and throws OperationCanceledException if cancellation is requested.
        /// </summary>
        private void SendOrders(List<byte[]> listByteArray, global::System.Threading.CancellationToken token = default(global::System.Threading.CancellationToken))
        {
            for (int index = 0; index < listByteArray.Count; index++)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
                Communicator.Send(listByteArray[index]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[index], true));
                }
            }
        }

        /// <summary>
        /// Frames one segment as the address bytes from GetOnorAddr, then the data, then its
        /// CRC16-CCITT with seed 0 and bytes reversed. The parameter is a byte address, not a page
        /// number.
        /// </summary>
        private byte[] GetPage(int bytes, byte[] sendData)
        {
            List<byte> listByte = new List<byte>();
            byte[] bCrc16 = BitConverter.GetBytes(CRC.CRC16_CCITT(sendData, 0));
            Array.Reverse(bCrc16);

            byte[] bAddr = GetOnorAddr(bytes);
            listByte.AddRange(bAddr);
            listByte.AddRange(sendData);
            listByte.AddRange(bCrc16);

            if (logger.IsTraceEnabled)
            {
                logger.Trace(String.Format("PageAddr:--{0}--", bytes) + HexHelper.ByteToHexStr(bAddr, true));
            }
            return listByte.ToArray();
        }

        /// <summary>
        /// Wraps the whole frame as a single command. With tracing on, the last two bytes of the
        /// frame, which end the final K7's CRC, are logged and raised as a message.
        /// </summary>
        public List<byte[]> GetOrders(byte[] pageBytesArray)
        {
            List<byte[]> listByteCommand = new List<byte[]>();
            listByteCommand.Add(pageBytesArray);
            if (logger.IsTraceEnabled)
            {
                string crc = HexHelper.ByteToHexStr(new List<byte>() {
                    pageBytesArray[pageBytesArray.Length - 2],
                    pageBytesArray[pageBytesArray.Length - 1] }.ToArray(), true);
                OnMessageChanged(crc);
                logger.Trace(crc);
            }
            return listByteCommand;
        }

        /// <summary>
        /// BitConverter gives host byte order, which the reverse turns into most significant byte
        /// first on little-endian hosts; 768 becomes 00 00 03 00.
        /// </summary>
        private byte[] GetOnorAddr(int bytes)
        {
            byte[] onorAddr = BitConverter.GetBytes(bytes);
            Array.Reverse(onorAddr);

            return onorAddr;
        }

        /// <summary>
        /// Counts calls and resets the count after each report. A report fires when the page index
        /// equals the total or is a multiple of 100, and it passes the number of calls since the
        /// last report, not the page index. For example, 100 calls in a row from a fresh count
        /// report (100, allPageCount) at page 100.
        /// </summary>
        private void OnProgress(int pageIndex, int allPageCount)
        {
            _loadCount++;
            if (pageIndex == allPageCount || pageIndex % 100 == 0)
            {
                OnProcessChanged(_loadCount, allPageCount);
                _loadCount = 0;
            }
        }
    }
}
