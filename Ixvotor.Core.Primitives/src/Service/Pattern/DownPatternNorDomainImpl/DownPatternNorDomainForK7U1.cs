/*
 * Loads a pattern onto the K7 boards of one slot and can verify it. It sends page-sized write
 * commands built from the pattern's temporary binary files, and waits for the hardware to go idle
 * after each page. When pattern-load checking is enabled, it also keeps a running CRC per ONOR and
 * compares those CRCs with the values read back from the hardware. Separate entry points read and
 * check the ID of each K7 and send the K7 count and the K7 map. All hardware traffic goes through
 * the inherited Communicator, and in mock mode the response checks are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Datalog.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Services.Pattern.DownPatternNorDomain;
using Ixvotor.Core.Primitives.Exceptions;
using NLog;
using System.Runtime.InteropServices;

namespace Ixvotor.Core.Primitives.Service.Pattern.DownPatternNorDomainImpl
{
    using Pattern = Ixvotor.Core.Model.Pattern;
    /// <summary>
    /// K7专用的pattern下载类（优化下载速度）
    /// </summary>
    public class DownPatternNorDomainForK7U1 : PatternDomainBase,
        IDownPatternNorDomain
    {

        //pattern回读
        const int LinesCount = 256; //1sector 256行
        const int LineByte = 128; //1行字节数
        /// <summary>
        /// Counts OnProgess calls since the last progress report; it is reset after each report and
        /// kept across SendPatternPage calls on the same instance.
        /// </summary>
        int _loadCount = 0;

        public DownPatternNorDomainForK7U1(IFlowRunnerContext context) :
            base(context)
        {
        }

        /// <summary>
        /// 获取fileStream和reader
        /// </summary>
        /// <param name="fileStreams"></param>
        /// <param name="binaryReader"></param>
        /// <param name="patternName"></param>
        /// <param name="slotNo"></param>
        /// <returns></returns>
        private void GetBinaryReader(FileStream[] fileStreams, BinaryReader[] binaryReader,
           string patternName, int slotNo, string patTempPath = null)
        {
            // With no explicit temporary path, the directory comes from the pattern storage
            // service for this pattern name.
            if (String.IsNullOrEmpty(patTempPath))
                patTempPath = PatternContext.PatternStorageService.GetPatternTempPath(patternName);
            // Both arrays must hold at least MAX_K7_COUNT entries; index k gets the file for K7
            // type k. If an open throws midway, the earlier entries stay filled so the caller's
            // finally block can close them.
            for (int k7Index = 0; k7Index < FlowCatalog.Configuration.MAX_K7_COUNT; k7Index++)
            {
                // One file is opened per K7, named by K7 type and slot, for example
                // "{path}/P1_K7{type}_2.bin". A missing file throws here, and SendPatternPage
                // wraps that error.
                string fileName = string.Format("{0}/{1}_K7{2}_{3}.bin",
                   patTempPath, patternName, (Pattern.K7Type)k7Index, SlotNo);

                fileStreams[k7Index] = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                binaryReader[k7Index] = new BinaryReader(fileStreams[k7Index]);
            }
        }

        #region 操作函数

        #region 设置与检查

        /// <summary>
        /// Sends the read-ID command for the start K7, then checks every K7 with up to three
        /// attempts each. Because debugFlag is false, failures are shown as a message instead of
        /// aborting.
        /// </summary>
        public void SetAndCheckID8()
        {
            SetReadId8();
            CheckId8(3, false);
        }

        /// <summary>
        /// 设置
        /// </summary>
        private void SetReadId8()
        {
            // read onor id
            Pattern.K7Type k7Type = FlowCatalog.Configuration.StartK7Type;
            // Only the configured start K7 type receives this command, but CheckId8 then reads
            // back from every K7.
            List<byte[]> listOnorAccess = PatternHardware.GetReadOsrId(k7Type);
            Communicator.Send(listOnorAccess);
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="errorNumber"></param>
        /// <param name="debugFlag"></param>
        private void CheckId8(int errorNumber = 1, bool debugFlag = false)
        {
            // Collects the error lines from every K7 attempt so that one exception or message can
            // report them all.
            StringBuilder stringBuilder = new StringBuilder();
            List<bool> onorResultList = new List<bool>();

            // Every K7 is read, even after an earlier one has failed, so the report covers all
            // boards before any exception is thrown.
            for (int k7i = 0; k7i < FlowCatalog.Configuration.MAX_K7_COUNT; k7i++)
            {
                List<byte[]> listOnorAccess = PatternHardware.OnorAccess((Pattern.K7Type)k7i);
                bool onorResult = ReadID8(listOnorAccess, (Pattern.K7Type)k7i, stringBuilder, errorNumber, debugFlag);
                onorResultList.Add(onorResult);
            }

            // In debug mode, any failed K7 aborts with message 10013 and the collected text.
            // Otherwise the text goes to the message handler, and failures do not throw.
            if (debugFlag)
            {
                for (int i = 0; i < onorResultList.Count; i++)
                {
                    if (!onorResultList[i])
                    {
                        throw new IxvotorException(Level.Abort, Module.PatternControl,
                            MessageIds._10013, null, SlotNo, stringBuilder);
                    }
                }
            }
            else // 工厂状态：在消息框中显示ID查询结果
            {
                OnMessageChanged(stringBuilder.ToString());
            }
        } 
        #endregion

        /// <summary>
        /// Sends the map bytes for this slot only when the communicator is connected. Cancellation
        /// is also checked only in that case, so a disconnected call returns silently.
        /// </summary>
        public void SendK7Map(CancellationToken token = new CancellationToken())
        {
            PatternMapConvert patternMapConvert = new PatternMapConvert(FlowRunnerContext.SlotNo, this.PatternContext);
            byte[] b = patternMapConvert.GetBytes();
            if (FlowRunnerContext.Communicator.IsConnected)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                FlowRunnerContext.Communicator.Send(b);
            }
        }

        /// <summary>
        /// 发送K7数
        /// </summary>
        /// <param name="token">取消标记</param>
        public void SendK7Count(CancellationToken token = new CancellationToken())
        {
            byte[] b;

            // Only 2 or 4 K7s have a count command. Any other configured count throws before the
            // connection is checked. For example, a count of 3 fails here even when the device is
            // offline.
            int numK7 = FlowRunnerContext.FlowContext.FlowConfiguration.MAX_K7_COUNT;
            switch (numK7)
            {
                case 2:
                    b = PatternHardware.Cmd_2K7;
                    break;
                case 4:
                    b = PatternHardware.Cmd_4K7;
                    break;
                default:
                    throw new InvalidOperationException(
                        string.Format("未识别K7数量，当前数量为{0}", numK7));
            }
            

            if (FlowRunnerContext.Communicator.IsConnected)
            {
                if (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                FlowRunnerContext.Communicator.Send(b);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(b, true));
                }
            }
        }

        /// <summary>
        /// 读取ID8
        /// </summary>
        /// <param name="k7Type"></param>
        public void ReadId8(Pattern.K7Type k7Type)
        {
            // Unlike SetReadId8, this uses the read command for the given K7 type. CheckId8 then
            // runs in debug mode with a single attempt per K7, so any one failure throws.
            List<byte[]> listOnorAccess = PatternHardware.ReadOsrId(k7Type);
            Communicator.Send(listOnorAccess);
            CheckId8(1, true);
        }

        #region 检查pattern加载

        /// <summary>
        /// 转换发送并转义响应
        /// </summary>
        /// <param name="listOnorAccess">指令字符串</param>
        /// <param name="k7Type">k7Type</param>
        /// <param name="stringBuilder">错误信息</param>
        /// <param name="errorNumber">错误次数 0一般调用 1开关机前调用</param>
        /// <param name="debugFlag">是否debug状态</param>
        /// <returns>结果</returns>
        private bool ReadID8(List<byte[]> listOnorAccess, Pattern.K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            // The configured delay gives the hardware time before the ID responses are requested.
            FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
            return SendAndCheckReadId8(listOnorAccess, k7Type, stringBuilder, errorNumber, debugFlag);
        }

        /// <summary>
        /// 发送读取ID8并转义响应
        /// </summary>
        /// <param name="listOnorAccess">指令编码</param>
        /// <param name="k7Type">k7Type</param>
        /// <param name="stringBuilder">错误信息</param>
        /// <param name="errorNumber">错误次数 0一般调用 1开关机前调用</param>
        /// <param name="debugFlag">是否debug状态</param>
        /// <returns>结果</returns>
        private bool SendAndCheckReadId8(List<byte[]> listOnorAccess, Pattern.K7Type k7Type, StringBuilder stringBuilder, int errorNumber, bool debugFlag)
        {
            // Retries the whole command list until every response passes. Each failure adds a line
            // to the report and counts toward errorNumber. For example, with errorNumber 3, three
            // failed rounds return false, and the third failure ends the call without a fourth
            // try.
            int errorCount = 0;
            while (!SendListOrdersAndCheckOnorAccess(listOnorAccess, k7Type, stringBuilder))
            {
                // Outside debug mode, the read-ID command is sent again and the delay repeated
                // before the next round.
                if (!debugFlag)
                {
                    SetReadId8();
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
                }
                string errorMessage = String.Format("Slot {0} K7{1} snor spi read ID fail", SlotNo, k7Type);
                stringBuilder.AppendLine(errorMessage);
                logger.Error(errorMessage);

                errorCount++;
                if (errorCount == errorNumber)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 发送snor指令，检查snor反馈
        /// </summary>
        /// <param name="listByteArray">listByteArray</param>
        /// <param name="k7Type">k7Type</param>
        /// <param name="stringBuilder">错误信息</param>
        private bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, Pattern.K7Type k7Type,
            StringBuilder stringBuilder)
        {
            // A failing response marks the result false, but the remaining commands are still
            // sent, so the device receives the complete list.
            bool flag = true;
            for (int i = 0; i < listByteArray.Count; i++)
            {
                byte[] recvData = Communicator.Send(listByteArray[i]);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                }
                // In mock mode, responses are ignored and the method returns true.
                if (!Communicator.IsMock)
                {
                    // Only the first four response bytes are checked, so a real response must hold
                    // at least four bytes.
                    List<byte> bytes = new List<byte>()
                    {
                        recvData[0],
                        recvData[1],
                        recvData[2],
                        recvData[3]
                    };
                    string crc = HexHelper.ByteToHexStr(bytes.ToArray(), true);
                    if (logger.IsTraceEnabled)
                    {
                        string str =
                            string.Format("K7Type:{0} The {1} snor spi recv crc16 : {2}",
                            k7Type, i, crc);
                        stringBuilder.AppendLine(str);
                        OnMessageChanged(str);

                        logger.Trace(crc);
                    }

                    // The four bytes are compared as a hex string against the configured expected
                    // response string.
                    if (!PatternHardware.CheckSpiRecv(crc, FlowCatalog.Configuration.SNOR_SPI_RECVSTR_BYTES))
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 检查加载Pattern，用于工厂状态检查pattern
        /// </summary>
        /// <param name="patternMessageBase">patternMessageBase</param>
        public void CheckPatternLoad(PatternRecordLoad patternMessageBase)
        {
        }

        /// <summary>
        /// 检查加载Pattern，用于主流程，
        /// </summary>
        /// <param name="patternMessageBase">patternMessageBase</param>
        /// <param name="listOnorCrc">listOnorCrc</param>
        private void CheckPatternLoad(PatternRecordLoad patternMessageBase,
            List<byte>[,] listOnorCrc)
        {
            // Runs only when load checking is on, which matches the flag that filled listOnorCrc
            // in SendPatternPage.
            if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
            {
                int k7Number = FlowCatalog.Configuration.MAX_K7_COUNT;
                int index = 0;
                Pattern.K7Type k7Type = FlowCatalog.Configuration.StartK7Type;
                int startSector = patternMessageBase.StartAddr;  //该文件起始扇区
                int lines = patternMessageBase.FilledLines;
                // A pattern is read back as whole sectors plus remaining lines. For example, if
                // PAT_SECTOR_SIZE_LINES were 64 and FilledLines 200, mainLines is 3 and ffLines is
                // (200 % 64) * 2 = 16, because % and * bind left to right.
                int mainLines = lines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
                int ffLines = lines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;
                List<byte[]> listOnorAccess_ReadModeWrite = PatternHardware.ReadFF(k7Type,
                            startSector, mainLines, Constants.PATTERN_SECTOR_SIZE, ffLines, Pattern.K7Type.K7_U0); //回读主区
                SendOrders(listOnorAccess_ReadModeWrite);

                // For each K7, the expected ONOR CRCs are built from the bytes gathered during the
                // download, checked against the CRC registers, and stored as a CRC context.
                for (int k7i = 0; k7i < k7Number; k7i++)
                {
                    List<byte[]> listPatternCrc = new List<byte[]>();
                    GetOnorCrc16(listOnorCrc, k7i, listPatternCrc);
                    CheckPatternCrcReg(patternMessageBase, (Pattern.K7Type)k7i, listPatternCrc);

                    // The returned index moves the start block forward by one sector's page count,
                    // so each K7 is recorded at its own start block.
                    index = AddCRCContext(patternMessageBase, index, k7i, listPatternCrc);
                }
            }
        }

        #endregion

        #region 下载 
        /// <summary>
        /// 下载pattern
        /// </summary>
        /// <param name="patternMessageBase">AlgorithmPatternModel</param>
        /// <param name="pageAddr">pageAddr</param>
        public List<byte[]> SendPatternPage(PatternRecordLoad patternMessageBase, int pageAddr,
            int allPageIndex, int allPageCount, int allPatternCount, string patTempPath = null, CancellationToken token = new CancellationToken())
        {
            // The file for each K7 is opened, but pages are read only from the first K7's file
            // (binaryReader[0]).
            int k7Number = FlowCatalog.Configuration.MAX_K7_COUNT;
            Pattern.K7Type startK7Type = FlowCatalog.Configuration.StartK7Type;
            FileStream[] fileStreams = new FileStream[k7Number];
            BinaryReader[] binaryReader = new BinaryReader[k7Number];
            try
            {
                GetBinaryReader(fileStreams, binaryReader,
                   patternMessageBase.PatternName, SlotNo, patTempPath);
                List<byte[]> listOnorAccess_write =
                    new List<byte[]>();
                // One byte list per K7 and ONOR pair. The lists are created only when load
                // checking is on, which is the only case that uses them.
                List<byte>[,] listOnorCrc = new List<byte>[k7Number, FlowCatalog.Configuration.ONOR_NUMBER];
                if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                {
                    NewListBytes(listOnorCrc);
                }
                // Counts pages written in this call. The loop ends when the count reaches the
                // pattern's BlockDeep.
                int blockDeep = 0; //块深

                while (true)    //pageAddr是页地址
                {
                    // Cancellation returns null rather than throwing, both here and after each
                    // send, so callers must handle a null result.
                    if (token.IsCancellationRequested)
                    {
                        OnMessageChanged(
                            MessageFormatter.Format(Level.Info, Module.PatternControl,
                            MessageIds._10069, SlotNo));
                        return null;
                    }

                    // Each iteration reads PAT_SECTOR_SIZE_BYTES bytes as the data of one page.
                    byte[] sendData = binaryReader[0].ReadBytes(FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES);
                    // The write address is a byte offset: pageAddr times PAT_PAGE_SIZE_BYTES.
                    byte[] bytesArray =
                        GetPage(pageAddr * FlowCatalog.Configuration.PAT_PAGE_SIZE_BYTES,
                        sendData);
                    // 字节数组，根据字节数组今制作指令，指令加入链表，返回调用出
                    LinkedList<byte> linkedListPage = new LinkedList<byte>();
                    // The copy through a linked list and back to an array leaves the command bytes
                    // unchanged.
                    bytesArray.ToList<byte>().ForEach(x =>
                    {
                        linkedListPage.AddLast(x);
                    });

                    if (FlowCatalog.Configuration.IS_CHECK_PATTERN_LOADING)
                    {
                        // Only the plain page data, without header or CRC, feeds the expected ONOR
                        // CRCs, and it is always recorded under K7 index 0.
                        GetEachPieceOnorBytes(listOnorCrc, 0, sendData); //循环分k7Number次拆分，每次拆分的均为onor的数量，每ONOR加入相应onor的字节如key值，每次加入一个字节，索引到对应的onor，此轮调用一次后所有onor均有1字节 只有加载才开
                    }
                    //BytesArray 请求指令的字节数组，最终目的是添加行字节的拼接的数组到linklist
                    List<byte[]> lastlistByteArray = GetOrders(linkedListPage.ToArray()); //现在将byte加到了linklist里，然后封装在Bytearray，将字节数组加入lastlist
                    listOnorAccess_write.AddRange(lastlistByteArray);   //将此PAGE上的所有onor的字节流加入总写入指令的bytearray

                    // One write command is sent per page, followed by the configured settle delay
                    // before the busy poll.
                    Communicator.Send(lastlistByteArray, token);       //每写入一个PAGE发送一次，6个ONOR每发送一个PAGE即要waitbusy
                    FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_AFTER_LOADING_ONE_PAGE_MS);

                    if (token.IsCancellationRequested)
                    {
                        OnMessageChanged(
                            MessageFormatter.Format(Level.Info, Module.PatternControl,
                            MessageIds._10069, SlotNo));
                        return null;
                    }

                    // 每写完一个page检查加载状态
                    CheckBusyState(patternMessageBase, k7Type: Pattern.K7Type.K7_U0, pageCount: blockDeep);

                    // pageAddr is incremented here, so an error raised by a later page reports the
                    // address of the page that failed.
                    pageAddr++;
                    blockDeep++;    //页计数（64行为一块/扇区）
                    allPageIndex++;  //所有页的计数

                    // Near the end, progress is passed as 99 of 100. For example, with 200 pages
                    // in total, page index 198 gives 0.99 and takes this branch.
                    if ((double)allPageIndex / (double)allPageCount >= 0.99)
                    {
                        OnProgess(99, 100);
                    }
                    else
                    {
                        OnProgess(allPageIndex, allPageCount);
                    }

                    // BlockDeep is the number of pages this pattern occupies.
                    if (blockDeep == patternMessageBase.BlockDeep) // MainBlockCount 记录pat所占的扇区数   加载的扇区计数=pat所占扇区数   那么就结束
                    {
                        break;
                    }
                    // If BlockDeep is 0 or negative, the first page already exceeds it. The error
                    // is reported and null returned after that page has been written.
                    if (blockDeep > patternMessageBase.BlockDeep)
                    {
                        OnErrorOccured(
                            new Exception(
                                "该 STIL 文件 pattern 编译信息有误，请重新编译"));
                        return null;
                    }
                }
                //查询Pattern是否写入正常 工厂状态
                CheckPatternLoad(patternMessageBase, listOnorCrc);    //向所有的onor发送写执行之后再统一回读
                // The returned list holds every page write command sent, in order. The read-back
                // check has already run before it is returned.
                return listOnorAccess_write;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is logged and rethrown as message 10014
                // with the slot, pattern name and current pageAddr.
                logger.Error(ex, string.Format("Slot {0} PatternName:{1} pageAddr:{2} loading error",
                    SlotNo, patternMessageBase.PatternName, pageAddr));

                var wrapperException = new IxvotorException(
                     Level.Abort, Module.PatternControl, MessageIds._10014,
                     ex,
                     SlotNo, patternMessageBase.PatternName, pageAddr);
                throw wrapperException;
            }
            finally
            {
                // Null checks cover files that were never opened because opening stopped partway.
                for (int i = 0; i < k7Number; i++)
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

        #endregion    

        /// <summary>
        /// #发送完毕，获取反馈并存储进
        /// </summary>
        /// <param name="patternInfo">patternInfo</param>
        /// <param name="blockIndex">aramblockIndex</param>
        /// <param name="k7Index">k7Index</param>
        /// <param name="listPatternCrc">listPatternCrc</param>
        /// <returns>int:blockIndex</returns>
        private int AddCRCContext(PatternRecordLoad patternInfo,
  int blockIndex, int k7Index, List<byte[]> listPatternCrc)
        {
            // The start block is the pattern's start address plus the offset for this K7. For
            // example, with StartAddr 10 and 4 pages per sector, K7 0 gets 10 and K7 1 gets 14.
            int PageStartPage = patternInfo.StartAddr + blockIndex;
           PatternCrcContext patternCrcContext = new PatternCrcContext();
            patternCrcContext.StartBlock = PageStartPage; //patternStartSectorNum
            patternCrcContext.Deep = patternInfo.PatternDeep;
            patternCrcContext.PatternName = patternInfo.PatternName + ((Pattern.K7Type)k7Index).ToString() + String.Format("_Sector_{0}_", PageStartPage);
            patternCrcContext.SlotNo = SlotNo;
            patternCrcContext.Type = Convert.ToInt32(k7Index);
            // The offset returned to the caller advances by one sector's page count for the next
            // K7.
            blockIndex += FlowCatalog.Configuration.PAR_SECTOR_HAVE_PAGE_COUNT; // 如果使用断掉block的方法，那么此处需进行修改
            // CRC stores the read-back command list (ReadFF plus CRC register reads), and Expected
            // stores the computed CRC bytes.
            patternCrcContext.CRC = GetCheckPatternCrcCommand((Pattern.K7Type)k7Index, patternCrcContext.StartBlock, patternCrcContext.Deep, listPatternCrc);
            patternCrcContext.Expected = listPatternCrc;
            // Slot numbers are 1-based, so slot 1 uses list index 0.
            PatternContext.ListPatternCrcContext[SlotNo - 1].Add(patternCrcContext);
            return blockIndex;
        }

        /// <summary>
        /// 初始化X个数组的二维数组，X为K7，Y为ONOR
        /// </summary>
        /// <param name="listOnorCrc">listOnorCrc</param>
        private void NewListBytes(List<byte>[,] listOnorCrc)
        {
            // Must run before GetEachPieceOnorBytes, which adds to these lists without creating
            // them.
            for (int i = 0; i < FlowCatalog.Configuration.MAX_K7_COUNT; i++)
            {
                for (int j = 0; j < FlowCatalog.Configuration.ONOR_NUMBER; j++)
                {
                    listOnorCrc[i, j] = new List<byte>();
                }
            }
        }

        /// <summary>
        /// 检查加载状态
        /// </summary>
        /// <param name="patternMessageBase">patternMessageBase</param>
        /// <param name="k7Type">k7Type</param>
        /// <param name="pageCount">pageCount</param>
        private void CheckBusyState(PatternRecordLoad patternMessageBase, Pattern.K7Type k7Type, int pageCount)
        {
            // The first two command bytes are overwritten with 0x0e 0xb2 whatever K7 type produced
            // the command.
            byte[] getOnorMasterStatus = PatternHardware.GetOnorMasterStatus(k7Type);
            getOnorMasterStatus[0] = 0x0e;
            getOnorMasterStatus[1] = 0xb2;
            int cnt = 0;
            while (true)
            {
                var recvData = Communicator.Send(getOnorMasterStatus);
                // In mock mode, one send is made and no idle check is done.
                if (Communicator.IsMock) break;
                // A null response counts as length 0, so it also triggers the length exception.
                int len = recvData?.Length ?? 0;
                if (len < 16) //要求指令返回有效字节数，正常情况返回字节数16
                {
                    if (recvData != null)
                    {
                        logger.Error("K7Error recvData error,data:" + HexHelper.ByteArrayToString(recvData));
                    }
                    throw new RecvDataLengthMismatchException(Module.PatternControl, this.Communicator.SlotNo,
                        "CheckBusyState", 16, len);
                }
                // Bytes 3, 7, 11 and 15 are the last byte of each of four 4-byte groups; the
                // hardware is idle only when all four are zero.
                if (recvData[3] == 0 && recvData[7] == 0 && recvData[11] == 0 && recvData[15] == 0)
                {
                    break;
                }
                // Otherwise the method waits and polls again. cnt only numbers the warning log
                // lines.
                FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_LOADING_CHECKBUSY_MS);
                cnt++;
                PatternDomainBase.logger.Warn(string.Format("K7Error - cnt={0} pat={1}, K7={2}, pageCnt={3},recvData:{4}", cnt, patternMessageBase, k7Type, pageCount, HexHelper.ByteArrayToString(new byte[] { recvData[3], recvData[7], recvData[11], recvData[15] })));
            }
        }

        /// <summary>
        /// 获取计算的ONOR crc
        /// </summary>
        /// <param name="listOnorCrc">listOnorCrc</param>
        /// <param name="k7Index">考虑多级流程，每个K7，g72X，U1、2</param>
        /// <param name="listPatternCrc"></param>
        private void GetOnorCrc16(List<byte>[,] listOnorCrc, int k7Index, List<byte[]> listPatternCrc)
        {
            for (int i = 0; i < FlowCatalog.Configuration.ONOR_NUMBER; i++)
            {
                // CRC16-CCITT of everything gathered for one ONOR. The bytes are reversed so that,
                // on a little-endian machine, the high byte comes first. Entries are appended in
                // ONOR order 0 to ONOR_NUMBER-1.
                byte[] ary = BitConverter.GetBytes(CRC.CRC16_CCITT(listOnorCrc[k7Index, i].ToArray()));
                Array.Reverse(ary);
                listPatternCrc.Add(ary);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(string.Format("K7{0} : Onor_{1} {2}", k7Index, listOnorCrc.Length - i, HexHelper.ByteToHexStr(ary, true)));
                }
            }
        }

        /// <summary>
        /// 使用TxCrc指令，检查onor是否出错
        /// </summary>
        /// <param name="patternInfo">patternInfo</param>
        /// <param name="k7Type">k7Type</param>
        /// <param name="onorCrcBytes">onorCrcBytes</param>
        private bool CheckPatternCrcReg(PatternRecordLoad patternInfo, Pattern.K7Type k7Type, List<byte[]> onorCrcBytes)
        {
            // The K7 must be idle before its CRC registers are read.
            List<byte[]> listReadCrcReg = PatternHardware.ReadCrcReg(k7Type);
            CheckBusyState(patternInfo, k7Type, 0);
            if (!SendListOrdersAndCheckReadCrcReg(listReadCrcReg, onorCrcBytes))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 使用TxCrc指令，检查onor是否出错，错误则展示，不返回错误的具体业务类型
        /// </summary>
        /// <param name="listByteArray">listByteArray</param>
        /// <param name="onorCrcBytes">onorCrcBytes</param>
        private bool SendListOrdersAndCheckReadCrcReg(List<byte[]> listByteArray, List<byte[]> onorCrcBytes)
        {
            // Each CRC register response carries the CRCs of two ONORs, so onorCrcBytes must hold
            // at least twice as many entries as there are commands.
            for (int i = 0; i < listByteArray.Count; i++) //ONOR的个数
            {
                byte[] recvData = Communicator.Send(listByteArray[i]);
                List<byte> bytes = new List<byte>();
                List<byte> bytes1 = new List<byte>();
                if (!Communicator.IsMock)
                {
                    // A real response shorter than four bytes, or null, throws before any
                    // comparison.
                    int len = recvData?.Length ?? 0;
                    if (len < 4)
                    {
                        throw new RecvDataLengthMismatchException(
                            Module.PatternControl, this.Communicator.SlotNo, "CheckPatternCrcReg", 4, len);
                    }
                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                    }

                    // Responses map to ONORs in reverse order. For example, with 3 commands, i = 0
                    // compares entries 4 and 5, i = 1 entries 2 and 3, and i = 2 entries 0 and 1.
                    int index2 = listByteArray.Count * 2 - 1 - i * 2;
                    int index1 = index2 - 1;    //11,10和5,4

                    if (logger.IsTraceEnabled)
                    {
                        bytes.Add(recvData[0]);
                        bytes.Add(recvData[1]);
                        bytes.Add(recvData[2]);
                        bytes.Add(recvData[3]);
                        string recvCrc = HexHelper.ByteToHexStr(bytes.ToArray(), true);
                        bytes1.Add(onorCrcBytes[index1][0]);
                        bytes1.Add(onorCrcBytes[index1][1]);
                        bytes1.Add(onorCrcBytes[index2][0]);
                        bytes1.Add(onorCrcBytes[index2][1]);
                        string str = HexHelper.ByteToHexStr(bytes1.ToArray(), true);
                        string message = "RecvCrc:" + recvCrc + "   GetCrc:" + str;
                        logger.Trace(message);
                    }
                    // Response bytes 0-1 are compared with the lower ONOR entry and bytes 2-3 with
                    // the higher one. The reported number is twice the command count minus the
                    // index, so entry 4 of 3 commands is reported as 2.
                    if ((recvData[0] != onorCrcBytes[index1][0]) || (recvData[1] != onorCrcBytes[index1][1]))
                    {
                        if (logger.IsWarnEnabled)
                        {
                            string pattCrc = HexHelper.ByteToHexStr(onorCrcBytes[index1], true);
                            string str = string.Format(
                                "******************  The {0} snor pattern crc error {1} ******************",
                                listByteArray.Count * 2 - index1, pattCrc);
                            logger.Warn(str);
                        }
                    }
                    if ((recvData[2] != onorCrcBytes[index2][0]) || (recvData[3] != onorCrcBytes[index2][1]))
                    {
                        if (logger.IsWarnEnabled)
                        {
                            string pattCrc = HexHelper.ByteToHexStr(onorCrcBytes[index2], true);
                            string str = string.Format(
                                "******************  The {0} snor pattern crc error {1} ******************",
                                listByteArray.Count * 2 - index2, pattCrc);
                            logger.Warn(str);
                        }
                    }
                }
            }
            // Mismatches are only written as warnings; the method returns true in every case.
            return true;
        }

        /// <summary>
        /// 获取检查Pattern的CRC指令（单指令）
        /// </summary>
        /// <param name="k7Type">K7类型</param>
        /// <param name="startSector">pat地址</param>
        /// <param name="patternLines">加载的行</param>
        /// <param name="onorCrcBytes">ONOR的CRC</param>
        private List<byte[]> GetCheckPatternCrcCommand(Pattern.K7Type k7Type, int startSector,
           int patternLines, List<byte[]> onorCrcBytes)
        {
            List<byte[]> bytesArray = new List<byte[]>();
            // Uses the same sector and remaining-line split as CheckPatternLoad, applied here to
            // the pattern depth.
            int mainLines = patternLines / FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES;
            int ffLines = patternLines % FlowCatalog.Configuration.PAT_SECTOR_SIZE_LINES * 2;

            List<byte[]> listOnorAccess_ReadModeWrite = PatternHardware.ReadFF(k7Type,
                        startSector, mainLines, Constants.PATTERN_SECTOR_SIZE, ffLines, Pattern.K7Type.K7_U0);   //回读主区
            List<byte[]> listOnorAccess_ReadCrc = PatternHardware.ReadCrcReg(k7Type);

            // The read-back commands come before the CRC register reads, so the registers are read
            // after the read-back.
            bytesArray.AddRange(listOnorAccess_ReadModeWrite);
            bytesArray.AddRange(listOnorAccess_ReadCrc);

            return bytesArray;
        }

        public void GetEachPieceOnorBytes(List<byte>[,] listOnorCrc, int k7Index, byte[] pageByteArray)
        {
            // Bytes are dealt round-robin across ONORs. For example, with 6 ONORs, bytes 0, 6 and
            // 12 go to ONOR 0 and byte 7 to ONOR 1. The lists keep growing across pages until the
            // CRCs are computed.
            for (int i = 0; i < pageByteArray.Length; i++)
            {
                int index = i % FlowCatalog.Configuration.ONOR_NUMBER; //找到能整除onornumber的值
                listOnorCrc[k7Index, index].Add(pageByteArray[i]);    //将某个ONOR的10000+字节流全部加满，比如ONOR1等于名字对应的onor1（load的顺序会错乱，但因为盲抓所以不影响）字节流按顺序排列
            }
        }

        /// <summary>
        /// 发送Onor指令
        /// </summary>
        /// <param name="listByteArray">listByteArray</param>
        private void SendOrders(List<byte[]> listByteArray, CancellationToken token = new CancellationToken())
        {
            // Cancellation is checked before each command, so a cancelled token stops the sequence
            // between commands and throws.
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
        /// 生-PAGE的sendData写请求指令字节流
        /// </summary>
        /// <param name="bytes">前面分块内的偏移地址加当前分块（如4096）的地址</param>
        /// <param name="sendData">写入数据</param>
        /// <returns>结果byte[]</returns>
        private byte[] GetPage(int bytes, byte[] sendData)  //每个sendData占用128行
        {
            // Command layout: 0x0e 0x71, a 4-byte address, the page data, then a 2-byte
            // CRC16-CCITT of the data only.
            List<byte> onorCmd = new List<byte>() { 0x0e, 0x71 };

            // The CRC is reversed so that, on a little-endian machine, its high byte comes first.
            byte[] byteCrc = BitConverter.GetBytes(CRC.CRC16_CCITT(sendData));
            Array.Reverse(byteCrc);
            // For example, pageAddr 3 with a 4096-byte page gives offset 12288, encoded as 00 00
            // 30 00.
            byte[] onorAddr = GetOnorAddr(bytes);

            onorCmd.AddRange(onorAddr);
            onorCmd.AddRange(sendData);
            onorCmd.AddRange(byteCrc);
            if (logger.IsTraceEnabled)
            {
                logger.Trace(string.Format("PageAddr:--{0}--", bytes) + HexHelper.ByteToHexStr(onorAddr, true));
            }
            return onorCmd.ToArray();
        }

        /// <summary>
        /// 通过PAGE的地址和sendData获取请求指令的字节数组
        /// </summary>
        /// <param name="pageBytesArray">不包含crc的block数据</param>
        /// <returns>byte[]</returns>
        public List<byte[]> GetOrders(byte[] pageBytesArray)
        {
            // The whole page command becomes a single element, so each page is sent as one
            // command.
            List<byte[]> onorCmds = new List<byte[]>();
            onorCmds.Add(pageBytesArray);

            // The trace shows the last two bytes, which are the CRC that GetPage appended, so the
            // array must hold at least two bytes.
            if (logger.IsTraceEnabled)
            {
                string crc = HexHelper.ByteToHexStr(new List<byte>()
                    {
                        pageBytesArray[pageBytesArray.Length-2],
                        pageBytesArray[pageBytesArray.Length-1]
                    }.ToArray(), true);
                OnMessageChanged(crc);
                logger.Trace(crc);
            }
            return onorCmds;
        }

        /// <summary>
        /// 将带传递的地址转换成字节数组
        /// </summary>
        /// <param name="bytes">bytes</param>
        /// <returns>byte[]</returns>
        private byte[] GetOnorAddr(int bytes)
        {
            // BitConverter uses machine byte order; the reverse gives big-endian order on
            // little-endian machines.
            byte[] arrayByte = BitConverter.GetBytes(bytes);
            Array.Reverse(arrayByte);
            return arrayByte;
        }


        /// <summary>
        /// 过程时间
        /// </summary>
        /// <param name="pageIndex">index</param>
        /// <param name="allPageCount">计数</param>
        private void OnProgess(int pageIndex, int allPageCount)
        {
            // A report is sent on the last page or on every hundredth page index. It passes the
            // number of pages since the previous report, not the page index, and then resets that
            // count.
            _loadCount++;
            if (pageIndex == allPageCount || pageIndex % 100 == 0)
            {
                OnProcessChanged(_loadCount, allPageCount);
                _loadCount = 0;
            }
        }
        #endregion
    }
}
