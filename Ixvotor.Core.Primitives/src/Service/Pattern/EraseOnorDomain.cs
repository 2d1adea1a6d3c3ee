/*
 * Erases the pattern NOR flash behind one or more K7 units and can verify the erase. ChipErase
 * first runs ReadIDCheckOnor, which sends register configuration and then per-K7 ID read orders
 * whose replies are checked. Only after that does it enter an erase-and-verify loop built on
 * EraseOnorCheckFF. That method erases either the whole chip or the blocks covering the requested
 * sectors, waits a configured time, and compares each K7's CRC register with the CRC of an
 * all-0xFF image of the same size. Failures are reported through OnMessageChanged and the logger,
 * and ChipErase turns them into IxvotorException.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Exceptions;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class EraseOnorDomain : PatternDomainBase, IDomain
    {
        public EraseOnorDomain(IFlowRunnerContext context) : base(context)
        {
        }

        /// <summary>
        /// Erases sectorDeep sectors from startSector, or the whole chip when isEraseAll is set,
        /// and signals failure by throwing rather than by a return value. The cancellation token
        /// only reaches the ID check; once erasing starts it is not consulted.
        /// </summary>
        public void ChipErase(K7Type k7Type, int startSector, int sectorDeep, bool isEraseAll = false, CancellationToken cancellationTokenSource = default)
        {
            // Checked before any hardware traffic, so a zero or negative depth never sends orders.
            if (sectorDeep <= 0)
            {
                throw new IxvotorException(Level.Fatal, Module.NorPat, "_10016", null, SlotNo);
            }
            OnProcessChanged(100, 1000);
            int erasecount = 0;
            logger.Debug("ReadIDCheckOnor Start");
            // A false result ends the call with the ID failure exception below, and that includes
            // a false caused by cancellation during the ID check.
            bool bCheckIDA0 = ReadIDCheckOnor(k7Type, cancellationTokenSource);
            logger.Debug("ReadIDCheckOnor End");
            if (bCheckIDA0 == false)
            {
                throw new IxvotorException(Level.Fatal, Module.NorPat, "_10013", null, SlotNo);
            }
            OnProcessChanged(100, 1000);
            // Each failed verification counts one attempt; with verification disabled
            // EraseOnorCheckFF returns true and the body never runs. Trace: fail, fail, fail gives
            // erasecount 1, 2, 3, and the third failure throws, so at most three erase passes run.
            while (EraseOnorCheckFF(k7Type, startSector, sectorDeep, isEraseAll) == false)
            {
                OnProcessChanged(100, 1000);
                erasecount++;
                if (erasecount == 3)
                {
                    throw new IxvotorException(Level.Fatal, Module.NorPat, "_10017", null, SlotNo, erasecount);
                }
            }
            OnProcessChanged(100, 1000);
        }

        /// <summary>
        /// Configures every K7 with the ERASE_* timing values from configuration, then reads each
        /// K7's flash ID and returns false at the first K7 whose check fails.
        /// </summary>
        private bool ReadIDCheckOnor(K7Type k7Type, CancellationToken cancellationTokenSource = default)
        {
            ushort osrBdfVal = FlowCatalog.Configuration.ERASE_OSR_BDF;
            ushort osrAceVal = FlowCatalog.Configuration.ERASE_OSR_ACE;
            ushort dqsBdfVal = FlowCatalog.Configuration.ERASE_DQS_BDF;
            ushort dqsAceVal = FlowCatalog.Configuration.ERASE_DQS_ACE;
            ushort idelayBdfVal = FlowCatalog.Configuration.ERASE_IDELAY_BDF;
            ushort idelayAceVal = FlowCatalog.Configuration.ERASE_IDELAY_ACE;
            ushort BitslipBdfVal = FlowCatalog.Configuration.ERASE_BITSLIP_BDF;
            ushort BitslipAceVal = FlowCatalog.Configuration.ERASE_BITSLIP_ACE;
            List<byte[]> SystemClkConfigCmdList = new List<byte[]>();
            // The pattern version picks the extra clock and sync commands handed to K7RegConfig.
            // K7_V4 and later get them with some bytes zeroed, K7_V2 up to K7_V4 get them
            // unchanged, and earlier versions get an empty list.
            if (FlowCatalog.Configuration.PatternVersion >= PatternVersion.K7_V4)
            {
                byte[] cmd = FlowRunnerContext.Pattern.ACTiming.Hardware.GetSystemClkConfigCmd(0, FlowCatalog.Configuration.StartK7Type);
                cmd[5] = 0;
                SystemClkConfigCmdList.Add(cmd);
                byte[] cmd1 = FlowRunnerContext.Pattern.ACTiming.Hardware.GetSlvSyncPhaseCfgCmd(4, FlowCatalog.Configuration.StartK7Type);
                cmd1[7] = 0; cmd1[8] = 0; cmd1[9] = 0;
                SystemClkConfigCmdList.Add(cmd1);
            }
            else if (FlowCatalog.Configuration.PatternVersion < PatternVersion.K7_V4 && FlowCatalog.Configuration.PatternVersion >= PatternVersion.K7_V2)
            {
                SystemClkConfigCmdList.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSystemClkConfigCmd(0, FlowCatalog.Configuration.StartK7Type));
                SystemClkConfigCmdList.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSlvSyncPhaseCfgCmd(4, FlowCatalog.Configuration.StartK7Type));
            }
            List<byte[]> orderlist = PatternHardware.K7RegConfig(k7Type,
                FlowCatalog.Configuration.MAX_K7_COUNT,
                osrBdfVal,
                osrAceVal,
                dqsBdfVal,
                dqsAceVal,
                idelayBdfVal,
                idelayAceVal,
                BitslipBdfVal,
                BitslipAceVal,
                FlowRunnerContext.FlowContext.ChannelMapType == Model.ChannelMap.ChannelMapType.K7GROUP2,
                FlowContext.FlowConfiguration.PatternVersion >= PatternVersion.K7_V2,
                FlowContext.FlowConfiguration.DDSBefore,
                FlowContext.FlowConfiguration.DDSAfter,
                SystemClkConfigCmdList);

            // The whole configuration is sent as one batch before any ID read, so each K7 has been
            // configured by the time its access orders arrive.
            Communicator.Send(orderlist);
            int eraseK7Count = FlowCatalog.Configuration.MAX_K7_COUNT;
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.KTS8)
            {
                //KTS8的物理层架构为单个K7，K7级联受Socket配置来控制，仍为1个Socket 1个K7, 所以这里特殊处理
                eraseK7Count = 1;
            }
            // The loop index is cast to K7Type, so K7s are addressed by ordinal from 0 whatever
            // the k7Type argument is; that argument only feeds K7RegConfig.
            for (int k7No = 0; k7No < eraseK7Count; k7No++)
            {
                List<byte[]> lstReadOrder = PatternHardware.OnorAccess((K7Type)k7No);
                FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_BEFORE_READ_ID_MS);
                if (SendListOrdersAndCheckOnorAccess(lstReadOrder, (K7Type)k7No, cancellationTokenSource) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends orders one at a time so that each reply can be checked. Cancellation is tested
        /// before every order and returns false, as does the first rejected reply; otherwise the
        /// result is true.
        /// </summary>
        private bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, K7Type k7Type, CancellationToken cancellationTokenSource = default)
        {
            bool bRet = true;
            for (int i = 0; i < listByteArray.Count; i++)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    return false;
                }
                byte[] bRecv = Communicator.Send(listByteArray[i]);
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[i]));
                }

                // Replies are checked only on real hardware for versions below K7_V3. For a mock
                // communicator, or for K7_V3 and later, the orders are just sent and the method
                // returns true unless cancelled.
                if (!Communicator.IsMock && FlowContext.FlowConfiguration.PatternVersion < PatternVersion.K7_V3)
                {
                    // Takes the first four reply bytes as a hex string, which CheckSpiRecv
                    // compares with the configured SNOR_SPI_RECVSTR_BYTES value.
                    string recvCrc16 = GetRecvReadIdBytes(bRecv);
                    if (logger.IsTraceEnabled)
                    {
                        string getReadIdSpiRecvMsg = string.Format("The {0} snor spi recv crc16 : {1}", i, recvCrc16);
                        OnMessageChanged(getReadIdSpiRecvMsg);
                        logger.Trace(recvCrc16);
                    }
                    if (PatternHardware.CheckSpiRecv(recvCrc16, FlowCatalog.Configuration.SNOR_SPI_RECVSTR_BYTES) == false)
                    {
                        string erraseIdMsg = string.Format(string.Format("******************{0}  The {1} nor spi read ID fail ******************", k7Type, i));
                        OnMessageChanged(erraseIdMsg);
                        logger.Error(erraseIdMsg);
                        return false;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// 获取IDA0数据内容，共4个数据
        /// </summary>
        /// <param name="recvData"></param>
        /// <returns></returns>
        private string GetRecvReadIdBytes(byte[] recvData)
        {
            // Requires at least four reply bytes; a shorter array makes the indexer throw.
            List<byte> recvCrc16 = new List<byte> { recvData[0], recvData[1], recvData[2], recvData[3] };
            return HexHelper.ByteToHexStr(recvCrc16.ToArray());
        }

        /// <summary>
        /// Performs one erase pass and, when IS_CHECK_ONOR_ERASE is set, verifies it; with
        /// verification off it returns true without reading anything back. Even after a whole-chip
        /// erase, the check covers only the startSector/sectorDeep range.
        /// </summary>
        private bool EraseOnorCheckFF(K7Type k7Type, int startSector, int sectorDeep, bool isEraseAll)
        {
            if (isEraseAll)
            {
                ChipAllErase();
            }
            else
            {
                ErasePatternTakeupBlock(k7Type, startSector, sectorDeep);
            }

            if (FlowCatalog.Configuration.IS_CHECK_ONOR_ERASE)
            {
                // Read-back starts at startSector, so the verified region is the one that was
                // erased.
                List<byte[]> readffOrder = PatternHardware.ReadFF(k7Type, startSector, sectorDeep, 0, 0, k7Type);
                // The expected value is computed on the host from sectorDeep sectors of 0xFF,
                // which is what an erased region reads back as.
                byte[] readffcrc16Byte = GetReadFFCrc16(sectorDeep);

                Communicator.Send(readffOrder);
                // The wait scales linearly with the sector count: 8 sectors wait 8 ×
                // DELAY_FAST_READ_FF_MS.
                FlowRunnerContext.System.Delay(sectorDeep * FlowCatalog.Configuration.DELAY_FAST_READ_FF_MS);

                int k7count = FlowCatalog.Configuration.MAX_K7_COUNT;
                if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion == HardwareAbstractVersion.KTS8)
                {
                    //KTS8的物理层架构为单个K7，K7级联受Socket配置来控制，仍为1个Socket 1个K7, 所以这里特殊处理
                    k7count = 1;
                }
                for (int k7No = 0; k7No < k7count; k7No++)
                {
                    // Each K7 is asked for its CRC register separately. The first mismatch fails
                    // the whole pass and makes ChipErase erase again.
                    List<byte[]> orderlist = PatternHardware.ReadCrcReg((K7Type)k7No);
                    if (!SendListOrdersAndCheckReadCrcReg(orderlist, readffcrc16Byte))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the configured StartK7Type rather than the caller's k7Type, and waits a fixed
        /// DELAY_ERASE_ALL_BLOCK_MS regardless of the range.
        /// </summary>
        private void ChipAllErase()
        {
            logger.Debug("ChipAllErase Start");
            K7Type startk7Type = FlowCatalog.Configuration.StartK7Type;
            List<byte[]> eraseAllOnor = PatternHardware.GetChipAllEraseOrders(startk7Type);
            Communicator.Send(eraseAllOnor);
            logger.Debug("ChipAllErase Send End");
            FlowRunnerContext.System.Delay(FlowCatalog.Configuration.DELAY_ERASE_ALL_BLOCK_MS);
            logger.Debug("ChipAllErase Sleep {0} ms", FlowCatalog.Configuration.DELAY_ERASE_ALL_BLOCK_MS);
        }

        /// <summary>
        /// Erases whole blocks, so the range is widened to block boundaries. With 16 sectors per
        /// block, startSector 20 and sectorDeep 30 give beginPar 1 and an in-block offset of 4, and
        /// GetBlockDeep(34) is 3. The blocks erased cover sectors 16 to 63, which contains the
        /// requested 20 to 49.
        /// </summary>
        private void ErasePatternTakeupBlock(K7Type k7Type, int startSector, int sectorDeep)
        {
            logger.Debug("ErasePatternTakeupBlock Start");
            int beginPar = startSector / FlowCatalog.Configuration.PAR_BLOCK_HAVE_SECTOR_COUNT;
            int blockDeep = GetBlockDeep(startSector % FlowCatalog.Configuration.PAR_BLOCK_HAVE_SECTOR_COUNT + sectorDeep);
            List<byte[]> eraseonorOrder = PatternHardware.OnorErase(k7Type, beginPar, blockDeep, FlowCatalog.Configuration.PAT_BLOCK_SIZE_BYTES);
            Communicator.Send(eraseonorOrder);
            logger.Debug("ErasePatternTakeupBlock Send End");
            // The wait is proportional to the number of blocks erased: 3 blocks wait 3 ×
            // DELAY_ERASE_BLOCK_MS.
            FlowRunnerContext.System.Delay(blockDeep * FlowCatalog.Configuration.DELAY_ERASE_BLOCK_MS);
            logger.Debug("ErasePatternTakeupBlock Sleep {0} ms", blockDeep * FlowCatalog.Configuration.DELAY_ERASE_BLOCK_MS);
        }

        /// <summary>
        /// Each reply carries two CRC values, in bytes 0-1 and 2-3, and both must equal the
        /// expected high and low bytes. A mock communicator skips all checks, so the method returns
        /// true.
        /// </summary>
        private bool SendListOrdersAndCheckReadCrcReg(List<byte[]> listByteArray, byte[] readFFCrc16)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace($"Slot {SlotNo} GetReadFFCrc16 : {HexHelper.ByteToHexStr(readFFCrc16)}");
            }

            for (int i = 0; i < listByteArray.Count; i++)
            {
                byte[] bRecv = Communicator.Send(listByteArray[i]);
                if (!Communicator.IsMock)
                {
                    // A reply shorter than four bytes throws instead of returning false, so it
                    // escapes ChipErase's retry loop.
                    if (bRecv.Length < 4)
                    {
                        throw new RecvDataLengthMismatchException(Module.NorPat, Communicator.SlotNo, "SendListOrdersAndCheckReadCrcReg", 4, bRecv.Length);
                    }
                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace(HexHelper.ByteToHexStr(listByteArray[i]));
                        logger.Trace($"Slot {SlotNo} RecvCrc16 : {HexHelper.ByteToHexStr(bRecv.Take(4).ToArray())}");
                    }

                    if (!CheckEraseCrc16(bRecv[0], bRecv[1], readFFCrc16, i))
                    {
                        return false;
                    }
                    
                    if (!CheckEraseCrc16(bRecv[2], bRecv[3], readFFCrc16, i))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares one received high/low pair with the first two expected bytes. On a mismatch it
        /// reports the received bytes in decimal along with the order index count.
        /// </summary>
        private bool CheckEraseCrc16(byte crcH, byte crcL, byte[] getCrc16, int count)
        {
            if (crcH != getCrc16[0] || crcL != getCrc16[1])
            {
                string recvCrc16High = Convert.ToString(crcH);
                string recvCrc16Low = Convert.ToString(crcL);
                string msg = string.Format("******************  The {0} snor erase error recvCrc:{1}{2} ******************", count, recvCrc16High, recvCrc16Low);
                OnMessageChanged(msg);
                logger.Error(msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ceiling division of a sector count by PAR_BLOCK_HAVE_SECTOR_COUNT: with 16 sectors per
        /// block, 32 gives 2, 33 gives 3 and 0 gives 0.
        /// </summary>
        private int GetBlockDeep(int sectorDeep)
        {
            int blockdeep;
            int sectorBlockDeep = FlowCatalog.Configuration.PAR_BLOCK_HAVE_SECTOR_COUNT;
            if (sectorDeep % sectorBlockDeep == 0)
            {
                blockdeep = sectorDeep / sectorBlockDeep;
            }
            else
            {
                blockdeep = sectorDeep / sectorBlockDeep + 1;
            }
            return blockdeep;
        }

        private byte[] GetReadFFCrc16(int sectorDeep)
        {
            // Builds a buffer of sectorDeep × PAT_SECTOR_SIZE_BYTES bytes, all 0xFF, and takes its
            // CRC16_CCITT.
            int sectorDeepSizedeep = sectorDeep * FlowCatalog.Configuration.PAT_SECTOR_SIZE_BYTES;
            List<byte> listreadff = new List<byte>();
            for (int i = 0; i < sectorDeepSizedeep; i++)
            {
                listreadff.Add(0xFF);
            }
            byte[] Crc16Byte = global::System.BitConverter.GetBytes(CRC.CRC16_CCITT(listreadff.ToArray(), 0));
            // BitConverter writes the least significant byte first on little-endian hosts.
            // Reversing puts the most significant byte at index 0, matching the high/low order
            // that CheckEraseCrc16 compares at indexes 0 and 1.
            Array.Reverse(Crc16Byte);
            return Crc16Byte;
        }
    }
}
