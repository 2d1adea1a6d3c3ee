/*
 * Assembles the command lists used to reset and open the slot's hardware and to wait for a pattern
 * to finish, mostly by asking the PPMU, DPS and relay command factories on the shared context and
 * concatenating their frames in a fixed order. GetSystemAllResetCmds builds on GetSystemResetCmds,
 * which builds on GetSystemOpenCmds, and adds default PPMU clamps from the global voltage limits.
 * The check-busy path resolves a pattern's pins to a period, scales the pattern's execution time
 * into a millisecond timeout and encodes it; SendCheckBusyCmd sends such a frame with the TCP
 * timeout extended by that amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.Enums;
using Newtonsoft.Json;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.LoadBoard;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ChannelMap;

using System.Diagnostics;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Gramar;
using Ixvotor.Core.Hardware;

using System.Threading;
using Ixvotor.Core.Model.ACTiming;
using static Ixvotor.Core.Primitives.Global;
using Ixvotor.Core.Model;
using NLog;

namespace Ixvotor.Core.Primitives.Service.System
{
    public class SystemCommandFactory : ISystemCommandFactory
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public IFlowRunnerContext Context { get; }

        public SystemCommandFactory(IFlowRunnerContext context) { Context = context; }

        /// <summary>
        /// Builds the negative clamp first, then the positive one, pairing ks[i] with vs[i]; each
        /// call may yield several frames.
        /// </summary>
        public List<List<byte>> GetSystemPPMUDefaultClampCmds()
        {
            var ks = new int[] { (int)PpmuClampMode.NegativeClamp, (int)PpmuClampMode.PositiveClamp };
            var vs = new double[] { Global.PpmuVoltageLimit.NegativeClampVoltage, Global.PpmuVoltageLimit.PositiveClampVoltage };
            List<List<byte>> bytes = new List<List<byte>>();
            for (int i = 0; i<vs.Length;i++)
            {
                var cmd = Context.PPMU.CommandFactory.GetClampCmds((PpmuClampMode)ks[i], vs[i]);
                bytes.AddRange(cmd);
            }
            return bytes;
        }

        public List<List<byte>> GetSystemResetCmds()
        {
            var dpsChannelRange = Context.FlowConfiguration.DpsChannelRange;
            var ppmuChannelRange = Context.FlowConfiguration.PpmuChannelRange;

            // Channels run from 1 to each range's Max; a Max of 0 gives no channels and a negative
            // one makes Range throw.
            var padPins = Enumerable.Range(1, ppmuChannelRange.Max).ToArray();
            var dpsPins = Enumerable.Range(1, dpsChannelRange.Max).ToArray();

            // Built once and added three times below, so the same inner list objects sit at each
            // of those positions.
            var relayOffCmds = GetSystemOpenCmds();

            var dpsRestCmds = Context.DPS.CommandFactory.GetForceCmdByChannel(dpsPins, DpsMode.HIGHZ, 0, DpsIRange.uA, VRange.Auto);
            var ppmuResetCmds = Context.PPMU.CommandFactory.GetForceCmdsByChannel(padPins, PpmuMode.HighZ, 0, PpmuIRange.uA, VRange.Auto);

            // Order: relays open, system reset, relays open again, DPS and PPMU to high impedance
            // at zero in the µA range, then relays open a third time.
            List<List<byte>> bytes = new List<List<byte>>();
            bytes.AddRange(relayOffCmds);
            bytes.Add(DefaultCmd.SystemReset.ToList());
            bytes.AddRange(relayOffCmds);
            bytes.AddRange(dpsRestCmds);
            bytes.AddRange(ppmuResetCmds);
            bytes.AddRange(relayOffCmds);
            return bytes;
        }

        /// <summary>
        /// Commands from func come first, and a null func or a null result adds nothing; then come
        /// the DPS relay commands in VFORCETOIRANGE at µA with no pin names given, and a single
        /// frame resetting all relays.
        /// </summary>
        public List<List<byte>> GetSystemOpenCmds(Func<List<List<byte>>> func = null)
        {
            
            var setDPSDefaultCmd = Context.DPS.CommandFactory.GetDpsRelayCmdsByPinNames(null, DpsMode.VFORCETOIRANGE, DpsIRange.uA);
            var relayOffCmd = Context.Relay.CommandFactory.GetRelayCmdByAll(RelayMode.Reset);
            List<List<byte>> bytes = new List<List<byte>>();
            List<List<byte>> cmds = func?.Invoke();
            if (cmds != null)
            {
                bytes.AddRange(cmds);
            }
            bytes.AddRange(setDPSDefaultCmd);
            bytes.Add(relayOffCmd);
            return bytes;
        }
        

        /// <summary>
        /// Both branches start with the full reset; high-voltage mode then adds DAC offset
        /// settings, clamps, an optional voltage-mode conversion and zero forces on all PPMU and
        /// DPS channels, while the other mode adds only the clamps.
        /// </summary>
        public List<List<byte>> GetSystemAllResetCmds()
        {
            List<List<byte>> bytes = new List<List<byte>>();
            if (Context.FlowConfiguration.HighVoltageMode)
            {
                bytes.AddRange(GetSystemResetCmds());

                // The register status manager is reset here, while the list is being built;
                // nothing in this method sends the commands.
                Context.PpmuRegStatusManager.Reset();
                bytes.Add(DefaultCmd.PpmuDACCodeOffsetSetting.ToList());
                bytes.Add(DefaultCmd.DpsDACCodeOffsetSetting.ToList());
                bytes.AddRange(GetSystemPPMUDefaultClampCmds());
                // Only a slot whose MaxDPSChannel is exactly 64 gets the DPS voltage-mode
                // conversion frame.
                if (Context.FlowCatalog.GetSlotInfoByNo(Context.Communicator.SlotNo).MaxDPSChannel == 64)
                {
                    var cmd = DefaultCmd.DpsConvertVoltageModeCmd( Context.FlowConfiguration.HighVoltageMode);
                    bytes.Add(cmd.ToList());
                }
                bytes.Add(Context.PPMU.CommandFactory.GetForceCmdByAll(PpmuMode.ForceI, 0, PpmuIRange.uA, VRange.Auto));
                bytes.AddRange(Context.DPS.CommandFactory.GetForceCmdByAll(DpsMode.VFORCETOIRANGE, 0, DpsIRange.uA, VRange.Auto));
                return bytes;
            }
            else
            {
                bytes.AddRange(GetSystemResetCmds());
                bytes.AddRange(GetSystemPPMUDefaultClampCmds());
                Context.PpmuRegStatusManager.Reset();
                return bytes;
            }
        }

        /// <summary>
        /// U1 and U2 are always reset; U3 and U4 are added only when k7Count is exactly 4, so a
        /// count of 3 still gives two frames.
        /// </summary>
        public List<byte[]> GetDigitalCardResetCmd(int k7Count)
        {
            var resetCmds = new List<byte[]>();
            resetCmds.Add(DefaultCmd.Rst_K7_U1);
            resetCmds.Add(DefaultCmd.Rst_K7_U2);

            if (k7Count == 4)
            {
                resetCmds.Add(DefaultCmd.Rst_K7_U3);
                resetCmds.Add(DefaultCmd.Rst_K7_U4);
            }
            return resetCmds;
        }

        /// <summary>
        /// Pins come from the pattern, and only the first channel info found for them is checked;
        /// its AC timing period must be nonzero and also sets the timing used for the
        /// execution-time estimate.
        /// </summary>
        public (List<byte>, double) GetSystemCheckBusyCmdByPatternName(string patternName)
        {
            List<string> pinNames = Context.FlowContext.PatternContext.PatternStorageService.GetPinNameFromPatternName(patternName);
            if (pinNames.Count == 0)
            {
                var exp = new IxvotorException(Level.Error, Module.Primitives, "_10129", null, patternName);
                logger.Error(exp);
                throw exp;
            }
            // No channel info for these pins falls through to the _10114 error at the end.
            var channelInfo = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).FirstOrDefault();
            if (channelInfo != null)
            {
                var ioInfo = channelInfo as IOChannelInfo;
                if (ioInfo.ACTimingStatusInfo.Period == 0)
                {
                    var exp = new IxvotorException(Level.Error, Module.Primitives, "_10111", null, patternName, string.Join(",", pinNames));
                    logger.Error(exp);
                    throw exp;
                }

                var aCTimingInfo = new ACTimingInfo()
                {
                    Period = ioInfo.ACTimingStatusInfo.Period,
                };

                var executionTime = Context.Pattern.CommandFactory.ExecutionCommand.GetExecutionTime(aCTimingInfo, patternName);
                // Rounds up before and after the gain. Example: 12.3 ms with gain 1.5 gives 13,
                // then 19.5, then 20 ms, sent as timeout 20.
                var time = Math.Ceiling(executionTime);
                var gain = Context.FlowConfiguration.CheckBusyTimeGain;
                time *= gain;
                time = Math.Ceiling(time);
                var cmds = GetSystemCheckBusyCmd((int)time);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Flow pattern checkBusy timeout={time}(ms)  pattern executionTime={executionTime}(ms) CheckBusyTimeGain={gain} patternName={patternName} Period={aCTimingInfo.Period}");
                }
                return (cmds, time);
            }
            var exp1 = new IxvotorException(Level.Error, Module.Primitives, "_10114", null, string.Join(",",pinNames), patternName);
            logger.Error(exp1);
            throw exp1;
        }

        /// <summary>
        /// Same checks and timeout rule as the overload above, but the given period drives the
        /// execution-time estimate; the first channel's own period must still be nonzero or _10111
        /// is raised.
        /// </summary>
        public (List<byte>, double) GetSystemCheckBusyCmdByPatternName(string patternName, double period)
        {
            List<string> pinNames = Context.FlowContext.PatternContext.PatternStorageService.GetPinNameFromPatternName(patternName);
            if (pinNames.Count == 0)
            {
                var exp = new IxvotorException(Level.Error, Module.Primitives, "_10129", null, patternName);
                logger.Error(exp);
                throw exp;
            }
            var channelInfo = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).FirstOrDefault();
            if (channelInfo != null)
            {
                var ioInfo = channelInfo as IOChannelInfo;
                if (ioInfo.ACTimingStatusInfo.Period == 0)
                {
                    var exp = new IxvotorException(Level.Error, Module.Primitives, "_10111", null, patternName, string.Join(",", pinNames));
                    logger.Error(exp);
                    throw exp;
                }

                var aCTimingInfo = new ACTimingInfo()
                {
                    Period = period,
                };

                var executionTime = Context.Pattern.CommandFactory.ExecutionCommand.GetExecutionTime(aCTimingInfo, patternName);
                var time = Math.Ceiling(executionTime);
                var gain = Context.FlowConfiguration.CheckBusyTimeGain;
                time *= gain;
                time = Math.Ceiling(time);
                var cmds = GetSystemCheckBusyCmd((int)time);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Flow pattern checkBusy timeout={time}(ms)  pattern executionTime={executionTime}(ms) CheckBusyTimeGain={gain} patternName={patternName} Period={aCTimingInfo.Period}");
                }
                return (cmds, time);
            }
            var exp1 = new IxvotorException(Level.Error, Module.Primitives, "_10114", null, string.Join(",", pinNames), patternName);
            logger.Error(exp1);
            throw exp1;
        }





        /// <summary>
        /// Frame 0x0E, 0x1E followed by the timeout as four big-endian bytes. Example: 20 gives 0E
        /// 1E 00 00 00 14; 300 gives 0E 1E 00 00 01 2C.
        /// </summary>
        public List<byte> GetSystemCheckBusyCmd(int timeout)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(new byte[] { 0x0E, 0x1E });
            var t0 = (byte)((timeout >> 24) & 0xFF);
            var t1 = (byte)((timeout >> 16) & 0xFF);
            var t2 = (byte)((timeout >> 8) & 0xFF);
            var t3 = (byte)((timeout >> 0) & 0xFF);
            bytes.Add(t0);
            bytes.Add(t1);
            bytes.Add(t2);
            bytes.Add(t3);
            return bytes;
        }
        /// <summary>
        /// The TCP wait is the slot's TCP timeout converted from seconds to ms plus the check-busy
        /// timeout, so a reply can take the full check-busy time on top of the normal limit.
        /// Example: 5 s and 20 give 5020 ms.
        /// </summary>
        public byte[] SendCheckBusyCmd(double timeout, byte[] cmd)
        {
            var communicate = Context.Communicator;
            // Only the converted value is cast to int; the sum stays a double.
            var tcpTimeout = (int)IxvotorUnit.Convert(Context.SlotInfo.TcpInfo.Timeout, "s", "ms") + timeout;
            logger.Debug("SendCheckBusyCmd TCP timeout = {0} ms", tcpTimeout);
            return communicate.Send(cmd.ToArray(), TimeSpan.FromMilliseconds(tcpTimeout));
        }
    }
}
