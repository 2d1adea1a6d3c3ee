/*
 * Powers up the K7 devices of a digital card and checks each one's SPI read-ID reply.
 * SendDigitalCard calls HandleDigitalCard and turns a false result, from either a failed check or
 * cancellation, into a fatal exception naming the slot and K7 type. HandleDigitalCard builds
 * power-up commands according to the pattern version and sends them as one batch. For every K7
 * index it then waits the configured delay and sends that device's access commands, checking each
 * reply.
 */
using System.Collections.Generic;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class DigitalCardDomain : PatternDomainBase, Ixvotor.Core.Primitives.Interface.IDomain
    {
        public DigitalCardDomain(IFlowRunnerContext context) : base(context)
        {

        }

        public void SendDigitalCard(K7Type k7Type, CancellationToken token = default(CancellationToken))
        {
            var errMsg = string.Empty;
            if (!HandleDigitalCard(k7Type, FlowContext.FlowConfiguration, ref errMsg, token))
            {
                // Cancellation also ends up here, since it makes HandleDigitalCard return false.
                throw new IxvotorException(Level.Fatal, Module.Patterns, MessageDictionaryKeyHandler.MSGID10005, null, SlotNo, k7Type);
            }
        }

        private bool HandleDigitalCard(Model.Pattern.K7Type k7Type, FlowConfiguration config, ref string errorMsg, CancellationToken token = default(CancellationToken))
        {
            ushort powerUpIdx = 0x4;
            ushort sampleDataIdx = 0x4;
            ushort postTimingIdx = 0x0;
            ushort whichSvmSetIdx = 0x0;
            ushort postTimingPeriodIdx = 25;
            ushort sampleDataPeriodIdx = 25;
            ushort postTimingSetIdx = 1;
            ushort sampleDataSetIdx = 1;
            List<byte[]> _allPowerUpCmds = new List<byte[]>();
            bool isDDR = false;

            // From v1_1 on, versions other than v1_2 get clock and sync commands built by the
            // hardware layer, while v1_2 gets one fixed command instead. Both paths set isDDR.
            if (config.PatternVersion >= PatternVersion.v1_1)
            {
                if (config.PatternVersion != PatternVersion.v1_2)
                {
                    _allPowerUpCmds.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSystemClkConfigCmd(0, config.StartK7Type));
                    _allPowerUpCmds.Add(FlowRunnerContext.Pattern.ACTiming.Hardware.GetSlvSyncPhaseCfgCmd((ushort)InitPatternPayloadLength.ddr, config.StartK7Type));
                }
                else {
                     _allPowerUpCmds.Add(new byte[] { 0x0e, 0xe6, 0x18, 0x00,0xa5,0x0f ,0x00,0x00 ,0x00,0x00});
                }

                isDDR = true;
            }
            // The power-up configuration also depends on whether the flow's channel map type is
            // ACTiming.
            _allPowerUpCmds.AddRange(PatternHardware.K7PowerUpCfg(k7Type, config.MAX_K7_COUNT, powerUpIdx, sampleDataIdx, postTimingIdx, whichSvmSetIdx, postTimingPeriodIdx, sampleDataPeriodIdx, postTimingSetIdx, sampleDataSetIdx, FlowRunnerContext.FlowContext.ChannelMapType == Model.ChannelMap.ChannelMapType.ACTiming, isDDR));
            Communicator.Send(_allPowerUpCmds);

            for (int i = 0; i < config.MAX_K7_COUNT; i++)
            {
                //为了检查过程中能及时挂起任务 将token移入内部
                if (token.IsCancellationRequested)
                {
                    // Cancellation is checked before each K7, so devices already checked are not
                    // rolled back.
                    return false;
                }
                var _onorAccessCmdBytes = PatternHardware.OnorAccess((K7Type)i);
                // Waits the configured delay before each device's read-ID commands are sent.
                FlowRunnerContext.System.Delay(config.DELAY_BEFORE_READ_ID_MS);
                if (!SendListOrdersAndCheckOnorAccess(_onorAccessCmdBytes, (K7Type)i, config.SNOR_SPI_RECVSTR_BYTES, token))
                {
                    return false;
                }
            }

            return true;
        }

        string GetRecvReadIdBytes(byte[] recvData)
        {
            List<byte> byteArrays = new List<byte>();
            // Only the first four reply bytes are compared. A shorter reply throws an index error.
            byteArrays.Add(recvData[0]);
            byteArrays.Add(recvData[1]);
            byteArrays.Add(recvData[2]);
            byteArrays.Add(recvData[3]);

            string data = HexHelper.ByteToHexStr(byteArrays.ToArray(), true);
            return data;
        }

        bool SendListOrdersAndCheckOnorAccess(List<byte[]> listByteArray, K7Type k7Type, string SNOR_SPI_RECVSTR_BYTES, CancellationToken cancellationTokenSource = default(CancellationToken))
        {
            bool passFlag = true;

            for (int i = 0; i < listByteArray.Count; i++)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    return false;
                }
                var retBytes = Communicator.Send(listByteArray[i]);

                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(listByteArray[i], true));
                }

                // With a mock communicator, or from v1_3 on, replies are not checked and every
                // command counts as passing.
                if ((!Communicator.IsMock))
                {
                    if (FlowContext.FlowConfiguration.PatternVersion < PatternVersion.v1_3)
                    {
                        string recvData = GetRecvReadIdBytes(retBytes);

                        if (logger.IsTraceEnabled)
                        {
                            logger.Trace($@"The {i} snor spi recv crc16 : {recvData}");
                        }
                        if (!PatternHardware.CheckSpiRecv(recvData, SNOR_SPI_RECVSTR_BYTES))
                        {
                            logger.Error($@"******************{k7Type}  The {i} nor spi read ID fail ******************");
                            // The first failed ID check stops the remaining commands for this K7
                            // and fails the whole card.
                            return false;
                        }
                    }

                }


            }
            return passFlag;
        }

    }
}
