using System.Collections.Generic;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the PPMU signal generator and digitiser.
    /// </summary>
    public interface IPpmuAnalogHardware : IHardware
    {
        List<byte> GetStartSignalGenneratorConfigCmd(SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int channel);

        List<byte> GetStopSignalGenneratorCmd(int channel);

        /// <summary>
        /// <paramref name="sampleInterval"/> is in units of 4 us.
        /// </summary>
        List<byte> GetStartFigureCollectionCmd(int channel, int sampleCount, int sampleInterval);

        List<byte> GetFigureCollectionStatisticCmd(int channel);

        List<byte> GetFigureCollectionValueCmd(int channel, int groupIndex);
    }
}
