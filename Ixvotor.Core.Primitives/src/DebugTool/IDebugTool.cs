/*
 * Declares the debug-tool contract used during flow runs. A tool is initialized with a runner
 * context and a flow function node, entered with a DebugToolLauncher value, and then exited.
 * IsRunning, Launcher and the status-change event expose its state.
 */
using System;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Primitives.DebugTool;

namespace Ixvotor.Core.Primitives.DebugTool
{
    public enum DebugToolLauncher { DebugToolInterrupt = 0, ShmooInterrupt =1}
    public enum CommandType { PatternValidInstruction = 0, PatternStartInstruction = 1 }
    public interface IDebugTool
    {
        event EventHandler<DebugToolStatusChangedEventArgs> DebugToolStatusChanged;
        bool IsRunning { get; }
        DebugToolLauncher Launcher { get; }
        void Initialize(IFlowRunnerContext context,FlowFunctionNodeInfo function);
        void EnterDebugTool(DebugToolLauncher launcher);
        void ExitDebugTool();
    }
}
