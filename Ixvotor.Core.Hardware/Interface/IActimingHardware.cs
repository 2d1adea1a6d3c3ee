using System.Collections.Generic;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the AC timing: the pattern clock (DDS) and the edges of each channel.
    /// </summary>
    public interface IActimingHardware : IHardware
    {
        /// <summary>
        /// Clock command; <paramref name="singleEdgePeriod"/> is not part of this form and is sent
        /// as 0.
        /// </summary>
        List<List<byte>> GetDDSConfigCmd(double period, ushort coefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, int idelayToTap);

        List<List<byte>> GetDDSConfigCmd(double period, ushort coefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, double singleEdgePeriod, int idelayToTap);

        List<List<byte>> GetDDSConfigCmd(double period, ushort firstCoefficient, ushort secondCoefficient, K7Type startK7Type, bool isVersion2, int frequencyDoubling, double singleEdgePeriod, bool enableL2FreqCoef);

        /// <summary>
        /// One command per entry whose send flag is set; the flags are cleared.
        /// </summary>
        LinkedList<byte[]> GetFPGABuffer(List<FPGACHXInfo> chxInfos, List<FPGACPXInfo> cpxInfos, List<FPGACLKInfo> clkInfos, K7Type startK7Type, double singleEdgePeriod);

        /// <summary>
        /// The edge command of one channel.
        /// </summary>
        byte[] ResultChx(FPGACHXInfo chxInfo);

        byte[] GetSystemClkConfigCmd(int divider, K7Type k7Type);

        byte[] GetSlvSyncPhaseCfgCmd(ushort phase, K7Type k7Type);
    }
}
