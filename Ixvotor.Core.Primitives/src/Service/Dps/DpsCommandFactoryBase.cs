/*
 * Builds DPS command byte lists (force, clamp, gang, relay, read-back) for one flow context by
 * combining the channel map, the flow catalog's DPS definitions and the hardware command builders.
 * Pin or signal names are resolved to channel numbers through the channel map provider, and every
 * force path records the requested mode, ranges and force on the matching supply channel infos
 * before asking the hardware for bytes. Relay commands go through the shared relay state recorder:
 * channels are updated there first, and commands are then generated from the recorder's whole
 * array by state. Monitor replies are converted to voltages, currents and alarm flags, and alarmed
 * channels are marked open in that recorder. Most methods only return commands;
 * RecoverFlowDPSStatus also sends them through the communicator.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Measure;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.Extension;
using Ixvotor.Core.Primitives.Utils;

namespace Ixvotor.Core.Primitives.Service.Dps
{
    public abstract class DpsCommandFactoryBase : IDpsCommandFactory
    {
        /// <summary>
        /// These three defaults are passed as repeatCount, delayNanoSec and repeatOffset wherever a
        /// force command is built without caller-supplied stepping. They match the optional
        /// parameter defaults of the force methods below, so the force is issued once with zero
        /// offset.
        /// </summary>
        protected const int DEFAULT_STEP_COUNT = 1;

        protected const double DEFAULT_STEP_VALUE = 0;

        protected const int DEFAULT_STEP_DELAY = 1920;

        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public IFlowRunnerContext Context { get; }

        public IDpsHardware Hardware { get; }

        public DpsCommandFactoryBase(IFlowRunnerContext context, IDpsHardware hardware)
        {
            Context = context;
            Hardware = hardware;
        }

        /// <summary>
        /// The clamp is treated as unset when its unit is null or empty, and then an empty list is
        /// returned; a null hardware result is dropped rather than added.
        /// </summary>
        public List<List<byte>> GetClampCmd(int[] channels, DpsMode mode, DpsIRange range, VRange vRange, double clamp, string clampUnit, bool isClampH)
        {
            var commandList = new List<List<byte>>();

            if (!string.IsNullOrEmpty(clampUnit))
            {
                // The number and unit are joined before parsing, so clamp 5 with unit "mA" is
                // parsed from the text "5mA".
                double clampValue = FunctionHandler.ConvertVoltageCurrentStrToDouble($"{clamp}{clampUnit}");
                List<byte> monitorCmd = Hardware.GetDPSClampCmd(channels, mode, range, vRange, clampValue, isClampH);
                if (monitorCmd != null)
                {
                    commandList.Add(monitorCmd);
                }
            }

            return commandList;
        }
        /// <summary>
        /// Clamp texts arrive as value-with-unit strings, and either side is skipped when it is
        /// empty or "NA". The low clamp command is added before the high one.
        /// </summary>
        public List<List<byte>> GetClampCmdsByPinName(string[] pinNames, DpsMode mode, DpsIRange range, VRange vRange, string clampH, string clampL)
        {
            // The valid clamp range depends on both the mode and the current range, so it is
            // looked up once and shared by both sides.
            var validRange = Context.FlowCatalog.Validator.GetValidDPSClampRange(mode, range);

            IChannelMapProvider channelMapProvider = Context.ChannelMapProvider;

            List<List<byte>> commands = new List<List<byte>>();

            // In a force-all mode the pin names are ignored and every DPS channel from the map is
            // targeted.
            var channels = mode.IsForceAll() ? channelMapProvider.GetChannelInfos(AllSignalType.Dps, false).Select(t => t.No).ToArray()
               : channelMapProvider.GetChannelInfos(pinNames, false).Select(t => t.No).ToArray();
            if (clampL != string.Empty && clampL != "NA")
            {
                var clampLValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampL);

                // Any low clamp outside the valid range becomes the range minimum, including one
                // above the maximum; for example with a range of -1 to 1, both -5 and 3 become -1.
                var validClampL = !validRange.IsInRange(clampLValue) ? validRange.Min : clampLValue;

                var cmd = Hardware.GetDPSClampCmd(channels, mode, range, vRange, validClampL, false);
                if (cmd != null)
                {
                    commands.Add(cmd);
                }
            }

            if (clampH != string.Empty && clampH != "NA")
            {
                var clampHValue = FunctionHandler.ConvertVoltageCurrentStrToDouble(clampH);

                // Symmetrically, any high clamp outside the range is replaced by the range
                // maximum, even when it lies below the minimum.
                var validClampH = !validRange.IsInRange(clampHValue) ? validRange.Max : clampHValue;

                var cmd = Hardware.GetDPSClampCmd(channels, mode, range, vRange, validClampH, true);
                if (cmd != null)
                {
                    commands.Add(cmd);
                }
            }

            return commands;
        }

        public List<byte> GetDpsClampCmd(double clampValue)
        {
            return Hardware.GetDPSClampCmd(clampValue);
        }

        public List<List<byte>> GetDpsClampCmds(DpsClampMode dpsClampMode, double clampValue)
        {
            return Hardware.GetDPSClampCmdByValueAndMode(dpsClampMode, clampValue);
        }

        /// <summary>
        /// The callback supplies the test item's own commands. In the full path the order is low
        /// clamp, high clamp, callback commands, an optional delay, then the force. A missing DPS
        /// name is logged and thrown as an IxvotorException.
        /// </summary>
        public List<List<byte>> GetDPSCmdByDpsName(string name, Func<DpsInfo, List<List<byte>>> callBack, bool isOnlyForce)
        {
            var dpsInfo = Context.FlowCatalog.GetByName<DpsInfo>(name);

            if (dpsInfo == null)
            {
                IxvotorException exception = new IxvotorException(Level.ERROR, Module.FlowManager, "_30001", null, name);
                logger.Error(exception);
                throw exception;
            }

            List<List<byte>> commands = new List<List<byte>>();
            var mode = dpsInfo.Mode;
            var range = dpsInfo.IRange;
            var vRange = dpsInfo.VRange;
            var force = dpsInfo.Force;
            var dpsSignalNames = dpsInfo.GetSignalNames();

            var supplyChannelInfos = Context.ChannelMapProvider.GetChannelInfos(dpsSignalNames, false).ToList();
            // ToList never yields null, so only the empty case matters here. Outside force-all,
            // only the callback commands are returned. In force-all mode the method continues with
            // an empty channel array, which GetForceCmdByChannel still accepts.
            if (supplyChannelInfos == null || supplyChannelInfos.Count() == 0)
            {
                ///if FORCEALL，will add all channel commands
                if (!mode.IsForceAll())
                {
                    //No channel need to be set
                    commands.AddRange(callBack(dpsInfo));
                    return commands;
                }
            }

            var channels = supplyChannelInfos.Select(t => t.No).ToArray();
            // Built before the isOnlyForce branch because both paths need it; GetForceCmdByChannel
            // also records the new status on the channel infos at this point.
            var forceCmds = GetForceCmdByChannel(channels, mode, force, range, vRange, false, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);

            //if command only for force, return directly.
            if (isOnlyForce)
            {
                //Force voltage need callback Add function command
                callBack(dpsInfo);

                // In the force-only path the callback runs for its effects, but its returned list
                // is not added. Only the force commands are returned, with no clamp commands.
                commands.AddRange(forceCmds);
                return commands;
            }

            // The low clamp is built with isClampH false and the high clamp with true; each yields
            // an empty list when its unit is empty.
            var clampMin = GetClampCmd(channels, mode, range, vRange, dpsInfo.ClampMin, dpsInfo.ClampMinUnit, false);
            var clampMax = GetClampCmd(channels, mode, range, vRange, dpsInfo.ClampMax, dpsInfo.ClampMaxUnit, true);

            commands.AddRange(clampMin);
            commands.AddRange(clampMax);
            //TestItem Command
            commands.AddRange(callBack(dpsInfo));
            ///Force delay 
            int delay = this.Context.FlowCatalog.Configuration.DPSForceSwicthRelayDelayUs;
            // A zero delay setting disables the delay. Otherwise the delay is inserted only when a
            // clamp unit is set, so it falls between the clamp and callback commands and the
            // force.
            if (delay != 0)
            {
                if (!string.IsNullOrEmpty(dpsInfo.ClampMinUnit) || !string.IsNullOrEmpty(dpsInfo.ClampMaxUnit))
                {
                    commands.Add(DefaultCmd.FlowDelay(delay).ToList());
                }
            }
            // The force is added last, so every clamp is already configured when the force is
            // applied.
            commands.AddRange(forceCmds);
            return commands;
        }

        /// <summary>
        /// Looks up the DPS definition by name and fails the same way as GetDPSCmdByDpsName when it
        /// is missing; the command building itself is done by GetDpsCmdsByInfo.
        /// </summary>
        public List<List<byte>> GetDpsCmdsByFunctionName(string functionName, bool dpsOffset)
        {
            DpsInfo dpsInfo = Context.FlowCatalog.GetByName<DpsInfo>(functionName);

            if (dpsInfo == null)
            {
                IxvotorException exception = new IxvotorException(Level.ERROR, Module.FlowManager, "_30001", null, functionName);
                logger.Error(exception);
                throw exception;
            }

            return this.GetDpsCmdsByInfo(dpsInfo, dpsOffset);
        }

        /// <summary>
        /// Produces clamp commands, an optional delay and then a single force command, with no test
        /// item callback. The dpsOffset flag is passed straight to the hardware force builder.
        /// </summary>
        public List<List<byte>> GetDpsCmdsByInfo(DpsInfo dpsInfo, bool dpsOffset)
        {
            List<List<byte>> commands = new List<List<byte>>();

            var mode = dpsInfo.Mode;
            var range = dpsInfo.IRange;
            var vRange = dpsInfo.VRange;
            var dpsSignalNames = dpsInfo.GetSignalNames();
            // Recording the status here happens before any command exists, so the channel infos
            // show the new mode and force even when the method then returns an empty list.
            var supplyChannelInfos = this.UpdateDPSStatus(dpsSignalNames, mode, range, vRange, dpsInfo.Force);

            if (supplyChannelInfos == null || supplyChannelInfos.Count() == 0)
            {
                ///if FORCEALL，will add all channel commands
                if (!mode.IsForceAll())
                {
                    //No channel need to be set
                    return commands;
                }
            }

            var channels = supplyChannelInfos.Select(t => t.No).ToArray();
            // Built before the clamps but added last, so the force still follows the clamp
            // commands in the output.
            var forceCommand = this.Hardware.GetDPSCmd(channels, mode, dpsInfo.Force, range, vRange, dpsOffset, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);
            var clampMin = GetClampCmd(channels, mode, range, vRange, dpsInfo.ClampMin, dpsInfo.ClampMinUnit, false);
            var clampMax = GetClampCmd(channels, mode, range, vRange, dpsInfo.ClampMax, dpsInfo.ClampMaxUnit, true);
            commands.AddRange(clampMin);
            commands.AddRange(clampMax);
            ///Force delay 
            int delay = this.Context.FlowCatalog.Configuration.DPSForceSwicthRelayDelayUs;
            if (delay != 0)
            {
                // Unlike GetDPSCmdByDpsName, this version inserts the delay only when at least one
                // clamp command was actually produced.
                if (clampMin.Count != 0 || clampMax.Count() != 0)
                {
                    commands.Add(DefaultCmd.FlowDelay(delay).ToList());
                }
            }
            commands.Add(forceCommand);
            return commands;
        }

        public List<byte> GetDpsContinuousReadBackCmd(double startVoltage, double endVoltage, double stepVoltage, double startSleepTime, double stepSleepTime, MeasureMode measureMode, int[] channels, out int resistance)
        {
            return this.Hardware.GetDPSContinuousReadBackCmd(startVoltage, endVoltage, stepVoltage, startSleepTime, stepSleepTime, measureMode, channels, out resistance);
        }

        /// <summary>
        /// The frame is HEAD, the DPS_GANG opcode, the gang count, then one start channel and gang
        /// count for each entry, all written with width argument 1. For two entries (1,2) and (5,4)
        /// the frame carries count 2 followed by 1,2,5,4.
        /// </summary>
        public List<byte> GetDpsGangCmd(List<DPSGangInfo> DPSGangInfos)
        {
            List<byte> commands = new List<byte>();
            commands.Add(HardwareOpcodes.HEAD);
            commands.Add(HardwareOpcodes.DPS_GANG);
            int gangCount = DPSGangInfos.Count;
            commands.AddRange(FunctionHandler.GetBytesByIndex(gangCount, 1));
            foreach (var gangInfo in DPSGangInfos)
            {
                commands.AddRange(FunctionHandler.GetBytesByIndex(gangInfo.StartChannel, 1));
                commands.AddRange(FunctionHandler.GetBytesByIndex(gangInfo.GangCount, 1));
            }
            return commands;
        }

        /// <summary>
        /// Accepts only force-all modes and throws otherwise. It records the status on every supply
        /// channel and passes a null channel array to the hardware builder.
        /// </summary>
        public virtual List<List<byte>> GetForceCmdByAll(DpsMode mode, double force, DpsIRange range, VRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            List<List<byte>> commands = new List<List<byte>>();
            if (!mode.IsForceAll())
            {
                throw new IxvotorException(Level.ERROR, Module.FlowManager, "_30003", null, Context.SlotNo, mode, force, range);
            }
            this.UpdateDPSStatus<string[]>(null, mode, range, vRange, force);

            var forceCommand = this.Hardware.GetDPSCmd(null, mode, force, range, vRange, offset, repeatCount, delayNanoSec, repeatOffset);
            commands.Add(forceCommand);
            return commands;
        }

        /// <summary>
        /// Without channels, outside force-all, an empty list is returned and no status is
        /// recorded. In force-all mode an empty or null array is passed through unchanged.
        /// </summary>
        public virtual List<List<byte>> GetForceCmdByChannel(int[] channels, DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            List<List<byte>> commands = new List<List<byte>>();
            if ((channels == null || channels.Length == 0) && !mode.IsForceAll())
            {
                return commands;
            }
            this.UpdateDPSStatus<int[]>(channels, mode, range, voltageRange, force);

            var forceCommand = this.Hardware.GetDPSCmd(channels, mode, force, range, voltageRange, offset, repeatCount, delayNanoSec, repeatOffset);
            commands.Add(forceCommand);
            return commands;
        }

        /// <summary>
        /// Resolves the pin names to supply channels while recording the new status, so the status
        /// update and the channel lookup are one step.
        /// </summary>
        public virtual List<List<byte>> GetForceCmdByPinName(string[] pinNames, DpsMode mode, double force, DpsIRange range, VRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            List<List<byte>> commands = new List<List<byte>>();
            var supplyChannelInfos = this.UpdateDPSStatus(pinNames, mode, range, vRange, force);

            if (supplyChannelInfos == null || supplyChannelInfos.Count() == 0)
            {
                ///if FORCEALL，will add all channel commands
                if (!mode.IsForceAll())
                {
                    return commands;
                }
            }

            var channels = supplyChannelInfos.Select(t => t.No).ToArray();
            var forceCommand = this.Hardware.GetDPSCmd(channels, mode, force, range, vRange, offset, repeatCount, delayNanoSec, repeatOffset);
            commands.Add(forceCommand);
            return commands;
        }

        /// <summary>
        /// Only the CIMV mode is accepted. The channel set is checked, and the result holds two
        /// byte arrays: the force command for the given channels, then a CVME command at zero force
        /// for their paired channels.
        /// </summary>
        public List<byte[]> GetForceCmdByPinNameGain(string[] pinNames, DpsMode mode, double force, HIRange iRange, HVRange vRange, bool offset = false, int repeatCount = 1, int delayNanoSec = 1920, double repeatOffset = 0)
        {
            if (mode != DpsMode.CIMV)
            {
                throw new IxvotorException(Level.ERROR, Module.FlowManager, "_30018", null);
            }

            List<int> channelsCheck = new List<int>();
            var channelInfos = this.Context.ChannelMapProvider.GetChannelInfos(pinNames, false);
            foreach (var one in channelInfos) { channelsCheck.Add(one.No); }
            channelsCheck.Sort();

            // Channels 2 and 4 are rejected outright.
            if (channelsCheck.Contains(2) || channelsCheck.Contains(4))
            {
                throw new IxvotorException(Level.ERROR, Module.FlowManager, "_30019", null);
            }

            // The list is sorted, so an odd channel directly followed by the next number is
            // rejected; for example [5,6] fails because 6-5 is 1 and 5 is odd, while [1,3] passes.
            for (int i = 0; i < channelsCheck.Count - 1; i++)
            {
                if (channelsCheck[i + 1] - channelsCheck[i] == 1 && channelsCheck[i] % 2 == 1)
                {
                    throw new IxvotorException(Level.ERROR, Module.FlowManager, "_30019", null);
                }
            }

            var channels = channelInfos.Select(t => t.No).ToArray();
            List<int> slaveChannel = new List<int>();
            List<int> relayChannel = new List<int>();

            //Single channel
            if (channels.Length == 1)
            {
                // A single channel 1 is paired with channel 2 and a single channel 3 with channel
                // 4; any other single channel leaves the paired list empty.
                if (channels[0] == 1)
                {
                    slaveChannel.Add(2);
                    relayChannel.Add(7);
                }
                else if (channels[0] == 3)
                {
                    slaveChannel.Add(4);
                    relayChannel.Add(8);
                }
            }
            else if (channels.Length == 2)
            {
                // Two channels always pair with channels 2 and 4, whichever two passed the checks.
                slaveChannel.Add(2);
                slaveChannel.Add(4);
                relayChannel.Add(7);
                relayChannel.Add(8);
            }
            else
            {
                // Zero channels, or more than two, are rejected with the same error as the pairing
                // checks.
                throw new IxvotorException(Level.ERROR, Module.FlowManager, "_30019", null);
            }

            var loadBoard = Context.System.LoadBoardRelay.CommandFactory;
            // The recorded status uses the caller's force with I2000 and Value1, ignoring the
            // iRange and vRange arguments.
            this.UpdateDPSStatus(pinNames, mode, DpsIRange.I2000, VRange.Value1, force);

            // The hardware force is one third of the requested value, so a request of 3.0 produces
            // a command for 1.0 while the status records 3.0.
            var forceCommand = this.Hardware.GetDPSCmd(channels, mode, force / 3.0, DpsIRange.I2000, VRange.Value1, false, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);

            List<byte> bigSlave = this.Hardware.GetDPSCmd(slaveChannel.ToArray(), DpsMode.CVME, 0, DpsIRange.I2000, VRange.Value1, false, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);

            return new List<byte[]>() { forceCommand.ToArray(), bigSlave.ToArray() };
        }


        public List<byte> GetReadAverageCmd(int times, double intervalTime)
        {
            return this.Hardware.GetReadAverageCmd(times, intervalTime);
        }

        /// <summary>
        /// Replays each supply channel's recorded DPS status as force commands, sends them, and
        /// also returns them. When RestoreFlowStatus is off, nothing is sent and an empty list is
        /// returned.
        /// </summary>
        public List<List<byte>> RecoverFlowDPSStatus(List<ChannelInfo> channelInfos)
        {
            // The configuration controls whether to restore the flow DPS status.
            if (!Context.FlowConfiguration.RestoreFlowStatus)
            {
                return new List<List<byte>>();
            }

            // Non-supply entries in the input are silently skipped.
            var supplyChannelInfos = channelInfos.OfType<SupplyChannelInfo>();

            // Group supply channel information by DPS status.
            var groupedSupplyChannelInfos = supplyChannelInfos.GroupBy(t => new
            {
                DpsMode = t.DPSStatusInfo.DpsMode,
                DpsRange = t.DPSStatusInfo.DpsRange,
                VRange = t.DPSStatusInfo.VRange,
                Forece = t.DPSStatusInfo.Force,
            });

            var allCommands = new List<List<byte>>();
            StringBuilder sb = new StringBuilder();
            if (logger.IsDebugEnabled)
            {
                sb.AppendLine($"Slot={Context.SlotNo} RecoverFlowDPSStatus:");
            }
            // Grouping by mode, range, voltage range and force lets all channels with identical
            // settings share one hardware command.
            foreach (var oneGroup in groupedSupplyChannelInfos)
            {
                var chnnels = oneGroup.Select(t => t.No).ToArray();
                // The first channel's status stands for the whole group because the grouping key
                // covers every field used below.
                var dpsStatus = oneGroup.FirstOrDefault().DPSStatusInfo;
                // Abnormal channels are ignored.
                if (dpsStatus == null || Double.IsNaN(dpsStatus.Force))
                {
                    continue;
                }
                var mode = dpsStatus.DpsMode;
                var dpsRange = dpsStatus.DpsRange;
                var vRange = dpsStatus.VRange;
                var force = dpsStatus.Force;
                // Re-recording the status keeps the channel infos consistent with the commands
                // being replayed.
                UpdateDPSStatus(chnnels, mode, dpsRange, vRange, force);
                List<byte> command = this.Hardware.GetDPSCmd(chnnels, mode, force, dpsRange, vRange, false, DEFAULT_STEP_COUNT, DEFAULT_STEP_DELAY, DEFAULT_STEP_VALUE);
                allCommands.Add(command);
                if (logger.IsDebugEnabled)
                {
                    sb.AppendLine($"DpsMode={mode} DpsRange={dpsRange} VRange={vRange} Force={force} Channels={String.Join(",", chnnels)} pinNames={String.Join(",", oneGroup.Select(t => t.Name))}");
                }
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug(sb);
            }

            // The commands are sent here, before returning, so callers must not send the returned
            // list again unless a second send is intended.
            Context.Communicator.Send(allCommands);
            return allCommands;
        }

        /// <summary>
        /// Converts the current range to a relay state and builds the relay commands. In a
        /// force-all mode the pin names are ignored and the target channels are derived from the
        /// configured DPS channel count.
        /// </summary>
        public List<List<byte>> GetDpsRelayCmdsByPinNames(string[] pinNames, DpsMode mode, DpsIRange range)
        {
            if (mode.IsForceAll())
            {
                // Channels are numbered from 1 to the configured maximum, so a maximum of 8 gives
                // channels 1 to 8.
                var dpsChannelNumber = Context.FlowConfiguration.DpsChannelRange.Max;
                var channels = Enumerable.Range(1, dpsChannelNumber).ToArray();
                var markChannels = Context.ChannelMapProvider.GetChannelInfos(AllSignalType.Dps, true).Select(t => t.No);
                //DpsForceAll=true,relay closed markChannels=true
                var relayChannels = channels.Where(t => !markChannels.Contains(t)).ToArray();
                // Channels returned by the map query with the true flag are excluded from the
                // relay update.
                return this.GetDpsRelayCmdsByChannel(relayChannels, range.GetDpsRelayMode());
            }
            else
            {
                return this.GetDpsRelayCmdsByPinNames(pinNames, range.GetDpsRelayMode());
            }
        }

        /// <summary>
        /// Returns an empty list when no pin resolves to a channel, so the relay recorder is left
        /// untouched in that case.
        /// </summary>
        public List<List<byte>> GetDpsRelayCmdsByPinNames(string[] pinNames, DpsRelayState mode)
        {
            var channelInfos = Context.ChannelMapProvider.GetChannelInfos(pinNames, false).ToList();
            if (channelInfos == null || channelInfos.Count() == 0)
            {
                return new List<List<byte>>();
            }
            var channels = channelInfos.Select(t => t.No).ToArray();
            return this.GetDpsRelayCmdsByChannel(channels, mode);
        }

        /// <summary>
        /// Updates the recorder for the requested channels, then applies fail marking. The result
        /// contains the MARKOPEN commands first and then the commands for the requested state.
        /// </summary>
        public List<List<byte>> GetDpsRelayCmdsByChannel(int[] channels, DpsRelayState mode)
        {
            List<List<byte>> allRelayCommands = new List<List<byte>>();
            // Order matters: the fail-site marking runs after this update, so a failed channel is
            // moved to MARKOPEN even when it was just set to the requested state.
            this.UpdateRelayStatus(channels, mode);
            this.UpdateDpsMarkStatus();
            allRelayCommands.AddRange(this.GetDpsRelayCmdByStatus(DpsRelayState.MARKOPEN));
            allRelayCommands.AddRange(this.GetDpsRelayCmdByStatus(mode));
            return allRelayCommands;
        }

        /// <summary>
        /// Emits commands for every recorder channel currently in the given state, not only the
        /// channels from the latest update. Channels above the hardware's maximum DPS channel are
        /// skipped.
        /// </summary>
        public List<List<byte>> GetDpsRelayCmdByStatus(DpsRelayState dpsRelayState)
        {
            RelayStateRecorder relayStateRecorder = Context.RelayStateRecorder;
            List<int> channels = new List<int>();
            for (int i = 0; i < relayStateRecorder.DpsRelayStateArray.Length; i++)
            {
                DpsRelayStatus oneDpsRelayStatus = relayStateRecorder.DpsRelayStateArray[i];
                // The maximum is queried on each iteration, so the hardware limit is read for
                // every array entry.
                if (oneDpsRelayStatus.DpsRelayState == dpsRelayState && oneDpsRelayStatus.DpsChannel <= this.Hardware.GetMaxDPSChannel())
                {
                    channels.Add(oneDpsRelayStatus.DpsChannel);
                }
            }
            //When all arrays are false, jump out of the generated command
            if (channels.Count == 0)
            {
                // With no matching channel, no hardware command is produced at all.
                return new List<List<byte>>();
            }

            if (logger.IsTraceEnabled)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("DPS Relay State");
                for (int i = 0; i < relayStateRecorder.DpsRelayStateArray.Length; i++)
                {
                    DpsRelayStatus oneDpsRelayStatus = relayStateRecorder.DpsRelayStateArray[i];
                    sb.AppendLine($"DPSChannel={oneDpsRelayStatus.DpsChannel}  relayState={oneDpsRelayStatus.DpsRelayState}");
                }
                logger.Trace(sb);
            }

            //Mark setting does not work（update 2024-06-05 just executed once）
            List<List<byte>> dpsRelayCmds = this.Hardware.GetDPSRelayCmd(channels.ToArray(), dpsRelayState);

            List<List<byte>> allRelayCommands = new List<List<byte>>();
            allRelayCommands.AddRange(dpsRelayCmds);
            return allRelayCommands;
        }

        /// <summary>
        /// Only the relay state recorder is changed; no command bytes are produced. The StopOnFail
        /// setting is passed to the recorder with the update.
        /// </summary>
        public void UpdateRelayStatus(int[] channels, DpsRelayState mode)
        {
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            Context.RelayStateRecorder.UpdateDpsStateArray(channels, mode, stopOnFail);
        }

        /// <summary>
        /// Dispatches on the runtime type of data. Force-all modes ignore data and update every
        /// supply channel, a string array is treated as signal names and an int array as channel
        /// numbers. Any other type, or null outside force-all, returns null without updating
        /// anything.
        /// </summary>
        protected IEnumerable<SupplyChannelInfo> UpdateDPSStatus<T>(T data, DpsMode mode, DpsIRange range, VRange vRange, double force)
        {
            if (mode.IsForceAll())
            {
                // Non-supply channel infos are filtered out, so only supply channels receive the
                // new mode, ranges and force.
                var supplyChannelInfos = Context.ChannelMapProvider.GetAllChannelInfos().OfType<SupplyChannelInfo>();
                supplyChannelInfos.UpdateModeIRangeVRange(mode, range, vRange, force);
                return supplyChannelInfos;
            }

            var signalNames = data as string[];
            if (signalNames != null)
            {
                //DpsForceAll=true,relay closed markChannels=true
                var supplyChannelInfos = Context.ChannelMapProvider.GetChannelInfos(signalNames, false).OfType<SupplyChannelInfo>();
                supplyChannelInfos.UpdateModeIRangeVRange(mode, range, vRange, force);
                return supplyChannelInfos;
            }

            var channels = data as int[];
            if (channels != null)
            {
                //Update DPS Status
                var supplyChannelInfos = Context.ChannelMapProvider.GetChannelInfos(channels, false).OfType<SupplyChannelInfo>();
                supplyChannelInfos.UpdateModeIRangeVRange(mode, range, vRange, force);
                return supplyChannelInfos;
            }

            // Callers such as GetDpsCmdsByInfo check for null before using the result.
            return null;
        }

        /// <summary>
        /// Does nothing unless StopOnFail is set. Otherwise it moves the DPS channels of failed
        /// sites to MARKOPEN in the recorder.
        /// </summary>
        protected void UpdateDpsMarkStatus()
        {
            var stopOnFail = Context.FlowConfiguration.StopOnFail;
            if (stopOnFail)
            {
                var relayStateRecorder = Context.RelayStateRecorder;
                var failNGSiteChannels = Context.Judger.GetFailNGSiteChannel(AllSignalType.Dps);
                //Update dps relay status
                relayStateRecorder.UpdateDpsStateArray(failNGSiteChannels, DpsRelayState.MARKOPEN, stopOnFail);
            }
        }

        public List<byte> GetReadDPSAnalogDataCmd(int[] channels, int readTimes, int readInterval, Ixvotor.Core.Model.ChannelMap.MeasureType measureType)
        {
            return this.Hardware.GetReadDPSAnalogDataCmd(channels, readTimes, readInterval, measureType);
        }

        /// <summary>
        /// Converts one monitor reply into per-channel voltages, currents and alarm flags. Channels
        /// with any alarm are marked OPEN in the relay recorder, but no relay command is produced
        /// here.
        /// </summary>
        public virtual DpsMonitorInfo CalcMonitorVoltageAndCurrent(CurrentMonitorReplyData currentMonitorReplyData)
        {
            var dpsInitDataManager = Context.AllPinInitDataManager;
            // The number of range entries fixes the channel count, and the voltage, current and
            // alarm data are indexed with the same i.
            int effectiveChannelCount = currentMonitorReplyData.DpsRanges.Count();
            bool[] dpsOverVoltageAlarmArray = new bool[effectiveChannelCount];
            bool[] dpsUnderVoltageAlarmArray = new bool[effectiveChannelCount];
            bool[] dpsOverCurAlarmArray = new bool[effectiveChannelCount];
            double[] dpsVoltageArray = new double[effectiveChannelCount];
            double[] dpsCurArray = new double[effectiveChannelCount];

            StringPrint stringPrint = new StringPrint(new StringBuilder());
            stringPrint.AppendLine(() => "CalcMonitorVoltageAndCurrent=");
            stringPrint.AppendLine(() => $"RawData={currentMonitorReplyData}");
            // Index i maps to channel i+1, so index 0 is channel 1.
            for (int i = 0; i < effectiveChannelCount; i++)
            {
                //Start at zero
                int channelNo = i + 1;
                stringPrint.AppendLine(() => $"ChannelNo={channelNo}");
                // The range byte reported for each channel selects both the sense resistance and
                // the init values, so a wrong range byte changes both the voltage and the current
                // results.
                var dpsIRange = GetDpsIRange(currentMonitorReplyData.DpsRanges[i]);
                var restance = dpsIRange.GetResistanceValue(this.Context.FlowContext.FlowConfiguration.BurninDps60MaResistance);
                var voltageMode = DpsMode.CVMV;
                var currentMode = DpsMode.CVMI;
                var vRange = VRange.Value1;
                // The voltage and current init values are always taken for the CVMV and CVMI modes
                // with Value1, whatever mode the channel was forced in.
                var dpsVoltageInitValue = dpsInitDataManager.GetInitValueByChannelNo(voltageMode, dpsIRange, vRange, channelNo);
                var dpsCurrentInitValue = dpsInitDataManager.GetInitValueByChannelNo(currentMode, dpsIRange, vRange, channelNo);

                var voltageAdc = currentMonitorReplyData.DpsChannelVoltageAdc[i];
                var currentAdc = currentMonitorReplyData.DpsChannelCurAdc[i];
                var voltage = ReadBackDataCalculator.CalcVoltage(voltageAdc, dpsVoltageInitValue);
                dpsVoltageArray[i] = voltage;
                stringPrint.AppendLine(() => $@"CalcVoltage result={voltage} voltageAdc={voltageAdc} dpsVoltageInitValue={dpsVoltageInitValue} dpsRange={dpsIRange} dpsMode={voltageMode} vRange={vRange}");

                var current = ReadBackDataCalculator.CalcCurrent(currentAdc, dpsCurrentInitValue, restance);
                dpsCurArray[i] = current;
                stringPrint.AppendLine(() => $@"CalcCurrent result={current} currentAdc={currentAdc} dpsCurrentInitValue={dpsCurrentInitValue} resistance={restance} dpsRange={dpsIRange} dpsMode={currentMode} vRange={vRange}");

                // Bit i of each alarm code belongs to index i; for example an over-voltage code of
                // 5 (binary 101) flags indexes 0 and 2, which are channels 1 and 3.
                dpsOverVoltageAlarmArray[i] = CheckBit(currentMonitorReplyData.DpsOverVoltageAlarmCode, i);
                dpsUnderVoltageAlarmArray[i] = CheckBit(currentMonitorReplyData.DpsUnderVoltageAlarmCode, i);
                dpsOverCurAlarmArray[i] = CheckBit(currentMonitorReplyData.DpsOverCurAlarmCode, i);
                stringPrint.AppendLine(() => $"DpsOverVoltageAlarm={dpsOverVoltageAlarmArray[i]}");
                stringPrint.AppendLine(() => $"DpsUnderVoltageAlarm={dpsUnderVoltageAlarmArray[i]}");
                stringPrint.AppendLine(() => $"DpsOverCurAlarm={dpsOverCurAlarmArray[i]}");
            }
            stringPrint.PrintDebug();
            var dpsMonitorInfo = new DpsMonitorInfo(dpsOverVoltageAlarmArray, dpsUnderVoltageAlarmArray, dpsOverCurAlarmArray, dpsVoltageArray, dpsCurArray);

            // Only alarmed channels are updated; channels without alarms keep their recorded relay
            // state.
            List<int> alarmChannels = GetAlarmChannels(dpsMonitorInfo);
            UpdateRelayStatus(alarmChannels.ToArray(), DpsRelayState.OPEN);
            return dpsMonitorInfo;
        }

        /// <summary>
        /// Collects the 1-based numbers of channels with any of the three alarms set. The
        /// over-current array length is taken as the length of all three arrays.
        /// </summary>
        private List<int> GetAlarmChannels(DpsMonitorInfo dpsMonitorInfo)
        {
            var arrayLength = dpsMonitorInfo.DpsOverCurAlarmArray.Length;
            List<int> alarmChannels = new List<int>();
            for (int i = 0; i < arrayLength; i++)
            {
                var overVoltage = dpsMonitorInfo.DpsOverVoltageAlarmArray[i];
                var underVoltage = dpsMonitorInfo.DpsUnderVoltageAlarmArray[i];
                var overCur = dpsMonitorInfo.DpsOverCurAlarmArray[i];
                if (overVoltage || underVoltage || overCur)
                {
                    //start at zero
                    alarmChannels.Add(i + 1);
                }
            }
            return alarmChannels;
        }

        /// <summary>
        /// Maps the reply's range byte to a current range; any value outside the listed cases falls
        /// back to I60mA.
        /// </summary>
        private DpsIRange GetDpsIRange(byte value)
        {
            DpsIRange dpsIRange = DpsIRange.I2;
            switch (value)
            {
                case 0x00:
                    dpsIRange = DpsIRange.I2;
                    break;
                case 0x01:
                    dpsIRange = DpsIRange.I20;
                    break;
                case 0x02:
                    dpsIRange = DpsIRange.I200;
                    break;
                case 0x03:
                    dpsIRange = DpsIRange.I2000;
                    break;
                case 0x04:
                    dpsIRange = DpsIRange.I20mA;
                    break;
                case 0x05:
                    dpsIRange = DpsIRange.I60mA;
                    break;
                default:
                    dpsIRange = DpsIRange.I60mA;
                    break;
            }
            return dpsIRange;
        }

        /// <summary>
        /// Tests bit index of number; for example number 6 with index 1 gives 6 &amp; 2 = 2, so the
        /// result is true. Index 31 reaches the sign bit of the int.
        /// </summary>
        private bool CheckBit(int number, int index)
        {
            return (number & (1 << index)) != 0;
        }

        /// <summary>
        /// The base version returns an empty list, so derived factories that support current
        /// monitoring configuration must override it.
        /// </summary>
        public virtual List<List<byte>> GetDPSCurrentMonitoringConfigCmd(DpsCurrentMonitorConfigInfo dpsCurrentMonitorConfigInfo)
        {
            return new List<List<byte>>();
        }
    }
}
