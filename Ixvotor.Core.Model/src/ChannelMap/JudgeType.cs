/*
 * Six judge kinds numbered 0 to 5, plus NoJudge, Maximum and Minimum as second names with the same
 * values.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    public enum JudgeType
    {
        None = 0,
        Average = 1,
        Max = 2,
        Min = 3,
        HardwareJudge = 4,
        SoftwareJudge = 5,
        NoJudge = None,
        Maximum = Max,
        Minimum = Min
    }
}
