/*
 * Start is 1 and Stop is 2, so a zero-initialized field is in neither state.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum RunState
    {
        Start=1,
        Stop
    }
}
