/*
 * Builds byte command lists that load DC levels (VIH, VIL, VOH, VOL and, for force-sense levels, a
 * channel list) into numbered hardware slots and then start them. GetPreinstallCmdsByFunctionNames
 * picks the most often used level names, gives each one a slot index in _TTRDCLevelDicByName, and
 * emits one preinstall command per slot. Later start requests look up that dictionary. A
 * preinstalled level is started by its slot index alone. Any other level, or a caller that asks
 * for the default address, gets a fresh preinstall into slot 255 followed by the default start
 * command, so slots only take effect after the preinstall call has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Ixvotor.Core.Common;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class DCLevelTTRCommandFactory : DCLevelCommandFactoryV1
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Pairs a catalog DC level with the slot index that its preinstall command writes to and
        /// that its start command refers to.
        /// </summary>
        private class TTRLevelInfo
        {
            public int StartIndex { get; set; }
            public DCLevelInfo DCLevelInfo { get; set; }
        }

        /// <summary>
        /// Maps each level name to its assigned slot; it is cleared and refilled on each preinstall
        /// call, and GetStartCmd reads it to choose between a slot start and an API start.
        /// </summary>
        Dictionary<string, TTRLevelInfo> _TTRDCLevelDicByName = new Dictionary<string, TTRLevelInfo>();

        private IFlowRunnerContext FlowRunnerContext { get; }

        public DCLevelTTRCommandFactory(IFlowRunnerContext flowRunnerContext, IDCLevelHardware hardware,
            IVTCommandFactory vt)
            : base(flowRunnerContext, hardware, vt)
        {
            Initialize();
            FlowRunnerContext = flowRunnerContext;
        }

        public override List<List<byte>> GetDCLevelCmdsByName(string name)
        {
            var info = FlowRunnerContext.FlowCatalog.GetByName<DCLevelInfo>(name);

            // Passing false lets a preinstalled level start from its slot index instead of being
            // loaded again.
            return GetDCLevelCmdsByInfo(info, false);
        }

        public override List<List<byte>> GetDCLevelCmdsByInfo(DCLevelInfo dcLevelInfo, bool startByDefaultAddr = true)
        {
            List<List<byte>> cmds = new List<List<byte>>();

            var startCmds = GetStartCmd(dcLevelInfo, startByDefaultAddr);

            // When enabled, a VWindow sample configuration command is put ahead of the start
            // commands, so it is the first command in the list.
            if (FlowRunnerContext.FlowConfiguration.EnableL2FreqCoef)
            {
                var cmd = FlowRunnerContext.Pattern.CommandFactory.Hardware.GetSampleConfig(K7Type.VWindow, 0).ToList();

                cmds.Add(cmd);
            }

            cmds.AddRange(startCmds);

            // The level's VT commands always come after its start commands.
            cmds.AddRange(GetVTCmdsByInfo(dcLevelInfo));

            return cmds;
        }

        public override List<List<byte>> GetPreinstallCmdsByFunctionNames(List<string> functionNames, double vihValue = 0,
            double vilValue = 0,
            double vohValue = 0, double volValue = 0)
        {
            // Rebuilds the slot map first, so the commands below reflect only the names passed in
            // this call.
            UpdateDCLevelFunctionNames(functionNames);

            List<byte> cmd;
            List<List<byte>> cmds = new List<List<byte>>();
            double vihLevelShiftBorder = FlowRunnerContext.FlowContext.FlowConfiguration.LevelShiftVIHBorderValue;
            // The level shift border command always leads the list, followed by one preinstall
            // command per registered slot.
            cmds.Add(Hardware.GetVIHLevelShiftBorderValueCmd(vihLevelShiftBorder));

            foreach (var kv in _TTRDCLevelDicByName)
            {
                cmd = GetPreinstallCmdByTTRInfo(kv.Value);
                cmds.Add(cmd);
            }
            return cmds;
        }

        private void Initialize()
        {
            _TTRDCLevelDicByName = new Dictionary<string, TTRLevelInfo>();
        }

        private void UpdateDCLevelFunctionNames(List<string> names)
        {
            var dcLevelDic = _TTRDCLevelDicByName;
            dcLevelDic.Clear();

            logger.Debug($"MaxTTRDCLevelGroup={FlowRunnerContext.FlowConfiguration.MaxTTRDCLevelGroup}");
            // Keeps at most MaxTTRDCLevelGroup distinct names, chosen by how often each one
            // appears.
            List<string> preinstallNames = GetPreinstallNames(names, FlowRunnerContext.FlowConfiguration.MaxTTRDCLevelGroup);
            var dcLevelInfos = FlowRunnerContext.FlowCatalog.GetEnumerable<DCLevelInfo>()
                .Where(t => preinstallNames.Contains(t.Name));
            // OP levels are listed before FS levels, so OP levels get the lower slot indices;
            // levels in any other mode get no slot.
            List<DCLevelInfo> list = dcLevelInfos.Where(t => t.Mode == DCLevelMode.OP).ToList();
            List<DCLevelInfo> forceList = dcLevelInfos.Where(t => t.Mode == DCLevelMode.FS).ToList();
            list.AddRange(forceList);

            int startIndex = 0;
            foreach (var dcLevelInfo in list)
            {
                // Slots are numbered one after another from 0 in that order, and a repeated name
                // keeps its first slot without using an index; for example, OP levels A and B and
                // FS level C get 0, 1 and 2.
                if (!dcLevelDic.ContainsKey(dcLevelInfo.Name))
                {
                    var ttrLevelInfo = new TTRLevelInfo();
                    ttrLevelInfo.StartIndex = startIndex;
                    ttrLevelInfo.DCLevelInfo = dcLevelInfo;
                    dcLevelDic.Add(dcLevelInfo.Name, ttrLevelInfo);
                    startIndex++;
                }
            }
        }

        /// <summary>
        /// 根据Info获得起始指令（默认或预置的指令）
        /// </summary>
        /// <param name="dcLevelInfo"></param>
        /// <returns></returns>
        private List<List<byte>> GetStartCmd(DCLevelInfo dcLevelInfo, bool startByDefaultAddr)
        {
            List<List<byte>> cmds = new List<List<byte>>();

            var dcLevelDic = _TTRDCLevelDicByName;

            // The slot path is taken only when the level has a slot and the caller did not ask for
            // the default address.
            if (dcLevelDic.ContainsKey(dcLevelInfo.Name) && !startByDefaultAddr)
            {
                var startCmd = new List<byte>();
                int DCLevelStartIndex = dcLevelDic[dcLevelInfo.Name].StartIndex;
                startCmd.AddRange(DcLevelTTRHardware.START_CMD_HEAD);
                // The start command is the start head followed by the slot index encoded in 4
                // bytes.
                startCmd.AddRange(FunctionHandler.GetBytesByIndex(DCLevelStartIndex, 4));
                cmds.Add(startCmd);
            }
            else
            {
                cmds = GetTTRAPIStartLevelCmd(dcLevelInfo);
            }

            return cmds;
        }

        public List<List<byte>> GetTTRAPIStartLevelCmd(DCLevelInfo dcLevelInfo)
        {
            List<List<byte>> cmds = new List<List<byte>>();

            //DLY-1:发送API时,把值存储到固定的寄存器中
            TTRLevelInfo ttrLevelInfo = new TTRLevelInfo()
            {
                DCLevelInfo = dcLevelInfo,
                StartIndex = 255
            };
            // Index 255 is the fixed slot for levels loaded on demand; the default start command
            // is sent right after the values are written there.
            var cmd = GetPreinstallCmdByTTRInfo(ttrLevelInfo);
            cmds.Add(cmd);
            //DLY-2:启动TTR指令
            cmds.Add(DcLevelTTRHardware.DEFAULT_START_TTR_CMD);

            // The title string is built only when trace logging is on.
            if (logger.IsTraceEnabled)
            {
                var title = $"Slot={FlowRunnerContext.SlotNo} DCLevel preinstall and start cmds," +
                            $"DCLevel name={dcLevelInfo.Name}";
                PrintCmdToLog(cmds, title);
            }

            return cmds;
        }

        /// <summary>
        /// 根据原始值和MaxTTRGroup，返回预置的DCLevel名称
        /// </summary>
        /// <param name="dcLevelFunctionNames"></param>
        /// <param name="dcLevelMaxGroup"></param>
        /// <returns></returns>
        private List<string> GetPreinstallNames(List<string> dcLevelFunctionNames, int dcLevelMaxGroup)
        {
            // Counts how many times each name occurs in the input, so repeated calls weigh more.
            Dictionary<string, int> dicNamesCount = new Dictionary<string, int>();
            List<string> preinstallNames = new List<string>();

            //计算每个函数调用的重复次数
            foreach (var name in dcLevelFunctionNames)
            {
                if (dicNamesCount.ContainsKey(name))
                {
                    dicNamesCount[name] += 1;
                }
                else
                {
                    dicNamesCount.Add(name, 1);
                }
            }

            //排序字典，降序
            var orderList = dicNamesCount.ToList();
            // Sorts by count, highest first; List.Sort is not stable, so names with equal counts
            // may come out in any order.
            orderList.Sort((x, y) => y.Value.CompareTo(x.Value));

            //根据MaxGroup，设置预置（Preinstall）的名称
            foreach (var kv in orderList)
            {
                // Example: names A, B, A, C, A, B with a max of 2 give counts A=3, B=2, C=1 and
                // return A, B; a max of 0 or less returns an empty list.
                if (preinstallNames.Count >= dcLevelMaxGroup)
                {
                    break;
                }
                logger.Debug("DCLevel PreinstallName={0} repeatCount={1}", kv.Key, kv.Value);
                preinstallNames.Add(kv.Key);
            }

            return preinstallNames;
        }

        /// <summary>
        /// 根据TTR信息，返回预置的配置指令,包括:VIH,VIL,VOH,VOL
        /// </summary>
        /// <param name="ttrLevelInfo"></param>
        /// <returns></returns>
        private List<byte> GetPreinstallCmdByTTRInfo(TTRLevelInfo ttrLevelInfo)
        {
            var flowConfiguration = FlowRunnerContext.FlowConfiguration;
            DCLevelTTRRegParser regParser = new DCLevelTTRRegParser();
            int startIndex = ttrLevelInfo.StartIndex;
            var cmd = new List<byte>();

            // Layout: the command head, a 2-byte slot index, the VIH and VIL DAC values scaled by
            // their gains, the VOH and VOL DAC values, then a tail that depends on the mode.
            cmd.AddRange(DcLevelTTRHardware.CMD_HEAD);
            cmd.AddRange(FunctionHandler.GetBytesByIndex(startIndex, 2));
            cmd.AddRange(regParser.GetVIHVILDACRegValue(ttrLevelInfo.DCLevelInfo.VIH, flowConfiguration.VihGain));
            cmd.AddRange(regParser.GetVIHVILDACRegValue(ttrLevelInfo.DCLevelInfo.VIL, flowConfiguration.VilGain));
            cmd.AddRange(regParser.GetVOHVOLDacRegValue(ttrLevelInfo.DCLevelInfo.VOH));
            cmd.AddRange(regParser.GetVOHVOLDacRegValue(ttrLevelInfo.DCLevelInfo.VOL));

            if (ttrLevelInfo.DCLevelInfo.Mode == DCLevelMode.OP)
            {
                // OP levels end with a channel count of zero.
                cmd.Add(0x00);
                cmd.Add(0x00);
            }
            else
            {
                //FS 模式
                //Force Sense的情况下存在Ipmi和Ipmh
                var signalnames = ttrLevelInfo.DCLevelInfo.Signals.Select(t => t.Name).ToArray();
                // Signals that map to the same channel are counted once.
                var channelnums = FlowRunnerContext.ChannelMapProvider.GetChannelInfos(signalnames, false).Select(t => t.No).Distinct().ToArray();

                // The channel count is written high byte first, then low byte; for example, 300
                // channels give 1 and 44. The channel data follows.
                cmd.Add((byte)(channelnums.Length / 256));
                cmd.Add((byte)(channelnums.Length % 256));
                cmd.AddRange(regParser.GetChannlsDataCmd(channelnums));
            }

            return cmd;
        }

        private void PrintCmdToLog(List<List<byte>> cmds, string title)
        {
            if (logger.IsTraceEnabled)
            {
                var sb = new StringBuilder();
                sb.AppendLine(title);
                // Each command is written as one hex line under the title.
                cmds.ForEach(t =>
                {
                    sb.AppendLine(HexHelper.ByteToHexStr(t.ToArray(), true));
                });
                logger.Trace(sb);
            }
        }

    }
}
