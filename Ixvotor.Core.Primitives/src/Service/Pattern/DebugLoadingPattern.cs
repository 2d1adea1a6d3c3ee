/*
 * Tracks, for one job, whether it contains Onor and Ram patterns and whether each kind has been
 * loaded, so callers can decide whether to load. Default resets all four flags before a job.
 * IsExistPattern sets the existence flags from one slot's pattern table, and DebugLoadingRam and
 * DebugLoadingOnor combine the flags into a load decision.
 */
using System.Collections.Generic;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;
using NLog;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    public class DebugLoadingPattern
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 一个Job中是否存在Onor和Ram的Pattern
        /// </summary>
        public bool IsExistOnor;
        public bool IsExistRam;
        /// <summary>
        /// 一个Job中是否已经将Onor和Ram加载过
        /// </summary>
        public bool IsLoadingOnor;
        public bool IsLoadingRam;

        public DebugLoadingPattern()
        {

        }
        /// <summary>
        /// 每个Job执行前需要初始化
        /// </summary>
        public void Default()
        {
            this.IsExistOnor = false;
            this.IsExistRam = false;
            this.IsLoadingOnor = false;
            this.IsLoadingRam = false;
        }
        /// <summary>
        /// 是否需要加载Ram
        /// </summary>
        /// <returns></returns>
        public bool DebugLoadingRam()
        {
            // True when the job has no Ram patterns or Ram has already been loaded. With
            // IsExistRam true and IsLoadingRam false the result is false.
            return !IsExistRam || IsLoadingRam;
        }
        /// <summary>
        /// 是否需要加载Onor
        /// </summary>
        /// <returns></returns>
        public bool DebugLoadingOnor()
        {
            // Same rule for Onor: false only when Onor patterns exist and are not yet flagged as
            // loaded.
            return !IsExistOnor || IsLoadingOnor;
        }
        /// <summary>
        /// 判断当前Job是否存在Onor和Ram Pattern
        /// </summary>
        /// <param name="slotNo"></param>
        /// <param name="dicPatternInstructionList"></param>
        public void IsExistPattern(int slotNo, IDictionary<string, PatternOrderInfo>[] dicPatternInstructionList)
        {
            // Once both kinds are found the scan is skipped. Flags only go from false to true
            // here, so findings from earlier slots persist until Default.
            if (IsExistOnor && IsExistRam)
            {
                return;
            }

            int ramCount = 0, onorCount = 0;

            // Slots are numbered from 1, while the array of per-slot tables starts at 0.
            foreach (var item in dicPatternInstructionList[slotNo - 1])
            {
                switch (item.Value.PatternType)
                {
                    case PatternType.Onor:
                        onorCount++;
                        break;
                    case PatternType.Ram:
                        ramCount++;
                        break;
                    default:
                        // Any type other than Onor or Ram is fatal, even after other entries have
                        // already been counted.
                        throw new IxvotorException(Level.Fatal, Module.Patterns, MessageDictionaryKeyHandler.MSGID10030, null, item.Value.PatternName, item.Value.PatternType);
                }
            }

            if (ramCount != 0)
            {
                IsExistRam = true;
            }
            // ReSharper disable once InvertIf
            if (onorCount != 0)
            {
                IsExistOnor = true;
            }
        }
    }
}
