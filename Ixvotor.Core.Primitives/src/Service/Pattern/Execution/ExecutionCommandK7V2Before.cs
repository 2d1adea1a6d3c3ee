/*
 * Runs a pattern on the K7 FPGAs and, when errors are to be grabbed, waits until the FPGAs report
 * idle before reading error memory. Burst starts the pattern, optionally calls CheckPatternStatus,
 * reads error memory through the read command and can then clear it. CheckPatternStatus polls a
 * configuration register read through GetPatternStatus, using the flow's timeout count and delay.
 * GetPatternStatus counts the FPGAs whose status byte is zero. If some stay busy, it either throws
 * or logs and sends a reset order for the FPGA named by the K7 type.
 */
using NLog;
using System;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Binning;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Core.Primitives.Service.Pattern.Execution
{
    public sealed class ExecutionCommandK7V2Before : ExecutionCommandBase, IExecutionCommand
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public ExecutionCommandK7V2Before(IFlowRunnerContext context) : base(context)
        {
        }

        /// <summary>
        /// With grabErrorCount 0 or less, only the pattern is started and an empty Result is
        /// returned. Otherwise checkPattern decides whether the busy wait runs before
        /// ReadErrorMemory, and clearFailCycle clears all error memory after the read.
        /// </summary>
        public Model.Pattern.Result Burst(string patternName, String[] signalNames, int grabErrorCount = 1,
            bool checkPattern = true, bool clearFailCycle = false)
        {
            //根据信号不同，以最后一次为基础的条件读out？是不是一个极端的情况
            Model.Pattern.Result result = new Model.Pattern.Result();
            StartPattern(patternName);
            if (grabErrorCount > 0)
            {
                // 运行SPatern只有一种情况需要读内存 Last Only:
                // 以最后一次失败的cycle读一次memory。lastcycle捕错
                //
                if (checkPattern)
                    CheckPatternStatus();
                // 读内存,包括最后一次周期，膨胀的最后一个周期，最后一次失败的周期
                result = FlowRunnerContext.Pattern.CommandFactory.ReadCommand
                    .ReadErrorMemory(patternName, signalNames, grabErrorCount, true, true);

                if (clearFailCycle)
                {
                    // 卡强制清除错误计数器
                    ClearAllErrorMemory();
                }
            }

            return result;
        }

        public void CheckPatternStatus()
        {
            var checkBusyTimeout = FlowRunnerContext.FlowConfiguration.CheckBusyTimeout;
            var checkCrcDelayTime = FlowRunnerContext.FlowConfiguration.CheckCrcDelayTime;
            GetPatternStatus(K7Type.K7_0, RegListType.cfg_r_span, checkBusyTimeout, checkCrcDelayTime, false);
        }

        /// <summary>
        /// This overload ignores patternName and checks nothing: it logs and throws _70139 every
        /// time.
        /// </summary>
        public void CheckPatternStatus(string patternName)
        {
            IxvotorException exception = new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR,
                Module.Hardware, "_70139", null, "CheckBusy", Module.Primitive);
            logger.Error(exception);
            throw exception;
        }

        /// <summary>
        /// 读取模式状态
        /// </summary>
        /// <param name="k7Type"></param>
        /// <param name="writeEnable"></param>
        /// <returns></returns>
        private void GetPatternStatus(K7Type k7Type, RegListType regListType,
            int timeOut, int delay, bool writeEnable = false)
        {
            // On a pin electronics card only the first FPGA is counted; otherwise every configured
            // FPGA must report idle.
            var fpgaCount = FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT;
            if (FlowRunnerContext.FlowConfiguration.HardwareAbstractVersion ==
                HardwareAbstractVersion.PinElectronicsCard)
            {
                fpgaCount = 1; //pe card only support U1
            }

            //添加落后机器的log 报到release 版本上
            int fpgaIndex = (int) k7Type;
            string strOsrName = "";
            byte[] ipByteK7OSR_SW_RESET = new byte[] { };
            byte[] cmdBusy = new byte[] { };
            cmdBusy = Hardware.GetCfgBytes(writeEnable, k7Type, regListType);
            //cmd for k73 currently much slower and block others usage of comm channel on setting k73 and comm=22.
            //so for reading addr busy/err, use cmd with k71
            cmdBusy[1] = 178;
            // k7Type only picks the name used in logs and the reset order; indexes above 3 throw
            // _10046 before anything is sent.
            if (fpgaIndex == 0)
            {
                strOsrName = "FPGA 1";
                ipByteK7OSR_SW_RESET = DefaultCmd.Rst_K7_U1;
            }
            else if (fpgaIndex == 1)
            {
                strOsrName = "FPGA 2";
                ipByteK7OSR_SW_RESET = DefaultCmd.Rst_K7_U2;
            }
            else if (fpgaIndex == 2)
            {
                strOsrName = "FPGA 3";
                ipByteK7OSR_SW_RESET = DefaultCmd.Rst_K7_U3;
            }
            else if (fpgaIndex == 3)
            {
                strOsrName = "FPGA 4";
                ipByteK7OSR_SW_RESET = DefaultCmd.Rst_K7_U4;
            }
            else
            {
                IxvotorException exception = new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR,
                    Module.Primitive, "_10046", null);
                throw exception;
            }

            byte[] bytesReadBack = null;
            ICommunicate Communicator = FlowRunnerContext.Communicator;

            // Runs up to timeOut rounds, each waiting delay ms before reading. FPGA j's status is
            // byte 3 + 4j, e.g. bytes 3, 7, 11 and 15 for four FPGAs, and zero means idle. The
            // loop ends early once all counted FPGAs are idle.
            for (int i = 0; i < timeOut; i++)
            {
                FlowRunnerContext.System.Delay(delay);
                bytesReadBack = Communicator.Send(cmdBusy);

                // A reply that is null or too short fails inside the count and is rethrown as
                // _10047.
                try
                {
                    int cnt = 0; //记录非BUSY状态的K7个数
                    for (int j = 0; j < fpgaCount; j++)
                    {
                        if (bytesReadBack[3 + j * 4] == 0)
                        {
                            cnt++;
                        }
                    }

                    if (cnt == fpgaCount)
                    {
                        break; // 当前电脑非严重落后时，正常运行
                    }
                }
                catch (Exception e)
                {
                    IxvotorException exception = new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR,
                        Module.Primitive, "_10047", e);
                    throw exception;
                }
            }

            // The last reply is counted again to tell whether the wait ended with every FPGA idle
            // or ran out of rounds.
            int cntBusy = 0;
            for (int i = 0; i < fpgaCount; i++)
            {
                if (bytesReadBack[3 + i * 4] == 0)
                {
                    cntBusy++; //记录非BUSY状态的K7个数
                }
            }

            if (cntBusy != fpgaCount) //状态报告ERROR
            {
                string ip = Communicator.ServerIP.ToString();

                // With debug logging enabled, a timeout raises _10048 naming the FPGA. Otherwise
                // it is only warned about, that FPGA's reset order is sent, and the method returns
                // normally.
                if (logger.IsDebugEnabled)
                {
                    logger.Error("slot {} ip {} error status {} busy , time out {} count ,delay {} ms ," +
                                 " status byte {} {} {} {}\r",
                        FlowRunnerContext.Communicator.SlotNo, ip, strOsrName
                        , timeOut, delay, bytesReadBack[0],
                        bytesReadBack[1], bytesReadBack[2], bytesReadBack[3]);

                    IxvotorException exception = new IxvotorException(Ixvotor.Core.Globalization.Level.ERROR,
                        Module.Primitive, "_10048", null, strOsrName.ToString());
                    throw exception;
                }
                else
                {
                    logger.Warn("slot {} ip {} error status {} busy , time out {} count ,delay {} ms ," +
                                " status byte {} {} {} {}\r",
                        FlowRunnerContext.Communicator.SlotNo, ip, strOsrName
                        , timeOut, delay,
                        bytesReadBack[0], bytesReadBack[1], bytesReadBack[2], bytesReadBack[3]);

                    Communicator.Send(ipByteK7OSR_SW_RESET); //出现错误重启k7 OSR
                }
            }
        }
    }
}
