/*
 * Declares the flow-level context that a run shares: configuration and catalog objects, hardware
 * connections, pattern and shmoo debug access, global user data and loop state. Each
 * IFlowRunnerContext reaches it through its FlowContext property. The interface extends
 * IDisposable, so its owner can release it through Dispose.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Data.Flow;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Xml;
using Ixvotor.Core.Primitives.DebugTool;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Management;
using Ixvotor.Core.Primitives.Service.AcTiming;
using Ixvotor.Core.Primitives.Service.CoreApi;

namespace Ixvotor.Core.Primitives
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IFlowContext : IDisposable
    {
        [DocBrowsable(DocBrowsableState.Never)]
        AppSettings AppSettings { get; }
        FlowCatalog FlowCatalog { get; }
        FlowConfiguration FlowConfiguration { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        HWCalibrationConnection HWCalibrationConnection { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        ISlotSyncClockConnection SlotSyncClockConnection { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        ChannelMapType ChannelMapType { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        PatternContext PatternContext { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        IShmooDebugTool ShmooDebugTool { get; }
        /// <summary>
        /// Typed IObjectProvider, like IFlowRunnerContext.LocalUserData, but this one sits at flow
        /// level rather than per runner.
        /// </summary>
        IObjectProvider GlobalUserData { get; }
        WaitHandler WaitHandler { get; }
        [DocBrowsable(DocBrowsableState.Never)]
        List<FrequenceXmlInfo> FrequenceXmlInfos { get; }
        SoftBinMapInfo PassSoftBin { get; }
        int FlowCurrentLoop { get; }
        /// <summary>
        /// The property has only a getter, but the Dictionary it returns can still be changed
        /// through its indexer, Add and Remove.
        /// </summary>
        Dictionary<string, bool> EnableWordMap { get; }
    }
}
