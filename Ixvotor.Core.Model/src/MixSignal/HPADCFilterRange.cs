/*
 * Numbers six settings by position, from Open = 0 to _250KHz = 5, with the same names as
 * DACFilterRange_HP.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum HPADCFilterRange
    {
        Open,
        ByPass,
        _1Point5KHz,
        _25KHz,
        _100KHz,
        _250KHz
    }
}
