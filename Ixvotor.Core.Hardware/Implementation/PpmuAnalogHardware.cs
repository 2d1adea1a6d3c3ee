/*
 * Builds PPMU signal generator and digitiser commands, one CmdBuilder byte list per call and no
 * shared state. Generation has a start and a stop command. Collection has a start command plus
 * reads of the statistic and the values. Every command addresses a single u16 channel.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// PPMU signal generator and digitiser encoder (opcodes 0x5C-0x60 of
    /// <see cref="HardwareOpcodes"/>).
    /// </summary>
    public class PpmuAnalogHardware : IPpmuAnalogHardware
    {
        public List<byte> GetStartSignalGenneratorConfigCmd(SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int channel)
        {
            // The channel comes last here, after the signal type and four f64 values. The other
            // commands put it first.
            return new CmdBuilder(HardwareOpcodes.ANALOG_SIGNAL_START)
                .Enum(signalType).F64(frequency).F64(amplitude).F64(offset).F64(dutyRatio).U16(channel)
                .ToList();
        }

        public List<byte> GetStopSignalGenneratorCmd(int channel)
        {
            return new CmdBuilder(HardwareOpcodes.ANALOG_SIGNAL_STOP).U16(channel).ToList();
        }

        public List<byte> GetStartFigureCollectionCmd(int channel, int sampleCount, int sampleInterval)
        {
            // The sample count is a u32, but the interval after it is only a u16.
            return new CmdBuilder(HardwareOpcodes.ANALOG_COLLECT_START).U16(channel).U32(sampleCount).U16(sampleInterval).ToList();
        }

        public List<byte> GetFigureCollectionStatisticCmd(int channel)
        {
            return new CmdBuilder(HardwareOpcodes.ANALOG_COLLECT_STATISTIC).U16(channel).ToList();
        }

        public List<byte> GetFigureCollectionValueCmd(int channel, int groupIndex)
        {
            return new CmdBuilder(HardwareOpcodes.ANALOG_COLLECT_VALUE).U16(channel).U16(groupIndex).ToList();
        }
    }
}
