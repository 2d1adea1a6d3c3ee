using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface ISiteStatusManager
    {
        /// <summary>
        /// 设置可用站点
        /// </summary>
        /// <param name="enableSiteInfos"></param>
        /// <param name="testCaseCallBack"></param>
        /// <returns></returns>
        ISiteStatusManager Start(IEnumerable<SiteInfo> enableSiteInfos, Action<IFlowRunnerContext> testCaseCallBack);
        /// <summary>
        /// 设置可用站点
        /// </summary>
        /// <param name="enableSiteNos"></param>
        /// <param name="testCaseCallBack"></param>
        /// <returns></returns>
        ISiteStatusManager Start(IEnumerable<int> enableSiteNos, Action<IFlowRunnerContext> testCaseCallBack);
    }
}
