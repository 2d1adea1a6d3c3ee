/*
 * Encodes pin level settings as CmdBuilder byte lists: per-channel sets, preset tables, flow steps
 * that point at a preset address, and single-flag mode commands. Drive levels (VIH, VIL) are
 * multiplied by the caller's gain before encoding. Compare levels (VOH, VOL) go out unchanged. The
 * paired and all-channel methods reuse GetCmdByChannel, and both VOH/VOL preset overloads end in
 * the pair-list one. The only state is a flag that, once CloseDcLevelFlowDelay sets it, makes
 * every later flow command carry a delay of 0.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Hardware.Utils;
using Ixvotor.Core.Model.DCLevel;

namespace Ixvotor.Core.Hardware.Implementation
{
    /// <summary>
    /// Pin level encoder (opcodes 0x72-0x7B of <see cref="HardwareOpcodes"/>). VIH and VIL are
    /// sent multiplied by their gain; VOH and VOL as given.
    /// </summary>
    public class DCLevelHardware : IDCLevelHardware
    {
        /// <summary>
        /// Starts false and is set only by CloseDcLevelFlowDelay. Nothing clears it, so it holds
        /// for the rest of this instance's life; FlowDelay reads it.
        /// </summary>
        private bool _isFlowDelayClosed;

        /// <summary>
        /// Field order is parameter type, f64 value, then the channel list. The value is sent as
        /// given, so a caller that needs a gain must apply it first.
        /// </summary>
        public List<byte> GetCmdByChannel(DCLevelParaType paraType, double value, int[] channels)
        {
            return new CmdBuilder(HardwareOpcodes.DCL_SET).Enum(paraType).F64(value).Channels(channels).ToList();
        }

        /// <summary>
        /// Returns two commands, VIH first and VIL second, each scaled by its own gain: vih 1.5
        /// with vihGain 2 is sent as 3.0.
        /// </summary>
        public List<List<byte>> GetVihVilCmdByChannel(double vih, double vil, int[] channels, double vihGain, double vilGain)
        {
            return new List<List<byte>>
            {
                GetCmdByChannel(DCLevelParaType.VIH, vih * vihGain, channels),
                GetCmdByChannel(DCLevelParaType.VIL, vil * vilGain, channels)
            };
        }

        /// <summary>
        /// VOH only, VOL only, or both, as <paramref name="vohVol"/> says.
        /// </summary>
        public List<List<byte>> GetVohVolCmdByChannel(double voh, double vol, int[] channels, VOHVOL vohVol)
        {
            var cmds = new List<List<byte>>();
            // VOH is sent for every selector except VOL, and VOL for every selector except VOH, so
            // a selector naming both yields VOH then VOL.
            if (vohVol != VOHVOL.VOL)
            {
                cmds.Add(GetCmdByChannel(DCLevelParaType.VOH, voh, channels));
            }
            if (vohVol != VOHVOL.VOH)
            {
                cmds.Add(GetCmdByChannel(DCLevelParaType.VOL, vol, channels));
            }
            return cmds;
        }

        public List<List<byte>> GetAPISetAllChannelCmd(DCLevelParaType paraType, double value, double vihGain, double vilGain)
        {
            // Only VIH and VIL are scaled, and their aliases VCH and VCL share those values, so
            // they are scaled too. VOH and VOL use a gain of 1.
            double gain = paraType == DCLevelParaType.VIH ? vihGain : paraType == DCLevelParaType.VIL ? vilGain : 1;
            // Passes null instead of a channel list, in the same way PpmuHardware encodes its
            // force-all modes.
            return new List<List<byte>> { GetCmdByChannel(paraType, value * gain, null) };
        }

        /// <summary>
        /// Empty when there are no values.
        /// </summary>
        public List<byte> GetPrepareVihVilCmds(List<double> values, bool isVih, double vihGain, double vilGain)
        {
            // An empty list means no command at all, not a command with a count of 0.
            if (values.Count == 0)
            {
                return new List<byte>();
            }
            // One gain covers the whole table: values 1.0 and 2.0 with isVih and vihGain 0.5 are
            // sent as count 2, then 0.5 and 1.0.
            double gain = isVih ? vihGain : vilGain;
            var builder = new CmdBuilder(HardwareOpcodes.DCL_PRESET_VIHVIL).Bool(isVih).U16(values.Count);
            foreach (var value in values)
            {
                builder.F64(value * gain);
            }
            return builder.ToList();
        }

        /// <summary>
        /// Empty when there are no values.
        /// </summary>
        public List<byte> GetPrepareVohVolCmds(List<VohVol> values)
        {
            if (values.Count == 0)
            {
                return new List<byte>();
            }
            // The u16 count of pairs comes first, then each pair as VOH followed by VOL.
            var builder = new CmdBuilder(HardwareOpcodes.DCL_PRESET_VOHVOL).U16(values.Count);
            foreach (var value in values)
            {
                builder.F64(value.Voh).F64(value.Vol);
            }
            return builder.ToList();
        }

        /// <summary>
        /// Pairs the two lists by index; the shorter one is filled up with 0 V.
        /// </summary>
        public List<byte> GetPrepareVohVolCmds(List<double> vohValues, List<double> volValues)
        {
            var pairs = new List<VohVol>();
            // Loops to the length of the longer list and fills the missing side with 0: VOH 3, 4,
            // 5 with VOL 1 gives pairs (3,1), (4,0), (5,0). Two empty lists give an empty result
            // through the pair overload.
            for (int i = 0; i < Math.Max(vohValues.Count, volValues.Count); i++)
            {
                pairs.Add(new VohVol
                {
                    Voh = i < vohValues.Count ? vohValues[i] : 0,
                    Vol = i < volValues.Count ? volValues[i] : 0
                });
            }
            return GetPrepareVohVolCmds(pairs);
        }

        /// <summary>
        /// Points the flow at a preset table address. The delay passes through FlowDelay, so it
        /// becomes 0 once CloseDcLevelFlowDelay has been called.
        /// </summary>
        public List<List<byte>> GetFlowDcLevelVihVilCmd(int address, bool isVih, int k7Count, int delay)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.DCL_FLOW_VIHVIL).Bool(isVih).U16(address).U8(k7Count).U32(FlowDelay(delay)).ToList()
            };
        }

        public List<List<byte>> GetFlowDcLevelVohVolCmd(int address, VOHVOL vohVol, int k7Count, int delay)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.DCL_FLOW_VOHVOL).Enum(vohVol).U16(address).U8(k7Count).U32(FlowDelay(delay)).ToList()
            };
        }

        public void CloseDcLevelFlowDelay()
        {
            _isFlowDelayClosed = true;
        }

        public List<List<byte>> GetStartDCLevelCmd(DCLevelParaType paraType, int groupIndex)
        {
            return new List<List<byte>>
            {
                new CmdBuilder(HardwareOpcodes.DCL_START_GROUP).Enum(paraType).U16(groupIndex).ToList()
            };
        }

        public List<List<byte>> GetDcLevelTmuxCmds(bool isShort)
        {
            return new List<List<byte>> { new CmdBuilder(HardwareOpcodes.DCL_TMUX).Bool(isShort).ToList() };
        }

        public List<List<byte>> GetDcLevelCompareSourceCmd(bool isVohVolEqual)
        {
            return new List<List<byte>> { new CmdBuilder(HardwareOpcodes.DCL_COMPARE_SOURCE).Bool(isVohVolEqual).ToList() };
        }

        public List<List<byte>> GetDCLevelDefaultCmds(bool isCombined)
        {
            return new List<List<byte>> { new CmdBuilder(HardwareOpcodes.DCL_DEFAULT).Bool(isCombined).ToList() };
        }

        public List<byte> GetVIHLevelShiftBorderValueCmd(double value)
        {
            return new CmdBuilder(HardwareOpcodes.DCL_LEVEL_SHIFT_BORDER).F64(value).ToList();
        }

        /// <summary>
        /// Returns the requested delay until the flow delay is closed, and 0 after that.
        /// </summary>
        private int FlowDelay(int delay)
        {
            return _isFlowDelayClosed ? 0 : delay;
        }
    }
}
