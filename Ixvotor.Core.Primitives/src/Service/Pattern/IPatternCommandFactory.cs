/*
 * Gathers the pattern command builders behind one factory over IPatternHardware. Its properties
 * expose the ACTiming and DCLevel factories, the order-info and config-setting domains, and the
 * execution, RAM, trim and read command interfaces, so callers reach each area through this single
 * object. Two members act directly: StartPatternPage, and GetAllPatternDirectionInstruction, which
 * builds a LinkedList of byte arrays for one slot from a flow context, a catalog and a direction
 * domain.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Pattern.Execution;
using Ixvotor.Core.Primitives.Service.Pattern.Read;
using Ixvotor.Core.Primitives.Service.Pattern.Trim;
using Ixvotor.Core.Primitives.Service.Ram;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Pattern命令创建接口
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IPatternCommandFactory : ICommandFactory<IPatternHardware>
    {
        /// <summary>
        /// ACTiming接口
        /// </summary>       
        IACTimingCommandFactory ACTiming { get; }

        /// <summary>
        /// DCLevel接口
        /// </summary>       
        IDCLevelCommandFactory DCLevel { get; }

        /// <summary>
        /// PatternOrderInfoDomain
        /// </summary> 
        IPatternOrderInfoDomain OrderInfoDomain { get; }

        /// <summary>
        /// PatternConfigSettingDomain
        /// </summary> 
        IPatternConfigSettingDomain PatternConfigSettingDomain { get; }

        /// <summary>
        /// Execution接口
        /// </summary>       
        IExecutionCommand ExecutionCommand { get; }

        /// <summary>
        /// RamOrder接口
        /// </summary>
        IRAMCommand RAMCommand { get; } 
        /// <summary>
        /// TrimOrder接口
        /// </summary>
        ITrimCommand TrimCommand { get; }
        /// <summary>
        /// Read接口
        /// </summary>
        IReadCommand ReadCommand { get; }

        /// <summary>
        /// Returns nothing, unlike the list-returning members here. It takes two K7Type values,
        /// startK7Type and k7Type, alongside the pattern index and PatternType.
        /// </summary>
        void StartPatternPage(PatternOrderInfo patternOrderInfo, K7Type startK7Type, int patternIndex, PatternType patternType, K7Type k7Type);

        /// <summary>
        /// 获取PatternDirection指令
        /// </summary>
        /// <param name="flowContext"></param>
        /// <param name="slotNo"></param>
        /// <param name="catalog"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        LinkedList<byte[]> GetAllPatternDirectionInstruction(IFlowContext flowContext, int slotNo, IFlowCatalog catalog, PatternDirectionDomain domain);
    }

}
