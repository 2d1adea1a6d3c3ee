/*
 * Checks before pattern download that the slot's pattern records and instruction table are ready,
 * and throws an IxvotorException in the PatternDown module if not. If any pattern record exists,
 * the direction JSON file must exist. If the slot has instructions, every per-K7 entry present for
 * a pattern must carry both PreSetting and PatDriver.
 */
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.Pattern;
using System.IO;
using System.Linq;

namespace Ixvotor.Core.Primitives.Service.Pattern {
    /// <summary>图案配置基类</summary>
    public abstract class PatternConfigSettingBase : PatternDomainBase
    {
        public IFlowRunnerContext FlowRunnerContext { get; set; }

        protected PatternConfigSettingBase(IFlowRunnerContext context) : base(context)
        {
            // Stores the same context the base constructor received, in this class's own settable
            // property.
            FlowRunnerContext = context;
        }

        /// <summary>检查图案图例加载</summary>
        public void CheckPatternPresetting()
        {
            var listPattern = FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.GetAllPatternRecord().OrderBy(x => x.PatternIndex).ToList();
            if (listPattern.Count != 0 && !File.Exists(FlowRunnerContext.FlowContext.PatternContext.PatternStorageService.DirectionJsonPath))
                throw new IxvotorException(Level.Error, Module.PatternDown, "_10153");

            var dicPatternInstruction = FlowRunnerContext.FlowContext.PatternContext.DicPatternOrders; //图案指令表:图案名-指令

            // Slots are 1-based, so the slot's instruction dictionary sits at SlotNo - 1; an empty
            // dictionary skips the per-pattern checks.
            if (dicPatternInstruction[FlowRunnerContext.SlotNo - 1].Count != 0)
            {
                listPattern.ForEach(pattern =>
                {
                    for (int i = 0; i < FlowRunnerContext.FlowContext.FlowCatalog.Configuration.MAX_K7_COUNT; ++i)
                    {
                        string key = $"{pattern.PatternName}_K7{(K7Type)i}_{FlowRunnerContext.SlotNo}";
                        // A key missing from the table is not an error; only entries that are
                        // present are checked.
                        if (dicPatternInstruction[FlowRunnerContext.SlotNo - 1].ContainsKey(key))
                        {
                            if ((dicPatternInstruction[FlowRunnerContext.SlotNo - 1][key].PreSetting == null || dicPatternInstruction[FlowRunnerContext.SlotNo - 1][key].PatDriver == null))
                                throw new IxvotorException(Level.Error, Module.PatternDown, "_10136", null, pattern.PatternName);
                        }
                    }
                });
            }
        }


    }
}
