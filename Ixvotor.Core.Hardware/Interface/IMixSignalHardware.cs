/*
 * Declares the command encoders of the mixed-signal card, each returning one command's bytes as a
 * list. They cover card control (reset, test mode, simulation depth, start, test-data read),
 * channel connection, HP DAC and ADC configuration, ADC reads, waveform setup and the DUT trigger.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the mixed-signal (ADC/DAC) card.
    /// </summary>
    public interface IMixSignalHardware : IHardware
    {
        List<byte> GetResetCmd();

        List<byte> GetEnterTestModeCmd();

        List<byte> GetExitTestModeCmd();

        List<byte> GetConfigSimulationParaCmd(DeepUnit deepUnit, int deep);

        List<byte> GetStartCmd(AnalogMode mode);

        List<byte> GetReadTestDataCmd(AnalogMode mode, int channel);

        List<byte> GetConnectCmdByMode(int[] channels, AnalogMode mode, ConnectionMode connectionMode);

        List<byte> GetHPDACConfigCmd(int[] channels, HPDACConfigInfo configInfo);

        List<byte> GetHPADCConfigCmd(int[] channels, HPADCConfigInfo configInfo);

        List<byte> GetStartDACOrADCCmd(int[] channels, AnalogMode mode, int waveIndex, DACOrADCSel dacOrADCSel, RunState runState);

        /// <summary>
        /// Takes a single channel, unlike the connect, configure and start methods, which take
        /// arrays.
        /// </summary>
        List<byte> GetADCReadCmd(int channel, AnalogMode mode, ReadDataType readDataType);

        List<byte> GetWaveConfigSpaceCmd(WaveMode waveMode, AnalogMode analogMode, List<WaveformConfigInfo> waveformConfigInfos);

        List<byte> GetWaveLoadConfigCmd(WaveformConfigInfo waveformConfigInfo);

        List<byte> GetDUTTriggerCmd(DUTTriggerMode dutTriggerMode);
    }
}
