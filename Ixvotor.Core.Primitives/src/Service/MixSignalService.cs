/*
 * Drives a mixed-signal instrument over a TCP link. Each operation asks CommandFactory for a byte
 * command and sends it through the single _Communicator, so ConnectTCP must run before any call
 * that sends, and DisConnectTCP ends that link. Reads are polled: the same command is resent and
 * each reply kept until flag bytes in a reply are zero, then the collected replies go to
 * TestDataParser or into an ADCReadResultInfo. CalcADCData and ParseADCWaveformIndexResult turn
 * those stored replies into sample values or waveform indices, MatlabCalc passes a sample array to
 * an external FFT routine, and HPDAC and HPADC batches share the same context, communicator and
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MxFFTCalc;
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Communicate.Tcp;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.MixSignal;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.MixSignal;

namespace Ixvotor.Core.Primitives.Service
{
    /// <summary>
    /// MixSignal 命令集服务
    /// </summary>
    public sealed class MixSignalService : IMixSignal, IService<IMixSignalCommandFactory, IMixSignalHardware>
    {
        /// <summary>
        /// Value that both checked flag bytes of a reply must hold for a polling loop to stop.
        /// </summary>
        private const byte END_DATA_FLAG = 0;
        /// <summary>
        /// Index of the first end flag that ReadTestData checks in each reply.
        /// </summary>
        private const byte END_DATA_FLAG_INDEX = 2;
        /// <summary>
        /// Checked by both polling loops: it is the second flag in ReadTestData and the first flag
        /// for raw ADC waveform reads, which also check byte 4.
        /// </summary>
        private const byte END_ADC_DATA_FLAG_INDEX = 3;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by ConnectTCP and null until then, so every sending method throws
        /// NullReferenceException if called before the first connect.
        /// </summary>
        private ICommunicate _Communicator;

        /// <summary>
        /// Context and Hardware are read through the factory on each access, so they follow
        /// whatever the factory currently holds.
        /// </summary>
        public IFlowRunnerContext Context => CommandFactory.Context;

        public IMixSignalCommandFactory CommandFactory { get; }
        
        public IMixSignalHardware Hardware => CommandFactory.Hardware;

        public MixSignalService(IMixSignalCommandFactory mixSignalCommandFactory)
        {
            CommandFactory = mixSignalCommandFactory;
        }

        /// <summary>
        /// 获取 TCP 连接需要的参数
        /// </summary>
        /// <returns></returns>
        internal static CommunicateConfig GetTcpConfig(IFlowRunnerContext context)
        {
            IFlowConfiguration flowConfiguration = context.FlowConfiguration;

            // Takes the first catalog entry whose number matches the current slot. First throws
            // InvalidOperationException when no entry matches, so the slot must be present in the
            // catalog.
            TcpInfo tcp = context.FlowCatalog.GetEnumerable<TcpInfo>().Where(t => t.No == context.SlotNo).First().Clone();

            // Remote endpoint, name and receive timeout (taken as seconds) come from the slot's
            // entry. Retry, CRC and local-address settings come from the flow configuration, with
            // the local port computed by CalcLocalPort from the configured port and the slot
            // number.
            return new CommunicateConfig()
            {
                Name = tcp.Name,
                SlotNo = tcp.No,
                RemoteIp = tcp.Ip,
                RemotePort = tcp.Port,
                ReceiveTimeout = TimeSpan.FromSeconds(tcp.Timeout),
                CrcErrorResendCount = flowConfiguration.CrcErrorResendCount,
                TimeoutRetransmissionRetry = flowConfiguration.TimeoutRetransmissionRetry,
                TimeoutReconnect = flowConfiguration.TimeoutReconnect,
                TimeoutReconnectDelay = flowConfiguration.TimeoutReconnectDelay,
                ResendNextPkt = flowConfiguration.ResendNextPkt,
                LocalIp = flowConfiguration.LocalIp,
                LocalPort = CommunicateConfig.CalcLocalPort(flowConfiguration.LocalPort, tcp.No),
                UDPCrcCheck = flowConfiguration.UDPCrcCheck,
            };
        }

        /// <summary>
        /// 创建 TCP 连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void ConnectTCP(string ip, int port)
        {
            // Starts from the slot's catalog settings so its timeouts and retry options still
            // apply, then replaces only the remote endpoint with the arguments.
            CommunicateConfig communicateConfig = GetTcpConfig(Context);

            communicateConfig.RemoteIp = ip;
            communicateConfig.RemotePort = port;

            // Each call builds a new client and overwrites _Communicator. Batches created earlier
            // keep the communicator they were given.
            _Communicator = new TCPClient(communicateConfig);
            _Communicator.Connect();
        }

        /// <summary>
        /// 关闭 TCP 连接
        /// </summary>
        public void DisConnectTCP()
        {
            // Disconnect runs before Dispose. The field still refers to the disposed client
            // afterwards, so ConnectTCP must run again before any further send.
            _Communicator.Disconnect();
            _Communicator.Dispose();
        }

        /// <summary>
        /// 复位
        /// </summary>
        public void Reset()
        {
            // The reply returned by Send is not examined here, nor in the other single-command
            // methods below.
            List<byte> resetCmd = CommandFactory.GetResetCmd();
            _Communicator.Send(resetCmd);
        }

        /// <summary>
        /// 进入测试模式
        /// </summary>
        public void EnterTestMode()
        {
            List<byte> enterTestModeCmd = CommandFactory.GetEnterTestModeCmd();
            _Communicator.Send(enterTestModeCmd);
        }

        /// <summary>
        /// 配置仿真波形的深度和单位
        /// </summary>
        /// <param name="deepUnit"></param>
        /// <param name="deep"></param>
        public void ConfigSimulationPara(DeepUnit deepUnit, int deep)
        {
            List<byte> configSimulationParaCmd = CommandFactory.GetConfigSimulationParaCmd(deepUnit, deep);
            _Communicator.Send(configSimulationParaCmd);
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void Start(AnalogMode mode)
        {
            List<byte> startCmd = CommandFactory.GetStartCmd(mode);
            _Communicator.Send(startCmd);
        }

        /// <summary>
        /// 读取测试数据
        /// </summary>
        /// <param name="pinNames"></param>
        /// <returns></returns>
        public List<TestDataInfo> ReadTestData(string[] pinNames)
        {
            List<TestDataInfo> testDataInfos = new List<TestDataInfo>();

            // The factory may return several commands for the given pins. Each is polled on its
            // own and yields one TestDataInfo, in command order.
            List<List<byte>> readTestDataCmds = CommandFactory.GetReadTestDataCmd(pinNames);
            foreach (List<byte> readTestDataCmd in readTestDataCmds)
            {
                List<byte[]> receiveRowData = new List<byte[]>();
                byte[] receiveData;
                // The same command is resent until a reply has zero at both byte 2 and byte 3, and
                // every reply, including the last, is kept. Example: replies flagged (1,0) then
                // (0,0) give two stored packets. A reply shorter than four bytes makes the flag
                // check throw.
                do
                {
                    receiveData = _Communicator.Send(readTestDataCmd);
                    receiveRowData.Add(receiveData);
                } while (receiveData[END_DATA_FLAG_INDEX] != END_DATA_FLAG || receiveData[END_ADC_DATA_FLAG_INDEX] != END_DATA_FLAG);

                // A fresh parser per command keeps values from different commands apart.
                TestDataParser testDataParser = new TestDataParser(receiveRowData);
                testDataInfos.Add(testDataParser.Parse());
            }
            return testDataInfos;
        }

        /// <summary>
        /// 退出测试模式
        /// </summary>
        public void ExitTestMode()
        {
            List<byte> resetCmd = CommandFactory.GetExitTestMode();
            _Communicator.Send(resetCmd);
        }

        /// <summary>
        /// HPDAC
        /// </summary>
        /// <returns></returns>
        public IHPDACBatch CreateHPDACBatch()
        {
            // The batch receives the communicator current at creation time, so ConnectTCP must
            // come first.
            return new HPDACBatch(Context, _Communicator, CommandFactory);
        }

        /// <summary>
        /// HPADC
        /// </summary>
        /// <returns></returns>
        public IHPADCBatch CreateHPADCBatch()
        {
            return new HPADCBatch(Context, _Communicator, CommandFactory);
        }

        /// <summary>
        /// 设置波形空间配置
        /// </summary>
        /// <param name="waveMode"></param>
        /// <param name="analogMode"></param>
        /// <param name="waveformConfigInfos"></param>
        public void SetWaveformSpaceConfig(WaveMode waveMode, AnalogMode analogMode, List<WaveformConfigInfo> waveformConfigInfos)
        {
            List<byte> loadSpaceConfigCmd = CommandFactory.GetWaveConfigSpaceCmd(waveMode, analogMode, waveformConfigInfos);
            _Communicator.Send(loadSpaceConfigCmd);
        }

        /// <summary>
        /// 选定波形空间配置加载波形
        /// </summary>
        /// <param name="waveName"></param>
        public void GenerateWaveform(string waveName)
        {
            // Looks up the named waveform configuration held by the factory and sends the load
            // command built from it.
            WaveformConfigInfo waveConfigInfo = CommandFactory.GetWaveConfigInfoByName(waveName);
            List<byte> loadConfigCmd = CommandFactory.GetWaveLoadConfigCmd(waveConfigInfo);
            _Communicator.Send(loadConfigCmd);
        }

        /// <summary>
        /// DAC 连接测试
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="connectionMode"></param>
        public void Connect(string[] pinNames, ConnectionMode connectionMode)
        {
            List<byte> connectCmd = CommandFactory.GetConnectCmdByMode(pinNames, connectionMode);
            _Communicator.Send(connectCmd);
        }

        /// <summary>
        /// DAC 波形播放开关
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="waveformName"></param>
        /// <param name="dacOrADCSel"></param>
        /// <param name="runState"></param>
        public void StartOrStopDACOrADCFunc(string[] pinNames, string waveformName, DACOrADCSel dacOrADCSel, RunState runState)
        {
            List<byte> startDACOrADCCmd = CommandFactory.GetStartDACOrADCCmd(pinNames, waveformName, dacOrADCSel, runState);
            _Communicator.Send(startDACOrADCCmd);
        }

        /// <summary>
        /// ADC 原始数据读取
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="readDataType"></param>
        /// <returns></returns>
        public List<ADCReadResultInfo> ReadADCData(string[] pinNames, ReadDataType readDataType)
        {
            // One command per entry the factory returns, and each produces one ADCReadResultInfo
            // in the same order.
            List<List<byte>> adcReadCmds = CommandFactory.GetADCReadCmd(pinNames, readDataType);

            List<ADCReadResultInfo> adcReadResultInfos = new List<ADCReadResultInfo>();

            foreach (List<byte> adcReadCmd in adcReadCmds)
            {
                List<byte[]> receiveRowData = new List<byte[]>();

                // Only the three listed read types send anything. Any other value sends no command
                // and wraps an empty reply list.
                switch (readDataType)
                {
                    // 如果ReadDataType为0，读回ADC原始波形，需循环将原始波形读回，所有分包回复的波形数据合并称一个List<byte>，直到结束
                    case ReadDataType.RawWaveformData:
                        byte[] receiveData;
                        // Raw waveform replies carry their flags at bytes 3 and 4, one position
                        // later than in ReadTestData, and polling stops only when both are zero.
                        do
                        {
                            receiveData = _Communicator.Send(adcReadCmd);
                            receiveRowData.Add(receiveData);
                        } while (receiveData[END_ADC_DATA_FLAG_INDEX] != END_DATA_FLAG || receiveData[4] != END_DATA_FLAG);
                        break;

                    //如果ReadDataType为1，读回SNR等动态参数，发送指令后回复唯一一组
                    case ReadDataType.DynamicParameter:
                        // Dynamic parameters and FFT results arrive as a single reply, so the
                        // command is sent once.
                        byte[] receiveDynamicData = _Communicator.Send(adcReadCmd);
                        receiveRowData.Add(receiveDynamicData);
                        break;

                    //如果ReadDataType为2，读回FFT结果，发送指令后回复唯一一组
                    case ReadDataType.FFTResult:
                        byte[] receiveFFTData = _Communicator.Send(adcReadCmd);
                        receiveRowData.Add(receiveFFTData);
                        break;
                }
                ADCReadResultInfo adcReadResultInfo = new ADCReadResultInfo(receiveRowData, readDataType);

                adcReadResultInfos.Add(adcReadResultInfo);
            }

            return adcReadResultInfos;
        }

        /// <summary>
        /// 计算得出 ADC 原始波形数据
        /// </summary>
        /// <param name="adcReadResultInfo"></param>
        /// <returns></returns>
        public List<double> CalcADCData(ADCReadResultInfo adcReadResultInfo)
        {
            // Only raw-waveform results yield packets here. Any other read type gives an empty
            // list and therefore an empty result.
            List<List<byte>> sourceData = ParseRawDataSourceData(adcReadResultInfo);

            List<double> adcData = new List<double>();

            for (int p = 0; p < sourceData.Count; p++)
            {
                int dataCount = sourceData[p].Count;
                // The payload of each packet, after its 7 header bytes, must hold whole 4-byte
                // samples. For example, a 10-byte payload raises error _90002 with that count.
                if (dataCount % 4 != 0)
                {
                    IxvotorException ixvotorException = new IxvotorException(Level.Error, Module.Instrument, "_90002", null, dataCount);
                    logger.Error(ixvotorException);
                    throw ixvotorException;
                }

                // Samples from all packets are appended in packet order. Each 4-byte group is
                // byte-reversed by ByteCopyHelper and then scaled by TestDataParser.Calc.
                for (int i = 0; i < dataCount; i += 4)
                {
                    double convertData = TestDataParser.Calc(ByteCopyHelper.Copy(sourceData[p], i, 0, 4, 4));
                    adcData.Add(convertData);
                }
            }

            return adcData;
        }

        /// <summary>
        /// 解析 ADC 波形指标
        /// </summary>
        /// <param name="adcReadResultInfo"></param>
        /// <returns></returns>
        public WaveformIndexResult ParseADCWaveformIndexResult(ADCReadResultInfo adcReadResultInfo)
        {
            List<int> waveformData = new List<int>();
            WaveformIndexResult waveformIndexResult = new WaveformIndexResult();

            // Only dynamic-parameter results are decoded. Any other read type returns a
            // WaveformIndexResult with no fields set here.
            if (adcReadResultInfo.ReadDataType == ReadDataType.DynamicParameter)
            {
                // Only the first reply is used, and its byte 2 holds the channel number.
                byte[] rawData = adcReadResultInfo.RawData[0];
                waveformIndexResult.ChannelNo = rawData[2];
                // From byte 3 on, each 3-byte group is copied into bytes 1–3 of a 4-byte buffer
                // and then reversed, leaving a zero top byte. On a little-endian host, each value
                // is therefore an unsigned 24-bit number with the first byte most significant: 01
                // 02 03 gives 0x010203 = 66051. A trailing group shorter than 3 bytes makes
                // Array.Copy throw.
                for (int i = 3; i < rawData.Count(); i += 3)
                {
                    byte[] d = ByteCopyHelper.Copy(rawData, i, 1, 3, 4);
                    waveformData.Add(BitConverter.ToInt32(d, 0));
                }

                // The six indices are assigned in this fixed order, so the reply needs at least
                // six groups (21 bytes). Otherwise the list indexing throws
                // ArgumentOutOfRangeException.
                waveformIndexResult.SNR = waveformData[0];
                waveformIndexResult.SINDA = waveformData[1];
                waveformIndexResult.ENOB = waveformData[2];
                waveformIndexResult.THD = waveformData[3];
                waveformIndexResult.SFDR = waveformData[4];
                waveformIndexResult.SFIG = waveformData[5];
            }

            return waveformIndexResult;
        }

        /// <summary>
        /// DAC 连接测试
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="connectionMode"></param>
        public void DisConnect(string[] pinNames, ConnectionMode connectionMode)
        {
            // Builds its command with the same factory method as Connect, so whether the pins
            // connect or disconnect depends only on connectionMode.
            List<byte> connectCmd = CommandFactory.GetConnectCmdByMode(pinNames, connectionMode);
            _Communicator.Send(connectCmd);
        }

        /// <summary>
        /// 设定 DUT 触发模式
        /// </summary>
        /// <param name="dutTriggerMode"></param>
        public void SetDUTTrigger(DUTTriggerMode dutTriggerMode)
        {
            List<byte> dutTriggerCmd = CommandFactory.GetDUTTriggerCmd(dutTriggerMode);
            _Communicator.Send(dutTriggerCmd);
        }

        /// <summary>
        /// 调用 matlab 的 dll 做 FFT 计算
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public double[,] MatlabCalc(double[] data)
        {
            int length = data.Length;
            FFTCalc fftCalc = new FFTCalc();

            // The samples are wrapped as a 1×length row matrix for the MATLAB call.
            MathWorks.MATLAB.NET.Arrays.MWNumericArray MdataSrc = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(1, length, data);

            MathWorks.MATLAB.NET.Arrays.MWArray[] argsrc = new MathWorks.MATLAB.NET.Arrays.MWArray[] { MdataSrc };

            // MxFFTCalc is asked for one output and given the samples and their count. The first
            // returned array is taken as the spectrum.
            MathWorks.MATLAB.NET.Arrays.MWNumericArray spectrum = (MathWorks.MATLAB.NET.Arrays.MWNumericArray)fftCalc.MxFFTCalc(1, argsrc[0], (MathWorks.MATLAB.NET.Arrays.MWArray)length)[0];

            // The numeric array is converted to a .NET array and cast to two dimensions.
            double[,] Out = (double[,])spectrum.ToArray();

            return Out;
        }

        /// <summary>
        /// 解析 ADC 原始波形数据源
        /// </summary>
        /// <param name="adcReadResultInfo"></param>
        /// <returns></returns>
        private List<List<byte>> ParseRawDataSourceData(ADCReadResultInfo adcReadResultInfo)
        {
            if (adcReadResultInfo.ReadDataType != ReadDataType.RawWaveformData)
            {
                return new List<List<byte>>();
            }

            List<List<byte>> sourceData = new List<List<byte>>();
            foreach (byte[] raw in adcReadResultInfo.RawData)
            {
                // Copies the reply into a new list so that dropping its first 7 header bytes
                // leaves RawData unchanged. A reply shorter than 7 bytes makes RemoveRange throw.
                List<byte> waveData = raw.ToList();
                // 将头数据移除
                waveData.RemoveRange(0, 7);
                sourceData.Add(waveData);
            }

            return sourceData;
        }
    }
}
