/*
 * Declares the mixed-signal instrument contract and the command factory behind it. IMixSignal
 * covers test-mode control, HPDAC and HPADC batch creation, waveform space setup and start/stop,
 * relay connect/disconnect, ADC readback and DUT triggering. IMixSignalCommandFactory mirrors most
 * of these operations with methods that build raw byte commands. Methods that return
 * List<List<byte>> produce several commands for one call.
 */
using NLog;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// Through IService, each implementation exposes its IMixSignalCommandFactory and
    /// IMixSignalHardware, so the command builder and the hardware object are reachable from the
    /// same service.
    /// </summary>
    public interface IMixSignal : IService<IMixSignalCommandFactory, IMixSignalHardware>
    {
        void ConnectTCP(string ip, int port);

        void DisConnectTCP();

        void Reset();

        void EnterTestMode();

        void ConfigSimulationPara(DeepUnit deepUnit, int deep);
        void Start(AnalogMode mode);

        List<TestDataInfo> ReadTestData(string[] pinNames);

        void ExitTestMode();

        #region WaveformBatch
        IHPDACBatch CreateHPDACBatch();

        IHPADCBatch CreateHPADCBatch();

        #region 空间配置
        /// <summary>
        /// The same WaveMode, AnalogMode and WaveformConfigInfo list are the inputs of the
        /// factory's GetWaveConfigSpaceCmd.
        /// </summary>
        void SetWaveformSpaceConfig(
            WaveMode waveMode,
            AnalogMode analogMode,
            List<WaveformConfigInfo> waveformConfigInfos);
        #endregion

        #region 波形配置
        void GenerateWaveform(string waveName);
        

        #endregion

        #region WaveformBatch运行时方法

        #region 波形功能
        void StartOrStopDACOrADCFunc(
            string[] pinNames,
            string waveformName,
            DACOrADCSel dacOrADCSel,
            RunState runState);
        #endregion
        #endregion
        #endregion

        #region 模拟部分
        /// <summary>
        /// 连接内部继电器
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="connectionMode"></param>
        void Connect(string[] pinNames, ConnectionMode connectionMode);
        /// <summary>
        /// Each ADCReadResultInfo in this list is the input that CalcADCData turns into doubles and
        /// ParseADCWaveformIndexResult turns into a WaveformIndexResult.
        /// </summary>
        List<ADCReadResultInfo> ReadADCData(string[] pinNames, ReadDataType readDataType);
        List<double> CalcADCData(ADCReadResultInfo adcReadResultInfo);
        
        WaveformIndexResult ParseADCWaveformIndexResult(ADCReadResultInfo adcReadResultInfo);

        void DisConnect(string[] pinNames, ConnectionMode connectionMode);

        void SetDUTTrigger(DUTTriggerMode dutTriggerMode);

        double[,] MatlabCalc(double[] data);
        #endregion
    }

    [DocBrowsable(DocBrowsableState.Never)]
    public interface IMixSignalCommandFactory : ICommandFactory<IMixSignalHardware>
    {
        IFlowRunnerContext Context { get; }

        List<byte> GetResetCmd();

        List<byte> GetEnterTestModeCmd();

        List<byte> GetConfigSimulationParaCmd(DeepUnit deepUnit, int deep);

        List<byte> GetStartCmd(AnalogMode mode);

        List<List<byte>> GetReadTestDataCmd(string[] pinNames);

        List<byte> GetExitTestMode();

        List<byte> GetConnectCmdByMode(string[] pinNames, ConnectionMode connectionMode);

        #region WaveformBatch
        List<byte> GetHPDACConfigCmd(string[] pinNames, HPDACConfigInfo hpDACConfigInfo);

        List<byte> GetHPADCConfigCmd(string[] pinNames, HPADCConfigInfo hpADCConfigInfo);

        List<byte> GetStartDACOrADCCmd(string[] pinNames, string waveformName, DACOrADCSel dacOrADCSel, RunState runState);

        /// <summary>
        /// Returns a list of byte lists rather than a single list, so one ADC read for several pins
        /// can consist of more than one command.
        /// </summary>
        List<List<byte>> GetADCReadCmd(string[] pinNames, ReadDataType readDataType);

        List<byte> GetWaveConfigSpaceCmd(WaveMode waveMode, AnalogMode analogMode, List<WaveformConfigInfo> waveformConfigInfos);

        List<byte> GetWaveLoadConfigCmd(WaveformConfigInfo waveformConfigInfo);
        #endregion

        List<byte> GetDUTTriggerCmd(DUTTriggerMode dutTriggerMode);

        /// <summary>
        /// Resolves a waveform name to the WaveformConfigInfo that GetWaveLoadConfigCmd takes as
        /// input.
        /// </summary>
        WaveformConfigInfo GetWaveConfigInfoByName(string name);
    }
}
