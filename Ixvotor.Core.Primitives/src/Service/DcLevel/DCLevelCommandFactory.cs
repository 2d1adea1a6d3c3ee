/*
 * Builds the byte command packets for a slot's DC levels (VIH, VIL, VOH/VOL), its level-shift
 * selector and its VT settings, leaving the byte encoding to IDCLevelHardware and
 * IVTCommandFactory. GetPreinstallCmdsByFunctionNames clears the slot's DcLevelDictionary and
 * stores the function names. It collects the VIH, VIL and VOH-VOL values of the matching
 * DCLevelInfo entries, removes duplicates, and gives each value string an address.
 * GetDCLevelCmdsByName and GetDCLevelStartCmdsByType then read those addresses or the dictionary
 * counts. So the preinstall call has to run first, or lookups fall back to address 0 and start
 * addresses to 0.
 */
using MathNet.Numerics.Distributions;
using NLog;
using System;
using System.Linq;
using System.Collections.Generic;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class DCLevelCommandFactory : IDCLevelCommandFactory
    {
        /// <summary>
        /// Holds one slot's preinstalled DC level values: for each data type, a map from a
        /// formatted value string to its address, plus the function names last used for preinstall.
        /// </summary>
        private class DcLevelDictionary
        {
            /// <summary>
            /// The constructor fills in maps for VIH, VIL and VOHVOL, so Address, Count and Clear
            /// find a map for each of those three types without checking.
            /// </summary>
            private Dictionary<DcLevelDataType, Dictionary<String, double>> _DataDictionaryByTypeDictionary;

            public int SlotNo { get; }

            /// <summary>
            /// Set by UpdateDCLevelFunctionNames and reset by InitDictionary; while it is true,
            /// further UpdateDCLevelFunctionNames calls do nothing.
            /// </summary>
            public bool UpdatedDcLevelNames { get; set; }

            public List<String> DcLevelFunctionNames { get; set; }

            public DcLevelDictionary(int slotNo)
            {
                SlotNo = slotNo;
                UpdatedDcLevelNames = false;
                DcLevelFunctionNames = new List<string>();
                _DataDictionaryByTypeDictionary = new Dictionary<DcLevelDataType, Dictionary<string, double>>();
                _DataDictionaryByTypeDictionary[DcLevelDataType.VIH] = new Dictionary<String, double>();
                _DataDictionaryByTypeDictionary[DcLevelDataType.VIL] = new Dictionary<String, double>();
                _DataDictionaryByTypeDictionary[DcLevelDataType.VOHVOL] = new Dictionary<String, double>();
            }

            /// <summary>
            /// Keys must be formatted with FMT, and VOHVOL keys as "voh-vol", to match the keys
            /// written by GetDiffValuesAndAddressDictionary.
            /// </summary>
            public double Address(String key, DcLevelDataType dcLevelDataType)
            {
                double addresss;
                if (_DataDictionaryByTypeDictionary[dcLevelDataType].TryGetValue(key, out addresss))
                {
                    return addresss;
                }
                else
                {
                    // A value that was never preinstalled resolves to address 0, the same address
                    // as the first stored value, so a missed lookup is not reported.
                    return 0;
                }
            }

            /// <summary>
            /// Replaces the whole map for the type rather than merging, so addresses from an
            /// earlier preinstall do not survive.
            /// </summary>
            public void Update(DcLevelDataType dcLevelDataType, Dictionary<String, double> dict)
            {
                _DataDictionaryByTypeDictionary[dcLevelDataType] = dict;
            }

            /// <summary>
            /// The count is the number of distinct values, which GetShmooDecLevelAddress multiplies
            /// by the address step.
            /// </summary>
            public int Count(DcLevelDataType dcLevelDataType)
            {
                return _DataDictionaryByTypeDictionary[dcLevelDataType].Count;
            }

            /// <summary>
            /// Empties only the value maps; DcLevelFunctionNames and the update flag are kept, and
            /// InitDictionary resets the flag itself.
            /// </summary>
            public void Clear()
            {
                foreach (var t in _DataDictionaryByTypeDictionary.Values)
                {
                    t.Clear();
                }
            }
        }
        /// <summary>
        /// Six-decimal text form used for both writing and looking up dictionary keys, so 1.8 and
        /// 1.80 map to the same key "1.800000".
        /// </summary>
        private const String FMT = "0.000000";//0.000000
        /// <summary>
        /// Address step between consecutive distinct VIH or VIL values: 0, 2, 4 and so on.
        /// </summary>
        private const int VIHVILADDRESSOFFSET = 2;
        /// <summary>
        /// Address step between consecutive distinct VOH-VOL pairs, four times the VIH/VIL step,
        /// giving 0, 8, 16 and so on.
        /// </summary>
        private const int VOHVOLADDRESSOFFSET = VIHVILADDRESSOFFSET * 4;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public IDCLevelHardware Hardware { get; }
        public IVTCommandFactory VT { get; }
        /// <summary>
        /// Per-slot preinstall state shared by all the command methods; Initialize replaces it with
        /// an empty instance.
        /// </summary>
        DcLevelDictionary _dcLevelDictionary;
        private IFlowRunnerContext FlowRunnerContext { get; }

        public DCLevelCommandFactory(IFlowRunnerContext flowRunnerContext, IDCLevelHardware dCLevelHardware,
            IVTCommandFactory vt)
        {
            Hardware = dCLevelHardware;
            VT = vt;
            FlowRunnerContext = flowRunnerContext;
            // The dictionary is created with the slot number from the context, so a factory
            // instance serves a single slot.
            _dcLevelDictionary = new DcLevelDictionary(flowRunnerContext.SlotNo);
        }

        /// <summary>
        /// 设置各Channel的VIH和VIL,这里的VIH,VIL与DCLEVEL无关，即VIH,VIL的值来自于对应的vbf和dlvlFunc，
        /// 配合GetConnectAllCmds使用，根据VIHVIL类型不同从flowConfiguration读取。 
        /// </summary>
        /// <param name="VIH"></param>
        /// <param name="VIL"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public List<List<byte>> GetVihVilCmdsByChannel(double VIH, double VIL, int[] channels)
        {
            var cmdsAll = new List<List<byte>>();
            // The gains come from the catalog's configuration and the hardware applies them when
            // encoding the voltages.
            var flowConfiguration = this.FlowRunnerContext.FlowCatalog.Configuration;
            cmdsAll.AddRange(
                Hardware.GetVihVilCmdByChannel(VIH, VIL, channels, flowConfiguration.VihGain, flowConfiguration.VilGain));
            return cmdsAll;
        }

        /// <summary>
        /// 设置各PinName的VIH和VIL,这里的VIH,VIL与DCLEVEL无关，即VIH,VIL的值来自于对应的vbf和dlvlFunc，
        /// 配合GetConnectAllCmds使用 ，根据VIHVIL类型不同从flowConfiguration读取。  
        /// </summary>
        /// <param name="signals">channel name</param>
        /// <param name="VIH"></param>
        /// <param name="VIL"></param>
        /// <returns></returns>
        public List<List<byte>> GetVihVilCmdsByPinName(string[] signals, double VIH, double VIL)
        {
            var cmdsAll = new List<List<byte>>();
            // Signal names are turned into channel numbers with the channel map, then handled in
            // the same way as the per-channel call.
            var channels = this.FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signals)
                .Select(t => t.No)
                .ToArray();
            cmdsAll.AddRange(GetVihVilCmdsByChannel(VIH, VIL, channels));
            return cmdsAll;
        }

        /// <returns>设置各Channel的VOH和VOL的指令，这里的VOH，VOL来源于DCLevel，不会影响Vih，Vil设置的指令顺序</returns>
        public List<List<byte>> GetVohVolSetAllChannelCmds(double voh, double vol, VOHVOL vohVol = VOHVOL.VOH0)
        {
            // Uses the function names stored by the last preinstall, so the current set is encoded
            // again with voh/vol as the extra value; VIH and VIL get the default 0.
            var functionNames = _dcLevelDictionary.DcLevelFunctionNames;
            var cmdsAll = GetPreinstallCmdsByFunctionNames(functionNames, vohValue: voh, volValue: vol);
            // Must run after the preinstall above, because the start address is taken from the
            // VOHVOL entry count that the preinstall has just rebuilt.
            var cmds = GetDCLevelStartCmdsByType(DcLevelDataType.VOHVOL, vohVol);
            cmdsAll.AddRange(cmds);
            // When voh and vol compare equal, the TMUX commands are requested in short mode.
            bool shortMode = DoubleComparer.Equals(voh, vol);
            cmdsAll.AddRange(Hardware.GetDcLevelTmuxCmds(shortMode));
            return cmdsAll;
        }

        /// <returns>设置各PinName的VOH和VOL的指令，这里的VOH，VOL来源于DCLevel，配合GetConnectAllCmds使用</returns>
        public List<List<byte>> GetVohVolCmdsByPinName(string[] signals, double VOH, double VOL, VOHVOL VOHVOL)
        {
            var channels = this.FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signals)
                .Select(t => t.No)
                .ToArray();
            List<List<byte>> cmdsAll = new List<List<byte>>();
            cmdsAll.AddRange(Hardware.GetVohVolCmdByChannel(VOH, VOL, channels, VOHVOL));
            return cmdsAll;
        }

        /// <summary>
        /// 计算每个Function所需的Applypreinstall cmds, 根据Functionnames加载预配置vih,vil,voh,vol到Dictionarys中，
        /// Functions参数
        /// 如果有对应的Functions,加载vih,vil,voh,vol到字典,如果没有，设置为0值,
        /// 收集所有配置的，的唯一值，组装包
        /// </summary>
        /// <param name="functionNames"></param>
        /// <param name="vihValue"></param>
        /// <param name="vilValue"></param>
        /// <param name="vohValue"></param>
        /// <param name="volValue"></param>
        /// <returns></returns>
        public List<List<byte>> GetPreinstallCmdsByFunctionNames(List<String> functionNames, double vihValue = 0, double vilValue = 0, double vohValue = 0,
            double volValue = 0)
        {
            int slotNo = this.FlowRunnerContext.SlotNo;
            //每次重新计算前初始化对应的DCLEVELDictionary
            InitDictionary(slotNo);

            UpdateDCLevelFunctionNames(functionNames);

            var cmdsAll = new List<List<byte>>();
            //给Dictionary赋值
            var vihValues = new List<double>();
            var vilValues = new List<double>();
            // Holds the VOH/VOL pairs; the variable name says "vil" but it carries VOH and VOL.
            var vohvilValues = new List<VohVol>();
            //根据传入的functinName,返回一组二进制的编码，每一个functinname对应一个二进制编码
            GetDCLevelPreinstallParaValueByFunctionNames(functionNames, ref vihValues, ref vilValues, ref vohvilValues);
            // Appends the caller's extra value after the distinct ones. Its list index equals the
            // dictionary count, which is the position GetShmooDecLevelAddress computes as count
            // times step.
            AddDCLevelValue(vihValues, vilValues, vohvilValues, vihValue, vilValue, vohValue, volValue);
            var vihCmds = Hardware.GetPrepareVihVilCmds(vihValues, true, this.FlowRunnerContext.FlowConfiguration.VihGain, this.FlowRunnerContext.FlowConfiguration.VilGain);
            var vilCmds = Hardware.GetPrepareVihVilCmds(vilValues, false, this.FlowRunnerContext.FlowConfiguration.VihGain, this.FlowRunnerContext.FlowConfiguration.VilGain);
            var vohvolCmds = Hardware.GetPrepareVohVolCmds(vohvilValues);
            // Empty packets from the hardware are left out, so the result has zero to three
            // packets in VIH, VIL, VOH/VOL order.
            if (vihCmds.Count != 0)
            {
                cmdsAll.Add(vihCmds);
            }
            if (vilCmds.Count != 0)
            {
                cmdsAll.Add(vilCmds);
            }

            if (vohvolCmds.Count != 0)
            {
                cmdsAll.Add(vohvolCmds);
            }

            return cmdsAll;
        }

        /// <summary>
        /// 通过DCLevel的name生成对应的指令，VIH，VIL，VOH，VOL
        /// </summary>
        /// <param name="name">DCLevel的name</param>
        /// <returns>指令包</returns>
        public List<List<Byte>> GetDCLevelCmdsByName(String name)
        {
            // Throws KeyNotFoundException when no DCLevel has this name, so callers never receive
            // a partial packet list.
            var info = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name);
            if (info == null)
            {
                throw new KeyNotFoundException("Can not find DCLevel=" + name);
            }

            var cmdsAll = new List<List<Byte>>();
            // Per-pin levels send the voltages directly to the listed signals. Other modes refer
            // to values preinstalled earlier, by address.
            if (info.Mode.IsPerPin())
            {
                var vihCmds = GetVihVilCmdsByPinName(info.GetSignalNames(), info.VIH, info.VIL);
                var vohvolCmds = GetVohVolCmdsByPinName(info.GetSignalNames(), info.VOH, info.VOL, VOHVOL.VOH0);
                cmdsAll.AddRange(vihCmds);
                cmdsAll.AddRange(vohvolCmds);
            }
            else
            {
                var dict = _dcLevelDictionary;
                // The key must be formatted exactly as at preinstall time. For example, VIH 3.3
                // becomes "3.300000" and finds the address stored for that string, or 0 if it is
                // absent.
                double dcVih = dict.Address(((double)info.VIH).ToString(FMT), DcLevelDataType.VIH);
                cmdsAll.AddRange(Hardware.GetFlowDcLevelVihVilCmd(
                    (int)dcVih, true, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVihVilDelay));
                double dcVil = dict.Address(((double)info.VIL).ToString(FMT), DcLevelDataType.VIL);
                cmdsAll.AddRange(Hardware.GetFlowDcLevelVihVilCmd(
                    (int)dcVil, false, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVihVilDelay));
                // VOH and VOL are joined with "-" to build the same pair key that
                // GetDiffValuesAndAddressDictionary stores, e.g. "1.500000-0.500000".
                double dcVohDVol = dict.Address((((double)info.VOH).ToString(FMT) + "-" + ((double)info.VOL).ToString(FMT)), DcLevelDataType.VOHVOL);
                cmdsAll.AddRange(Hardware.GetFlowDcLevelVohVolCmd(
                    (int)dcVohDVol, VOHVOL.VOH0, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVohVolDelay));
            }
            return cmdsAll;
        }

        /// <returns>生成LevelShift对应的指令，如果VIH的值大于VIHBorder的值，设置为1，否则设置为3</returns>
        public List<List<byte>> GetLevelShiftCmds(string name)
        {
            // The border value is read from the flow context's configuration, not from the
            // catalog.
            var configuration = FlowRunnerContext.FlowContext.FlowConfiguration;
            var cmds = new List<byte>();
            var cmdsAll = new List<List<byte>>();
            // The packet is the fixed LevelShiftInit bytes followed by one selector byte.
            cmds.AddRange(DefaultCmd.LevelShiftInit.ToList());
            var info = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name);
            if (info == null)
            {
                throw new KeyNotFoundException("Can not find DCLevel=" + name);
            }

            // The comparison is strict, so a VIH equal to the border selects 0x03. For example,
            // with a border of 2.5, VIH 3.3 gives 0x01 and VIH 2.5 gives 0x03.
            if ((double)info.VIH > configuration.LevelShiftVIHBorderValue)
            {
                cmds.Add(0x01);
            }
            else
            {
                cmds.Add(0x03);
            }

            cmdsAll.Add(cmds);
            return cmdsAll;
        }

        /// <summary>
        /// 二次进flow的时候，根据DCLevel启动指令
        /// 需要配合ApplyMolexMain方法使用
        /// 第一次tester启动的时候，需要加上前置的vbf和dlvlFunc的指令
        /// </summary>
        public List<List<byte>> GetDCLevelStartCmdsByType(DcLevelDataType dcLevelDataType, VOHVOL vohvol = VOHVOL.VOH0)
        {
            var cmdsAll = new List<List<Byte>>();
            // The address is the entry count times the type's step. For example, three distinct
            // VIH values give address 6, and two VOH-VOL pairs give address 16.
            var address = GetShmooDecLevelAddress(dcLevelDataType, FlowRunnerContext.SlotNo);

            // A data type outside the three cases has no branch here and leaves the result as the
            // empty list created above.
            switch (dcLevelDataType)
            {
                case DcLevelDataType.VIH:
                    cmdsAll = Hardware.GetFlowDcLevelVihVilCmd(address, true, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVihVilDelay);
                    break;

                case DcLevelDataType.VIL:
                    cmdsAll = Hardware.GetFlowDcLevelVihVilCmd(address, false, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVihVilDelay);
                    break;

                case DcLevelDataType.VOHVOL:
                    cmdsAll = Hardware.GetFlowDcLevelVohVolCmd(address, vohvol, this.FlowRunnerContext.FlowConfiguration.MAX_K7_COUNT, this.FlowRunnerContext.FlowConfiguration.StartVohVolDelay);
                    break;
            }
            return cmdsAll;
        }

        /// <summary>
        /// Drops all preinstalled values and function names for the slot by replacing the
        /// dictionary, and clears the update flag.
        /// </summary>
        public void Initialize()
        {
            int slotNo = this.FlowRunnerContext.SlotNo;
            _dcLevelDictionary = new DcLevelDictionary(slotNo);
            return;
        }

        /// <summary>
        /// 根据Plan的输入更新已有的Dictionarys, 并且关闭Molex的输出，重启Molex的输出,
        /// 并且关闭Smart+ Molex的连接
        /// </summary>
        public void UpdateDCLevelFunctionNames(List<string> dcLevelFunctionNames)
        {
            int slotNo = FlowRunnerContext.SlotNo;
            var dictionaryForSlotNo = _dcLevelDictionary;

            // Only the first call after InitDictionary or Initialize takes effect. Later calls
            // keep the earlier names and do not repeat the hardware call below.
            if (dictionaryForSlotNo.UpdatedDcLevelNames == true)
            {
                //updateDictionaryDCLevelFunctionNames已经更新，直接跳出循环
                return;
            }

            // Stores the caller's list object itself, so later changes the caller makes to that
            // list also show up in GetVohVolSetAllChannelCmds.
            dictionaryForSlotNo.DcLevelFunctionNames = dcLevelFunctionNames;
            dictionaryForSlotNo.UpdatedDcLevelNames = true;
            Hardware.CloseDcLevelFlowDelay();
        }

        public List<List<Byte>> GetVTCmdsByInfo(DCLevelInfo dcLevelInfo)
        {
            var cmdsAll = new List<List<Byte>>();
            var flowCatalog = FlowRunnerContext.FlowCatalog;
            var signals = dcLevelInfo.GetSignalNames();

            // NA mode produces no VT commands.
            if (dcLevelInfo.VTInfo.IsNAMode)
            {
                return cmdsAll;
            }

            //VTmode==Clear && mode=PerDcLevel
            if (dcLevelInfo.VTInfo.IsClearMode)
            {
                // Clear mode sends the VTInit packet and then switches the TMUX relays to Normal,
                // either for all channels or only for the signals of a per-pin level.
                cmdsAll.Add(DefaultCmd.VTInit.ToList());
                if (!dcLevelInfo.Mode.IsPerPin())
                {
                    var cmdsTMUX = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTChannelMode.VTAll, VTTMUXRelayMode.Normal, null);
                    cmdsAll.AddRange(cmdsTMUX);
                }
                else
                {
                    var cmdsTMUX = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTTMUXRelayMode.Normal, signals);
                    cmdsAll.AddRange(cmdsTMUX);
                }
            }
            else
            {
                // Any mode other than NA or Clear needs the named VT entry in the catalog; if it
                // is missing, the error is logged and a fatal _10010 exception is thrown.
                if (flowCatalog.GetByName<VTInfo>(dcLevelInfo.VTInfo.Name) == null)
                {
                    logger.Error($"{dcLevelInfo.Name} is not in the VT table");
                    throw new IxvotorException(Level.FatalError, Module.Model, "_10010", null, dcLevelInfo.Name);
                }

                var resistanceMode = flowCatalog.Configuration.VTResistanceMode;
                if (!dcLevelInfo.Mode.IsPerPin())
                {
                    var cmdsTMUX = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTChannelMode.VTAll, VTTMUXRelayMode.VT, null);
                    var cmdsVoltage = VT.GetVTVoltageCmdsAll(FlowRunnerContext, dcLevelInfo.VTInfo.Voltage);
                    var cmdsResistance = VT.GetVTResistanceCmdsByAll(FlowRunnerContext, resistanceMode, dcLevelInfo.VTInfo.Resistance);
                    // Order of packets: TMUX relays in VT mode first, then voltage, then
                    // resistance, for all channels or per signal, the same in both branches.
                    cmdsAll.AddRange(cmdsTMUX);
                    cmdsAll.AddRange(cmdsVoltage);
                    cmdsAll.AddRange(cmdsResistance);
                }
                else
                {
                    var cmdsTMUX = VT.GetVTMolexTMUXCmds(FlowRunnerContext, VTTMUXRelayMode.VT, signals);
                    var cmdsVoltage = VT.GetVTVoltageCmdsByPinName(FlowRunnerContext, dcLevelInfo.VTInfo.Voltage, signals);
                    var cmdsResistance = VT.GetVTResistanceCmdsByPinName(FlowRunnerContext, resistanceMode, dcLevelInfo.VTInfo.Resistance, signals);
                    cmdsAll.AddRange(cmdsTMUX);
                    cmdsAll.AddRange(cmdsVoltage);
                    cmdsAll.AddRange(cmdsResistance);
                }
            }

            return cmdsAll;
        }

        public List<List<Byte>> GetVTCmdsByName(string name)
        {
            // The lookup result goes straight to GetVTCmdsByInfo, which reads it without a null
            // check.
            var info = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name);
            return GetVTCmdsByInfo(info);
        }

        /// <summary>
        /// 将传入的VIH，VIL，VOH，VOL值追加到对应的列表中
        /// </summary>
        /// <param name="VIHValues"></param>
        /// <param name="VILValues"></param>
        /// <param name="VOHVOLValues"></param>
        /// <param name="VIHValue"></param>
        /// <param name="VILValue"></param>
        /// <param name="VOHValue"></param>
        /// <param name="VOLValue"></param>
        private void AddDCLevelValue(List<double> VIHValues, List<double> VILValues, List<VohVol> VOHVOLValues, double VIHValue, double VILValue,
            double VOHValue, double VOLValue)
        {
            // Packs the caller's single VOH/VOL into one pair and appends it together with the
            // single VIH and VIL, adding one entry to each list.
            var VOHVOL = new VohVol();
            VOHVOL.Voh = VOHValue;
            VOHVOL.Vol = VOLValue;

            VIHValues.Add(VIHValue);
            VILValues.Add(VILValue);
            VOHVOLValues.Add(VOHVOL);
        }

        /// <summary>
        /// 根据DCLevel的名称，获得VIH，VIHL，VOH，VOL的值，保存在返回值对应的List集合中
        /// </summary>
        private List<List<double>> GetDcLevelVihVilValue(List<String> functionNames)
        {
            List<double> VIH = new List<double>();
            List<double> VIL = new List<double>();
            List<double> VOHVOL = new List<double>();
            // Returns [VIH list, VIL list, VOH/VOL list] when functionNames is non-null and an
            // empty outer list otherwise; callers test Count before indexing.
            List<List<double>> VIHVILList = new List<List<double>>();
            //根据传入的 functionNames 获取 DCLevelSpecs
            if (functionNames != null)
            {
                // Catalog entries are filtered by name, so the values follow catalog order rather
                // than the order of functionNames.
                var list = FlowRunnerContext.FlowCatalog.GetEnumerable<DCLevelInfo>()
                    .Where(t => functionNames.Contains(t.Name))
                    .ToList();
                for (int i = 0; i < list.Count; i++)
                {
                    VIH.Add(list[i].VIH);
                    VIL.Add(list[i].VIL);
                    // VOH and VOL are appended in alternating order, so the third list always has
                    // an even length, which the pairing in GetDiffValuesAndAddressDictionary
                    // depends on.
                    VOHVOL.Add(list[i].VOH);
                    VOHVOL.Add(list[i].VOL);
                }

                VIHVILList.Add(VIH);
                VIHVILList.Add(VIL);
                VIHVILList.Add(VOHVOL);
            }

            return VIHVILList;
        }

        private void GetDCLevelPreinstallParaValueByFunctionNames(List<String> functionNames, ref List<double> vihValues,
            ref List<double> vilValues, ref List<VohVol> vohvilValues)
        {
            //获取VIH,VIL,VOH,VOL的列表的List集合
            var DCLevelInfo = GetDcLevelVihVilValue(functionNames);
            // With null function names, the outer list is empty and the ref lists stay as the
            // caller passed them.
            if (DCLevelInfo.Count > 0)
            {
                //根据获取的四个List集合，以及Slot编号对Dictionary进行更新操作，返回值作为各参数唯一集合
                List<String> outVIHValuesAndAddressDictionarys = GetDiffValuesAndAddressDictionary(
                    DCLevelInfo[0].ConvertAll(s => s.ToString(FMT)),
                     FlowRunnerContext.SlotNo, DcLevelDataType.VIH);
                List<String> outVILValuesAndAddressDictionarys = GetDiffValuesAndAddressDictionary(
                    DCLevelInfo[1].ConvertAll(s => s.ToString(FMT)),
                     FlowRunnerContext.SlotNo, DcLevelDataType.VIL);

                List<String> outVOHVOLdAndAddressDictionarys = GetDiffValuesAndAddressDictionary(
                    DCLevelInfo[2].ConvertAll(s => s.ToString(FMT)),
                    FlowRunnerContext.SlotNo, DcLevelDataType.VOHVOL);

                //分别对VIH.VIL,VOHVOL赋值
                vihValues = outVIHValuesAndAddressDictionarys.ConvertAll(s => Convert.ToDouble(s));
                vilValues = outVILValuesAndAddressDictionarys.ConvertAll(s => Convert.ToDouble(s));
                //转换格式，进行赋值
                vohvilValues = ListValueVoVohVolList(outVOHVOLdAndAddressDictionarys);
            }
        }

        /// <summary>
        /// 将string转换为VohVol对象
        /// </summary>
        private List<VohVol> ListValueVoVohVolList(List<string> Values)
        {
            var VohVolList = new List<VohVol>();
            if (Values != null)
            {
                for (int i = 0; i < Values.Count; i++)
                {

                    VohVol voh = new VohVol();
                    //通过split函数获取voh，vol
                    int sep = Values[i].IndexOf('-', 1);
                    // Everything after the separator is VOL, so a negative VOL survives. For
                    // example, "1.000000--0.500000" gives VOL "-0.500000".
                    string[] dd = new string[] { Values[i].Substring(0, sep), Values[i].Substring(sep + 1) };
                    voh.Voh = Convert.ToDouble(dd[0]);
                    voh.Vol = Convert.ToDouble(dd[1]);
                    //转换成功结果list
                    VohVolList.Add(voh);
                }
            }

            return VohVolList;
        }

        /// <summary>
        /// 根据DCLevelDataType为type，返回对应的编码，每个节点内容为DCLevelBase + offset
        /// </summary>
        private int GetShmooDecLevelAddress(DcLevelDataType dcLevelDataType, int slotNo)
        {
            //测出编码在(VIH)DCLevelBaseAddress，(VOHVOL)DCLevelVOHBaseAddress已经字典中的下标
            int count = _dcLevelDictionary.Count(dcLevelDataType);
            // Only VOHVOL uses the larger step; every other type uses the VIH/VIL step.
            if (dcLevelDataType == DcLevelDataType.VOHVOL)
            {
                return count * VOHVOLADDRESSOFFSET;
            }
            return count * VIHVILADDRESSOFFSET;
        }

        private void InitDictionary(int slotNo)
        {
            // Both the value maps and the flag are reset, so the next preinstall rebuilds the
            // addresses from scratch.
            _dcLevelDictionary.Clear();
            _dcLevelDictionary.UpdatedDcLevelNames = false;
        }

        /// <summary>
        /// 传入的参数按照 VIH,VIL,VOH,VOL建立值主键的字典同时
        /// check 值是否已经存在，来获取唯一值，以value 主键的集合
        /// </summary>
        private List<String> GetDiffValuesAndAddressDictionary(List<String> values, int slotNo,
            DcLevelDataType dcLevelDataType)
        {
            Dictionary<string, double> valueDict = new Dictionary<string, double>();
            int address = 0;
            // Address step for VIH/VIL; for VOHVOL it is raised below to match
            // VOHVOLADDRESSOFFSET.
            int VOHVOLOFFSET = 2;
            //dcLevelCommands 0 for vih and 1 for vil
            if (values != null)
            {
                //值对应字典集合更新
                if (dcLevelDataType == DcLevelDataType.VOHVOL)
                {
                    VOHVOLOFFSET = 8;
                    //惩罚得到voh和vol 的值，返回这个字典集合，同时返回每个值在钱面的位置
                    List<string> oneValue = new List<string>();
                    // Pairs consecutive entries as VOH and VOL. For example,
                    // ["1.5","0.5","3.3","0.5"] becomes ["1.5-0.5","3.3-0.5"].
                    for (int i = 0; i < values.Count; i = i + 2)
                    {
                        //将voh,vol添加到字符串集合中，字符串集合迎鑫“-”连接， 
                        string _value = values[i] + "-" + values[i + 1];
                        oneValue.Add(_value);
                    }

                    values = oneValue;
                }

                // The first occurrence keeps its address and later duplicates are skipped. For
                // example, VIH ["1.800000","3.300000","1.800000"] gives {1.800000: 0, 3.300000:
                // 2}.
                for (int index = 0; index < values.Count; index++)
                {
                    //将移除相同的数值，并且将值作为key添加到字典中
                    if (!(valueDict.ContainsKey(values[index])))
                    {
                        valueDict.Add(values[index], address);
                        address += VOHVOLOFFSET;
                    }
                }

                // With null values the stored map is left as it was, and an empty list is
                // returned.
                _dcLevelDictionary.Update(dcLevelDataType, valueDict);
            }

            //返回过滤后的value
            return valueDict.Keys.ToList();

        }

        public List<List<byte>> GetAllChannelStartCmds(DCLevelParaType dcLevelParaType, double value)
        {
            var ex = new IxvotorException(
                Level.FatalError,
                Module.Hardware,
                "_70139",
                innerException: null,
                args: new object[] { $"DCLevel {dcLevelParaType}", Module.Primitives });
            // The error is logged before being thrown, so it is recorded even if a caller catches
            // it.
            logger.Error(ex);
            throw ex;
        }

        public List<List<byte>> GetAPISetAllChannelCmd(DCLevelParaType dcLevelParaType, double value)
        {
            // Same fatal _70139 exception as GetAllChannelStartCmds, naming the requested
            // parameter type.
            var ex = new IxvotorException(
                Level.FatalError,
                Module.Hardware,
                "_70139",
                innerException: null,
                args: new object[] { $"DCLevel {dcLevelParaType}", Module.Primitives });
            logger.Error(ex);
            throw ex;
        }

        public List<List<byte>> GetDCLevelCmdsByType(DCLevelParaType dcLevelParaType, double value, string[] pinNames)
        {
            // Calls to this method always throw NotImplementedException; no packets are built.
            throw new NotImplementedException("该版本不支持 GetDCLevelCmdsByType");
        }

        public List<List<byte>> RecoverFlowDCLevelStatus(List<ChannelInfo> channelInfos)
        {
            // Returns a new empty list whatever the channels are, so appending it adds nothing.
            return new List<List<byte>>();
        }

        public List<List<byte>> GetDCLevelCmdsByInfo(DCLevelInfo dcLevelInfo, bool startByDefaultAddr = true)
        {
            // Returns a new empty list whatever the info and flag are.
            return new List<List<byte>>();
        }
    }
}
