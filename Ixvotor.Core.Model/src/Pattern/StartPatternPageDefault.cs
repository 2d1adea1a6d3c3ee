/*
 * Four named start and end item defaults for pattern pages, all set to one.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum StartPatternPageDefault
    {
        OnorStartItem = 1,
        OnorEndItem = 1,

        RamStartItem = 1,
        RamEndItem = 1
    }
}
