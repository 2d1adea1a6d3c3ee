using System.Collections.Generic;

using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.Pattern.PatternConfigSettingImpl;

/// <summary>
/// Represents a class for the pattern config setting domain of the none.
/// </summary>
[DocBrowsable(DocBrowsableState.Never)]
public class PatternConfigSettingDomainForNone : PatternConfigSettingBase, IPatternConfigSettingDomain
{
    /// <summary>
    /// Gets or sets the runner object.
    /// </summary>
    private IFlowRunnerContext FlowRunnerContext { get; set; }

    /// <summary>
    /// Initializes an instance of the <see cref="PatternConfigSettingDomainForNone"/> class.
    /// </summary>
    /// <param name="context">The context of the flow runner.</param>
    public PatternConfigSettingDomainForNone(IFlowRunnerContext context) : base(context)
    {
        // Simulated domain: no default pattern commands are produced and sending configuration
        // does nothing.
        FlowRunnerContext = context;
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public LinkedList<byte[]> GetPatternDefault(K7Type k7Type)
    {
        // An empty list yields no default pattern commands.
        return new LinkedList<byte[]>();
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public void SendPatternConfigCmd()
    {
    }
}
