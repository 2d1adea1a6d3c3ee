/*
 * None is 0 and Origin is 1, written in three-digit hex.
 */
namespace Ixvotor.Core.Model
{
    public enum MixSignalVersion
    {
        None = 0x000,
        Origin = 0x001
    }
}
