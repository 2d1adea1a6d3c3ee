/*
 * Has two choices by position: No = 0, which is the default, and Out = 1.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum TriggerMode
    {
        No,
        Out
    }
}
