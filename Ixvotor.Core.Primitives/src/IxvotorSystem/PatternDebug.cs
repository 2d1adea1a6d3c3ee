/*
 * Gathers what is needed to debug-run a pattern on the current slot into a PatternInfo: its stored
 * index, its execution time under an AC timing, optional cycle numbers and the per-K7 preset byte
 * arrays. Cycles come from the slot's TrimOrder, either by mapping given line numbers through
 * DicPatCycle or, in the OpCode overload, by first collecting the opcode's positions and then
 * mapping those. A missing pattern, trim entry or line raises an exception rather than returning
 * partial data.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    /// <summary>
    /// Result holder; Cycles is null when no lines were given, and Configs holds four arrays per
    /// K7.
    /// </summary>
    public class PatternInfo
    {
        public PatternInfo(int id, double time, int[] cycles, List<byte[]> configs)
        {
            Id = id;
            Time = time;
            Cycles = cycles;
            Configs = configs;
        }

        public int Id { get; set; }

        public int[] Cycles { get; set; }

        public List<byte[]> Configs { get; set; }

        public double Time { get; set; }
    }

    public static class PatternDebug
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 获取模式及配置
        /// </summary>
        /// <param name="context"></param>
        /// <param name="patternName"></param>
        /// <param name="actimingName"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static PatternInfo GetPatternInfo(IFlowRunnerContext context, string patternName, string actimingName, int[] lines = null)
        {
            // PatternIndex comes from the storage record, and the execution time is computed for
            // the pattern under the named AC timing.
            int id = context.FlowContext.PatternContext.PatternStorageService.GetPatternRecord(patternName).PatternIndex;
            double time = context.Pattern.CommandFactory.ExecutionCommand.GetExecutionTime(actimingName, patternName);
            int[] cycles = null;
            // Without lines no cycle lookup runs, so a pattern lacking trim data still yields a
            // PatternInfo.
            if (lines != null)
            {
                cycles = GetCycles(context, patternName, lines);
            }
            List<byte[]> configs = GetPatternConfigs(context, patternName);
            PatternInfo patternInfo = new PatternInfo(id, time, cycles, configs);
            return patternInfo;
        }

        /// <summary>
        /// 获取模式及配置
        /// </summary>
        /// <param name="context"></param>
        /// <param name="patternName"></param>
        /// <param name="actimingName"></param>
        /// <param name="opCode"></param>
        /// <returns></returns>
        public static PatternInfo GetPatternInfo(IFlowRunnerContext context, string patternName, string actimingName, OpCode opCode)
        {
            // The opcode entries hold line numbers, like the lines argument, so the overload maps
            // them through DicPatCycle.
            int[] cycles = GetCycles(context, patternName, opCode);
            // The positions arrive sorted, so the cycles come back in ascending position order; a
            // position with no DicPatCycle entry raises _50002.
            return GetPatternInfo(context, patternName, actimingName, cycles);
        }

        private static int[] GetCycles(IFlowRunnerContext context, string patternName, int[] lines)
        {
            // The trim entry is always looked up under the K7_I1O1 key for this pattern and slot.
            string keyValue = $"{patternName}_K7{K7Type.K7_I1O1}_{context.SlotNo}";
            // TrimInfos is indexed from zero while SlotNo starts at 1.
            var trimInfo = context.FlowContext.PatternContext.TrimInfos[context.SlotNo - 1];
            TrimOrder trimOrder = null;
            if (trimInfo.ContainsKey(keyValue))
            {
                trimOrder = trimInfo[keyValue];
            }

            // No trim entry for the key raises _10057.
            if (trimOrder == null)
            {
                throw new IxvotorException(Level.Error, Module.Compiler, "_10057", null, patternName);
            }

            List<int> cycleArray = new List<int>();
            // The output keeps the input order and duplicates, so lines {12, 5} give their cycles
            // in that order. A single unmapped line throws _50002 and discards the rest.
            lines.ToList().ForEach(x =>
            {
                if (trimOrder.DicPatCycle.ContainsKey(x))
                {
                    cycleArray.Add(trimOrder.DicPatCycle[x]);
                }
                else
                {
                    throw new IxvotorException(Level.Error, Module.Compiler, "_50002", null, patternName);
                }
            });
            return cycleArray.ToArray();
        }

        private static int[] GetCycles(IFlowRunnerContext context, string patternName, OpCode opCode)
        {
            string keyValue = $"{patternName}_K7{K7Type.K7_I1O1}_{context.SlotNo}";
            var trimInfo = context.FlowContext.PatternContext.TrimInfos[context.SlotNo - 1];
            TrimOrder trimOrder = null;
            if (trimInfo.ContainsKey(keyValue))
            {
                trimOrder = trimInfo[keyValue];
            }
            if (trimOrder == null)
            {
                throw new IxvotorException(Level.Error, Module.Compiler, "_10057", null, patternName);
            }
            List<int> cycles = new List<int>();
            // Item1 of each tuple matching the opcode is collected. The result is sorted
            // ascending, and an opcode that never occurs raises _50002.
            foreach ((int, OpCode) item in trimOrder.OpCodeTuple)
            {
                if (item.Item2.Equals(opCode))
                {
                    cycles.Add(item.Item1);
                }
            }
            if (cycles.Count == 0)
            {
                throw new IxvotorException(Level.Error, Module.Compiler, "_50002", null, patternName);
            }
            cycles.Sort();
            return cycles.ToArray();
        }

        /// <summary>
        /// 获取设置数组
        /// </summary>
        /// <param name="context"></param>
        /// <param name="patternName"></param>
        /// <returns></returns>
        private static List<byte[]> GetPatternConfigs(IFlowRunnerContext context, string patternName)
        {
            List<byte[]> cmds = new List<byte[]>();
            // For each K7 index from 0 to MAX_K7_COUNT-1 the four presets are appended in a fixed
            // order. With two K7s the list has eight arrays, and the second K7's PreSetting is at
            // index 4.
            for (int i = 0; i < context.FlowCatalog.Configuration.MAX_K7_COUNT; i++)
            {
                string keyName = $"{patternName}_K7{(K7Type)i}_{context.SlotNo}";
                var patInfo = context.FlowContext.PatternContext.DicPatternOrders.GetInfoByPatNameWithSlot(keyName, context.SlotNo);
                // Missing info for any K7 is logged and thrown as a FormatException naming the
                // slot and the pattern.
                if (patInfo == null)
                {
                    FormatException ex = new FormatException($"Slot {context.SlotNo} 未找到Pattern:{patternName}，请检查pattern名称和大小写!");
                    logger.Error(ex);
                    throw ex;
                }

                cmds.Add(patInfo.PreSetting);
                cmds.Add(patInfo.PreSettingDir);
                cmds.Add(patInfo.PreSettingDriverValue);
                cmds.Add(patInfo.PreSettingCPLD);
            }
            return cmds;
        }
    }
}
