using System;

using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.Pattern.Execution;

/// <summary>
/// Represents the execution command for None as pattern control commands.
/// </summary>
[DocBrowsable(DocBrowsableState.Never)]
public sealed class ExecutionCommandNone : ExecutionCommandBase, IExecutionCommand
{
    /// <summary>
    /// Gets or sets the context of the flow runner.
    /// </summary>
    private IFlowRunnerContext FlowRunnerContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionCommandNone"/> class.
    /// </summary>
    /// <param name="context">The context of the flow runner.</param>
    public ExecutionCommandNone(IFlowRunnerContext context) : base(context)
    {
        // Simulated execution: status checks return without doing anything, while Burst throws.
        FlowRunnerContext = context;
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implemented in this version</remarks>
    public Result Burst(string patternName, string[] signalNames, int grabErrorCount = 1, bool checkPattern = true, bool clearFailCycle = false)
    {
        // Bursting a pattern is not supported without hardware; callers get NotSupportedException
        // instead of a result.
        throw new NotSupportedException();
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implemented in this version</remarks>
    public void CheckPatternStatus()
    {

    }

    /// <inheritdoc/>
    ///<remarks>This method is not implemented in this version</remarks>
    public void CheckPatternStatus(string patternName)
    {

    }
}
