/*
 * IDCSetting exposes an IDCSettingCommandFactory that returns the force-offset commands as byte
 * arrays. Both expose an IFlowRunnerContext, and isAddInitCmd has a default of true only on
 * SetForceOffset.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Primitives.DebugTool;

namespace Ixvotor.Core.Primitives.Interface
{
    public interface IDCSetting
    {
        IFlowRunnerContext Context { get; }
        IDCSettingCommandFactory CommandFactory { get; }
        void SetForceOffset(bool isAddInitCmd = true);
    }
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IDCSettingCommandFactory
    {
        IFlowRunnerContext Context { get; }
        List<byte[]> GetForceOffsetCmds(bool isAddInitCmd);
    }
}
