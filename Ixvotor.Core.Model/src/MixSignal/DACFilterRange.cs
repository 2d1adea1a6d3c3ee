/*
 * Numbers six filter settings from Open = 0 to _25KHz = 5; the leading underscores let digit-first
 * names compile.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum DACFilterRange
    {
        Open = 0,
        Bypass,
        _1Point4KHz,
        _5KHz,
        _10KHz,
        _25KHz
    }
}
