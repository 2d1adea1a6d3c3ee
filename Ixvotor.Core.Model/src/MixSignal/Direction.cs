/*
 * Numbers four directions by position, from Open = 0 to Differential = 3; Open is the default.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum Direction
    {
        Open=0,
        SinglePlus,
        SingleMinus,
        Differential,
    }
}
