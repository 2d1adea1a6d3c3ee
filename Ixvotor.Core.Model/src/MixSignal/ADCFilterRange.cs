/*
 * Numbers filter settings by position, from Open = 0 to _50MHz = 8; the leading underscores let
 * digit-first names compile.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum ADCFilterRange
    {
        Open = 0,
        Bypass,
        _1KHz,
        _25KHz,
        _100KHz,
        _250KHz,
        _1Point2MHz,
        _10MHz,
        _50MHz,
    }
}
