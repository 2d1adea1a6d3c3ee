using System.Collections.Generic;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model.DCLevel;

namespace Ixvotor.Core.Hardware.Interface
{
    /// <summary>
    /// Encoder of the pin levels (VIH/VIL drive, VOH/VOL compare). Levels are either written per
    /// channel or stored in preset tables and selected by address.
    /// </summary>
    public interface IDCLevelHardware : IHardware
    {
        List<byte> GetCmdByChannel(DCLevelParaType paraType, double value, int[] channels);

        List<List<byte>> GetVihVilCmdByChannel(double vih, double vil, int[] channels, double vihGain, double vilGain);

        List<List<byte>> GetVohVolCmdByChannel(double voh, double vol, int[] channels, VOHVOL vohVol);

        List<List<byte>> GetAPISetAllChannelCmd(DCLevelParaType paraType, double value, double vihGain, double vilGain);

        List<byte> GetPrepareVihVilCmds(List<double> values, bool isVih, double vihGain, double vilGain);

        List<byte> GetPrepareVohVolCmds(List<VohVol> values);

        List<byte> GetPrepareVohVolCmds(List<double> vohValues, List<double> volValues);

        List<List<byte>> GetFlowDcLevelVihVilCmd(int address, bool isVih, int k7Count, int delay);

        List<List<byte>> GetFlowDcLevelVohVolCmd(int address, VOHVOL vohVol, int k7Count, int delay);

        /// <summary>
        /// From now on the preset selections are sent without their start delay.
        /// </summary>
        void CloseDcLevelFlowDelay();

        List<List<byte>> GetStartDCLevelCmd(DCLevelParaType paraType, int groupIndex);

        List<List<byte>> GetDcLevelTmuxCmds(bool isShort);

        List<List<byte>> GetDcLevelCompareSourceCmd(bool isVohVolEqual);

        List<List<byte>> GetDCLevelDefaultCmds(bool isCombined);

        List<byte> GetVIHLevelShiftBorderValueCmd(double value);
    }
}
