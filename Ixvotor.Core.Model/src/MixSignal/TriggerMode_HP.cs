/*
 * Cmd is 0 and Out is 1. TriggerMode.Out is also 1, but it belongs to a different type and needs a
 * cast.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum TriggerMode_HP
    {
        Cmd, Out
    }
}
