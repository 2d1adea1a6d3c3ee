/*
 * Six members with implicit values 0 to 5; reordering them renumbers each one.
 */
namespace Ixvotor.Core.Model.DCLevel
{
    public enum DCOffsetEnum
    {
        Channel,
        Gain,
        Offset,
        Range,
        AllSignalType,
        SlotNumber
    }
}
