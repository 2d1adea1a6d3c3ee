/*
 * Trim storage layout codes with explicit values zero to two; zero, Line, is the default.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum TrimStorageType
    {
        Line = 0,               //连续存储模式
        Cycle = 1,              //间隔存储模式
        Ram = 2
    }
}
