/*
 * Applies one shmoo point to the tester by rewriting AC timing, DC level and DPS force values and
 * sending the resulting commands through the context's communicator, with waits between steps.
 * Every accessor reads through ShmooData, so the constructor assigns it before copying the AC
 * timings named by ACTimingName from the flow catalog. HandlePeriod changes Period on the working
 * list _actimings in place. SetACTimingValue then builds per-signal copies from that same list, so
 * pin-margin scaling divides by the period set earlier. Loops check a CancellationToken and stop
 * with OperationCanceledException.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    public class ShmooHandleBase
    {
        #region Fields

        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys passed to ShmooDebugTool.GetDebugToolConfigValue to read delays; where read, a
        /// value that is missing or does not parse as an int gives a delay of 0.
        /// </summary>
        private const string PERIODDELAY = "periodDelay";
        private const string DPSDELAY = "DPSDelay";
        private const string VIHDELAY = "VIHDelay";
        private const string VILDELAY = "VILDelay";
        private const string VOHDELAY = "VOHDelay";
        private const string VOLDELAY = "VOLDelay";
        private const string DRIVERDATADELAY = "driverDataDelay";
        /// <summary>
        /// Working list of the named AC timings; HandlePeriod overwrites Period on each entry and
        /// SetACTimingValue copies from it.
        /// </summary>
        protected List<ACTimingInfo> _actimings;
        /// <summary>
        /// Second list taken at construction; no method of this class changes it.
        /// </summary>
        protected List<ACTimingInfo> _actimingsInitial;
        #endregion

        #region ==Property==

        protected ShmooData ShmooData { get; set; }
        /// <summary>
        /// These accessors dereference ShmooData on every read, so they cannot be used before
        /// ShmooData is assigned.
        /// </summary>
        protected IFlowRunnerContext Context { get { return ShmooData.FlowRunnerContext; } }
        protected IFlowContext FlowContext { get { return Context.FlowContext; } }
        protected string PatternName { get { return ShmooData.PatternName; } }
        protected string ACTimingName { get { return ShmooData.ACTimingName; } }
        protected string DCLevelName { get { return ShmooData.DCLevelName; } }
        protected XType XType { get { return ShmooData.XType; } }
        protected YType YType { get { return ShmooData.YType; } }
        protected string[] XSignalNames { get { return ShmooData.XSignalNames; } }
        protected string[] YSignalNames { get { return ShmooData.YSignalNames; } }
        protected string XSpecName { get { return ShmooData.XSpecName; } }
        protected string YSpecName { get { return ShmooData.YSpecName; } }
        protected string[] PinNames { get { return ShmooData.PinNames; } }
        protected string[] DPSNames { get { return ShmooData.DPSNames; } }
        protected bool IsPinMargin { get; set; }
        protected bool IsDebugTool { get; set; }
        protected bool IsVMinVMax { get; set; }
        /// <summary>
        /// Set by HandleFreeRunning once clock generation has started; this class never sets it
        /// back to false.
        /// </summary>
        protected bool IsFRC { get; set; }
        #endregion

        #region ==Constructor==

        public ShmooHandleBase(ShmooData shmooData, bool isDebugTool, bool isPinMargin, bool isVMinVMax)
        {
            this.ShmooData = shmooData;
            // ShmooData must already be assigned because CopyList reads FlowContext and
            // ACTimingName through it; the two calls give separate lists.
            _actimings = CopyList();
            _actimingsInitial = CopyList();
            this.IsDebugTool = isDebugTool;
            IsPinMargin = isPinMargin;
            IsVMinVMax = isVMinVMax;
        }
        #endregion

        #region == Protected Method ==
        /// <summary>
        /// DDS commands are built from the new period, then Period is written into every working AC
        /// timing before the FPGA commands are built. DDS goes out first, then the periodDelay
        /// wait, then the FPGA commands.
        /// </summary>
        protected void HandlePeriod(double period)
        {
            string delay = Context.FlowContext.ShmooDebugTool.GetDebugToolConfigValue(PERIODDELAY);
            List<List<byte>> ddsCmds = Context.Pattern.ACTiming.CommandFactory.GetDDSConfigCmd(period);

            _actimings.ForEach((ac) => ac.Period = period);
            LinkedList<byte[]> fpgaCmds = Context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(ACTimingName, _actimings);
            Context.Communicator.Send(ddsCmds);
            Context.System.Delay(int.TryParse(delay, out int value) ? value : 0);
            Context.Communicator.Send(fpgaCmds.ToList());
        }


        protected void HandleDCLevel(DCLevelParaType type, double value)
        {
            // The debug tool supplies millivolts and DC levels are held in volts, so 1200 becomes
            // 1.2; other callers pass volts unchanged.
            double newValue = IsDebugTool ? IxvotorUnit.Convert(value, "mV", "V") : value;
            // A clone of the named level is edited and written back with Set. A type outside VIH,
            // VIL, VOH and VOL writes the level back unchanged, and Delay(5) follows every write.
            DCLevelInfo dcLevel = Context.Pattern.DCLevel.Clone(DCLevelName);
            switch (type)
            {
                case DCLevelParaType.VIH:
                    dcLevel.VIH = newValue;
                    break;
                case DCLevelParaType.VIL:
                    dcLevel.VIL = newValue;
                    break;
                case DCLevelParaType.VOH:
                    dcLevel.VOH = newValue;
                    break;
                case DCLevelParaType.VOL:
                    dcLevel.VOL = newValue;
                    break;
            }
            Context.Pattern.DCLevel.Set(dcLevel);

            Context.System.Delay(5);
        }

        /// <summary>
        /// Forces each DPS in DPSNames in order and checks for cancellation before each one. An
        /// unknown name throws SHMOO_70127, leaving the DPS already handled in the loop forced and
        /// the later ones untouched.
        /// </summary>
        protected void HandleDPS(double value, string specName, CancellationToken token)
        {
            for (int i = 0; i < DPSNames.Length; i++)
            {
                CheckCancelFlagAndThrowException(token);

                DpsInfo dps = Context.FlowCatalog.GetByName<DpsInfo>(DPSNames[i]);
                double forceValue;
                if (dps == null)
                {
                    IxvotorException te = new IxvotorException(Level.错误, Module.Shmoo, $"_{(int)AppMsg.SHMOO_70127}", null, DPSNames[i]);
                    logger.Error(te);
                    throw te;
                }

                if (!IsDebugTool)
                {
                    //not debugTool and dps value contain spec 
                    if (dps.Force.Value.Contains(specName))
                    {
                        // With a spec value of 1.8, a force that evaluates to 1.8 and a value of
                        // 1.1, 1.8 / 1.8 * 1.1 gives 1.1. With a spec of 0 the force is scaled
                        // directly, so 1.8 * 1.1 gives 1.98.
                        double specValue = (double)Context.FlowCatalog.GetVariableValue(specName);

                        // because the dps is a dynamic specialized value，
                        // if original spec value are 0 ,so replace it by specialized value*dps.force
                        // else use dps.force/specValue
                        forceValue = specValue != 0 ? dps.Force / specValue * value :
                                                 dps.Force * value;
                    }
                    else
                    {
                        // not debugtool and dps value not contain spec 
                        forceValue = dps.Force * value;
                    }
                }
                else
                {
                    // is debugTool and dps value not contain spec
                    // debugTool ui input value is not contain spec, and its unit is mV, 
                    // but the dps force unit is V， we need to convert it to V and set into dps 
                    // if debugTool and dps value contain spec ,the actual value is be 
                    // replaced by specialized value, and same as note above
                    forceValue = IsDebugTool ? IxvotorUnit.Convert(value, "mV", "V") : dps.Force * value;
                }
                // The scaled value is kept in forceValue, so every DPS in the loop starts from the
                // original argument.
                DpsForce(DPSNames[i], forceValue);
            }
        }

        /// <summary>
        /// Sends FPGA commands for per-signal AC timings that carry the new edge value, then waits
        /// driverDataDelay. _actimings is not edited, so each call starts from the same base
        /// timings.
        /// </summary>
        protected void HandleDriverValue(double value, ParameterType parameterType, CancellationToken token)
        {
            List<ACTimingInfo> newActimings = SetACTimingValue(value, parameterType, token);

            LinkedList<byte[]> cmds = Context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(ACTimingName, newActimings);

            Context.Communicator.Send(cmds.ToList());

            string delay = FlowContext.ShmooDebugTool.GetDebugToolConfigValue(DRIVERDATADELAY);
            Context.System.Delay(int.TryParse(delay, out int value1) ? value1 : 0);
        }

        /// <summary>
        /// Throws a plain OperationCanceledException without the token, which unwinds the shmoo
        /// loops at their next check.
        /// </summary>
        protected static void CheckCancelFlagAndThrowException(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }

        // 开始测试前，发送的三行debug管脚设置的cmd
        protected void SendDebug()
        {
            // The three 15-byte frames go out in one Send call in the order they are added.
            List<byte[]> dbgCmds = new List<byte[]>();
            byte[] openDebugMode = new byte[15] { 0x0e, 0xe6, 0x15, 0x00, 0x7c, 0, 0, 0, 0, 0, 0, 0, 0, 0, 31 };
            byte[] syncTimestamp = new byte[15] { 0x0e, 0xe6, 0x15, 0x00, 0x7c, 0, 0, 0, 0, 0, 0, 0, 0, 0, 16 };
            byte[] s3 = new byte[15] { 0x0e, 0xe6, 0x15, 0x00, 0x43, 0, 0, 0, 0, 0, 0, 0, 0, 0, 31 };
            dbgCmds.Add(openDebugMode);
            dbgCmds.Add(syncTimestamp);
            dbgCmds.Add(s3);

            Context.Communicator.Send(dbgCmds);
        }

        protected void ClearAllErrorMemory()
        {
            // MAX_K7_COUNT from the flow configuration is handed to the hardware builder, and the
            // returned list is sent as one batch.
            int maxK7Count = Context.FlowConfiguration.MAX_K7_COUNT;
            List<byte[]> cmd = Context.Pattern.Hardware.ClearErrorMemoryAllCMD(maxK7Count);
            Context.Communicator.Send(cmd);
        }

        /// <summary>
        /// Returns the commands instead of sending them: the named timing's own commands first,
        /// then FPGA commands built from the supplied list, so the caller decides when they go out.
        /// </summary>
        protected List<byte[]> HandleACTiming(string actimingName, List<ACTimingInfo> actimings)
        {
            List<byte[]> cmds = Context.Pattern.ACTiming.CommandFactory.GetACTimingCmdByName(actimingName)
                .Select(x => x.ToArray())
                .ToList();

            LinkedList<byte[]> fpgaCmds = Context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(actimingName, actimings);
            cmds.AddRange(fpgaCmds.ToArray());

            return cmds;
        }

        /// <summary>
        /// Starts clock generation on the given pins at the given period and records that in IsFRC.
        /// </summary>
        protected void HandleFreeRunning(double period, string[] pins)
        {
            Context.Pattern.StartClockGeneration(period, pins);
            IsFRC = true;
        }
        #endregion

        #region ==Private Method==
        /// <summary>
        /// dps force
        /// </summary>
        /// <param name="name">dps name</param>
        /// <param name="dpsValue">force value</param>
        private void DpsForce(string name, double dpsValue)
        {
            List<List<byte>> cmds = new List<List<byte>>();

            // The DPS is looked up again by name, and the same SHMOO_70127 error is raised if it
            // is missing.
            DpsInfo dps = Context.FlowCatalog.GetByName<DpsInfo>(name);
            if (dps == null)
            {
                IxvotorException te = new IxvotorException(Level.错误, Module.Shmoo, $"_{(int)AppMsg.SHMOO_70127}", null, name);
                logger.Error(te);
                throw te;
            }

            DpsMode mode = dps.Mode;
            DpsIRange range = dps.IRange;
            string[] channelMap = dps.GetSignalNames();
            // The DPS's signal names are mapped to hardware channel numbers, and one command for
            // all of them carries the value with the DPS's own mode and current and voltage
            // ranges.
            int[] channels = Context.ChannelMapProvider.GetChannelInfos(channelMap)
                .Select(t => t.No)
                .ToArray();
            List<byte> dpsCmd = Context.DPS.Hardware.GetDPSCmd(
                channels,
                mode,
                dpsValue,
                range,
                dps.VRange);

            cmds.Add(dpsCmd.ToList());
            // The command is wrapped in a one-element list for Send, and the DPSDelay wait follows
            // each DPS, so N names give N waits.
            Context.Communicator.Send(cmds);
            string delay = FlowContext.ShmooDebugTool.GetDebugToolConfigValue(DPSDELAY);
            Context.System.Delay(int.TryParse(delay, out int value) ? value : 0);
        }

        /// <summary>
        /// set actiming from shmoodebugtool
        /// </summary>
        /// <param name="value">Debug Tool input value</param>
        /// <param name="parameterType">Debug Tool param type</param>
        /// <param name="token"></param>
        /// <returns></returns>
        private List<ACTimingInfo> SetACTimingValue(double value, ParameterType parameterType, CancellationToken token)
        {
            Expressionable<float> newValue = new Expressionable<float>(Convert.ToSingle(value));
            // Pin-margin mapping ((period * data) + coef) / period equals data + coef / period.
            // With period 100, data 0.25 and coef 5 it gives (25 + 5) / 100 = 0.3.
            Func<double, float, float, float> stateInfo = (period, data, coef) => { return (float)(((period * data) + coef) / period); };

            List<ACTimingInfo> newActimings = new List<ACTimingInfo>();
            // Each AC timing is split into one copy per signal, with a DummySignalGroupInfo
            // holding only that signal. Changing one signal's edge therefore leaves the rest of
            // its group unchanged, and a timing with three signals yields three copies.
            for (int i = 0; i < _actimings.Count; i++)
            {
                CheckCancelFlagAndThrowException(token);

                ACTimingInfo acTimingInfo = _actimings[i];
                string[] singalNames = acTimingInfo.GetSignalNames();
                //group
                for (int grouSigIndex = 0; grouSigIndex < singalNames.Length; grouSigIndex++)
                {
                    string pin = singalNames[grouSigIndex];
                    ACTimingInfo newAcTimingInfo = acTimingInfo.Copy();
                    SignalInfo signalInfo = newAcTimingInfo.SignalGroup.AllPins.FirstOrDefault(x => x.Name.Equals(pin));
                    newAcTimingInfo.SignalGroup = new DummySignalGroupInfo();
                    newAcTimingInfo.SignalGroup.Signals.Add(signalInfo);

                    newActimings.Add(newAcTimingInfo);
                }
            }
            //need to change actiming
            for (int ysigIndex = 0; ysigIndex < YSignalNames.Length; ysigIndex++)
            {
                CheckCancelFlagAndThrowException(token);

                string signal = YSignalNames[ysigIndex];

                SignalInfo sigInfo = Context.FlowCatalog.GetEnumerable<SignalInfo>()
                            .FirstOrDefault(x => x.Name.Equals(signal));

                //one signal in two group
                ACTimingInfo sigACTiming = newActimings
                    .FirstOrDefault(acTimingInfo => acTimingInfo.Signals.Any(x => x.Name.Equals(sigInfo.Name)));

                // Only the first split copy containing the signal is edited, so a signal listed in
                // two groups keeps its old value in the second; no match at all raises
                // SHMOO_80027.
                if (sigACTiming == null)
                {
                    IxvotorException te = new IxvotorException(Level.错误, Module.Shmoo, $"_{(int)AppMsg.SHMOO_80027}", null, ACTimingName, signal);
                    logger.Error(te);
                    throw te;
                }

                // Without pin margin the value replaces the edge outright, and CompareWindow then
                // gives Open and Close the same value. With pin margin, each of the two is shifted
                // from its own old value.
                switch (parameterType)
                {
                    case ParameterType.DriveOn:
                        sigACTiming.DriveOn = IsPinMargin ? stateInfo(sigACTiming.Period, sigACTiming.DriveOn, newValue) : (float)newValue;
                        break;
                    case ParameterType.DriveData:
                        sigACTiming.DriveData = IsPinMargin ? stateInfo(sigACTiming.Period, sigACTiming.DriveData, newValue) : (float)newValue;
                        break;
                    case ParameterType.DriveReturn:
                        sigACTiming.DriveReturn = IsPinMargin ? stateInfo(sigACTiming.Period, sigACTiming.DriveReturn, newValue) : (float)newValue;
                        break;
                    case ParameterType.CompareWindow:
                        sigACTiming.Open = IsPinMargin ? stateInfo(sigACTiming.Period, sigACTiming.Open, newValue) : (float)newValue;
                        sigACTiming.Close = IsPinMargin ? stateInfo(sigACTiming.Period, sigACTiming.Close, newValue) : (float)newValue;
                        break;
                }
            }

            // The list holds a copy for every signal of every timing, changed or not, so the FPGA
            // commands built from it cover all signals.
            return newActimings;
        }

        private List<ACTimingInfo> CopyList()
        {
            // Keeps only the catalog AC timings whose Name equals ACTimingName, then duplicates
            // the filtered list through CopyList.
            return (FlowContext.FlowCatalog.GetEnumerable<ACTimingInfo>()?
                            .Where(ac => ac.Name.Equals(ACTimingName))?.ToList()).CopyList();
        }
        #endregion
    }
}
