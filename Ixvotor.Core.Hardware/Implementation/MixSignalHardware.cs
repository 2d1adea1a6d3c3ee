/*
 * Builds mixed-signal card commands with CmdBuilder, one byte list per call and no state between
 * calls. Each method writes its opcode and then its fields in a fixed order. Where a value carries
 * a unit, the unit enum comes right before the u32 value. Channel lists, where present, come last.
 * The private Wave helper writes one waveform entry; the space command repeats it under a count,
 * and the load command sends a single entry.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Mixed-signal card encoder (opcodes 0xD0-0xDD of <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class MixSignalHardware : IMixSignalHardware
    {
        public List<byte> GetResetCmd()
        {
            return new CmdBuilder(HardwareOpcodes.MS_RESET).ToList();
        }

        public List<byte> GetEnterTestModeCmd()
        {
            return new CmdBuilder(HardwareOpcodes.MS_ENTER_TEST_MODE).ToList();
        }

        public List<byte> GetExitTestModeCmd()
        {
            return new CmdBuilder(HardwareOpcodes.MS_EXIT_TEST_MODE).ToList();
        }

        public List<byte> GetConfigSimulationParaCmd(DeepUnit deepUnit, int deep)
        {
            // The depth unit enum is written first, then the depth as u32.
            return new CmdBuilder(HardwareOpcodes.MS_SIMULATION_PARA).Enum(deepUnit).U32(deep).ToList();
        }

        public List<byte> GetStartCmd(AnalogMode mode)
        {
            return new CmdBuilder(HardwareOpcodes.MS_START).Enum(mode).ToList();
        }

        public List<byte> GetReadTestDataCmd(AnalogMode mode, int channel)
        {
            return new CmdBuilder(HardwareOpcodes.MS_READ_TEST_DATA).Enum(mode).U16(channel).ToList();
        }

        public List<byte> GetConnectCmdByMode(int[] channels, AnalogMode mode, ConnectionMode connectionMode)
        {
            // Analog mode comes first, then connection mode, then the channel list.
            return new CmdBuilder(HardwareOpcodes.MS_CONNECT).Enum(mode).Enum(connectionMode).Channels(channels).ToList();
        }

        public List<byte> GetHPDACConfigCmd(int[] channels, HPDACConfigInfo configInfo)
        {
            // Every field of the info is sent, and no field is chosen by waveform type. The same
            // unit-and-value pair carries StaticVoltageOrRomSinAmplitude whatever waveform is
            // selected.
            return new CmdBuilder(HardwareOpcodes.MS_HPDAC_CONFIG)
                .Enum(configInfo.SampleUnit).U32(configInfo.SampleFrequency).Enum(configInfo.CommonVoltageUnit).U32(configInfo.CommonVoltage)
                .Enum(configInfo.WaveformType).Enum(configInfo.DACFilterRange_HP).Enum(configInfo.DACGainRange_HP).Enum(configInfo.TriggerMode_HP)
                .Enum(configInfo.StaticVoltageOrRomSinAmplitudeUnit).U32(configInfo.StaticVoltageOrRomSinAmplitude)
                .Enum(configInfo.RomWaveFrequencyUnit).U32(configInfo.RomWaveFrequency)
                .Channels(channels)
                .ToList();
        }

        public List<byte> GetHPADCConfigCmd(int[] channels, HPADCConfigInfo configInfo)
        {
            // All fields are sent whatever the sample mode. Sample count and average count are
            // plain u32 values with no unit, unlike the rate and the depth.
            return new CmdBuilder(HardwareOpcodes.MS_HPADC_CONFIG)
                .U32(configInfo.ADCSampleCount).Enum(configInfo.SampleUnit).U32(configInfo.SampleFrequency).Enum(configInfo.SampleMode)
                .U32(configInfo.AverageNum).Enum(configInfo.SampleDepthUnit).U32(configInfo.SampleDepth).Enum(configInfo.HPADCFilterRange)
                .Enum(configInfo.HPADCGainRange).Enum(configInfo.CouplingMode).Enum(configInfo.HPTriggerMode)
                .Channels(channels)
                .ToList();
        }

        public List<byte> GetStartDACOrADCCmd(int[] channels, AnalogMode mode, int waveIndex, DACOrADCSel dacOrADCSel, RunState runState)
        {
            // Mode, the u16 wave index, the DAC-or-ADC selector and the run state come before the
            // channel list.
            return new CmdBuilder(HardwareOpcodes.MS_START_DAC_ADC)
                .Enum(mode).U16(waveIndex).Enum(dacOrADCSel).Enum(runState).Channels(channels)
                .ToList();
        }

        public List<byte> GetADCReadCmd(int channel, AnalogMode mode, ReadDataType readDataType)
        {
            // Unlike the channel-list commands, the single u16 channel is the first field here.
            return new CmdBuilder(HardwareOpcodes.MS_ADC_READ).U16(channel).Enum(mode).Enum(readDataType).ToList();
        }

        public List<byte> GetWaveConfigSpaceCmd(WaveMode waveMode, AnalogMode analogMode, List<WaveformConfigInfo> waveformConfigInfos)
        {
            // The u16 entry count comes before the entries, so an empty list still yields a
            // command with a count of 0.
            var builder = new CmdBuilder(HardwareOpcodes.MS_WAVE_SPACE).Enum(waveMode).Enum(analogMode).U16(waveformConfigInfos.Count);
            foreach (var info in waveformConfigInfos)
            {
                Wave(builder, info);
            }
            return builder.ToList();
        }

        public List<byte> GetWaveLoadConfigCmd(WaveformConfigInfo waveformConfigInfo)
        {
            // Sends one entry with no count field in front of it.
            return Wave(new CmdBuilder(HardwareOpcodes.MS_WAVE_LOAD), waveformConfigInfo).ToList();
        }

        public List<byte> GetDUTTriggerCmd(DUTTriggerMode dutTriggerMode)
        {
            return new CmdBuilder(HardwareOpcodes.MS_DUT_TRIGGER).Enum(dutTriggerMode).ToList();
        }

        /// <summary>
        /// Writes index, source and load type, then amplitude and frequency each after its unit,
        /// then phase with no unit. Returns the same builder so callers can chain ToList.
        /// </summary>
        private static CmdBuilder Wave(CmdBuilder builder, WaveformConfigInfo info)
        {
            return builder.U16(info.Index).Enum(info.WaveSource).Enum(info.WaveformLoadType)
                .Enum(info.AmplitudeUnit).U32(info.Amplitude).Enum(info.WaveFrequencyUnit).U32(info.WaveFrequncy).U32(info.Phase);
        }
    }
}
