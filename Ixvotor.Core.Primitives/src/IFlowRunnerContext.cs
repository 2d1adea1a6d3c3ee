/*
 * Declares the per-slot context a flow runner works through. It covers slot identity, a link back
 * to the shared IFlowContext, logging, binning and judging, communication, offset and state
 * managers, and service facades such as Pattern, DPS, PPMU, Relay, MixSignal, Shmoo and System.
 * Debug tools receive it in IDebugTool.Initialize, and IDCSetting and IDpsCommandFactory expose it
 * as Context.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Data.Flow;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.AcTiming;

namespace Ixvotor.Core.Primitives
{
    public interface IFlowRunnerContext
    {
        int SlotNo { get; }
        SlotInfo SlotInfo { get; }
        IFlowContext FlowContext { get; }
        /// <summary>
        /// Typed as IFlowCatalog and IFlowConfiguration, whereas IFlowContext exposes the concrete
        /// FlowCatalog and FlowConfiguration types.
        /// </summary>
        IFlowCatalog FlowCatalog { get; }
        IFlowConfiguration FlowConfiguration { get; }
        IChannelMapProvider ChannelMapProvider { get; }
        ILog Log { get; }
        IDatalog Datalog { get; }
        IBinHandler BinHandler { get; }
        IFlowRunnerJudger Judger { get; }
        ICommunicate Communicator { get; }
        IObjectProvider LocalUserData { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        RelayStateRecorder RelayStateRecorder { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        OffsetManager OffsetManager { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        Dictionary<int, Dictionary<TSRange, double>> TDROFFSET { get; set; }
        [DocBrowsable(DocBrowsableState.Never)]
        Dictionary<ComPareStrobeOffset, string> ComPareStrobeOffsetOFFSET { get; set; }
        [DocBrowsable(DocBrowsableState.Never)]
        Dictionary<ACOffsetKey, ACOffsetValue> ACOffsetOFFSETAll { get; set; }
        [DocBrowsable(DocBrowsableState.Never)]
        PpmuRegStatusManager PpmuRegStatusManager { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        AllPinInitDataManager AllPinInitDataManager { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        TrimUpdateCacheManager TrimUpdateCacheManager { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        FreeRunningStateManager FreeRunningStateManager { get; }
        IPattern Pattern { get; }
        IDPS DPS { get; }
        IPPMU PPMU { get; }
        IRelay Relay { get; }
        IMixSignal MixSignal { get; }
        IShmoo Shmoo { get; }
        ISystem System { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        FlowItemNodeInfo TestItemInfo { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        FlowFunctionNodeInfo TestFunctionInfo { get; }
        
    }
}
