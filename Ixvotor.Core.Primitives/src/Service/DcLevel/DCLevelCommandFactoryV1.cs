/*
 * Builds the byte-command lists that set the input levels (VIH/VIL) and compare levels (VOH/VOL)
 * for a slot and its VT settings, taking level definitions from the flow catalog and encoding each
 * command through IDCLevelHardware. A nested manager keeps, per slot, a table that gives each
 * distinct level value a 1-based group index. GetPreinstallCmdsByFunctionNames fills that table
 * and emits the commands that load those values into hardware. Later, GetDCLevelCmdsByInfo emits a
 * short start command for any value already in the table, or a direct all-channel set command for
 * any other value. Per-pin levels skip the table and address channels resolved from pin names.
 * Restoring saved per-channel levels is the one path that also sends its commands through the
 * communicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class DCLevelCommandFactoryV1 : IDCLevelCommandFactory
    {
        /// <summary>
        /// DCLevelVIHVILGroupIndex及电平状态预设值管理
        /// </summary>
        private class DCLevelManager
        {
            /// <summary>
            /// Highest group index GetGroupIndexByKey accepts for VIH and VIL. It also sets how
            /// many slots Initialize pre-creates.
            /// </summary>
            private const int MAX_VIHVIL_GROUP_INDEX = 16;
            /// <summary>
            /// Highest group index GetGroupIndexByKey accepts for VOH and VOL.
            /// </summary>
            private const int MAX_VOHVOL_GROUP_INDEX = 8;

            private Dictionary<int, DCLevelParaInfo> _DCLevelParaInfoBySlotNoDictionary = new Dictionary<int, DCLevelParaInfo>();

            public DCLevelManager()
            {
                Initialize();
            }

            /// <summary>
            /// Discards every slot's table and recreates empty ones for slots 0 to 15.
            /// </summary>
            public virtual void Initialize()
            {
                var slotNos = Enumerable.Range(0, MAX_VIHVIL_GROUP_INDEX);//0-15 [0,16)
                _DCLevelParaInfoBySlotNoDictionary.Clear();

                foreach (var slotNo in slotNos)
                {
                    _DCLevelParaInfoBySlotNoDictionary.Add(slotNo, new DCLevelParaInfo(slotNo));
                }
            }

            /// <summary>
            /// The indexer assignment replaces an existing slot or adds a new one, so any slot
            /// number works here.
            /// </summary>
            private void Initialize(int slotNo)
            {
                _DCLevelParaInfoBySlotNoDictionary[slotNo] = new DCLevelParaInfo(slotNo);
            }

            /// <summary>
            /// Each function name found in the catalog adds its VIH, VIL, VOH and VOL values to
            /// four parallel lists. Each list is then turned into group indices for its level type.
            /// Names that are missing from the catalog are skipped without error. When a name
            /// occurs more than once in the catalog, FirstOrDefault takes the first match.
            /// </summary>
            public void Update(List<string> functions, IFlowCatalog catalog, int slotNo)
            {
                //每次更新，先初始化
                Initialize(slotNo);

                List<double> _4viclist = new List<double>();
                List<double> _4vilclist = new List<double>();
                List<double> _4vohclist = new List<double>();
                List<double> _4volclist = new List<double>();

                var dcLevelInfos = catalog.GetEnumerable<DCLevelInfo>();
                foreach (string funName in functions)
                {
                    DCLevelInfo dcLevelInfo = dcLevelInfos.FirstOrDefault(t => t.Name == funName);
                    if (dcLevelInfo != null)
                    {
                        _4viclist.Add(dcLevelInfo.VIH);
                        _4vilclist.Add(dcLevelInfo.VIL);
                        _4vohclist.Add(dcLevelInfo.VOH);
                        _4volclist.Add(dcLevelInfo.VOL);
                    }
                }

                Update(_4viclist, DCLevelParaType.VIH, slotNo);
                Update(_4vilclist, DCLevelParaType.VIL, slotNo);
                Update(_4vohclist, DCLevelParaType.VOH, slotNo);
                Update(_4volclist, DCLevelParaType.VOL, slotNo);
            }

            /// <summary>
            /// Gives each value not yet in the slot's dictionary for this type the next index,
            /// counting from 1. Repeats keep their first index. For example, VIH values [3.3, 1.8,
            /// 3.3, 2.5] map to 3.3→1, 1.8→2 and 2.5→3. Keys compare by exact double equality, so
            /// 1.8 and 1.8000001 become separate groups. The counter is local to this call, so
            /// indices are only consecutive when the slot was just reset, as the name-based Update
            /// ensures.
            /// </summary>
            public void Update(List<double> values, DCLevelParaType dcLevelParaType, int slotNo)
            {
                int groupIndex = 0;
                var dCLevelParaInfo = _DCLevelParaInfoBySlotNoDictionary[slotNo];
                switch (dcLevelParaType)
                {
                    case DCLevelParaType.VIH:
                        foreach (var value in values)
                        {
                            if (dCLevelParaInfo._VIHGroupIndexByKeyDictionary.ContainsKey(value) is false)
                            {
                                groupIndex++;
                                dCLevelParaInfo._VIHGroupIndexByKeyDictionary.Add(value, groupIndex);
                            }
                        }
                        break;
                    case DCLevelParaType.VIL:
                        foreach (var value in values)
                        {
                            if (dCLevelParaInfo._VILGroupIndexByKeyDictionary.ContainsKey(value) is false)
                            {
                                groupIndex++;
                                dCLevelParaInfo._VILGroupIndexByKeyDictionary.Add(value, groupIndex);
                            }
                        }
                        break;
                    case DCLevelParaType.VOH:
                        foreach (var value in values)
                        {
                            if (dCLevelParaInfo._VOHGroupIndexByKeyDictionary.ContainsKey(value) is false)
                            {
                                groupIndex++;
                                dCLevelParaInfo._VOHGroupIndexByKeyDictionary.Add(value, groupIndex);
                            }
                        }
                        break;
                    case DCLevelParaType.VOL:
                        foreach (var value in values)
                        {
                            if (dCLevelParaInfo._VOLGroupIndexByKeyDictionary.ContainsKey(value) is false)
                            {
                                groupIndex++;
                                dCLevelParaInfo._VOLGroupIndexByKeyDictionary.Add(value, groupIndex);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Returns the distinct values stored for the type, or an empty list when none are
            /// stored or the type matches no case.
            /// </summary>
            public List<double> Get(DCLevelParaType dcLevelParaType, int slotNo)
            {
                List<double> values = new List<double>();

                var dCLevelParaInfo = _DCLevelParaInfoBySlotNoDictionary[slotNo];
                switch (dcLevelParaType)
                {
                    case DCLevelParaType.VIH:
                        {
                            values = dCLevelParaInfo._VIHGroupIndexByKeyDictionary.Keys.ToList();
                            break;
                        }
                    case DCLevelParaType.VIL:
                        {
                            values = dCLevelParaInfo._VILGroupIndexByKeyDictionary.Keys.ToList();
                            break;
                        }
                    case DCLevelParaType.VOH:
                        {
                            values = dCLevelParaInfo._VOHGroupIndexByKeyDictionary.Keys.ToList();
                            break;
                        }
                    case DCLevelParaType.VOL:
                        {
                            values = dCLevelParaInfo._VOLGroupIndexByKeyDictionary.Keys.ToList();
                            break;
                        }
                    default:
                        break;
                }
                return values;
            }
            /// <summary>
            /// The range limit is checked here, not when values are stored. A ninth distinct VOH
            /// value is accepted by Update and is reported as prepared by IsPrepare, but asking for
            /// its index throws ArgumentOutOfRangeException. A value that is not in the table, or a
            /// type that matches no case, falls through to the generic exception at the end.
            /// </summary>
            public int GetGroupIndexByKey(double key, DCLevelParaType dcLevelParaType, int slotNo)
            {
                var dCLevelParaInfo = _DCLevelParaInfoBySlotNoDictionary[slotNo];
                switch (dcLevelParaType)
                {
                    case DCLevelParaType.VIH:
                        if (dCLevelParaInfo._VIHGroupIndexByKeyDictionary.TryGetValue(key, out int vihGroupIndex))
                        {
                            if (vihGroupIndex > MAX_VIHVIL_GROUP_INDEX)
                            {
                                throw new ArgumentOutOfRangeException($"Preinstall VIH Group Index Out Of Range,GroupIndex={vihGroupIndex},MAX_VIHVIL_GROUP_INDEX={MAX_VIHVIL_GROUP_INDEX}");
                            }
                            else
                            {
                                return vihGroupIndex;
                            }
                        }
                        break;
                    case DCLevelParaType.VIL:
                        if (dCLevelParaInfo._VILGroupIndexByKeyDictionary.TryGetValue(key, out int vilGroupIndex))
                        {
                            if (vilGroupIndex > MAX_VIHVIL_GROUP_INDEX)
                            {
                                throw new ArgumentOutOfRangeException($"Preinstall VIL Group Index Out Of Range,GroupIndex={vilGroupIndex},MAX_VIHVIL_GROUP_INDEX={MAX_VIHVIL_GROUP_INDEX}");
                            }
                            else
                            {
                                return vilGroupIndex;
                            }

                        }
                        break;
                    case DCLevelParaType.VOH:
                        if (dCLevelParaInfo._VOHGroupIndexByKeyDictionary.TryGetValue(key, out int vohGroupIndex))
                        {
                            if (vohGroupIndex > MAX_VOHVOL_GROUP_INDEX)
                            {
                                throw new ArgumentOutOfRangeException($"Preinstall VOH Group Index Out Of Range,GroupIndex={vohGroupIndex},MAX_VIHVIL_GROUP_INDEX={MAX_VOHVOL_GROUP_INDEX}");
                            }
                            else
                            {
                                return vohGroupIndex;
                            }
                        }
                        break;
                    case DCLevelParaType.VOL:
                        if (dCLevelParaInfo._VOLGroupIndexByKeyDictionary.TryGetValue(key, out int volGroupIndex))
                        {
                            if (volGroupIndex > MAX_VOHVOL_GROUP_INDEX)
                            {
                                throw new ArgumentOutOfRangeException($"Preinstall VOL Group Index Out Of Range,GroupIndex={volGroupIndex},MAX_VIHVIL_GROUP_INDEX={MAX_VOHVOL_GROUP_INDEX}");
                            }
                            else
                            {
                                return volGroupIndex;
                            }
                        }
                        break;
                }

                throw new Exception("DCLevel 缺少预设值！");
            }

            /// <summary>
            /// Only checks whether the value has an index in this slot, not whether that index is
            /// within the group limit.
            /// </summary>
            public bool IsPrepare(double key, DCLevelParaType dcLevelParaType, int slotNo)
            {
                var dCLevelParaInfo = _DCLevelParaInfoBySlotNoDictionary[slotNo];
                switch (dcLevelParaType)
                {
                    case DCLevelParaType.VIH:
                        if (dCLevelParaInfo._VIHGroupIndexByKeyDictionary.TryGetValue(key, out int vihGroupIndex))
                        {
                            return true;
                        }
                        break;
                    case DCLevelParaType.VIL:
                        if (dCLevelParaInfo._VILGroupIndexByKeyDictionary.TryGetValue(key, out int vilGroupIndex))
                        {
                            return true;
                        }
                        break;
                    case DCLevelParaType.VOH:
                        if (dCLevelParaInfo._VOHGroupIndexByKeyDictionary.TryGetValue(key, out int vohGroupIndex))
                        {
                            return true;
                        }
                        break;
                    case DCLevelParaType.VOL:
                        if (dCLevelParaInfo._VOLGroupIndexByKeyDictionary.TryGetValue(key, out int volGroupIndex))
                        {
                            return true;
                        }
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Four value→group-index maps, one per level type, for a single slot.
        /// </summary>
        private class DCLevelParaInfo
        {
            public Dictionary<double, int> _VIHGroupIndexByKeyDictionary { get; }
            public Dictionary<double, int> _VILGroupIndexByKeyDictionary { get; }
            public Dictionary<double, int> _VOHGroupIndexByKeyDictionary { get; }
            public Dictionary<double, int> _VOLGroupIndexByKeyDictionary { get; }

            public int SlotNo { get; set; }

            public DCLevelParaInfo(int slotNo)
            {
                SlotNo = slotNo;
                _VIHGroupIndexByKeyDictionary = new Dictionary<double, int>();
                _VILGroupIndexByKeyDictionary = new Dictionary<double, int>();
                _VOHGroupIndexByKeyDictionary = new Dictionary<double, int>();
                _VOLGroupIndexByKeyDictionary = new Dictionary<double, int>();
            }
        }

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public IDCLevelHardware Hardware { get; }
        public IVTCommandFactory VT { get; }
        private IFlowRunnerContext FlowRunnerContext { get; }

        /// <summary>
        /// One manager per factory, so presets made through one instance are not seen by another.
        /// </summary>
        private DCLevelManager _dcLevelManager = new DCLevelManager();
        public DCLevelCommandFactoryV1(IFlowRunnerContext context, IDCLevelHardware hardware, IVTCommandFactory vt)
        {
            Hardware = hardware;
            VT = vt;
            FlowRunnerContext = context;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the catalog has no DCLevel with this name.
        /// </summary>
        public virtual List<List<byte>> GetDCLevelCmdsByName(string name)
        {
            var dcLevelInfo = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name) ?? throw new KeyNotFoundException("Can not find DCLevel=" + name);
            return GetDCLevelCmdsByInfo(dcLevelInfo, false);
        }

        /// <summary>
        /// Command order: default-address and initialisation commands, then the level-shift
        /// command, then the level values (per pin or preset/all-channel), then the TMUX and
        /// compare-source commands, then the VT commands.
        /// </summary>
        public virtual List<List<byte>> GetDCLevelCmdsByInfo(DCLevelInfo dcLevelInfo, bool startByDefaultAddr = true)
        {
            List<List<byte>> allCmds = new List<List<byte>>();
            FlowConfiguration flowConfiguration = FlowRunnerContext.FlowContext.FlowConfiguration;
            var cmdsByDefaultAddr = Hardware.GetDCLevelDefaultCmds(flowConfiguration.AddDCLevelCombinedCmd);//默认地址及初始化指令
            var shiftCmds = GetLevelShiftCmds(dcLevelInfo);//挡位指令
            allCmds.AddRange(cmdsByDefaultAddr);
            allCmds.AddRange(shiftCmds);

            // Per-pin mode resolves the signal names to channel numbers and sets VIH/VIL and
            // VOH/VOL only on those channels. VOH/VOL use default(VOHVOL).
            if (dcLevelInfo.Mode.IsPerPin())//Per Pin模式
            {
                List<List<byte>> vihVilCmDsByPinName = GetVihVilCmdsByPinName(dcLevelInfo.GetSignalNames(), dcLevelInfo.VIH, dcLevelInfo.VIL);
                List<List<byte>> vohVolCmDsByPinName = GetVohVolCmdsByPinName(dcLevelInfo.GetSignalNames(), dcLevelInfo.VOH, dcLevelInfo.VOL, default(VOHVOL));
                allCmds.AddRange(vihVilCmDsByPinName);
                allCmds.AddRange(vohVolCmDsByPinName);
            }
            else//预设值
            {
                // For each level type: when the value was preinstalled for the current slot, only
                // the stored group index is started. Otherwise the value is set on every channel
                // through the API command with the configured gains. Preset lookups therefore
                // depend on GetPreinstallCmdsByFunctionNames having run for this slot.
                var slotNo = FlowRunnerContext.SlotNo;
                DCLevelParaType dCLevelParaType = DCLevelParaType.VIH;
                List<List<byte>> vihApiCmds = _dcLevelManager.IsPrepare( dcLevelInfo.VIH, dCLevelParaType, slotNo) //是否预设
                    ? GetAllChannelStartCmds(dCLevelParaType, dcLevelInfo.VIH)
                    : GetAPISetAllChannelCmd(dCLevelParaType, dcLevelInfo.VIH);

                dCLevelParaType = DCLevelParaType.VIL;
                List<List<byte>> vilApiCmds = _dcLevelManager.IsPrepare( dcLevelInfo.VIL, dCLevelParaType, slotNo) //是否预设
                    ? GetAllChannelStartCmds(dCLevelParaType, dcLevelInfo.VIL)
                    : GetAPISetAllChannelCmd(dCLevelParaType, dcLevelInfo.VIL);

                dCLevelParaType = DCLevelParaType.VOH;
                List<List<byte>> vohApiCmds = _dcLevelManager.IsPrepare(dcLevelInfo.VOH, dCLevelParaType, slotNo) //是否预设
                    ? GetAllChannelStartCmds(dCLevelParaType, dcLevelInfo.VOH)
                    : GetAPISetAllChannelCmd(dCLevelParaType, dcLevelInfo.VOH);

                dCLevelParaType = DCLevelParaType.VOL;
                List<List<byte>> volApiCmds = _dcLevelManager.IsPrepare( dcLevelInfo.VOL, dCLevelParaType, slotNo) //是否预设
                    ? GetAllChannelStartCmds(dCLevelParaType, dcLevelInfo.VOL)
                    : GetAPISetAllChannelCmd(dCLevelParaType, dcLevelInfo.VOL);

                allCmds.AddRange(vihApiCmds);
                allCmds.AddRange(vilApiCmds);
                allCmds.AddRange(vohApiCmds);
                allCmds.AddRange(volApiCmds);
            }

            // The TMUX and compare-source commands are selected by whether VOH and VOL compare
            // equal through DoubleComparer.
            bool vohVolEqual = DoubleComparer.Equals(dcLevelInfo.VOH, dcLevelInfo.VOL);
            allCmds.AddRange(Hardware.GetDcLevelTmuxCmds(vohVolEqual));
            allCmds.AddRange(Hardware.GetDcLevelCompareSourceCmd(vohVolEqual));
            allCmds.AddRange(GetVTCmdsByInfo(dcLevelInfo));
            return allCmds;
        }

        /// <summary>
        /// Throws if the value has no group index in the current slot or its index exceeds the
        /// type's limit. IsPrepare only admits values that are present, so here it is the limit
        /// check that can throw.
        /// </summary>
        public List<List<byte>> GetAllChannelStartCmds(
            DCLevelParaType dcLevelParaType,
            double value)
        {
            int groupIndex = _dcLevelManager.GetGroupIndexByKey(value, dcLevelParaType, FlowRunnerContext.SlotNo);
            return Hardware.GetStartDCLevelCmd(dcLevelParaType, groupIndex);
        }

        /// <summary>
        /// Returns a new empty list whatever the arguments.
        /// </summary>
        public List<List<byte>> GetDCLevelStartCmdsByType(DcLevelDataType dcLevelDataType, VOHVOL vohvol = default(VOHVOL))
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// Same not-found handling as GetDCLevelCmdsByName. The found entry goes to the DCLevelInfo
        /// overload.
        /// </summary>
        public List<List<byte>> GetLevelShiftCmds(string name)
        {
            var dcLevelInfo = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name) ?? throw new KeyNotFoundException("Can not find DCLevel=" + name);
            return GetLevelShiftCmds(dcLevelInfo);
        }

        /// <summary>
        /// Produces a single command: the LevelShiftInit bytes followed by one selector byte. The
        /// selector is 1 when VIH is strictly above the configured border, otherwise 3. With a
        /// border of 3.0, VIH 3.3 gives 1 and VIH 3.0 gives 3.
        /// </summary>
        public List<List<byte>> GetLevelShiftCmds(DCLevelInfo dcLevelInfo)
        {
            List<byte> cmd = new List<byte>();
            List<List<byte>> cmds = new List<List<byte>>();
            cmd.AddRange(DefaultCmd.LevelShiftInit.ToList());
            FlowConfiguration flowConfiguration = FlowRunnerContext.FlowContext.FlowConfiguration;
            if (dcLevelInfo.VIH > flowConfiguration.LevelShiftVIHBorderValue)
            {
                cmd.Add(1);
            }
            else
            {
                cmd.Add(3);
            }

            cmds.Add(cmd);

            return cmds;
        }

        /// <summary>
        /// Rebuilds the current slot's preset table from the named functions and returns the
        /// commands that load the distinct values. It does not send them. The four value parameters
        /// are not read. VIH and VIL get separate prepare commands, distinguished by the boolean
        /// flag. VOH and VOL share one command, which is emitted when either list is non-empty.
        /// </summary>
        public virtual List<List<byte>> GetPreinstallCmdsByFunctionNames(List<string> names, double vihValue = 0, double vilValue = 0, double vohValue = 0, double volValue = 0)
        {
            _dcLevelManager.Update(names, FlowRunnerContext.FlowCatalog, FlowRunnerContext.SlotNo);
            List<List<byte>> cmds = new List<List<byte>>();

            IFlowConfiguration flowConfiguration = FlowRunnerContext.FlowConfiguration;

            var viHValues = _dcLevelManager.Get(DCLevelParaType.VIH, FlowRunnerContext.SlotNo);
            var vilVValues = _dcLevelManager.Get(DCLevelParaType.VIL, FlowRunnerContext.SlotNo);
            var vohVValues = _dcLevelManager.Get(DCLevelParaType.VOH, FlowRunnerContext.SlotNo);
            var volVValues = _dcLevelManager.Get(DCLevelParaType.VOL, FlowRunnerContext.SlotNo);

            if (viHValues.Count != 0)
            {
                cmds.Add(Hardware.GetPrepareVihVilCmds(viHValues, true, flowConfiguration.VihGain, flowConfiguration.VilGain));
            }
            if (vilVValues.Count != 0)
            {
                cmds.Add(Hardware.GetPrepareVihVilCmds(vilVValues, false, flowConfiguration.VihGain, flowConfiguration.VilGain));
            }
            if (vohVValues.Count != 0 || volVValues.Count != 0)
            {
                cmds.Add(Hardware.GetPrepareVohVolCmds(vohVValues, volVValues));
            }

            return cmds;
        }

        /// <summary>
        /// Resolves pin names to channel numbers through the channel map, then builds VIH/VIL
        /// commands for those channels.
        /// </summary>
        public List<List<byte>> GetVihVilCmdsByPinName(string[] pinNames, double vih, double vil)
        {
            List<List<byte>> cmds = new List<List<byte>>();
            int[] cmdsByChannelNo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
            cmds.AddRange(GetVihVilCmdsByChannel(vih, vil, cmdsByChannelNo));

            return cmds;
        }

        /// <summary>
        /// Passes the configured VIH and VIL gains to the hardware encoder together with the raw
        /// voltages.
        /// </summary>
        public List<List<byte>> GetVihVilCmdsByChannel(double vih, double vil, int[] channels = null)
        {
            List<List<byte>> cmds = new List<List<byte>>();
            cmds.AddRange(Hardware.GetVihVilCmdByChannel(vih, vil, channels, FlowRunnerContext.FlowConfiguration.VihGain, FlowRunnerContext.FlowConfiguration.VilGain));

            return cmds;
        }

        /// <summary>
        /// Like the VIH/VIL variant, pin names become channel numbers. The VOHVOL argument is
        /// passed through to the hardware encoder unchanged.
        /// </summary>
        public List<List<byte>> GetVohVolCmdsByPinName(string[] pinNames, double voh, double vol, VOHVOL VOHVOL)
        {
            int[] cmdsByChannelNo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
            List<List<byte>> cmds = new List<List<byte>>();
            cmds.AddRange(Hardware.GetVohVolCmdByChannel(voh, vol, cmdsByChannelNo, VOHVOL));

            return cmds;
        }

        /// <summary>
        /// Returns a new empty list whatever the arguments.
        /// </summary>
        public List<List<byte>> GetVohVolSetAllChannelCmds(double voh, double vol, VOHVOL VOHVOL = default(VOHVOL))
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// VT handling is chosen in this order: NA mode returns no commands. Clear mode starts with
        /// VTInit, then clears the relays either on all channels (module mode) or on the signal
        /// pins (per pin). Any other mode needs the named VTInfo in the catalog and emits
        /// measure-relay, voltage and resistance commands for all channels or for the signal pins.
        /// </summary>
        public List<List<byte>> GetVTCmdsByInfo(DCLevelInfo dcLevelInfo)
        {
            List<List<byte>> allCmds = new List<List<byte>>();
            IFlowCatalog flowCatalog = FlowRunnerContext.FlowCatalog;
            string[] pinNames = dcLevelInfo.GetSignalNames();

            if (dcLevelInfo.VTInfo.IsNAMode)
            {
                return allCmds;
            }
            else if (dcLevelInfo.VTInfo.IsClearMode)
            {
                allCmds.Add(DefaultCmd.VTInit.ToList());
                if (false == dcLevelInfo.Mode.IsPerPin()) //模块模式
                {
                    var allClear = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTChannelMode.Channel, VTTMUXRelayMode.Clear, null);
                    allCmds.AddRange(allClear);
                }
                else//per pin 模式
                {
                    var pinClear = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTTMUXRelayMode.Clear, pinNames);
                    allCmds.AddRange(pinClear);
                }
            }
            else
            {
                var vTInfo = flowCatalog.GetByName<VTInfo>(dcLevelInfo.VTInfo.Name);
                // A VT name that is missing from the catalog is logged and then raised as an
                // IxvotorException with code "_10010".
                if (vTInfo == null)
                {
                    logger.Error($"{dcLevelInfo.Name} is not in the VT table");
                    throw new IxvotorException(Level.Middle, Module.Primitive, "_10010", null, dcLevelInfo.Name);
                }

                // The resistance mode comes from the catalog's configuration and applies to both
                // the module and per-pin branches.
                var vTResistanceMode = flowCatalog.Configuration.VTResistanceMode;

                if (false == dcLevelInfo.Mode.IsPerPin()) //模块模式
                {
                    var allMeasure = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTChannelMode.Channel, VTTMUXRelayMode.Measure, null);
                    var voltageCmds = VT.GetVTVoltageCmdsAll(FlowRunnerContext, dcLevelInfo.VTInfo.Voltage);
                    var resistanceCmds = VT.GetVTResistanceCmdsByAll(FlowRunnerContext, vTResistanceMode, dcLevelInfo.VTInfo.Resistance);

                    allCmds.AddRange(allMeasure);
                    allCmds.AddRange(voltageCmds);
                    allCmds.AddRange(resistanceCmds);
                }
                else//per pin 模式
                {
                    var pinMeasure = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTTMUXRelayMode.Measure, pinNames);
                    var voltageCmds = VT.GetVTVoltageCmdsByPinName(FlowRunnerContext, dcLevelInfo.VTInfo.Voltage, pinNames);
                    var resistanceCmds = VT.GetVTResistanceCmdsByPinName(FlowRunnerContext, vTResistanceMode, dcLevelInfo.VTInfo.Resistance, pinNames);

                    allCmds.AddRange(pinMeasure);
                    allCmds.AddRange(voltageCmds);
                    allCmds.AddRange(resistanceCmds);
                }
            }

            return allCmds;
        }

        /// <summary>
        /// The catalog lookup result is passed on without a null check. An unknown name therefore
        /// fails at the first member access inside GetVTCmdsByInfo.
        /// </summary>
        public List<List<byte>> GetVTCmdsByName(string name)
        {
            var dcLevelInfo = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name);
            return GetVTCmdsByInfo(dcLevelInfo);
        }

        /// <summary>
        /// Has no body; the preset state is not reset by this call.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Has no body; the preset table is only filled through GetPreinstallCmdsByFunctionNames.
        /// </summary>
        public void UpdateDCLevelFunctionNames(List<string> dcLevelFunctionNames)
        {
        }

        /// <summary>
        /// Encodes an all-channel set command for one level type, passing both configured gains
        /// with the value.
        /// </summary>
        public List<List<byte>> GetAPISetAllChannelCmd(DCLevelParaType dcLevelParaType, double value)
        {
            var flowConfiguration = FlowRunnerContext.FlowConfiguration;
            return Hardware.GetAPISetAllChannelCmd(dcLevelParaType, value, flowConfiguration.VihGain, flowConfiguration.VilGain);
        }

        /// <summary>
        /// Builds commands for a single level type on the given pins. The commands come from the
        /// command factory attached to the current pattern's DCLevel, not from this instance. VIH
        /// and VIL are multiplied by their gain before encoding; for example, value 2.0 with
        /// VihGain 1.5 is encoded as 3.0. VOH and VOL pass 0 for the other level and select the
        /// side with the VOHVOL flag. A type that matches no case returns an empty list.
        /// </summary>
        public List<List<byte>> GetDCLevelCmdsByType(DCLevelParaType dcLevelParaType, double value, string[] pinNames)
        {
            List<List<byte>> cmds = new List<List<byte>>();
            FlowConfiguration flowConfiguration = FlowRunnerContext.FlowCatalog.Configuration;
            IDCLevelCommandFactory dCLevelCommandFactory = FlowRunnerContext.Pattern.DCLevel.CommandFactory;

            switch (dcLevelParaType)
            {
                case DCLevelParaType.VIH:
                    int[] cmdsByVihChannelNo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
                    cmds.Add(dCLevelCommandFactory.Hardware.GetCmdByChannel(DCLevelParaType.VIH, value * flowConfiguration.VihGain, cmdsByVihChannelNo));
                    break;
                case DCLevelParaType.VIL:
                    int[] cmdsByVilChannelNo = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(pinNames).Select(t => t.No).ToArray();
                    cmds.Add(dCLevelCommandFactory.Hardware.GetCmdByChannel(DCLevelParaType.VIL, value * flowConfiguration.VilGain, cmdsByVilChannelNo));
                    break;
                case DCLevelParaType.VOH:
                    cmds.AddRange(dCLevelCommandFactory.GetVohVolCmdsByPinName(pinNames, value, 0, VOHVOL.VOH));
                    break;
                case DCLevelParaType.VOL:
                    cmds.AddRange(dCLevelCommandFactory.GetVohVolCmdsByPinName(pinNames, 0, value, VOHVOL.VOL));
                    break;
            }

            return cmds;
        }

        /// <summary>
        /// When RestoreFlowStatus is off, nothing is built or sent. Otherwise each IO channel's
        /// saved level is read for every DCLevelParaType name. Channels sharing the same saved
        /// value get one command, the commands are sent through the communicator, and the same list
        /// is returned.
        /// </summary>
        public List<List<byte>> RecoverFlowDCLevelStatus(List<ChannelInfo> channelInfos)
        {
            if (FlowRunnerContext.FlowConfiguration.RestoreFlowStatus is false) return new List<List<byte>>();

            List<List<byte>> allCmds = new List<List<byte>>();
            var ioChannelInfos = channelInfos.OfType<IOChannelInfo>();//筛选出IO端口
            var paraTypes = Enum.GetNames(typeof(DCLevelParaType));
            StringBuilder sb = new StringBuilder();
            if (logger.IsDebugEnabled)
            {
                sb.AppendLine(string.Format("Slot={0} RecoverFlowDCLevelStatus:", FlowRunnerContext.SlotNo));
            }
            foreach (var prop in paraTypes)
            {
                // Groups by the text form of DCLevelStatusInfo.<type name> on each channel. For
                // example, three channels whose saved VIH reads "1.8" produce a single VIH command
                // listing all three channel numbers.
                ioChannelInfos.GroupBy(t => GetPropertyValue(t, "DCLevelStatusInfo", prop)).ToList().ForEach(group =>
                {
                    var groups = group.Select(t => t.No).ToArray();
                    // A channel whose property is missing or null yields an empty key, which
                    // double.Parse rejects with a FormatException. A key that parses as NaN is
                    // skipped for commands but still logged.
                    double value = double.Parse(group.Key);
                    if (!double.IsNaN(value))
                    {
                        DCLevelParaType type = prop.ToEnum<DCLevelParaType>();
                        // The parsed value is passed to the hardware as read, without any gain
                        // multiplication.
                        List<byte> cmd = Hardware.GetCmdByChannel(type, value, groups);
                        allCmds.Add(cmd);
                    }
                    
                    if (logger.IsDebugEnabled)
                    {
                        sb.AppendLine(string.Format("{0}={1} Channels={2} pinNames={3}", prop, value, string.Join(",", groups), string.Join(",", group.Select(t => t.Name))));
                    }
                });
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(sb);
            }

            FlowRunnerContext.Communicator.Send(allCmds);
            return allCmds;
        }

        /// <summary>
        /// Reads a property and then a nested property by reflection. It returns an empty string
        /// when either property is missing or either value is null, and otherwise the nested
        /// value's ToString().
        /// </summary>
        private string GetPropertyValue(object obj, string propName, string nestedPropName)
        {
            object value = obj.GetType().GetProperty(propName)?.GetValue(obj);
            return value?.GetType().GetProperty(nestedPropName)?.GetValue(value)?.ToString()??string.Empty;
        }
    }
}
