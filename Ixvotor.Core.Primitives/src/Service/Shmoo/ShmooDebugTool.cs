/*
 * Drives the shmoo debug tool for one flow function. It tracks whether the tool is running and
 * raises an event on each change. It finds debug functions among the enabled functions that run up
 * to the current one, checks swept values against limits, and sends DC level and AC timing
 * commands through the runner context's communicator. Initialize must run before FindFunctionName,
 * ShmooReset, SetPreviousFlowDCLevel or a Period limit lookup, since these read the context and
 * function it stores. Several failure paths call ExitDebugTool before throwing, so listeners see
 * the tool stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Common;
using NLog;
using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.FPGA;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Primitives.DebugTool;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Hardware.Model;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    public class ShmooDebugTool : IShmooDebugTool
    {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the path read by the most recently constructed instance is shared by all
        /// instances.
        /// </summary>
        private static string _debugToolConfigPath = "";

        /// <summary>
        /// Keys read from the config provider for the lower and upper limits of the DPS and voltage
        /// shmoo modes.
        /// </summary>
        private const string MINDPS = "minDPS";
        private const string MAXDPS = "maxDPS";
        private const string MINVIH = "minVIH";
        private const string MAXVIH = "maxVIH";
        private const string MINVIL = "minVIL";
        private const string MAXVIL = "maxVIL";
        private const string MINVOH = "minVOH";
        private const string MAXVOH = "maxVOH";
        private const string MINVOL = "minVOL";
        private const string MAXVOL = "maxVOL";
        private const string MINPERIOD = "minPeriod";
        private const string MAXPERIOD = "maxPeriod";

        private ConfigProvider _configProvider;
        /// <summary>
        /// Enabled flow functions from the current one back to the start of its flow, nearest
        /// first. FindFunctionName searches the list in this order.
        /// </summary>
        private List<FlowFunctionNodeInfo> _SelfAndPreviousFunctions;
        private FlowFunctionNodeInfo _FlowFunctionNodeInfo;
        private IFlowRunnerContext _FlowRunnerContext;
        private IFlowContext _FlowContext;
        private DebugToolLauncher _launcher;
        private FlowCatalog _FlowCatalog => _FlowContext.FlowCatalog;
        public DebugToolLauncher Launcher => _launcher;
        private bool _isRunning;
        public bool IsRunning => _isRunning;


        /// <summary>
        /// A configuration failure is logged rather than thrown, so construction succeeds even when
        /// no config provider was created.
        /// </summary>
        public ShmooDebugTool(IFlowContext flowContext)
        {
            _FlowContext = flowContext;
            InitConfiguration(flowContext.AppSettings);
            _SelfAndPreviousFunctions = new List<FlowFunctionNodeInfo>();
        }

        private void InitConfiguration(AppSettings appSettings)
        {
            try
            {
                _debugToolConfigPath = appSettings.DebugToolXmlParamPath;
                _configProvider = new ConfigProvider(_debugToolConfigPath);
            }
            catch (Exception e)
            {
                var message = "缺少DebugTool配置文件！";
                logger.Error(e, message);
            }
        }

        /// <summary>
        /// Rebuilds the function list for the given node. Leaves of the parent flow are visited in
        /// traversal order and enabled ones are collected, and collection stops once the node
        /// itself is seen, whether or not it is enabled. The list is then reversed: for enabled
        /// leaves A, B, C followed by the node D, the result is D, C, B, A. If the node is never
        /// met, every enabled leaf is kept.
        /// </summary>
        public void Initialize(IFlowRunnerContext context, FlowFunctionNodeInfo function)
        {
            _SelfAndPreviousFunctions.Clear();
            _FlowRunnerContext = context;
            _FlowFunctionNodeInfo = function;
            FlowInfo flowContainer = function.ParentFlowItem.ParentFlow;

            List<FlowFunctionNodeInfo> previousAndSelfFunctions = new List<FlowFunctionNodeInfo>();
            bool findSelf = false;
            // Once the flag is set, each later leaf returns at once without being collected.
            flowContainer.TraverseAllLeaf(func =>
            {
                if (findSelf)
                {
                    return;
                }
                if (func.IsEnabled)
                {
                    previousAndSelfFunctions.Add(func);
                }
                // Set after the add, so the node itself is included when it is enabled.
                findSelf = func == function;
            });
            previousAndSelfFunctions.Reverse();
            _SelfAndPreviousFunctions = previousAndSelfFunctions;
        }
        #region Public event
        public event EventHandler<DebugToolStatusChangedEventArgs> DebugToolStatusChanged;

        /// <summary>
        /// The args carry the current running flag and launcher. After ExitDebugTool, the launcher
        /// is still the one from the last EnterDebugTool.
        /// </summary>
        private void OnDebugToolStatusChanged()
        {
            if (DebugToolStatusChanged != null)
            {
                var e = new DebugToolStatusChangedEventArgs(_isRunning, _launcher);
                DebugToolStatusChanged?.Invoke(this, e);
            }
        }
        #endregion
        #region Public method
        /// <summary>
        /// Calls made while the tool is already running are ignored, so the first launcher is kept
        /// and no second event is raised.
        /// </summary>
        public void EnterDebugTool(DebugToolLauncher launcher)
        {
            if (IsRunning == false)
            {
                _isRunning = true;
                _launcher = launcher;
                OnDebugToolStatusChanged();
            }
        }

        public void ExitDebugTool()
        {
            if (IsRunning == true)
            {
                _isRunning = false;
                OnDebugToolStatusChanged();
            }
        }
        #endregion
        /// <summary>
        /// Returns one flag per value, in the same order, true when the value lies between min and
        /// max inclusive. With min 0 and max 5, the values -1, 0, 5 and 6 give false, true, true
        /// and false. An empty input gives an empty list.
        /// </summary>
        private List<bool> JudgeValues(List<double> listValues, double min, double max)
        {
            List<bool> allLimitCheckResult = new List<bool>();
            for (int i = 0; i < listValues.Count; i++)
            {
                if (min <= listValues[i] && listValues[i] <= max)
                {
                    allLimitCheckResult.Add(true);
                    continue;
                }
                allLimitCheckResult.Add(false);
            }
            return allLimitCheckResult;
        }

        /// <summary>
        /// Sends each command with its own Send call in list order, and logs its bytes as hex when
        /// trace logging is on.
        /// </summary>
        private static void TcpSend(List<List<byte>> allCmd, ICommunicate tcpClient)
        {
           
            byte[] sendCmd = null;
            for (int i = 0; i < allCmd.Count; i++)
            {
                sendCmd = allCmd[i].ToArray();
                tcpClient.Send(sendCmd);
                //for DEBUG
                if (logger.IsTraceEnabled)
                {
                    logger.Trace(HexHelper.ByteToHexStr(allCmd[i].ToArray(), true));
                }
            }
        }

        /// <summary>
        /// Builds the commands that set one DC level parameter. In per-pin mode, a VIH or VIL
        /// change is sent per pin with the other value of the pair taken from dcLevelInfo, so only
        /// the chosen one moves. VOH and VOL, and every parameter in other modes, are set on all
        /// channels at once. Only the value matching dcLevelParaType is used, and any other
        /// parameter type yields an empty list.
        /// </summary>
        private List<List<byte>> GetShmooPrinstallDcLevelCmd(double VIH, double VIL, double VOH, double VOL, DCLevelInfo dcLevelInfo, DCLevelParaType dcLevelParaType, IFlowRunnerContext context)
        {
            var result = new List<List<byte>>();

            if (DCLevelIsSetPerPinMode(dcLevelInfo) &&
                (dcLevelParaType == DCLevelParaType.VIH || dcLevelParaType == DCLevelParaType.VIL))
            {
                if (dcLevelParaType == DCLevelParaType.VIH)
                {
                    result = context.Pattern.DCLevel.CommandFactory.GetVihVilCmdsByPinName(dcLevelInfo.GetSignalNames(), VIH, dcLevelInfo.VIL);
                }
                else
                {
                    result = context.Pattern.DCLevel.CommandFactory.GetVihVilCmdsByPinName(dcLevelInfo.GetSignalNames(), dcLevelInfo.VIH, VIL);
                }
            }
            else
            {
                switch (dcLevelParaType)
                {
                    case DCLevelParaType.VIH:
                        result = context.Pattern.DCLevel.CommandFactory.GetAPISetAllChannelCmd(DCLevelParaType.VIH, VIH);
                        break;
                    case DCLevelParaType.VIL:
                        result = context.Pattern.DCLevel.CommandFactory.GetAPISetAllChannelCmd(DCLevelParaType.VIL, VIL);
                        break;
                    case DCLevelParaType.VOH:
                        result = context.Pattern.DCLevel.CommandFactory.GetAPISetAllChannelCmd(DCLevelParaType.VOH, VOH);
                        break;
                    case DCLevelParaType.VOL:
                        result = context.Pattern.DCLevel.CommandFactory.GetAPISetAllChannelCmd(DCLevelParaType.VOL, VOL);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Rejects a DPS whose mode is ChannelFV or GND. The tool is left first, so its stopped
        /// state is reported before the exception.
        /// </summary>
        private void CheckDPSMode(string name)
        {
            DpsMode dpsMode = _FlowCatalog.GetByName<DpsInfo>(name).Mode;
            if (dpsMode == DpsMode.ChannelFV || dpsMode == DpsMode.GND)
            {
                ExitDebugTool();
                logger.Error("DPS Function 参数填写错误!,  Name=" + name + ", EdgeMode=" + dpsMode);
                throw new IxvotorException(Level.ERROR, Module.DEBUGTOOL, "_30002", null, new object[] { name, dpsMode });
            }

        }


        private List<List<byte>> ConvertListBytes(LinkedList<byte[]> linkedList)
        {
            var result = new List<List<byte>>();
            foreach (var item in linkedList)
            {
                result.Add(item.ToList());
            }
            return result;
        }

        public void InitConfigProvider(ConfigProvider configProvider)
        {
            _configProvider = configProvider;
        }

        private bool DCLevelIsSetPerPinMode(DCLevelInfo dcBaseClass)
        {
            if (dcBaseClass.Mode == DCLevelMode.PerPin)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the numbers of the sites the catalog reports as available.
        /// </summary>
        public int[] GetSite()
        {
            int[] allSitesNumber = _FlowContext.FlowCatalog.GetAvailableSiteInfos().Select(t => t.No).ToArray();
            return allSitesNumber;
        }


        /// <summary>
        /// Checks that drive data is greater than drive return for a drive edge sweep. For
        /// AC_TIMING_DRV_RTRN, the swept beginValue is the return and the data edge comes from the
        /// AC timing. For AC_TIMING_DRV_DATA, the swept endValue is the data and the return comes
        /// from the AC timing. The stored edge is converted through NumberTypeHelper before it is
        /// compared. With return 10 and data 10 the result is false, since data must be strictly
        /// greater. Any other Y type returns true.
        /// </summary>
        public bool DebugDriverDataReturn(string actimingName, YType yType, double beginValue, double endValue)
        {
            FPGAEnum renameData = new FPGAEnum();
            var acTimingInfo = _FlowCatalog.GetByName<ACTimingInfo>(actimingName);
            double driveReturn;
            double driveData;
            if (yType.Equals(YType.AC_TIMING_DRV_RTRN))
            {
                NumberType DriveData = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTimingInfo.DriveData)).Item1;
                driveReturn = beginValue;
                driveData = NumberTypeHelper.EnumToDouble(DriveData);
            }
            else if (yType.Equals(YType.AC_TIMING_DRV_DATA))
            {
                NumberType DriveReturn = NumberTypeHelper.GetNumberType(Convert.ToSingle(acTimingInfo.DriveReturn)).Item1;
                driveReturn = NumberTypeHelper.EnumToDouble(DriveReturn);
                driveData = endValue;
            }
            else
            {
                return true;
            }

            if (driveData <= driveReturn)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores the hardware from the nearest DebugShmooDCLevel and DebugACTiming functions.
        /// Both names are resolved and all commands are built before anything is sent, so a missing
        /// function throws without sending. The send order is VIH, VIL, VOH with VOL, the AC
        /// timing, then the FPGA commands.
        /// </summary>
        public void ShmooReset()
        {
            IFlowRunnerContext context = _FlowRunnerContext;
            string debugShmooDCLevelName = FindFunctionName(MyFunctionType.DebugShmooDCLevel);

            DCLevelInfo shmooDCLevelInfo = _FlowCatalog.GetByName<DCLevelInfo>(debugShmooDCLevelName);
            var cmds1 = GetShmooPrinstallDcLevelCmd(shmooDCLevelInfo.VIH, shmooDCLevelInfo.VIL, shmooDCLevelInfo.VOH, shmooDCLevelInfo.VOL,
                             shmooDCLevelInfo, DCLevelParaType.VIH, context);
            var cmds2 = GetShmooPrinstallDcLevelCmd(shmooDCLevelInfo.VIH, shmooDCLevelInfo.VIL, shmooDCLevelInfo.VOH, shmooDCLevelInfo.VOL,
                             shmooDCLevelInfo, DCLevelParaType.VIL, context);
            var cmds3 = GetShmooPrinstallDcLevelCmd(shmooDCLevelInfo.VIH, shmooDCLevelInfo.VIL, shmooDCLevelInfo.VOH, shmooDCLevelInfo.VOL,
                             shmooDCLevelInfo, DCLevelParaType.VOH, context);
            var cmds4 = GetShmooPrinstallDcLevelCmd(shmooDCLevelInfo.VIH, shmooDCLevelInfo.VIL, shmooDCLevelInfo.VOH, shmooDCLevelInfo.VOL,
                             shmooDCLevelInfo, DCLevelParaType.VOL, context);
            // The VOL commands are appended to the VOH list so both go out in one send pass.
            cmds3.AddRange(cmds4);

            string debugShmooActimingName = FindFunctionName(MyFunctionType.DebugACTiming);
            var cmds5 = context.Pattern.ACTiming.CommandFactory.GetACTimingCmdByName(debugShmooActimingName);
            var fpgaCmds = context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(debugShmooActimingName);
            var tcpClient = context.Communicator;
            TcpSend(cmds1, tcpClient);
            TcpSend(cmds2, tcpClient);
            TcpSend(cmds3, tcpClient);
            TcpSend(cmds5, tcpClient);

            TcpSend(ConvertListBytes(fpgaCmds), tcpClient);
        }

        /// <summary>
        /// Limits are read first, so an unknown mode throws before the DPS mode check. In DPS mode
        /// the named DPS is then checked, and only after that are the values judged.
        /// </summary>
        public List<bool> CheckShmooParaValues(ShmooMode shmooMode, List<double> listValues, string DPSName = null)
        {
            double min = 0;
            double max = 0;
            GetDebugToolParaLimit(shmooMode, out min, out max);
            if (shmooMode == ShmooMode.DPS)
            {
                CheckDPSMode(DPSName);
            }
            return JudgeValues(listValues, min, max);
        }

        public void GetDebugToolParaLimit(ShmooMode shmooMode, out double min, out double max)
        {
            switch (shmooMode)
            {
                case ShmooMode.DPS:
                    min = Convert.ToDouble(_configProvider.GetValue(MINDPS));
                    max = Convert.ToDouble(_configProvider.GetValue(MAXDPS));
                    break;
                case ShmooMode.VIH:
                    min = Convert.ToDouble(_configProvider.GetValue(MINVIH));
                    max = Convert.ToDouble(_configProvider.GetValue(MAXVIH));
                    break;
                case ShmooMode.VIL:
                    min = Convert.ToDouble(_configProvider.GetValue(MINVIL));
                    max = Convert.ToDouble(_configProvider.GetValue(MAXVIL));
                    break;
                case ShmooMode.VOH:
                    min = Convert.ToDouble(_configProvider.GetValue(MINVOH));
                    max = Convert.ToDouble(_configProvider.GetValue(MAXVOH));
                    break;
                case ShmooMode.VOL:
                    min = Convert.ToDouble(_configProvider.GetValue(MINVOL));
                    max = Convert.ToDouble(_configProvider.GetValue(MAXVOL));
                    break;
                case ShmooMode.Period:
                    min = _FlowRunnerContext.FlowConfiguration.ACTimingPeriodRange.Min;
                    max = _FlowRunnerContext.FlowConfiguration.ACTimingPeriodRange.Max;
                    break;
                case ShmooMode.Drive:
                    min = 7.5;
                    max = 420;
                    break;
                default:
                    ExitDebugTool();
                    throw new IxvotorException(Level.CRITICAL, Module.SHMOO_DEBUG_TOOL, "_80022", null, new object[] { shmooMode });
            }
        }

        /// <summary>
        /// Throws if Initialize has not set a function. Otherwise it returns the first enabled
        /// match in nearest-first order, so the node itself or the closest preceding function of
        /// that type wins. For TM_FUNC it returns the function's Func value instead of its Name. If
        /// nothing matches, it leaves the tool and throws.
        /// </summary>
        public string FindFunctionName(MyFunctionType expectedFuncType)
        {
            if (_FlowFunctionNodeInfo == null)
            {
                throw new IxvotorException(Level.CRITICAL, Module.SHMOO_DEBUG_TOOL, "_80023");
            }
            foreach (var item in _SelfAndPreviousFunctions)
            {
                if (item.IsEnabled && expectedFuncType == item.Type.ToEnum<MyFunctionType>() )
                {
                    return expectedFuncType == MyFunctionType.TM_FUNC ? item.Func : item.Name;
                }
            }
            ExitDebugTool();
            throw new IxvotorException(Level.CRITICAL, Module.FLOW, "_70092", null, new object[] { expectedFuncType });
        }

        public string GetDebugToolConfigValue(string key)
        {
            return _configProvider.GetValue(key);
        }
        /// <summary>
        /// Sends the full DC level command set of the nearest DebugShmooDCLevel function, one Send
        /// per command.
        /// </summary>
        public void SetPreviousFlowDCLevel()
        {
            IFlowRunnerContext context = _FlowRunnerContext;
            string dcLevelName = FindFunctionName(MyFunctionType.DebugShmooDCLevel);
            var cmds1 = context.Pattern.DCLevel.CommandFactory.GetDCLevelCmdsByName(dcLevelName);
            var tcpClient = context.Communicator;
            TcpSend(cmds1, tcpClient);
        }
    }
}
