/*
 * None is 2 rather than 0, so a default value reads as Origin.
 */
namespace Ixvotor.Core.Model
{
    public enum RelayVersion
    {
        Origin = 0x0,
        TTR = 0x1,
        None = 0x2
    }
}
