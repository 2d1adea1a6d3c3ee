/*
 * MEMORYJU1 to MEMORYJU4 hold 1 to 4; since 3 equals 1 | 2, OR-ing members would collide.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum ReadMemoryFlag
    {
        MEMORYJU1 = 0x1,
        MEMORYJU2 = 0x2,
        MEMORYJU3 = 0x3,
        MEMORYJU4 = 0x4
    }

}
