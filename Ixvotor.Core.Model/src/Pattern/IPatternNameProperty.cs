/*
 * Requires implementers to expose a PatternName string that can be both read and written.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IPatternNameProperty
    {
        string PatternName { get; set; }
    }
}
