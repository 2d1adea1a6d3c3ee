/*
 * Six channel map kinds with explicit values 0 to 5, so reordering the members keeps their
 * numbers.
 */
namespace Ixvotor.Core.Model.ChannelMap
{
    public enum ChannelMapType
    {
        DEFAULT = 0,
        SYNC_CLOCK = 1,
        DEFAULT_K7_CONVERT_50M = 2,
        FILE_K7_CONVERT = 3,
        ACTiming = 4,
        K7GROUP2 = 5
    }
}
