/*
 * Serves as the base for DC services by holding the flow context. It provides helpers that look up
 * channel infos of one type by pin name. It also chooses between running a caller's callback and
 * triggering the slot resource step on the SystemService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service
{

    public abstract class DCServiceBase
    {
        protected IFlowRunnerContext Context { get; }

        public DCServiceBase(IFlowRunnerContext context) 
        {
            Context = context;
        }

        protected void StartSlotResourceMultiples() 
        {
            // The slot step runs only when Context.System is a SystemService; otherwise the call
            // does nothing.
            SystemService systemService = Context.System as SystemService;
            if (systemService != null)
            { 
                systemService.SlotResourceMultiples();
            }
        }

        protected IEnumerable<T> GetChannelInfoByNames<T>(string[] pinNames) where T : ChannelInfo
        {
            // OfType keeps only entries of type T and drops nulls and any other channel kinds.
            return Context.ChannelMapProvider.GetChannelInfos(pinNames, false).OfType<T>();
        }

        protected void StartSlotResourceMultiples(IEnumerable<ChannelInfo> channelInfos, bool isJudge, Action callBack) 
        {
            // A null or empty channel list triggers the slot step only when isJudge is true. A
            // non-empty list runs only the callback, if one is given. For example, an empty list
            // with isJudge false does nothing.
            if (channelInfos == null || channelInfos.Count() == 0) {
                if (isJudge)
                {
                    StartSlotResourceMultiples();
                }
            }
            else 
            {
                if (callBack != null)
                {
                    callBack();
                }
            }
            
        }

        protected static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
