using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern.PatternOrderInfoDomainImpl;

/// <summary>
/// Represents a class for the pattern order information domain for the none (Simulator).
/// </summary>
[DocBrowsable(DocBrowsableState.Never)]
public class PatternOrderInfoDomainForNone : PatternOrderInfoDomainBase, IPatternOrderInfoDomain
{
    /// <summary>
    /// Represents the command factory object used to create commands.
    /// </summary>
    private IPatternHardware _commandFactory;

    /// <summary>
    /// Initializes an instance of the <see cref="PatternOrderInfoDomainForNone"/> class.
    /// </summary>
    public PatternOrderInfoDomainForNone(IPatternHardware commandFactory) : base(commandFactory)
    {
        // Simulated domain: the configuration and instruction-set methods below do nothing, so
        // pattern order handling has no effect without hardware.
        _commandFactory = commandFactory;
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public void GetConfig(PatternInfo patternInfo, string patName, PatternOrderInfoCompile patternOrderInfo, (byte[], byte[], byte[][]) firstStr, K7Type k7Type, PatternContext patternContext, int cpld)
    {
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public void GetConfig(PatternInfo patternInfo, string patName, PatternOrderInfoCompile patternOrderInfo, PatternMsgInfo firstStr, K7Type k7Type, PatternContext patternContext, int cpld)
    {
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public void GetPatternStartInstructionSet(PatternOrderInfo patternOrderInfo, int patternIndex)
    {
    }

    /// <inheritdoc/>
    ///<remarks>This method is not implement in this version</remarks>
    public void GetPatternValidInstructionSet(PatternOrderInfo patternOrderInfo)
    {
    }
}
