/*
 * Numbers five connection states by position, with Open = 0 as the default value.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum ConnectionMode
    {
        Open = 0,
        Source,
        Capture,
        LoopBack,
        PMU
    }
}
