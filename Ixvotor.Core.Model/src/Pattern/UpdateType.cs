/*
 * Three update kinds; None, L and X alias DRIVER, COMPARE and COMPAREX.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    public enum UpdateType
    {
        DRIVER,
        COMPARE,
        COMPAREX,
        None = DRIVER,
        L = COMPARE,
        X = COMPAREX
    }
}
