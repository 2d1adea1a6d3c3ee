/*
 * Has the same six names and values as HPADCFilterRange, but is a distinct type, so moving between
 * them needs a cast.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum DACFilterRange_HP
    {
        Open,
        ByPass,
        _1Point5KHz,
        _25KHz,
        _100KHz,
        _250KHz
    }
}
