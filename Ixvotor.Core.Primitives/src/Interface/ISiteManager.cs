/*
 * Declares site manager start-up: it takes the sites to enable and a callback receiving an
 * IFlowRunnerContext, and returns the manager.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// 用于Site Manager
    /// </summary>
    public interface ISiteManager
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="enableSiteInfos"></param>
        ISiteManager Start(IEnumerable<SiteInfo> enableSiteInfos, Action<IFlowRunnerContext> testCaseCallBack);

        /// <summary>
        /// Takes site numbers instead of SiteInfo objects.
        /// </summary>
        ISiteManager Start(IEnumerable<int> enableSiteNos, Action<IFlowRunnerContext> testCaseCallBack);
    }
}
